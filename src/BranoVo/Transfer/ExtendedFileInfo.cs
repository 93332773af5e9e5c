/*
 * Holds metadata for one file or directory, including paths, size, timestamps, a type number and
 * raw attribute bits, as a settable property bag with no behavior of its own.
 */
using Ninja.WebSockets;
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Web;

namespace BranoVo.Transfer {
	public class ExtendedFileInfo {
		public string FilePath { get; set; }
		public string LongFilePath { get; set; }
		public string FileName { get; set; }
		public long Size { get; set; }
		public DateTime LastWriteTime { get; set; }
		public int Type { get; set; }
		public DateTime CreationTime { get; set; }
		public DateTime LastAccessTime { get; set; }
		public uint FileAttributes { get; set; }
		public bool IsDirectory { get; set; }
	}
}
