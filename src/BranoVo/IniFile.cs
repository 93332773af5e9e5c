using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BranoVo
{
    /// <summary>
    /// Reads and writes an INI file with kernel32's private profile functions. A relative name is
    /// found in App.dataPath once it is set (read from Path.INI), else in the program's folder.
    /// </summary>
    public class IniFile
    {
        private readonly string Path;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        public IniFile(string IniPath)
        {
            string folder = string.IsNullOrEmpty(App.dataPath) ? AppDomain.CurrentDomain.BaseDirectory : App.dataPath;
            Path = System.IO.Path.Combine(folder, IniPath);
        }

        public string Read(string Key, string Section)
        {
            StringBuilder RetVal = new StringBuilder(1024);
            GetPrivateProfileString(Section, Key, string.Empty, RetVal, RetVal.Capacity, Path);
            return RetVal.ToString();
        }

        public void Write(string Key, string Value, string Section)
        {
            WritePrivateProfileString(Section, Key, Value, Path);
        }
    }
}
