/*
 * Compares two dictionaries by content: they are equal when both are null, or when they hold the
 * same keys with equal values (by the value type's default equality), whatever the order.
 */
using System.Collections.Generic;

namespace PeltaFen.ErrorReporter
{
    /// <summary>Сравнивает словари по содержимому.</summary>
    /// <typeparam name="TDictionary">Тип словаря.</typeparam>
    /// <typeparam name="TKey">Тип ключей.</typeparam>
    /// <typeparam name="TValue">Тип значений.</typeparam>
    public static class EquatableDictionary<TDictionary, TKey, TValue>
        where TDictionary : IDictionary<TKey, TValue>
    {
        /// <summary>Определяет, содержат ли словари одинаковые пары ключ-значение.</summary>
        /// <param name="x">Первый словарь.</param>
        /// <param name="y">Второй словарь.</param>
        /// <returns>True - словари равны, false - словари не равны.</returns>
        public static bool Equals(TDictionary x, TDictionary y)
        {
            if ((object)x == (object)y)
            {
                return true;
            }
            if (x == null || y == null || x.Count != y.Count)
            {
                return false;
            }

            EqualityComparer<TValue> comparer = EqualityComparer<TValue>.Default;
            foreach (KeyValuePair<TKey, TValue> item in x)
            {
                TValue value;
                if (!y.TryGetValue(item.Key, out value) || !comparer.Equals(item.Value, value))
                {
                    return false;
                }
            }
            return true;
        }
    } //EquatableDictionary
} //namespace
