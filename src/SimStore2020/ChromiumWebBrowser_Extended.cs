/*
 * A WPF Chromium browser that opens the Windows touch keyboard when a page wants text input, but
 * only on a touch screen with no USB keyboard attached. Both facts are measured once in the
 * constructor and kept in public fields, which the keyboard request override then reads.
 */
using CefSharp;
using CefSharp.Enums;
using CefSharp.Wpf;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Windows.Input;

namespace SimStore.SimStore2020
{
    public class ChromiumWebBrowser_Extended : CefSharp.Wpf.ChromiumWebBrowser
    {
        public Process processToStart = null;
        public bool isKeyboardPresent;
        public bool isTouch;
        public ChromiumWebBrowser_Extended()
        {
            isKeyboardPresent = GetKeyboardPresent();

            // This is true when any tablet device reports the Touch type; pen-only digitizers do
            // not count.
            isTouch = Tablet.TabletDevices.Cast<TabletDevice>().Any(tabletDevice => tabletDevice.Type == TabletDeviceType.Touch);
        }

        private bool GetKeyboardPresent()
        {
            bool isPresent = false;
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_Keyboard"))
            using (var keyboards = searcher.Get())
            {
                foreach (var keyboard in keyboards)
                {
                    foreach (var property in keyboard.Properties)
                    {
                        // Any property of any keyboard whose text contains USB sets the flag. Null
                        // values become empty strings and never match, and the break ends only the
                        // scan of that one keyboard's properties.
                        if (Convert.ToString(property.Value).Contains("USB"))
                        {
                            isPresent = true;
                            break;
                        }
                    }
                }
            }
            return isPresent;
        }

        protected override void OnVirtualKeyboardRequested(IBrowser browser, TextInputMode inputMode)
        {
            if (browser != null)
            {
                if (!isKeyboardPresent && isTouch)
                {
                    try
                    {
                        var path = System.IO.Path.Combine("C:\\Program Files\\Common Files\\Microsoft Shared\\ink", "TabTip.exe");
                        // Each request starts another process; the handle of the previous one is
                        // released.
                        processToStart?.Dispose();
                        processToStart = Process.Start(path);
                    }
                    catch (Exception ex)
                    {
                        // A failed start, such as a missing executable, is logged and otherwise
                        // ignored.
                        Log.Info("Issue in opening onscreen keyboard --- ", ex.Message);
                    }
                }
            }
        }
    }
}
