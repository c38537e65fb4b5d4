/*
 * Opens the personal cabinet URI with the system's default handler, and closes by opening the
 * logout URI before the base close.
 */
using System;
using System.Diagnostics;

namespace PeltaFen.OnlineConsultant
{
    public class DefaultBrowserPersonalCabinet : RemotePersonalCabinet
    {
        protected override void DoClose() {
            OpenBrowser(Properties.Settings.Default.PersonalCabinetLogoutUri);
            base.DoClose();
        }

        protected override void OpenBrowser(Uri uri)
        {
            ProcessStartInfo pi = new ProcessStartInfo(uri.ToString());
            Process.Start(pi);
            // State is set to Open as soon as the process starts.
            State = StateType.Open;
        }

        protected override void CloseBrowser()
        {
        }
    }
}
