namespace PeltaFen.OnlineConsultant.Db.Model
{
    /// <summary> 
    /// Параметр приложения
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Наименование параметра
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Значение параметра
        /// </summary>
        public string Value { get; set; }
    }
}
