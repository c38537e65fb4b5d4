/*
 * Keeps items whose ToString text starts with Value, by default with case taken into account.
 * Every match is also checked against the base class's own FilterCollection. The second
 * constructor passes a combine predicate to the base class.
 */
using System;
using System.Windows;

namespace PeltaFen.OnlineConsultant.Filters
{
    #region [ StringStartWithFilter ]

    internal class StringStartWithFilter : CollectionViewFilter
    {
        public StringStartWithFilter(string value)
        {
            this.CaseSensitive = true;
            this.Value = value;
        }

        public StringStartWithFilter(string value, Predicate<object> combine)
            : base(combine)
        {
            this.CaseSensitive = true;
            this.Value = value;
        }

        protected override bool FilterCollection(object item)
        {
            bool result = false;

            // A null item or a null Value rejects the item outright.
            if (item != null && this.Value != null)
            {
                string source = item.ToString();
                string search = this.Value;

                if (!this.CaseSensitive)
                {
                    // Both sides are lowered with the current culture, so "Anna" and "an" become
                    // "anna" and "an", and the item matches.
                    source = source.ToLower();
                    search = search.ToLower();
                }

                result = source.StartsWith(search);
            }

            // Because && short-circuits, the base check runs only for items that matched the
            // prefix.
            return result
                && base.FilterCollection(item);
        }
        
        public bool CaseSensitive
        {
            get { return _CaseSensitive; }
            set { _CaseSensitive = value; }
        }

        private bool _CaseSensitive;


        public string Value
        {
            get { return _Value; }
            // The value can be set only from constructors or subclasses, while CaseSensitive can
            // still change after construction.
            protected set { _Value = value; }
        }

        private string _Value;
    }

    #endregion

}
