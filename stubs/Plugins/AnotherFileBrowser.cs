// Replacement for the AnotherFileBrowser plugin (Windows file dialogs): the dialog's stand-in prints the
// filter and reads the picked path from standard input; an empty line cancels.
using System;

namespace AnotherFileBrowser.Windows
{
    public class BrowserProperties
    {
        public string filter;
        public int filterIndex;
    }

    public class FileBrowser
    {
        public void OpenFileBrowser(BrowserProperties _props, Action<string> _filepath) => Pick("file", _props, _filepath);

        public void OpenFolderBrowser(BrowserProperties _props, Action<string> _filepath) => Pick("folder", _props, _filepath);

        private static void Pick(string _what, BrowserProperties _props, Action<string> _filepath)
        {
            // filterIndex is ignored; the real dialog opens on that filter.
            Console.WriteLine($"[dialog] pick a {_what} ({_props.filter}), empty line cancels:");
            string path = Console.In.ReadLine()?.Trim();
            if (!string.IsNullOrEmpty(path)) { _filepath(path); }
        }
    }
}
