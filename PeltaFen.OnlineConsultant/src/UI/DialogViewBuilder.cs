/*
 * Base of the builders that keep a flow document in step with a dialog's messages. Setting Items
 * subscribes to the collection's changes and rebuilds the view; setting View rebuilds it in the
 * new document. Each item becomes a text element made by ItemViewFactory.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Documents;

using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant.UI
{
    public abstract class DialogViewBuilder
    {
        private FlowDocument _View = null;
        private IEnumerable _Items = null;

        protected DialogViewBuilder(IDataViewFactory factory)
        {
            ItemViewFactory = factory;
        }

        public IDataViewFactory ItemViewFactory { get; private set; }

        public IEqualityComparer<EntityContainer> EqualityComparer { get; set; }

        /// <summary>
        /// Документ, в котором строится представление
        /// </summary>
        public FlowDocument View
        {
            get { return _View; }
            set
            {
                ClearView();
                _View = value;
                BuildView();
            }
        }

        /// <summary>
        /// Показываемые элементы (EntityContainer)
        /// </summary>
        public IEnumerable Items
        {
            get { return _Items; }
            set
            {
                var notifying = _Items as INotifyCollectionChanged;
                if (notifying != null)
                {
                    notifying.CollectionChanged -= OnCollectionChanged;
                }

                _Items = value;

                notifying = _Items as INotifyCollectionChanged;
                if (notifying != null)
                {
                    notifying.CollectionChanged += OnCollectionChanged;
                }

                ClearView();
                BuildView();
            }
        }

        protected abstract void ClearView();

        protected abstract void BuildView();

        protected abstract void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e);

        public abstract TextElement FindItemView(EntityContainer data, IEqualityComparer<EntityContainer> comparer);
    }
}
