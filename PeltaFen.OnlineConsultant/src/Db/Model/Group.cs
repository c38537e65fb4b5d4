namespace PeltaFen.OnlineConsultant.Db.Model
{
    /// <summary>
    /// Группа контактов
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Наименование группы
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Идентификатор владельца
        /// </summary>
        public string ContactId { get; set; }

        /// <summary>
        /// Уникальный идентификатор группы
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Владелец группы
        /// </summary>
        public virtual Contact Contact { get; set; }
    }
}
