/*
 * Shows update status on the About page by reacting to the application-wide update controller. The
 * constructor subscribes to its check, state and update events, and each handler first moves to
 * the UI thread. It then sets the result or error text and switches between the result text and
 * the check button with its error text. A pending restart, read from the ReadyToUpdate setting,
 * takes precedence: the reboot message is shown and update completion is not subscribed.
 * Subscriptions are dropped on unload and restored on the next load, with a flag that keeps the
 * first load from adding them twice.
 */
using System;
using System.Windows;
using PeltaFen.OnlineConsultant.Properties;
using PeltaFen.Updater;

// ReSharper disable once RedundantNameQualifier
namespace PeltaFen.OnlineConsultant.UI.Pages
{
	// ReSharper disable once RedundantNameQualifier
	public partial class AboutProgram
		:
		global::System.Windows.Controls.Page

	{
		readonly string _updateNotAvailableMessage = global::PeltaFen.OnlineConsultant.Properties.Resources.Message_UpdateNotAvailableMessage;
		readonly string _checkUpdateProcessingMessage = global::PeltaFen.OnlineConsultant.Properties.Resources.Message_CheckUpdateProcessingMessage;
		readonly string _updateProcessingMessage = global::PeltaFen.OnlineConsultant.Properties.Resources.Message_UpdateProcessingMessage;
		readonly string _needRebootMessage = global::PeltaFen.OnlineConsultant.Properties.Resources.Message_NeedRebootMessage;
		readonly string _checkUpdateErrorMessage = global::PeltaFen.OnlineConsultant.Properties.Resources.Message_CheckUpdateErrorMessage;
		AppUpdateController _updateController;


		public AboutProgram()
		{
			InitializeComponent();
			// Handlers are attached to the application-wide controller, detached when the page
			// unloads and attached again when it loads.
			_updateController = AppManager.Instance.AppUpdateController;
			Loaded += AboutProgramLoaded;
			Unloaded += AboutProgramUnloaded;
			AttachToUpdateController();
		}


		void AttachToUpdateController()
		{
			_updateController.CheckCompleted += AppUpdateControllerCheckCompleted;
			_updateController.StateChanged += AppUpdateControllerStateChanged;
			// When a restart is already pending, the reboot message stays up and the current
			// controller state is not shown over it.
			if(!TryShowNeedRebootMessage()) {
				_updateController.UpdateCompleted += AppUpdateControllerUpdateCompleted;
				CheckUpdateControllerState();
			}
		}


		/// <summary>
		/// Set only by the unload handler, so it is false between construction and the first load.
		/// </summary>
		bool _handlersDetached;


		void AboutProgramUnloaded(object sender, RoutedEventArgs e)
		{
			_updateController.CheckCompleted -= AppUpdateControllerCheckCompleted;
			_updateController.StateChanged -= AppUpdateControllerStateChanged;
			_updateController.UpdateCompleted -= AppUpdateControllerUpdateCompleted;
			_handlersDetached = true;
		}


		void AboutProgramLoaded(object sender, RoutedEventArgs e)
		{
			// On the first load the constructor has already subscribed, and attaching again would
			// run every handler twice.
			if(!_handlersDetached) {
				return;
			}
			_handlersDetached = false;
			AttachToUpdateController();
		}


		void CheckUpdateControllerState()
		{
			switch(_updateController.State) {
			case UpdaterStateType.Checking:
				ResultMessage = _checkUpdateProcessingMessage;
				DisplayMessage();
				break;
			case UpdaterStateType.Updating:
				ResultMessage = _updateProcessingMessage;
				DisplayMessage();
				break;
			default:
				HideMessage();
				break;
			}
		}


		void AppUpdateControllerCheckCompleted(object sender, CheckCompletedEventArgs args)
		{
			if(!Dispatcher.CheckAccess()) {
				// Invoke runs this same handler on the UI thread, where CheckAccess passes, and
				// blocks the raising thread until the display is updated.
				Dispatcher.Invoke((Action<object, CheckCompletedEventArgs>)AppUpdateControllerCheckCompleted, sender, args);
				return;
			}
			DisplayCheckUpdateResult(args);
		}


		private void DisplayCheckUpdateResult(CheckCompletedEventArgs args)
		{
			// Status values other than Success and Fault leave the display unchanged.
			switch(args.Status) {
			case CompletionStatus.Success:
				ErrorMessage = string.Empty;
				// Finding no update shows the not-available text, and finding one brings back the
				// check button.
				if(!args.UpdateAvailable) {
					ResultMessage = _updateNotAvailableMessage;
					DisplayMessage();
				} else {//Update available
					HideMessage();
				}
				break;
			case CompletionStatus.Fault:
				ErrorMessage = _checkUpdateErrorMessage;
				HideMessage();
				break;
			}
		}


		void AppUpdateControllerStateChanged(object sender, EventArgs args)
		{
			if(!Dispatcher.CheckAccess()) {
				Dispatcher.Invoke((Action<object, EventArgs>)AppUpdateControllerStateChanged, sender, args);
				return;
			}
			// States other than Updating and Checking keep the previous result text, but it is
			// still made visible.
			switch(_updateController.State) {
			case UpdaterStateType.Updating:
				ResultMessage = _updateProcessingMessage;
				break;
			case UpdaterStateType.Checking:
				ResultMessage = _checkUpdateProcessingMessage;
				break;
			}
			DisplayMessage();
		}


		void AppUpdateControllerUpdateCompleted(object sender, CompletedEventArgs args)
		{
			if(!Dispatcher.CheckAccess()) {
				// Not Dispatcher.BeginInvoke because we want to update all related parameters together and atomically
				Dispatcher.Invoke((Action<object, CompletedEventArgs>)AppUpdateControllerUpdateCompleted, sender, args);
				return;
			}
			
			// A failed update, or a successful one without the ReadyToUpdate setting, falls back
			// to the check button.
			bool showed = false;
			if(args.Status == CompletionStatus.Success) {
				showed = TryShowNeedRebootMessage();
			}
			if(!showed) {
				HideMessage();
			}
		}


		private bool TryShowNeedRebootMessage()
		{
			if(Settings.Default.ReadyToUpdate) {
				ResultMessage = _needRebootMessage;
				DisplayMessage();
				return true;
			}
			return false;
		}


		/// <summary>
		/// DisplayMessage and HideMessage are exact opposites: result text alone, or the check
		/// button with the error text.
		/// </summary>
		void DisplayMessage()
		{
			CheckUpdateButton.Visibility = Visibility.Collapsed;
			CheckUpdateErrorTextBlock.Visibility = Visibility.Collapsed;
			CheckUpdateResultTextBlock.Visibility = Visibility.Visible;
		}


		void HideMessage()
		{
			CheckUpdateResultTextBlock.Visibility = Visibility.Collapsed;
			CheckUpdateButton.Visibility = Visibility.Visible;
			CheckUpdateErrorTextBlock.Visibility = Visibility.Visible;
		}


		protected string ResultMessage {
			get { return CheckUpdateResultTextBlock.Text; }
			set { CheckUpdateResultTextBlock.Text = value; }
		}


		protected string ErrorMessage {
			get { return CheckUpdateErrorTextBlock.Text; }
			set { CheckUpdateErrorTextBlock.Text = value; }
		}


		void CheckUpdateButtonClick(object sender, RoutedEventArgs e)
		{
			// Clicks during a check or an update are ignored, so CheckUpdate is never started
			// while either is running.
			bool isChecking = _updateController.State == UpdaterStateType.Checking;
			bool isApplyingUpdates = _updateController.State == UpdaterStateType.Updating;
			if(isChecking || isApplyingUpdates) {
				return;
			}
			_updateController.CheckUpdate();
		}
	}
}
