/*
 * Lets the user sign in and then shows which state the ComManager singleton's connection and
 * authorization are in, using one of three frames: the login form, waiting for a reconnect, or
 * connection in progress. The constructor subscribes to ComManager events, and OnClosed removes
 * those subscriptions. Connection and authorization changes go to SwitchPage, which reads both
 * states, shows the matching frame and replaces the taskbar notification. Reconnection timer
 * events drive a half-second countdown that lowers TimeBeforeReconnect for the waiting page to
 * display. Authorize hands the credentials to ComManager, stores or clears the saved credentials
 * in settings, and starts an asynchronous connect; the command CanExecute handlers enable buttons
 * from the same states.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PeltaFen.OnlineConsultant.Communication;
using PeltaFen.OnlineConsultant.Events;
using PeltaFen.OnlineConsultant.Helpers;
using PeltaFen.OnlineConsultant.UI.Pages;

namespace PeltaFen.OnlineConsultant.UI.Windows
{
    /// <summary>
    /// Окно авторизации пользователя
    /// </summary>
    public partial class AuthorizationWindow
        : WithoutBorderWindow
    {
        #region Поля и свойства

        /// <summary>
        /// Null while no countdown runs. StartReconnectionTimer returns early when it is set, so at
        /// most one timer exists, and StopReconnectionTimer disposes it and sets it back to null.
        /// </summary>
        private Timer _reconnectionTimer;
        /// <summary>
        /// Time of the previous tick. Each tick subtracts the real time since then, not a fixed 500
        /// ms, so a late tick still takes off the time that actually passed.
        /// </summary>
        private DateTime _reconnectionTimerLastDateTime;
        private Stopwatch watch = new Stopwatch();
        /// <summary>
        /// Goes up on every StartReconnectionTimer call, even one that returns early, and down on
        /// each StopReconnectionTimer call made while it is above zero.
        /// </summary>
        private int _reconnectionTimerCount;
        /// <summary>
        /// Id returned by Notify for the notification shown now; null when none is shown, which
        /// lets StopNotification be called any number of times.
        /// </summary>
        private int? _notificationId;

        /// <summary>
        /// A dependency property, so the waiting page, whose DataContext is set to this window, can
        /// bind to the countdown and see each change. It starts at TimeSpan.Zero.
        /// </summary>
        public static readonly DependencyProperty TimeBeforeReconnectProperty = DependencyProperty
            .Register("TimeBeforeReconnect", typeof (TimeSpan),
                      typeof (AuthorizationWindow),
                      new PropertyMetadata(TimeSpan.Zero));

        /// <summary>
        /// Задаёт или возвращает оставшееся время до попытки реконнекта
        /// </summary>
        public TimeSpan TimeBeforeReconnect
        {
            get { return (TimeSpan)GetValue(TimeBeforeReconnectProperty); }
            // Only this window's timer code sets the countdown.
            protected set { SetValue(TimeBeforeReconnectProperty, value); }
        }


        /// <summary>
        /// Задаёт или возвращает имя пользователя (его домен)
        /// </summary>
        public string Login
        {
            get
            {
                // The credentials are not kept in the window; both properties pass through to the
                // AuthorizationPage stored in the window resources under "authorizationPage", so
                // the cast fails if that resource is missing or is another type.
                var page = ((AuthorizationPage) Resources["authorizationPage"]);
                return page.Login;
            }

            set
            {
                var page = ((AuthorizationPage) Resources["authorizationPage"]);
                page.Login = value;
            }
        }

        /// <summary>
        /// Задаёт или возвращает пароль
        /// </summary>
        public string Password
        {
            get
            {
                var page = ((AuthorizationPage) Resources["authorizationPage"]);
                return page.Password;
            }

            set
            {
                var page = ((AuthorizationPage) Resources["authorizationPage"]);
                page.Password = value;
            }
        }

        /// <summary>
        /// Возвращает отображаемую на данный момент страницу
        /// </summary>
        protected Page VisiblePage
        {
            get
            {
                // Each page frame is checked in turn; the visible one supplies the page.
                if (authorizationWaitingFrame.Visibility == Visibility.Visible)
                {
                    return authorizationWaitingFrame.Content as Page;
                }

                if (authorizationFrame.Visibility == Visibility.Visible)
                {
                    return authorizationFrame.Content as Page;
                }

                if (authorizationProgressFrame.Visibility == Visibility.Visible)
                {
                    return authorizationProgressFrame.Content as Page;
                }

                // Null when every frame is collapsed, as after SwitchPage meets a state
                // combination that none of its branches handles.
                return null;
            }
        }

        #endregion Поля и свойства
        /// <summary>
        /// Окно авторизации пользователя
        /// </summary>
        public AuthorizationWindow()
        {
            InitializeComponent();

            // The singleton holds these handlers and so keeps the window reachable until OnClosed
            // removes them.
            ComManager comManager = ComManager.Instance;
            comManager.ConnectionChanged += ComManager_ConnectionChanged;
            comManager.AuthorizationChanged += ComManager_AuthorizationChanged;
            comManager.ReconnectionTimerStarted += ComManager_ReconnectionTimerStarted;
            comManager.ReconnectionTimerStopped += ComManager_ReconnectionTimerStopped;

            // Hiding the window ends the current notification.
            IsVisibleChanged += AuthorizationWindow_IsVisibleChanged;

           // The saved position is applied once the content has been rendered, not in the
           // constructor.
           ContentRendered += ((sender, args) => RestoreInterface ());

            // The page of the current state is shown at once; the handlers above switch it later.
            SwitchPage();
        }

        private void AuthorizationWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Останавливаем всепогащающую тревогу
            if (!(bool) e.NewValue)
            {
                StopNotification();
            }
        }

        #region Переопределение методов Window

        /// <summary>
        /// <see cref="Window.Closed"/>
        /// </summary>
        /// <param name="e"><see cref="EventArgs"/></param>
        protected override void OnClosed(EventArgs e)
        {
            ComManager comManager = ComManager.Instance;

            // The handlers are removed before the cleanup below, so no later ComManager event can
            // start a new timer or show a notification for a closed window.
            comManager.AuthorizationChanged -= ComManager_AuthorizationChanged;
            comManager.ConnectionChanged -= ComManager_ConnectionChanged;
            comManager.ReconnectionTimerStarted -= ComManager_ReconnectionTimerStarted;
            comManager.ReconnectionTimerStopped -= ComManager_ReconnectionTimerStopped;

            // Does nothing when the start/stop counter is already zero.
            StopReconnectionTimer();
            StopNotification();

            base.OnClosed(e);
        }

        /// <summary>
        /// Останавливает всепогащающую тревогу
        /// </summary>
        private void StopNotification()
        {
            // Called from hiding, closing and SwitchPage; the check stops a given notification
            // only once.
            if (_notificationId.HasValue)
            {
                AppManager.Instance.NotificationManager.StopNotification(_notificationId.Value);
                _notificationId = null;
            }
        }

        #endregion Переопределение методов Window

        #region Методы

        /// <summary>
        /// Восстанавливает параметры интерфейса
        /// </summary>
        public override void RestoreInterface()
        {
            var settings = PeltaFen.OnlineConsultant.Properties.Settings.Default;

            // The helper gets only the saved corner and a fixed 100 by 100 size, not the window's
            // real size.
            var locationHelper = new WindowLocationHelper()
                                     {
                                         X = settings.Interface_AuthorizationWindow_Left,
                                         Y = settings.Interface_AuthorizationWindow_Top,
                                         Width = 100,
                                         Height = 100,
                                         StartupLocation = settings.Interface_AuthorizationWindow_WindowStartupLocation
                                     };
			// If the helper reports the saved place as not visible, these three settings go back
			// to their defaults before they are read below.
			if (!locationHelper.WindowIsVisibleOnScreen ()) 
			{
                settings.Reset(() => settings.Interface_AuthorizationWindow_Top);
                settings.Reset(() => settings.Interface_AuthorizationWindow_Left);
                settings.Reset(() => settings.Interface_AuthorizationWindow_WindowStartupLocation);
			}
            this.WindowStartupLocation = settings.Interface_AuthorizationWindow_WindowStartupLocation;

            // Manual uses the saved coordinates and CenterScreen computes them. Any other startup
            // location leaves Top and Left as they are.
            if (this.WindowStartupLocation == WindowStartupLocation.Manual)
            {
                this.Top = settings.Interface_AuthorizationWindow_Top;
                this.Left = settings.Interface_AuthorizationWindow_Left;
            }
            else if (this.WindowStartupLocation == WindowStartupLocation.CenterScreen)
            {
                Rect desktopWorkingArea = SystemParameters.WorkArea;

                // Centred by hand over the work area. For example, a 1040-pixel-high area and a
                // 300-pixel-high window give Top = (1040 - 300) / 2 = 370. The area's own Top and
                // Left offsets are then added.
                this.Top = desktopWorkingArea.Top + (desktopWorkingArea.Height - this.Height) / 2;
                this.Left = desktopWorkingArea.Left + (desktopWorkingArea.Width - this.Width) / 2;
            }
        }

        /// <summary>
        /// Сохраняет параметры интерфейса
        /// </summary>
        public override void StoreInterface()
        {
            var settings = PeltaFen.OnlineConsultant.Properties.Settings.Default;

            // The location mode is always written, but Top and Left only in Manual mode, so in
            // other modes the stored coordinates keep their earlier values. Nothing here calls
            // Save.
            settings.Interface_AuthorizationWindow_WindowStartupLocation = this.WindowStartupLocation;

            if (this.WindowStartupLocation == WindowStartupLocation.Manual)
            {
                settings.Interface_AuthorizationWindow_Top = this.Top;
                settings.Interface_AuthorizationWindow_Left = this.Left;
            }
        }

        /// <summary>
        /// Запускает таймер автоматической переотправки авторизации при обвале соединения
        /// </summary>
        private void StartReconnectionTimer()
        {
            var message = string.Format("{0}.StartReconnectionTimer(). Таймеров: {1}", this, ++_reconnectionTimerCount);
            if (_reconnectionTimer != null)
            {
                return;
            }

            TimeBeforeReconnect = ComManager.Instance.ReconnectTimeout;
            // With AutoReset off, each Start gives a single tick. The handler restarts the timer
            // on the UI thread after updating, so ticks never overlap. For example, a 30-second
            // ReconnectTimeout is used up after about 60 ticks, and ticking continues until
            // StopReconnectionTimer runs.
            _reconnectionTimer = new Timer { Interval = 500d, AutoReset = false };
            _reconnectionTimer.Elapsed += _ReconnectionTimer_Elapsed;
            // Baseline for the first tick's interval.
            _reconnectionTimerLastDateTime = DateTime.Now;
            _reconnectionTimer.Start();
        }

        /// <summary>
        /// Обработчик события таймер истёк, запускает попытку реконнекта по истечении определённого времени
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void _ReconnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var msg = string.Format("{0}._ReconnectionTimer_Elapsed(object, System.Timers.ElapsedEventArgs). Время от старта таймера: {1}", this, watch.Elapsed);
            try
            {
                // System.Timers.Timer raises Elapsed on a thread-pool thread. Invoke runs the
                // update on the UI thread, where the dependency property may be set, and blocks
                // the timer thread until that is done.
                Dispatcher.Invoke
                    (
                        new Action(() =>
                        {
                            var now = DateTime.Now;
                            // For example, if the last tick was at 10.00 s and this one runs at
                            // 10.53 s, 530 ms is taken off the countdown.
                            var interval = now - _reconnectionTimerLastDateTime;
                            _reconnectionTimerLastDateTime = now;
                            msg = string.Format
                                (
                                    "{0}._ReconnectionTimer_Elapsed(object, System.Timers.ElapsedEventArgs). Уменьшаем свойство TimeBeforeReconnect на: {1}",
                                    this,
                                    interval
                                );
                            TimeBeforeReconnect -= interval;
                            // If StopReconnectionTimer cleared the field between ticks, the timer
                            // is not restarted and the countdown ends.
                            if (_reconnectionTimer != null)
                            {
                                _reconnectionTimer.Start();
                            }
                        })
                    );
            }
            catch (Exception e2)
            {
                // The error is traced rather than thrown on the timer thread. If it happened
                // before the restart, the timer stays stopped.
                EventTracer.TraceData(TraceEventType.Error, 0, e2);
            }
        }

        /// <summary>
        /// Останавливает таймер автоматической переотправки авторизации при обвале соединения
        /// </summary>
        private void StopReconnectionTimer()
        {
            // At zero there is nothing to balance. Otherwise the counter goes down even if the
            // timer is already null.
            if (_reconnectionTimerCount == 0)
            {
                return;
            }            
            
            var message = string.Format("{0}.StopReconnectionTimer(). Таймеров: {1}", this, --_reconnectionTimerCount);

            if (_reconnectionTimer == null)
            {
                return;
            }

            // Clearing the field lets a later StartReconnectionTimer create a fresh timer and
            // makes a tick already queued skip its restart.
            _reconnectionTimer.Stop();
            _reconnectionTimer.Dispose();
            _reconnectionTimer = null;
        }

        /// <summary>
        /// Отображает соответствующую состоянию переписки страницу
        /// </summary>
        private void SwitchPage()
        {
            // Всё прячем
            this.HideAllPages();

            ComManager comManager = ComManager.Instance;

            // Both states are read once. A combination not covered below, such as Connected,
            // leaves every frame hidden and does not change Topmost or the current notification.
            ConnectionStateType connectionState = comManager.ConnectionState;
            AuthorizationStateType authorizationState = comManager.AuthorizationState;
            // Переходим к авторизации
            if (connectionState == ConnectionStateType.Disconnected
                && authorizationState == AuthorizationStateType.Unauthorized)
            {
                // Signed out and disconnected: the login form is shown above other windows and any
                // notification is removed.
                Topmost = true;
                authorizationFrame.Visibility = Visibility.Visible;
                StopNotification();
            }
            // Разрыв
            else if (connectionState == ConnectionStateType.Disconnected
                && authorizationState == AuthorizationStateType.Authorized)
            {
                // Disconnected while still authorized means the link dropped after sign-in. The
                // waiting frame and a Disconnected notification are shown.
                Topmost = false;
                authorizationWaitingFrame.Visibility = Visibility.Visible;
                // The old notification is stopped before Notify overwrites its id, so it is not
                // left running with no way to stop it.
                StopNotification();

                _notificationId =
                    AppManager.Instance.NotificationManager.Notify(TaskbarNotificationCategory.Disconnected.ToString());
            }
            // Пытаемся подключится
            else if (connectionState == ConnectionStateType.Connecting)
            {
                // Connecting shows the progress frame whatever the authorization state is.
                Topmost = false;
                authorizationProgressFrame.Visibility = Visibility.Visible;
                StopNotification();

                _notificationId =
                    AppManager.Instance.NotificationManager.Notify(TaskbarNotificationCategory.Connecting.ToString());
            }

            // Отправляем признак необходимости комманды CanExecute
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Скрывает все страницы
        /// </summary>
        private void HideAllPages()
        {
            // Only Frame children of pagesDock are collapsed; other children keep their
            // visibility.
            foreach (object child in pagesDock.Children)
            {
                Frame frame = child as Frame;
                if (frame != null)
                {
                    frame.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Преобразует логин к типу, принятому для MSSQL
        /// </summary>
        /// <param name="login">Логин для преобразования</param>
        /// <returns>Преобразованный логин</returns>
        private string ConvertLogin(string login)
        {
            // Each character that is not an ASCII letter or digit, including non-Latin letters,
            // becomes an underscore one for one, so the length stays the same: "ab.c-1" becomes
            // "ab_c_1".
            return Regex.Replace(login, "[^a-zA-Z0-9]", "_");
        }

        /// <summary>
        /// Пытается авторизоваться
        /// </summary>
        public void Authorize()
        {
            ComManager comManager = ComManager.Instance;

            //логину преобразование
            comManager.UserName = ConvertLogin(Login.Trim());
            comManager.Password = Password;
            comManager.ReconnectionEnabled = true;
            System.Exception e;
            // The saved user name is the typed Login, not the converted one, and the password is
            // stored only after Tools.Encode. Both branches call Save, and a failed save is traced
            // without stopping the connect.
            if (PeltaFen.OnlineConsultant.Properties.Settings.Default.SaveAuthorizationData)
            {
                PeltaFen.OnlineConsultant.Properties.Settings.Default.AuthorizationData_UserName = this.Login;
                PeltaFen.OnlineConsultant.Properties.Settings.Default.AuthorizationData_Password = Tools.Encode(this.Password);
                try
                {
                    PeltaFen.OnlineConsultant.Properties.Settings.Default.Save();
                }
                catch (System.Exception ex)
                {
                    e = ex;
                    EventTracer.TraceData(TraceEventType.Error, 0, e);
                }
            }
            else
            {
                PeltaFen.OnlineConsultant.Properties.Settings.Default.AuthorizationData_UserName = null;
                PeltaFen.OnlineConsultant.Properties.Settings.Default.AuthorizationData_Password = null;
                try
                {
                    PeltaFen.OnlineConsultant.Properties.Settings.Default.Save();
                }
                catch (System.Exception ex)
                {
                    e = ex;
                    EventTracer.TraceData(TraceEventType.Error, 0, e);
                }
            }
            // The connect starts after the settings are handled. The state changes it causes come
            // back through ConnectionChanged and AuthorizationChanged, which switch the page.
            comManager.ConnectAsync(null);
        }

        #endregion Методы

        #region Вспомогательные методы

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is not pressed.
                // The error is traced and the base handler is skipped.
                base.DragMove();
            }
            catch (Exception e2)
            {
                EventTracer.TraceData(TraceEventType.Error, 0, e2);
                return;
            }
            // A dragged window counts as manually placed, so StoreInterface will save its Top and
            // Left.
            WindowStartupLocation = WindowStartupLocation.Manual;

            base.OnMouseLeftButtonDown(e);
        }

        #endregion Вспомогательные методы

        #region Обработчики событий

        /// <summary>
        /// Менеджер соединения сменил состояние
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void ComManager_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // SwitchPage reads both states from ComManager itself, so the event arguments are not
            // needed.
            SwitchPage();
        }

        /// <summary>
        /// Менеджер соединения сменил состояние
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void ComManager_AuthorizationChanged(object sender, AuthorizationChangedEventArgs e)
        {
            // Handled the same way as a connection change, because the page depends on both states
            // together.
            SwitchPage();
        }

        /// <summary>
        /// Менеджер соединения остановил таймер реконнекта
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void ComManager_ReconnectionTimerStopped(object sender, EventArgs e)
        {
            // Pairs with ReconnectionTimerStarted to keep the local countdown in step with
            // ComManager's timer.
            StopReconnectionTimer();
        }

        /// <summary>
        /// Менеджер соединения запустил таймер реконнекта
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void ComManager_ReconnectionTimerStarted(object sender, EventArgs e)
        {
            // Starts the local countdown shown on the waiting page.
            StartReconnectionTimer();
        }

        /// <summary>
        /// Обработчик события CanExecute для попыток авторизации
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void Authorize_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ComManager comManager = ComManager.Instance;

            // Sign-in is allowed when disconnected, or when connected but not authorized, with
            // Login and Password both non-empty and no shutdown in progress. Login is not trimmed
            // here, so a login made only of spaces passes this check. SwitchPage's
            // InvalidateRequerySuggested makes WPF ask again after each state change.
            e.CanExecute
                =
                (
                    (
                        comManager.ConnectionState == ConnectionStateType.Disconnected
                        ||
                        (
                            comManager.ConnectionState == ConnectionStateType.Connected
                            && comManager.AuthorizationState == AuthorizationStateType.Unauthorized
                        )
                    )
                    && !string.IsNullOrEmpty(Login)
                    && !string.IsNullOrEmpty(Password)
                    && !AppManager.Instance.IsShuttingDown
                );
            e.Handled = true;
        }

        /// <summary>
        /// Обработчик события Executed для попыток авторизации
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void Authorize_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Authorize();
            e.Handled = true;
        }

        /// <summary>
        /// Обработчик события CanExecute для запросов на остановку авторизации, или подключения
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void CancelAuthorization_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ComManager comManager = ComManager.Instance;

            // A connect or authorization in progress can be cancelled only once; after
            // ConnectionCanceled is set, this part is false.
            bool isAuthorizing =
                (
                    (
                        comManager.ConnectionState == ConnectionStateType.Connecting
                        || comManager.AuthorizationState == AuthorizationStateType.Authorizing
                    )
                    && !comManager.ConnectionCanceled
                );

            // Waiting for a reconnect after a dropped link can also be cancelled.
            bool isWaiting =
                (
                    comManager.ConnectionState == ConnectionStateType.Disconnected
                    && comManager.AuthorizationState == AuthorizationStateType.Authorized
                );

            e.CanExecute = isAuthorizing || isWaiting;
            e.Handled = true;
        }

        /// <summary>
        /// Обработчик события Executed для запросов отменяющих авторизацию, или подключение
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void CancelAuthorization_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ComManager comManager = ComManager.Instance;

            // The same waiting test picks the action. Waiting stops ComManager's reconnection
            // timer and resets authorization; any other state cancels the connection in progress.
            bool isWaiting
                =
                (
                    comManager.ConnectionState == ConnectionStateType.Disconnected
                    && comManager.AuthorizationState == AuthorizationStateType.Authorized
                );

            if(isWaiting)
            {
                comManager.StopReconnectionTimer();
                comManager.ResetAuthorization();
            }
            else
            {
                ComManager.Instance.CancelConnectionAsync();
            }
            
            e.Handled = true;
        }

        /// <summary>
        /// Обработчик события CanExecute для выхода из программы
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void Exit_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !AppManager.Instance.IsShuttingDown;
            e.Handled = true;
        }

        /// <summary>
        /// Обработчик события Executed для выхода из программы
        /// </summary>
        /// <param name="sender">Объект вызвавший событие</param>
        /// <param name="e">Параметры события</param>
        private void Exit_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The queue is cleared before shutdown starts.
            ComManager.Instance.ClearQueue();
            AppManager.Instance.Shutdown();
            e.Handled = true;
        }

        private void AuthorizationWaitingPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The waiting page binds to this window, for example to TimeBeforeReconnect, so the
            // window becomes its DataContext when the page loads.
            AuthorizationWaitingPage page = ( AuthorizationWaitingPage ) sender;
            page.DataContext = this;
        }

        #endregion Обработчики событий
    }
}
