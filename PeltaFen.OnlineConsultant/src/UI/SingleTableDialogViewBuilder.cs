/*
 * Shows the items as rows of one three-column Table, with one TableRowGroup per item tagged with
 * its item through DataContext. BuildView creates the table and keeps its RowGroups collection in
 * _rowGroups. OnCollectionChanged edits that collection by position, and Reset rebuilds the table.
 * ClearView resets _rowGroups to null, so the incremental cases rely on BuildView having run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.UI
{
    /// <summary>
    /// Used for chats represents.
    /// </summary>
    public class SingleTableDialogViewBuilder : DialogViewBuilder
    {
        /// <summary>
        /// Live row group collection of the table held in the View; null before BuildView and after
        /// ClearView.
        /// </summary>
        private TableRowGroupCollection _rowGroups = null;

        public SingleTableDialogViewBuilder(IDataViewFactory factory) : base(factory)
        {
        }

        protected override void ClearView()
        {
            if (this.View == null)
                return;

            if (_rowGroups == null)
                return;

            // Clears each row group's DataContext before dropping the table, since FindItemView compares
            // against it when a comparer is given.
            foreach (TableRowGroup row in _rowGroups)
                row.DataContext = null;

            this.View.Blocks.Clear();
            _rowGroups = null;
        }

        protected override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (this.View == null)
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // correct insert pos
                        int pos = e.NewStartingIndex < _rowGroups.Count ? e.NewStartingIndex : _rowGroups.Count;
                        // For example, NewStartingIndex 7 with 5 row groups clamps to 5, which
                        // Insert treats as append.
                        Insert(pos, e.NewItems.Cast<EntityContainer>());
                    } break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        // remove only
                        TableRowGroup[] removeColl = _rowGroups.Skip(e.OldStartingIndex).Take(e.OldItems.Count).ToArray();
                        // The rows are copied with ToArray before Remove changes the collection
                        // they were read from.
                        Remove(removeColl);
                    } break;

                case NotifyCollectionChangedAction.Replace:
                    {
                        // remove then insert
                        TableRowGroup[] removeColl = _rowGroups.Skip(e.OldStartingIndex).Take(e.OldItems.Count).ToArray();
                        Remove(removeColl);

                        // correct insert pos
                        int pos = e.OldStartingIndex < _rowGroups.Count ? e.OldStartingIndex : _rowGroups.Count;
                        // After removal the old index points at the row that followed the replaced
                        // ones, so the new rows take their place; replacing rows 2 and 3 of 6
                        // inserts the new rows at 2 and 3.
                        Insert(pos, e.NewItems.Cast<EntityContainer>());
                    } break;

                case NotifyCollectionChangedAction.Reset:
                    {
                        ClearView();
                        BuildView();
                    }break;
            }
        }

        /// <summary>
        /// Edits only _rowGroups; the table itself stays in the View.
        /// </summary>
        private void Remove(IEnumerable<TableRowGroup> collection)
        {
            foreach (TableRowGroup row in collection)
                _rowGroups.Remove(row);
        }

        /// <summary>
        /// A position at or past the end of the table means append; the items keep their order.
        /// </summary>
        private void Insert(int insertingPos, IEnumerable<EntityContainer> collection)
        {
            foreach (EntityContainer data in collection)
            {
                TextElement te;
                try
                {
                    te = this.ItemViewFactory.CreateView(data);
                    te.DataContext = data;
                }
                catch (ArgumentException)
                {
                    continue; // cannot create view for this data
                }

                // Only TableRowGroup views fit the table; other elements, such as a Paragraph, are
                // skipped.
                if (!(te is TableRowGroup))
                    continue; // cannot hosting this element

                TableRowGroup rg = (TableRowGroup)te;
                rg.DataContext = data;

                if (insertingPos >= _rowGroups.Count)
                    _rowGroups.Add(rg);
                else
                    _rowGroups.Insert(insertingPos, rg);
                // Advancing the position puts the next item after the one just inserted: position
                // 2 with items X,Y places X at 2 and Y at 3.
                insertingPos++;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException without a View. Without a comparer a row group matches
        /// only by reference on DataContext; otherwise the comparer gets the DataContext as
        /// EntityContainer, or null. It returns the first match, or null.
        /// </summary>
        public override TextElement FindItemView(EntityContainer data, IEqualityComparer<EntityContainer> comparer)
        {
            if (this.View == null)
                throw new InvalidOperationException();

            if (comparer == null)
                return _rowGroups.Where(row => row.DataContext == data).FirstOrDefault();

            return (from row in _rowGroups
                    select new { row = row, rowData = row.DataContext as EntityContainer } into a
                    where comparer.Equals(a.rowData, data)
                    select a.row).FirstOrDefault();
        }

        protected override void BuildView()
        {
            if (this.View == null || this.Items == null)
                return;

            // Three columns, the first fixed at 4 device-independent units; rows are filled before
            // the table is added as the View's last block.
            Table table = new Table()
            {
                Margin = new Thickness(0, 8, 10, 0),
                CellSpacing = 0
            };
            table.Columns.Add(new TableColumn() { Width = new GridLength(4) });
            table.Columns.Add(new TableColumn());
            table.Columns.Add(new TableColumn());

            _rowGroups = table.RowGroups;
            
            // Each item is cast to EntityContainer; a factory ArgumentException, or a view that is
            // not a TableRowGroup, leaves that item without a row.
            foreach (Object obj in this.Items)
            {
                TextElement te;
                try
                {
                    te = this.ItemViewFactory.CreateView((EntityContainer)obj);
                }
                catch (ArgumentException)
                {
                    continue; // cannot create view for this data
                }


                if (!(te is TableRowGroup))
                    continue; // cannot hosting this element

                TableRowGroup rg = (TableRowGroup)te;
                rg.DataContext = obj;

                _rowGroups.Add(rg);
            }

            this.View.Blocks.Add(table);
        }
    }
}
