using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    /// Observable collection that also keeps a dictionary from key to item for fast lookup; items
    /// whose key fails CheckKey, and null items, are kept in the list but not mapped.
    /// </summary>
    public abstract class ObservableCollectionWithMappingOfItems<TKey, TValue>:ObservableCollection<TValue>
    {
        const string CountString = "Count";
        const string IndexerName = "Item[]";
        private KeyValuePair<TKey, TValue> _cache;
        
        /// <summary>
        /// Возвращает уникальный ключ объекта, который задействован в отображении ключа на объект
        /// </summary>
        /// <param name="item">Объект, для которого необходимо получить ключ</param>
        /// <returns>Уникальный ключ объекта</returns>
        protected abstract TKey GetKey(TValue item);

        /// <summary>
        /// Проверяет ключевое значение
        /// </summary>
        protected abstract bool CheckKey(TKey key);

        private Dictionary<TKey, TValue> _itemsMap = new Dictionary<TKey, TValue>();

        public ObservableCollectionWithMappingOfItems()
		{
		}

		public ObservableCollectionWithMappingOfItems(IEnumerable<TValue> collection) : base(collection)
        {
            //При первоначальной загрузке коллекции вызывается метод TryMapItem( почему то не сработал вызов непосредственно InsertItem при загрузке истории)
            foreach (var item in collection)
            {
                // The base constructor copies items without calling InsertItem, so the map is
                // filled here.
                TryMapItem(item);
            }
		}

        public void AddRange(IEnumerable<TValue> collection)
        {
            InsertRange(Count, collection);
        }

        public void InsertRange(int index, IEnumerable<TValue> collection)
        {
            if (index < 0 || index > Count)
                throw new ArgumentOutOfRangeException();

            if (collection == null)
                throw new ArgumentNullException();

            InsertRangeItems(index, collection);
        }

        protected virtual void InsertRangeItems(int index, IEnumerable<TValue> collection)
        {
            // Throws if a CollectionChanged handler tries to modify the collection during
            // notification.
            CheckReentrancy();

            int startIndex = index;
            IList<TValue> items = Items;

            int count = 0;
            foreach (var item in collection)
            {
                // A duplicate key replaces the earlier mapping; both items stay in the list.
                TryMapItem(item);
                items.Insert(index++, item);
                count++;
            }

            OnPropertyChanged(new PropertyChangedEventArgs(CountString));
            OnPropertyChanged(new PropertyChangedEventArgs(IndexerName));

            // One Add notification is raised per item, in order, after all items are inserted; an
            // empty range raises only the property notifications.
            int collectionChangedIndex = startIndex;
            while (count > 0)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                    NotifyCollectionChangedAction.Add,
                    items[collectionChangedIndex],
                    collectionChangedIndex));

                collectionChangedIndex++;
                count--;
            }
        }

        protected override void InsertItem(int index, TValue item)
        {
            TryMapItem(item);
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Создает отображение ключа на объект, если возможно это сделать
        /// </summary>
        /// <param name="item">Объект, для которого необходимо создать отображение</param>
        private void TryMapItem(TValue item)
        {
            TKey key = GetKey(item);
            if (CanMapItem(key, item))
            {
                // The last item inserted with a given key wins, so the indexer's cached lookup goes.
                ClearCache();
                if (_itemsMap.ContainsKey(key))
                    _itemsMap[key] = item;
                else
                    _itemsMap.Add(key, item);
            }
        }
        /// <summary>
        /// Проверяет возможно ли создать отображение ключа на объект
        /// </summary>
        /// <param name="key">dialog's key</param>
        /// <param name="item">dialog</param>
        /// <returns>Значение, показывающее можно ли создать отображение</returns>
        private bool CanMapItem(TKey key, TValue item)
        {
            return item != null && CheckKey(key);
        }


       protected override void RemoveItem(int index)
        {
            UnmapItemAt(index);
            base.RemoveItem(index);
        }

        private void UnmapItemAt(int index)
        {
            var item = this[index];
            var key = GetKey(item);
            if (CanMapItem(key, item))
            {
                // Removes the key even if another item in the list shares it.
                _itemsMap.Remove(key);
                ClearCache();
            }
        }


        private void ClearCache()
        {
            _cache = new KeyValuePair<TKey, TValue>();
        }

        protected override void SetItem(int index, TValue item)
        {
            UnmapItemAt(index);
            TryMapItem(item);
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            // Cleared first so the map never holds items the list no longer has.
            _itemsMap.Clear();
            ClearCache();
            base.ClearItems();
        }

        private void AddToCache(TKey key, TValue value)
        {
            _cache = new KeyValuePair<TKey, TValue>(key, value);
        }

        /// <summary>
        /// The item mapped to the key; KeyNotFoundException when there is none. The last item
        /// found is cached.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                if (_cache.Key != null && _cache.Key.Equals(key))
                {
                    return _cache.Value;
                }
                var value = _itemsMap[key];
                AddToCache(key, value);
                return value;
            }
        }

        public bool ContainsKey(TKey key)
        {
            return _itemsMap.ContainsKey(key);
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                return _itemsMap.Keys;
            }
        }

    }
}
