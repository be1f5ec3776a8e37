/*
 * Shows the native Windows file-open dialog through COM interop and returns the chosen file's
 * path, or null when nothing is chosen or any step fails. ShowFileOpenPicker creates the dialog
 * object from its class identifier, optionally points it at a start folder through a shell item,
 * and installs one filter per extension. It then shows the dialog modally over the given window,
 * asks the resulting shell item for its file-system path and copies that path out of COM-allocated
 * memory.
 */
using System.Runtime.InteropServices;
using WinRT;

namespace PRISM.Services;

/// <summary>
/// Shows a Win32 IFileOpenDialog parented to the given HWND.
/// </summary>
internal static class PickerHelper
{
    /// <summary>
    /// Class identifier that Type.GetTypeFromCLSID resolves to the shell's file-open dialog object.
    /// </summary>
    private static readonly Guid CLSID_FileOpenDialog = new("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7");

    /// <summary>
    /// PreserveSig = false turns a failing HRESULT into an exception, which the start-folder block
    /// catches.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    private static extern void SHCreateItemFromParsingName(
        string pszPath, IntPtr pbc,
        ref Guid riid, out IShellItem ppv);

    /// <summary>
    /// Declared as IUnknown-based, so the member order must match the native vtable exactly,
    /// including the inherited members. Reordering or removing an unused member would make every
    /// later call hit the wrong slot.
    /// </summary>
    [ComImport, Guid("d57ecab8-accc-4bfb-9b28-9ac4a3b4d96c"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IFileOpenDialog
    {
        /// <summary>
        /// PreserveSig on every member returns the raw HRESULT instead of throwing, so callers
        /// compare against S_OK themselves.
        /// </summary>
        [PreserveSig] int Show(IntPtr hWnd);
        [PreserveSig] int SetFileTypes(uint c, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] COMDLG_FILTERSPEC[] r);
        [PreserveSig] int SetFileTypeIndex(uint i);
        [PreserveSig] int GetFileTypeIndex(out uint i);
        [PreserveSig] int Advise(IntPtr pfde, out uint c);
        [PreserveSig] int Unadvise(uint c);
        [PreserveSig] int SetOptions(uint fos);
        [PreserveSig] int GetOptions(out uint pfos);
        [PreserveSig] int SetDefaultFolder(IShellItem p);
        [PreserveSig] int SetFolder(IShellItem p);
        [PreserveSig] int GetFolder(out IShellItem ppsi);
        [PreserveSig] int GetCurrentSelection(out IShellItem ppsi);
        [PreserveSig] int SetFileName([MarshalAs(UnmanagedType.LPWStr)] string s);
        [PreserveSig] int GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string s);
        [PreserveSig] int SetTitle([MarshalAs(UnmanagedType.LPWStr)] string s);
        [PreserveSig] int SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string s);
        [PreserveSig] int SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string s);
        [PreserveSig] int GetResult(out IShellItem ppsi);
        [PreserveSig] int AddPlace(IShellItem psi, int fdap);
        [PreserveSig] int SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string s);
        [PreserveSig] int Close(int hr);
        [PreserveSig] int SetClientGuid(ref Guid guid);
        [PreserveSig] int ClearClientData();
        [PreserveSig] int SetFilter(IntPtr pFilter);
        [PreserveSig] int GetResults(out IntPtr ppenum);
        [PreserveSig] int GetSelectedItems(out IntPtr ppsai);
    }

    /// <summary>
    /// Only the leading vtable slots are declared, and their order must match the native interface.
    /// </summary>
    [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"),
     InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellItem
    {
        [PreserveSig] int BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);
        [PreserveSig] int GetParent(out IShellItem ppsi);
        [PreserveSig] int GetDisplayName(int sigdn, out IntPtr ppszName);
        [PreserveSig] int GetAttributes(uint mask, out uint attribs);
        [PreserveSig] int Compare(IShellItem psi, uint hint, out int order);
    }

    /// <summary>
    /// Marshalled as two wide-string pointers, the layout SetFileTypes expects for each filter
    /// entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct COMDLG_FILTERSPEC
    {
        public string pszName;
        public string pszSpec;
    }

    private const int SIGDN_FILESYSPATH = unchecked((int)0x80058000);
    private const int S_OK = 0;

    /// <summary>
    /// Opens a file picker with the given startup folder and optional extensions.
    /// </summary>
    internal static string? ShowFileOpenPicker(IntPtr hwnd, string? startFolder, params string[] extensions)
    {
        // Any interop failure, such as activation, a null result or a failed path lookup, ends in
        // the outer catch and yields null.
        try
        {
            var dialog = (IFileOpenDialog)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_FileOpenDialog)!)!;

            // Set startup folder
            if (!string.IsNullOrEmpty(startFolder) && Directory.Exists(startFolder))
            {
                try
                {
                    // Passes the IShellItem interface id so SHCreateItemFromParsingName returns
                    // that interface for the folder path.
                    var guid = typeof(IShellItem).GUID;
                    SHCreateItemFromParsingName(startFolder, IntPtr.Zero, ref guid, out var item);
                    dialog.SetFolder(item);
                }
                catch { }
            }

            // Set file type filter
            if (extensions.Length > 0)
            {
                // One filter per extension, with a leading dot expected: ".png" becomes name "PNG
                // Files" and pattern "*.png".
                var specs = extensions
                    .Select(e => new COMDLG_FILTERSPEC
                    {
                        pszName = e.TrimStart('.').ToUpperInvariant() + " Files",
                        pszSpec = "*" + e
                    })
                    .ToArray();

                // Only called with a non-empty array, so the dialog is left without filters when
                // no extensions are passed.
                dialog.SetFileTypes((uint)specs.Length, specs);
            }

            // Any result other than S_OK, cancellation included, returns null before GetResult is
            // reached.
            int hr = dialog.Show(hwnd);
            if (hr != S_OK)
                return null;

            dialog.GetResult(out var result);
            // Asks for the file-system path form of the display name, which the shell allocates
            // with the COM task allocator.
            result.GetDisplayName(SIGDN_FILESYSPATH, out var pPath);
            // The string is copied first, and the finally block then frees the native buffer even
            // if the copy throws.
            try { return Marshal.PtrToStringUni(pPath); }
            finally { Marshal.FreeCoTaskMem(pPath); }
        }
        catch { return null; }
    }
}
