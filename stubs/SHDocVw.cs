// Stand-in for the SHDocVw interop assembly (Windows' shell windows), which cannot be generated here.
// Only what SendToPopup calls is declared; on Windows these dispatch interfaces bind to the real
// shell objects (IShellWindows and IWebBrowser2).
using System.Collections;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [ComImport, Guid("85CB6900-4D95-11CF-960C-0080C7F4EE85"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ShellWindows : IEnumerable
    {
        [DispId(-4)]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface InternetExplorer
    {
        [DispId(400)]
        string FullName { get; }

        [DispId(211)]
        string LocationURL { get; }

        [DispId(-515)]
        int HWND { get; }
    }
}
