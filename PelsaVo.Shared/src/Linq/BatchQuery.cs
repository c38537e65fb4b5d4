/*
 * Reads a query in consecutive batches of BatchSize items: each GetNextBatch skips what earlier
 * calls returned and takes the next batch, and returns how many items it holds, 0 at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVo.Shared.Linq
{
    /// <summary>
    /// Запрос, читающий данные порциями.
    /// </summary>
    /// <typeparam name="T">Тип элементов запроса.</typeparam>
    public class BatchQuery<T>
    {
        /// <summary>
        /// Исходный запрос.
        /// </summary>
        private readonly IQueryable<T> _query;

        /// <summary>
        /// Кол-во уже прочитанных элементов.
        /// </summary>
        private int _position;

        /// <summary>
        /// Создает новый экземпляр <see cref="BatchQuery{T}"/>.
        /// </summary>
        /// <param name="query">Исходный запрос.</param>
        public BatchQuery(IQueryable<T> query)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            _query = query;
            BatchSize = 100;
        }

        /// <summary>
        /// Размер порции.
        /// </summary>
        public int BatchSize { get; set; }

        /// <summary>
        /// Читает следующую порцию.
        /// </summary>
        /// <param name="batch">Прочитанная порция.</param>
        /// <returns>Кол-во элементов в порции; 0, когда данных больше нет.</returns>
        public int GetNextBatch(out IEnumerable<T> batch)
        {
            var items = _query.Skip(_position).Take(BatchSize).ToArray();
            _position += items.Length;
            batch = items;
            return items.Length;
        }
    }
}
