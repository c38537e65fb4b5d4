/*
 * Builds AsyncDataProvider instances that share the one TaskManager assigned to the factory, and
 * disposes that manager along with the factory.
 */
using PelsaVo.Shared;
using System.Data.SqlServerCe;

namespace PeltaFen.OnlineConsultant.Db {
    class AsyncDataProviderFactory : DataProviderFactory {
        public TaskManager AsyncTaskManager { get; set; }

        public override DataProvider NewProvider() {
            // A provider cannot run without a task manager, so calling this before assignment
            // fails at once.
            if (AsyncTaskManager == null) throw new System.InvalidOperationException();
            return new AsyncDataProvider(AsyncTaskManager);
        }

        protected override void Dispose(bool disposing) {
            if (AsyncTaskManager != null) AsyncTaskManager.Dispose();
            // The manager is disposed on either path; only the reference is cleared, and only when
            // disposing is true.
            if (disposing) AsyncTaskManager = null;

        }
    }
}
