/*
 * Lets a caller move focus to a dialog, getting a bool back, and scroll it to an EntityData item.
 */
using PeltaFen.OnlineConsultant.Communication.Data;

namespace PeltaFen.OnlineConsultant.UI
{
    internal interface IDialogSite
    {
        bool FocusToDialog();

        void ScrollDialogTo(EntityData data);
    }
}
