namespace PeltaFen.OnlineConsultant.UI.Windows
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using PeltaFen.OnlineConsultant.Events;

    /// <summary>
    /// Interaction logic for NotificationsViewerWindow.xaml
    /// </summary>
    /// <summary xml:lang="ru">
    /// Окно для показа извещений
    /// </summary>
    public partial class NotificationsViewerWindow : Window
    {
        /// <summary>
        /// Item in window stack
        /// </summary>
        private struct ListItem
        {
            /// <summary>
            /// Окно извещения
            /// </summary>
            public NotificationWindow Window;

            /// <summary>
            /// Содержимое окна
            /// </summary>
            public UIElement Content;

            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="window">Окно извещения</param>
            public ListItem(NotificationWindow window)
            {
                this.Window = window;
                this.Content = GetContent(window);
            }

            /// <summary>
            /// Пустой экземпляр
            /// </summary>
            public static ListItem Empty { get { return new ListItem(); } }

            /// <summary>
            /// Присоединить к месту в панели
            /// </summary>
            /// <param name="collection">Коллекция элементов</param>
            /// <param name="index">Индекс вставки</param>
            public void AttachTo(UIElementCollection collection, int index)
            {
                // Content is null for an item made with the parameterless constructor, or when the
                // window held no UIElement at construction; it is looked up again from the window
                // here.
                if (this.Content == null)
                    this.Content = GetContent(this.Window);

                // The window must give up its content before the panel takes it, because a WPF
                // element can have only one logical parent and Insert would fail while the window
                // still owns it.
                this.Window.Content = null;
                collection.Insert(index, this.Content);
            }

            /// <summary>
            /// Присоединить к месту в панели
            /// </summary>
            /// <param name="collection">Коллекция элементов</param>
            public void AttachTo(UIElementCollection collection)
            {
                if (this.Content == null)
                    this.Content = GetContent(this.Window);

                // Same ordering as the indexed overload: release the content from the window
                // first, then add it to the panel.
                this.Window.Content = null;
                collection.Add(this.Content);
            }

            /// <summary>
            /// Отсоединить от панели
            /// </summary>
            /// <param name="collection">Коллекция элементов</param>
            /// <param name="index">Индекс удаления</param>
            public void DettachFrom(UIElementCollection collection, int index)
            {
                // Reverse order of attaching: the panel must let go of the content before the
                // window can take it back as its Content.
                collection.RemoveAt(index);
                this.Window.Content = this.Content;
            }

            /// <summary>
            /// Отсоединить от панели
            /// </summary>
            /// <param name="collection">Коллекция элементов</param>
            public void DettachFrom(UIElementCollection collection)
            {
                // Any failure during removal or when handing the content back is swallowed, so
                // removing an item that was never attached does not throw.
                try
                {
                    collection.Remove(this.Content);
                    this.Window.Content = this.Content;
                }
                catch
                {
                    // no op
                }
            }

            /// <summary>
            /// Найти контент и перехватить его DataContext
            /// </summary>
            /// <param name="window">Окно извещения</param>
            /// <returns>Содержимое окна</returns>
            private static UIElement GetContent(Window window)
            {
                var content = window.Content as UIElement;
                if (content == null)
                {
                    string message = string.Format(
                            "{0}.GetContent(Window). Содержимое окна НЕ НАСЛЕДУЕТСЯ от класса {1}! Тип содержимого = {2}",
                            typeof(ListItem),
                            typeof(UIElement),
                            window.Content != null ? window.Content.GetType() : null
                            );
                }

                // The content is moved out of its window, so it would lose the DataContext it
                // inherited there; it is copied onto the element to keep its bindings working
                // inside the panel.
                var element = content as FrameworkElement;
                if (element != null)
                {
                    element.DataContext = window.DataContext;
                }

                // May return null when the window content is not a UIElement; the message built
                // above is not used.
                return content;
            }
        }

        private EventHandler<NotificationViewerEventArgs> _WindowAdded;        
        private EventHandler<NotificationViewerEventArgs> _WindowRemoved;

        /// <summary>
        /// ctor
        /// </summary>
        public NotificationsViewerWindow()
        {
            this.InitializeComponent();
        }

        #region props

        /// <summary>
        /// Собственно элементы окна, отображающие уведомления
        /// </summary>
        private UIElementCollection _UIElements = null;

        /// <summary>
        /// Kept in the same order as the panel children: every add or insert touches both at the
        /// same index, and indexes in one are used for the other.
        /// </summary>
        private List<ListItem> _Windows = new List<ListItem>();

        /// <summary>
        /// Окна, отображённые в данный момент
        /// </summary>
        public ReadOnlyCollection<NotificationWindow> Windows
        {
            get
            {
                IEnumerable<NotificationWindow> collection = _Windows.Select(item => item.Window);
                // A fresh copy on each read, so callers can enumerate it while windows are added
                // or removed.
                return new ReadOnlyCollection<NotificationWindow>(collection.ToList());
            }
        }

        /// <summary>
        /// Сторона экрана, на которой отображается окно
        /// </summary>
        private Dock _Dock = Dock.Left;
        /// <summary>
        /// Get/set сторона экрана, на которой отображается окно
        /// </summary>
        public Dock Dock
        {
            get
            {
                return _Dock;
            }
            set
            {
                // Only the screen edges Left and Right are accepted; Top, Bottom and others are
                // ignored and leave the position unchanged.
                switch (value)
                {
                    case Dock.Left:
                    case Dock.Right:
                        _Dock = value;
                        LocateWindow();
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion props

        /// <summary>
        /// Добавить окно в конец ленты
        /// </summary>
        /// <param name="window">Окно</param>
        public void AddWindowLast(NotificationWindow window)
        {
            if (window == null) throw new ArgumentNullException();

            string message = string.Format("{0}.AddWindowLast(NotificationWindow). Показать окно извещения для диалога '{1}'",
                this, window.Dialog != null ? window.Dialog.Id : null);

            var item = new ListItem(window);
            item.AttachTo(this._UIElements);
            this._Windows.Add(item);
            this.SubscribeOnEvents(window);
            this.OnWindowAdded(window);
        }

        /// <summary>
        /// Добавить окно в начало ленты
        /// </summary>
        /// <param name="window">Окно</param>
        public void AddWindowFirst(NotificationWindow window)
        {
            if (window == null) throw new ArgumentNullException();

            string message = string.Format("{0}.AddWindowFirst(NotificationWindow). Показать окно извещения для диалога '{1}'",
                this, window.Dialog != null ? window.Dialog.Id : null);

            var item = new ListItem(window);
            item.AttachTo(this._UIElements, 0);
            this._Windows.Insert(0, item);
            this.SubscribeOnEvents(window);
            this.OnWindowAdded(window);
        }

        /// <summary>
        /// Добавить окно в любое удобное место в стеке извещений
        /// </summary>
        /// <param name="window">Окно</param>
        public void AddWindowBeforeActive(NotificationWindow window)
        {
            if (window == null) throw new ArgumentNullException();

            string message = string.Format("{0}.AddWindowBeforeActive(NotificationWindow). Показать окно извещения для диалога '{1}'",
                this, window.Dialog != null ? window.Dialog.Id : null);

            // The new window goes in front of the first window in Action mode, for example with
            // modes [Info, Action, Action] it lands at index 1.
            var actionItems = _Windows.Where(item => item.Window.Mode == NotificationWindowMode.Action);
            try
            {
                // First throws when no window is in Action mode, and the catch below then appends
                // the window at the end.
                var windowWithFlash = actionItems.First();
                int index = _Windows.IndexOf(windowWithFlash);
                var item = new ListItem(window);
                item.AttachTo(this._UIElements, index);
                _Windows.Insert(index, item);
            }
            catch
            {
                var item = new ListItem(window);
                item.AttachTo(this._UIElements);
                this._Windows.Add(item);
            }

            this.SubscribeOnEvents(window);
            this.OnWindowAdded(window);
        }

        /// <summary>
        /// Убрать окно
        /// </summary>
        /// <param name="window">Окно к удалению</param>
        /// <returns>true, если окно было удалено</returns>
        public bool RemoveWindow(NotificationWindow window)
        {
            // Find returns a default ListItem when nothing matches; Remove of that default then
            // returns false because it equals no stored item, so nothing else happens.
            ListItem item = _Windows.Find(obj => obj.Window == window);
            var result = _Windows.Remove(item);
            if (result)
            {
                item.DettachFrom(this._UIElements);
                this.UnsubscribeFromEvents(window);
                notificationsStackPanel.InvalidateMeasure();
                this.OnWindowRemoved(window);
            }

            return result;
        }

        /// <summary>
        /// Убрать окно, которое в настоящий момент показывается по указанному индексу
        /// </summary>
        /// <param name="index">Индекс окна</param>
        public void RemoveWindowAt(int index)
        {
            // A default item stays if the index is out of range; RemoveAt below still throws
            // ArgumentOutOfRangeException in that case.
            ListItem item = new ListItem();
            try
            {
                item = _Windows[index];
            }
            catch
            {
                // no-op
            }
            _Windows.RemoveAt(index);
            item.DettachFrom(this._UIElements);
            // Guards the default item, whose Window is null.
            if (item.Window != null)
            {
                this.UnsubscribeFromEvents(item.Window);
            }
            notificationsStackPanel.InvalidateMeasure();
            this.OnWindowRemoved(item.Window);
        }

        /// <summary>
        /// Вставить окно в строго ему предназначенное место
        /// </summary>
        /// <param name="index">Позиция вставки окна</param>
        /// <param name="window">Окно для вставки</param>
        public void InsertWindow(int index, NotificationWindow window)
        {
            if (window == null) throw new ArgumentNullException();

            string message = string.Format("{0}.InsertWindow(int, NotificationWindow). Показать окно извещения для диалога '{1}'",
                this, window.Dialog != null ? window.Dialog.Id : null);

            var item = new ListItem(window);
            // The list is updated before the panel here, unlike the Add methods; index must be
            // valid for both, from 0 to Count.
            _Windows.Insert(index, item);
            item.AttachTo(this._UIElements, index);
            this.SubscribeOnEvents(window);
            this.OnWindowAdded(window);
        }

        /// <summary>
        /// Передать фокус особо требовательному окну, предварительно выбрав его
        /// </summary>
        /// <param name="window">Окно извещения</param>
        /// <returns>true, если фокус был передан</returns>
        public bool Focus(NotificationWindow window)
        {
            // напоследок передаём фокус окну, сообщение которого активировали
            // мороки из-за того, что стек содержит не окна, а пользовательские интерфейсы
            ListItem item = _Windows.Find(obj => obj.Window == window);
            // Content is null when the window is not in the stack, since Find returns a default
            // item.
            if (item.Content != null)
            {
                return item.Content.Focus();
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Переместить визуальную область окна извещений к определённому окну извещения
        /// </summary>
        /// <param name="window">Окно извещения</param>
        public void MakeVisible(NotificationWindow window)
        {
            if (window == null) throw new ArgumentNullException();
            var windows = _Windows.Where(item => item.Window == window);
            try
            {
                var item = windows.First();
                // The visible rectangle spans the whole panel from its top-left corner, so the
                // panel scrolls until the item is fully in view when it fits.
                this.notificationsStackPanel.MakeVisible(item.Content, new Rect(new Point(), new Point(this.notificationsStackPanel.Width, this.notificationsStackPanel.Height)));
            }
            catch (Exception error)
            {
                // The error is only traced, so a window that is not in the stack does not throw to
                // the caller.
                EventTracer.TraceData(TraceEventType.Error, 0, error);
            }
        }

        private void SubscribeOnEvents(NotificationWindow window)
        {
            // Closing a notification window on its own removes it from the stack through
            // window_Closed.
            window.Closed += this.window_Closed;
        }

        private void UnsubscribeFromEvents(NotificationWindow window)
        {
            window.Closed -= this.window_Closed;
        }

        private void window_Closed(object sender, EventArgs e)
        {
            // RemoveWindow also unsubscribes this handler, so it runs at most once per added
            // window.
            this.RemoveWindow((NotificationWindow)sender);
        }

        /// <summary>
        /// Окно было добавлено
        /// </summary>
        public event EventHandler<NotificationViewerEventArgs> WindowAdded
        {
            add { _WindowAdded += value; }
            remove { _WindowAdded -= value; }
        }

        /// <summary>
        /// Окно было добавлено
        /// </summary>
        /// <param name="window">Окно</param>
        protected void OnWindowAdded(NotificationWindow window)
        {
            // The strip is transparent, so it is shown with its first popup and stays.
            if (!this.IsVisible)
            {
                this.Show();
            }
            // The popup's buttons asked for their commands before its bindings were above them.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();

            if (_WindowAdded != null)
            {
                _WindowAdded(this, new NotificationViewerEventArgs(window));
            }
        }


        /// <summary>
        /// Окно было удалено
        /// </summary>
        public event EventHandler<NotificationViewerEventArgs> WindowRemoved
        {
            add { _WindowRemoved += value; }
            remove { _WindowRemoved -= value; }
        }

        /// <summary>
        /// Окно было удалено
        /// </summary>
        /// <param name="window">Окно</param>
        protected void OnWindowRemoved(NotificationWindow window)
        {
            if (_WindowRemoved != null)
            {
                _WindowRemoved(this, new NotificationViewerEventArgs(window));
            }
        }

        #region sys

        /// <summary>
        /// Locate window on screen for notification popups appearance
        /// </summary>
        private void LocateWindow() 
        {
            // WorkArea excludes the taskbar, so the strip fills the usable screen height.
            Rect workArea = SystemParameters.WorkArea;

            // стартовая позиция — верх рабочей области
            this.Top = workArea.Top;
            
            // по умолчанию стартуем с этой ширины
            double width = 0;

            // если есть ширина окна извещения, то используем её
            object resource = System.Windows.Application.Current.TryFindResource(@"NotificationWindowWidthKey");
            if (resource != null)
            {
                // The resource must be a double; a resource of another type throws an
                // InvalidCastException here.
                width = (double) resource;
            }

            // если есть отступы окна извещения, то прибавим их к общей ширине
            resource = System.Windows.Application.Current.TryFindResource(@"NotificationWindowMarginKey");
            if (resource != null)
            {
                Thickness margin = (Thickness)resource;
                // Example: width 300 with margins 10 left and 10 right gives 320.
                width += margin.Left + margin.Right;
            }

            switch (Dock)
            {
                case Dock.Left:
                    
                    this.Left = workArea.Left;

                    break;
                case Dock.Right:
                    
                    // Aligns the right edge of the strip with the right edge of the work area,
                    // e.g. 1920 - 320 = 1600.
                    this.Left = workArea.Right - width;

                    break;
                default:
                    
                    break;
            }

            this.Height = workArea.Height;
        }

        /// <summary>
        /// Перед закрытием окна
        /// </summary>
        /// <param name="e">Аргументы отмены закрытия окна</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Each content goes back to its own window and handlers are detached before this
            // window closes.
            this.CloseOwnedWindows();
            base.OnClosing(e); ;
        }

        /// <summary>
        /// Убрать все показываемые окна
        /// </summary>
        private void CloseOwnedWindows()
        {
            // A copy is iterated because RemoveWindow changes _Windows.
            ListItem[] windows = _Windows.ToArray();
            foreach (var item in windows)
            {
                this.RemoveWindow(item.Window);
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            string message = string.Format("{0}: изменение значения свойства IsVisibile на '{1}'", this, e.NewValue);
        }

        protected override void OnInitialized(EventArgs e)
        {
            // инициализация
            _UIElements = notificationsStackPanel.Children;

            // In the designer Application.Current may not hold the app resources, so positioning
            // is skipped there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Runs after the children collection is taken, so the panel is ready before the
                // first notification is added.
                LocateWindow();
            }

            base.OnInitialized(e);
        }
        #endregion
    }
}
