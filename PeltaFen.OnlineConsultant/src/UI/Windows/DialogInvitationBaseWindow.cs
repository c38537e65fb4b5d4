/*
 * Adds the steps for taking up an invitation: queueing a single begin-dialog request, stamping and
 * saving the dialog's start time, and checking whether a waiting window's dialog is still known to
 * DialogsManager.
 */
namespace PeltaFen.OnlineConsultant.UI.Windows
{
	using System;
	using System.Windows.Controls;
	using PeltaFen.OnlineConsultant.Communication;
	using PeltaFen.OnlineConsultant.Communication.Data;
	using PeltaFen.OnlineConsultant.Db;
    using PeltaFen.OnlineConsultant.Data;
    using ContactData = PeltaFen.OnlineConsultant.Communication.Data.ContactData;

	public abstract class DialogInvitationBaseWindow : DialogBaseWindow
	{
        /// <summary>
        /// Holds the begin-dialog request once it is queued; a non-null value means AcceptDialog
        /// has already run.
        /// </summary>
        private Communication.Data.NotificationData _Request = null;

        public DialogInvitationBaseWindow()
        {
        }

        protected bool ClosingWindowNeed()
        {
            return this.Mode == NotificationWindowMode.Waiting
                && this.Dialog != null
                && DialogsManager.Instance.FindDialogById(this.Dialog.Id) != null;
        }

        protected void AcceptDialog()
        {
            // Repeated calls, such as Reply after QuickReply, return here and queue nothing more.
            if (this._Request != null) return;
            var comManager = ComManager.Instance;
            var request = CommandBuilder.BeginDialogCommand(
                this.Dialog.Id,
                (ContactData)this.Dialog.Contact.Clone(),
                (ContactData)AppManager.Instance.AuthorizedContact.Clone());
            this._Request = request;
            comManager.AddToQueue(request);
        }

        protected void BeginDialog()
        {
            var dlg = this.Dialog;
            var appManager = AppManager.Instance;

            // The start time is set on the dialog before it is saved, so both the stored record
            // and the refreshed dialog list show it.
            dlg.Begin = DateTime.Now;
            var dataProvider = DataProviderFactory.Instance.NewProvider();
            dataProvider.UpdateDialog(dlg);

            DialogsManager.Instance.UpdateDialogsView();

            dlg.RequestHistoryInfoByAllDialogs(appManager.AuthorizedContact);
        }
	}
}
