namespace PeltaFen.OnlineConsultant.Db.Model
{
    /// <summary>
    /// Сообщение
    /// </summary>
    public class Message : DialogData
    {
        /// <summary>
        /// Тема
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Текст
        /// </summary>
        public string Text { get; set; }
    }
}
