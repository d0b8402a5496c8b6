// Stand-in for the SimpleFileBrowser asset (namespace SimpleFileBrowser): a modal "dialog" on the
// console. It prints its title and suggested name and takes the next line of standard input as the path.
using System;

namespace SimpleFileBrowser
{
    public class FileBrowser
    {
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public enum PickMode { Files = 0, Folders = 1, FilesAndFolders = 2 }

        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Save", string saveButtonText = "Save") =>
            Show(onSuccess, onCancel, initialFilename, title);

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false,
            string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select") =>
            Show(onSuccess, onCancel, initialFilename, title);

        /// <summary>Prints "TITLE: NAME", reads a line: empty or end of input cancels, else onSuccess(new[] { line }).</summary>
        static bool Show(OnSuccess onSuccess, OnCancel onCancel, string initialFilename, string title)
        {
            Console.Out.WriteLine(title + ": " + (initialFilename ?? ""));
            Console.Out.Flush();
            string line = Console.In.ReadLine();
            string path = line?.Trim();
            if (string.IsNullOrEmpty(path))
                onCancel?.Invoke();
            else
                onSuccess?.Invoke(new[] { path });
            // Always returns true after onSuccess or onCancel has already run; SimpleFileBrowser's
            // dialog returns at once and calls back later.
            return true;
        }
    }
}
