/*
 * Lets an editor bind to the current item of a string list's default view (or of the view given as
 * the source): Value reads that item and writing it replaces the item in the list, keeping it current. CurrentItemValueChanged tells
 * the page that the list was edited.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace PeltaFen.Controls
{
    public class CollectionViewCurrentItemValueAccessor : INotifyPropertyChanged
    {
        IEnumerable _sourceCollection;
        ICollectionView _view;

        public event PropertyChangedEventHandler PropertyChanged;
        public event RoutedEventHandler CurrentItemValueChanged;

        public IEnumerable SourceCollection
        {
            get { return _sourceCollection; }
            set
            {
                if (_view != null) _view.CurrentChanged -= View_CurrentChanged;

                _sourceCollection = value;
                _view = (value == null) ? null : CollectionViewSource.GetDefaultView(value);

                if (_view != null) _view.CurrentChanged += View_CurrentChanged;
                OnPropertyChanged("Value");
            }
        }

        public string Value
        {
            get { return (_view == null) ? null : _view.CurrentItem as string; }
            set
            {
                var list = _view?.SourceCollection as IList;
                if (list == null || _view.CurrentItem == null || (string)_view.CurrentItem == value) return;

                list[list.IndexOf(_view.CurrentItem)] = value;
                _view.Refresh();
                _view.MoveCurrentTo(value);

                if (CurrentItemValueChanged != null) CurrentItemValueChanged(this, new RoutedEventArgs());
            }
        }

        void View_CurrentChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("Value");
        }

        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
