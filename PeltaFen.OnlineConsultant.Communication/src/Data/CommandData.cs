using System;
using System.Runtime.Serialization;

namespace PeltaFen.OnlineConsultant.Communication.Data
{
    /// <summary>
    /// Команда (принимаемая или исходящая).
    /// </summary>
    [DataContract]
    public class CommandData : EntityData
    {
        /// <summary>
        /// Создает новый объект класса <see cref="CommandData"/>.
        /// </summary>
        public CommandData()
        {
        }

        /// <summary>
        /// Создает новый объект класса <see cref="CommandData"/>.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        public CommandData(string id)
            : base(id, DateTime.Now)
        {
        }

        /// <summary>
        /// Создает новый объект класса <see cref="CommandData"/>.
        /// </summary>
        /// <param name="id">Идентификатор данных.</param>
        /// <param name="created">Дата создания данных.</param>
        public CommandData(string id, DateTime created)
            : base(id, created)
        {
        }
    }
}
