// Stand-in for the CefSharp embedded browser (CefSharp, CefSharp.Enums, CefSharp.Wpf): a plain
// stand-in that lets SimStore compile and run. It shows no page and does nothing.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CefSharp
{
    /// <summary>The browser engine as a whole. Initialize only records that it was called.</summary>
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static bool Initialize(CefSettings settings)
        {
            IsInitialized = true;
            return true;
        }
    }

    public class CefSettings
    {
        public string CachePath { get; set; }

        public CommandLineArgDictionary CefCommandLineArgs { get; } = new CommandLineArgDictionary();
    }

    /// <summary>Command-line switches, with or without a value.</summary>
    public class CommandLineArgDictionary : Dictionary<string, string>
    {
        public void Add(string key) => Add(key, string.Empty);
    }

    public interface IWebBrowser { }

    public interface IBrowser { }

    public interface IFrame { }

    public interface IContextMenuParams { }

    public interface IRunContextMenuCallback { }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public enum CefMenuCommand
    {
        NotFound = -1,
    }

    [Flags]
    public enum CefEventFlags
    {
        None = 0,
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(string url) { Url = url; }

        public string Url { get; }
    }

    public class BrowserSettings
    {
        public int WindowlessFrameRate { get; set; }
    }
}

namespace CefSharp.Enums
{
    public enum TextInputMode
    {
        Default = 0,
        None = 1,
        Text = 2,
    }
}

namespace CefSharp.Wpf
{
    using CefSharp.Enums;

    /// <summary>An empty WPF control in place of the browser: it loads nothing and raises no event.</summary>
    public class ChromiumWebBrowser : ContentControl, IWebBrowser, IDisposable
    {
        public BrowserSettings BrowserSettings { get; } = new BrowserSettings();

        public IContextMenuHandler MenuHandler { get; set; }

        public string Address { get; set; }

#pragma warning disable CS0067 // never raised: no page is ever loaded
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
#pragma warning restore CS0067

        public void Find(int identifier, string searchText, bool forward, bool matchCase, bool findNext) { }

        /// <summary>Always null: there is no underlying browser.</summary>
        public IBrowser GetBrowser() => null;

        public void Stop() { }

        /// <summary>Nothing to release: no browser process was started.</summary>
        public void Dispose() { }

        protected virtual void OnVirtualKeyboardRequested(IBrowser browser, TextInputMode inputMode) { }
    }
}
