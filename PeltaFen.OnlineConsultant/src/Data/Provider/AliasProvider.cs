namespace PeltaFen.OnlineConsultant.Data.Provider
{
    /// <summary>
    /// Предоставляет имя для указанного объекта.
    /// </summary>
    public abstract class AliasProvider<TObject>
    {
        /// <summary>
        /// Возникает, когда имя изменено.
        /// </summary>
        public event AliasChangedEventHandler<TObject> AliasChanged;

        /// <summary>
        /// Генерирует событие <see cref="AliasChanged"/>.
        /// </summary>
        /// <param name="obj">Объект, имя которого изменено</param>
        /// <param name="alias">Новое имя объекта</param>
        protected virtual void OnAliasChanged(TObject obj, string alias)
        {
            // The handler list is read twice here, so a handler removed on another thread between
            // the check and the call could leave a null delegate.
            if(AliasChanged != null)
                AliasChanged(this, new AliasChangedEventArgs<TObject>(obj, alias));
        }

        /// <summary>
        /// Получает имя указанного объекта.
        /// </summary>
        /// <param name="obj">Объект</param>
        /// <returns>Имя объекта</returns>
        public abstract string GetAlias(TObject obj);

        /// <summary>
        /// Устанавливает имя указанному объекту.
        /// </summary>
        /// <param name="obj">Объект</param>
        /// <param name="alias">Новое имя объекта</param>
        public abstract void SetAlias(TObject obj, string alias);

        /// <summary>
        /// Определяет, назначено ли имя указанному объекту.
        /// </summary>
        /// <param name="obj">Объект</param>
        /// <returns>true, если для объекта имя назначено; иначе - false.</returns>
        public abstract bool AliasExist(TObject obj);

        /// <summary>
        /// Получает или устававливает имя для указанного объекта.
        /// </summary>
        /// <param name="obj">Объект</param>
        public string this[TObject obj]
        {
            // The indexer only forwards to the abstract methods, so derived classes change its
            // behaviour by overriding GetAlias and SetAlias.
            get { return GetAlias(obj); }
            set { SetAlias(obj, value); }
        }
    }
}
