/*
 * Abstract base for connecting to a user's account area, running a small state machine around the
 * subclass-supplied DoOpen and DoClose. Credentials may only be changed while the cabinet is in
 * the Created or Error state, so it must be configured before opening and can be reconfigured only
 * after a failure. Open and Close catch any exception from the subclass, store it in Error and
 * move State to Error. They never set Opening, Open, Closing or Close themselves; subclasses set
 * those through the protected State setter, and every State assignment raises StateChanged.
 */
using System;

namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    /// Представляет персональный кабинет
    /// </summary>
    public abstract class PersonalCabinet
    {
        #region Fields
        private string _UserName;
        private string _Password;
        /// <summary>
        /// Defaults to Created, the first enum value, which is a state that permits setting
        /// credentials.
        /// </summary>
        private StateType _State;
        #endregion

        #region Abstract Members

        /// <summary>
        /// Выполняет подключение к кабинету
        /// </summary>
        protected abstract void DoOpen();

        /// <summary>
        /// Выполняет отключение от кабинета
        /// </summary>
        protected abstract void DoClose();
        #endregion

        /// <summary>
        /// Получает или устанавливает имя пользователя, под которым необходимо подключиться
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set
            {
                // Example: a new cabinet is Created, so assigning UserName works. Once a subclass
                // has set State to Open, the same assignment throws InvalidOperationException.
                ValidateState();
                _UserName = value; 
            }
        }

        /// <summary>
        /// Получает или устанавливает пароль пользователя, под которым необходимо подключиться
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set
            {
                ValidateState();
                _Password = value; 
            }
        }

        /// <summary>
        /// Получает произашедшую ошибку
        /// </summary>
        public Exception Error { get; protected set; }

        /// <summary>
        /// Получает состояние кабинета
        /// </summary>
        public StateType State 
        {
            get
            { 
                return _State; 
            }
            protected set
            {
                // The field is updated before the event fires, so handlers that read State see the
                // new value. The event fires even when the value has not changed.
                _State = value;
                OnStateChanged(value);
            }
        }

        /// <summary>
        /// Проверяет является ли текущее состояние кабинета приемлимым для доступа к данным
        /// </summary>
        protected void ValidateState()
        {
            if (!CanOpen)
                throw new InvalidOperationException();
        }

        private bool CanOpen
        {
            get { return State == StateType.Created || State == StateType.Error; }
        }

        #region Methods

        /// <summary>
        /// Выполняет подключение кабинета
        /// </summary>
        /// <remarks>
        /// Если подключение завершилось ошибкой, то State устанавливается в Error
        /// </remarks>
        public void Open()
        {
            // Error is cleared on each attempt, so a successful Open leaves no stale exception;
            // Close does not clear it.
            Error = null;

            try
            {
               DoOpen();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; callers learn of a failure from State, Error or
                // StateChanged.
                Error = ex;
                State = StateType.Error;
            }
        }

        /// <summary>
        /// Вызывается при изменении состояния кабинета
        /// </summary>
        protected virtual void OnStateChanged(StateType state)
        {
            // Handlers receive EventArgs.Empty and must read State from the sender.
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Происходит при изменении состояния кабинета
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Выполняет отключение кабинета
        /// </summary>
        /// <remarks>
        /// Если отключение завершилось ошибкой, то State устанавливается в Error
        /// </remarks>
        public void Close()
        {
            try
            {
                DoClose();
            }
            catch (Exception ex)
            {
                Error = ex;
                State = StateType.Error;
            }
        }
        #endregion

        /// <summary>
        /// Состояние кабинета
        /// </summary>
        public enum StateType
        {
            /// <summary>
            /// Создан объект
            /// </summary>
            Created,

            /// <summary>
            /// Открытие кабинета
            /// </summary>
            Opening,

            /// <summary>
            /// Кабинет открыт
            /// </summary>
            Open,

            /// <summary>
            /// Закрытие кабинета
            /// </summary>
            Closing,

            /// <summary>
            /// Кабинет закрыт
            /// </summary>
            Close,

            /// <summary>
            /// Произошла ошибка
            /// </summary>
            Error,
        }
    }
}
