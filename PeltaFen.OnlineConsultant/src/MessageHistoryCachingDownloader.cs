/*
 * Copies each message of every downloaded part into a blocking collection, so a consumer can take
 * messages while later parts are still being requested, and closes the collection when the
 * download ends.
 */
namespace PeltaFen.OnlineConsultant
{
    using System.Collections.Concurrent;

    using PeltaFen.OnlineConsultant.Communication.Data;

    using PeltaFen.OnlineConsultant.Events;

    internal class MessageHistoryCachingDownloader :
        MessageHistoryDownloader
    {
        public MessageHistoryCachingDownloader()
        {
            this.Cache = new BlockingCollection<EntityData>();
        }

        public BlockingCollection<EntityData> Cache { get; private set; }

        protected override void OnStarted()
        {
            Cache.Dispose();
            Cache = new BlockingCollection<EntityData>();

            base.OnStarted();
        }

        protected override void OnNextPart(EntitiesCollectionEventArgs arg)
        {
            foreach (EntityData item in arg.Collection)
            {
                Cache.Add(item);
            }

            base.OnNextPart(arg);
        }

        protected override void OnCompleted()
        {
            // CompleteAdding lets a consumer waiting on the collection finish its loop instead of
            // blocking forever.
            Cache.CompleteAdding();
            base.OnCompleted();
        }
    }
}
