/*
 * Keeps a document View in step with a collection of EntityContainer items by holding one Block
 * per item, tagged with that item through DataContext. BuildView creates blocks for the whole
 * list, and ClearView empties them. OnCollectionChanged turns each change into insertions,
 * removals or moves of blocks by position. FindItemView locates a block from its DataContext.
 */
using System;
using System.Text;
using System.Linq;
using System.Windows.Documents;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Diagnostics;

using PeltaFen.OnlineConsultant.Data;
using PeltaFen.OnlineConsultant.Properties;

namespace PeltaFen.OnlineConsultant.UI
{
    /// <summary>
    /// Used for history represents.
    /// </summary>
    public class MultiTableDialogViewBuilder : DialogViewBuilder
    {
        /// <summary>
        /// Constructs object.
        /// </summary>
        /// <param name="factory"></param>
        public MultiTableDialogViewBuilder(IDataViewFactory factory) : base(factory) { }

        protected override void ClearView()
        {
            if (this.View == null)
                return;
                        
            // Clears each block's DataContext, since FindItemView compares against it when a comparer is
            // given.
            foreach (Block b in this.View.Blocks)
                b.DataContext = null;

            this.View.Blocks.Clear();
        }

        protected override void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            string methodTXT = string.Format("{0}.OnCollectionChanged({1}, {2})", GetType(), typeof(object), typeof(NotifyCollectionChangedEventArgs));
            Stopwatch mark = null;

            if (this.View != null)
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // The block now at the new index is the anchor; past the last block
                        // ElementAtOrDefault gives null and Insert appends.
                        Block mod = this.View.Blocks.ElementAtOrDefault(e.NewStartingIndex);
                        Insert(mod, e.NewItems.Cast<EntityContainer>());
                    } break;

                case NotifyCollectionChangedAction.Move:
                    {
                        // A forward move skips one more because the moved blocks still sit before
                        // the target. With blocks A,B,C,D,E, moving B from 1 to 3 anchors on E,
                        // giving A,C,D,B,E; moving D from 3 to 1 anchors on B, giving A,D,B,C,E.
                        Block mod = this.View.Blocks.Skip(e.NewStartingIndex < e.OldStartingIndex ? e.NewStartingIndex : e.NewStartingIndex+1).FirstOrDefault();
                        Block[] collection = this.View.Blocks.Skip(e.OldStartingIndex).Take(e.OldItems.Count).ToArray();
                        Move(collection, mod);
                    } break;

                case NotifyCollectionChangedAction.Remove:
                    {
                        // remove elements
                        Remove(this.View.Blocks.Skip(e.OldStartingIndex).Take(e.OldItems.Count).ToArray());
                    } break;

                case NotifyCollectionChangedAction.Replace:
                    {
                        // Skip is deferred, so range re-reads the live Blocks: after Remove it
                        // yields the block that followed the removed ones, or null at the end, and
                        // the new blocks go before it.
                        var range = this.View.Blocks.Skip(e.OldStartingIndex);

                        // remove old elements
                        Block[] removeColl = range.Take(e.OldItems.Count).ToArray();
                        Remove(removeColl);

                        // get node after insert point
                        var afterInseting = range.Take(1).FirstOrDefault();

                        // insert new blocks
                        Insert(afterInseting, e.NewItems.Cast<EntityContainer>());
                    } break;

                case NotifyCollectionChangedAction.Reset:
                    {
                        ClearView();
                        BuildView();
                    } break;
            }

            StringBuilder mediumLog = new StringBuilder(methodTXT);
            if (mark != null)
                mediumLog.AppendFormat("...{0} мсек", mark.ElapsedMilliseconds);
        }

        /// <summary>
        /// Every item is inserted before the same anchor, so a batch keeps its order: items X,Y
        /// with anchor C give X,Y,C. A null anchor appends. Items the factory rejects with
        /// ArgumentException, or whose view is not a Block, are skipped.
        /// </summary>
        private void Insert(Block insertingPos, IEnumerable<EntityContainer> collection)
        {
            foreach (EntityContainer data in collection)
            {
                TextElement te;
                try
                {
                    te = this.ItemViewFactory.CreateView(data);
                }
                catch (ArgumentException)
                {
                    continue; // cannot create view for this data
                }

                if (!(te is Block))
                    continue; // cannot hosting this element

                Block block = (Block)te;
                block.DataContext = data;

                if (insertingPos == null)
                    this.View.Blocks.Add(block);
                else
                    this.View.Blocks.InsertBefore(insertingPos, block);
            }
        }

        private void Remove(Block[] collection)
        {
            foreach (Block block in collection)
                this.View.Blocks.Remove(block);
        }

        /// <summary>
        /// The blocks are removed first, then re-added in array order before newPos, which must not
        /// be one of them; a null newPos appends.
        /// </summary>
        private void Move(Block[] collection, Block newPos)
        {
            Remove(collection);

            foreach (Block block in collection)
                if (newPos == null)
                    this.View.Blocks.Add(block);
                else
                    this.View.Blocks.InsertBefore(newPos , block);
        }
        
        /// <summary>
        /// Without a comparer a block matches only when its DataContext is the same reference as
        /// data. With a comparer, a DataContext that is not an EntityContainer reaches it as null.
        /// The first match wins, or null when none matches.
        /// </summary>
        public override TextElement FindItemView(EntityContainer data, IEqualityComparer<EntityContainer> comparer)
        {
            if (this.View == null)
                throw new InvalidOperationException();

            if (comparer == null)
                return this.View.Blocks.Where(block => block.DataContext == data).FirstOrDefault();

            return (from block in this.View.Blocks
                    select new { block = block, blockData = block.DataContext as EntityContainer } into a
                    where comparer.Equals(a.blockData, data)
                    select a.block).FirstOrDefault();
        }

        /// <summary>
        /// Appends one block per item in Items order without clearing, which is why Reset calls
        /// ClearView first; a factory ArgumentException skips the item.
        /// </summary>
        protected override void BuildView()
        {
            if (this.View == null || this.Items == null)
                return;

            Block block;
            foreach (Object obj in this.Items)
            {
                try
                {
                    block = (Block)this.ItemViewFactory.CreateView((EntityContainer)obj);
                    block.DataContext = obj;
                }
                catch (ArgumentException)
                {
                    continue; // cannot create view for this data
                }

                this.View.Blocks.Add(block);
            }
        }
    }
}
