namespace PeltaFen.OnlineConsultant.Db.Model
{
    /// <summary>
    /// Диалог переадресации
    /// </summary>
    public class RedirectDialog : DialogData
    {
        /// <summary>
        /// Комментарий
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Результат
        /// </summary>
        public int Result { get; set; }

        #region Navigation Properties

        /// <summary>
        /// Идентификатор гонцов к которым осуществлена переадресация
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Гонец к которому осуществлена переадресация
        /// </summary>
        public virtual Contact Client { get; set; }

        #endregion
    }
}
