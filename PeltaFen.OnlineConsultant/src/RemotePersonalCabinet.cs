/*
 * Builds a login URI for a remote personal cabinet and passes it to the subclass's OpenBrowser.
 * The user name is normalised, combined with the password into a PhpTools.crypt hash, and
 * formatted with the base Uri and the local UTC hour offset. Closing sets the state to Closing and
 * calls CloseBrowser.
 */
using System;
using Evrolor.OnlineConsultant.Common.Utility;


namespace PeltaFen.OnlineConsultant
{
    public abstract class RemotePersonalCabinet : PersonalCabinet
    {
        private Uri _Uri;
        public Uri Uri
        {
            get
            {
                return _Uri;
            }
            set
            {
                ValidateState();
                _Uri = value;
            }
        }

        protected override void DoOpen()
        {            
            State = StateType.Opening;
            string userName = PrepareForCrypt(UserName);
            string passwordHash = GetPasswordHash(userName, Password);
            TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            // The "hh" format drops the sign, so it is added by hand and minutes are lost: -05:30
            // gives "-05", +03:00 gives "03".
            string timeZone = (utcOffset < TimeSpan.Zero ? "-" : "") + utcOffset.ToString("hh");
            string pUri = string.Format(Properties.Settings.Default.PersonalCabinetLoginUriTemplete,
                Uri,
                Uri.EscapeDataString(userName),
                Uri.EscapeDataString(passwordHash),
                timeZone);
            OpenBrowser(new Uri(pUri));
        }

        private string GetPasswordHash(string userName, string password)
        {
            // The salt is lower-cased but the URL name is not: "A.B@C" is sent as "A_B_C", while
            // the salt is "$1$a_b_c".
            return PhpTools.crypt(password, String.Format("$1${0}", userName.ToLower()));   
        }

        private string PrepareForCrypt(string userName)
        {
            string[] invalidChars = {"@", ".", "-"};
            foreach(string ch in invalidChars) {
                userName = userName.Replace(ch, "_");
            }
            return userName;
        }

        protected override void DoClose()
        {
            State = StateType.Closing;
            CloseBrowser();
        }

        protected abstract void OpenBrowser(Uri uri);

        protected abstract void CloseBrowser();
    }
}
