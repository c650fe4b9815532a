using System;
using System.Runtime.InteropServices;

namespace ProperSaveMultiSave
{
    // The system's dialogs for where a save is exported to and which file is imported.
    internal static class FileDialog
    {
        // What the dialogs list: saves first, then any file.
        private const string FILTER = "Saves (*.bin)\0*.bin\0All files (*.*)\0*.*\0\0";

        // The longest path the dialogs give (MAX_PATH).
        private const int MAX_PATH = 260;

        // OFN_ flags: ask before overwriting, keep the game's working folder, the folder and file must exist, and
        // the dialog of today's Windows rather than the old one.
        private const int OFN_OVERWRITEPROMPT = 0x2;
        private const int OFN_NOCHANGEDIR = 0x8;
        private const int OFN_PATHMUSTEXIST = 0x800;
        private const int OFN_FILEMUSTEXIST = 0x1000;
        private const int OFN_EXPLORER = 0x80000;

        // Where to export a save, starting with that file name; null when the player cancels. Where the
        // dialog can't be shown, fellBack is true.
        public static string PickSaveLocation(string fileName, out bool fellBack)
        {
            return Show(fileName, OFN_OVERWRITEPROMPT | OFN_PATHMUSTEXIST | OFN_NOCHANGEDIR | OFN_EXPLORER, true, out fellBack);
        }

        // The file to import; null when the player cancels. Where the dialog can't be shown, fellBack is true.
        public static string PickFileToOpen(out bool fellBack)
        {
            return Show("", OFN_FILEMUSTEXIST | OFN_PATHMUSTEXIST | OFN_NOCHANGEDIR | OFN_EXPLORER, false, out fellBack);
        }

        // Shows the save or open dialog of Windows.
        private static string Show(string fileName, int flags, bool save, out bool fellBack)
        {
            fellBack = true;
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return null;
            }

            try
            {
                OpenFileName dialog = new OpenFileName();
                dialog.structSize = Marshal.SizeOf(dialog);
                dialog.filter = FILTER;
                dialog.file = fileName.Length < MAX_PATH ? fileName + new string('\0', MAX_PATH - fileName.Length) : new string('\0', MAX_PATH);
                dialog.maxFile = MAX_PATH;
                dialog.title = save ? "Export the save" : "Import a save";
                dialog.defExt = "bin";
                dialog.flags = flags;

                if (save ? GetSaveFileName(dialog) : GetOpenFileName(dialog))
                {
                    fellBack = false;
                    int end = dialog.file.IndexOf('\0');
                    return end >= 0 ? dialog.file.Substring(0, end) : dialog.file;
                }

                // No error means the player closed it.
                fellBack = CommDlgExtendedError() != 0;
                return null;
            }
            catch (Exception e)
            {
                Log.Warning($"The file dialog can't be shown: {e.Message}");
                return null;
            }
        }

        // OPENFILENAMEW, laid out as comdlg32 reads it.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class OpenFileName
        {
            public int structSize;
            public IntPtr owner;
            public IntPtr instance;
            public string filter;
            public string customFilter;
            public int maxCustFilter;
            public int filterIndex;
            public string file;
            public int maxFile;
            public string fileTitle;
            public int maxFileTitle;
            public string initialDir;
            public string title;
            public int flags;
            public short fileOffset;
            public short fileExtension;
            public string defExt;
            public IntPtr custData;
            public IntPtr hook;
            public string templateName;
            public IntPtr reserved;
            public int reservedInt;
            public int flagsEx;
        }

        [DllImport("comdlg32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetSaveFileName([In, Out] OpenFileName dialog);

        [DllImport("comdlg32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetOpenFileName([In, Out] OpenFileName dialog);

        [DllImport("comdlg32.dll")]
        private static extern int CommDlgExtendedError();
    }
}
