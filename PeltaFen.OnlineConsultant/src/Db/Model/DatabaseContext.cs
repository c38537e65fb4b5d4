/*
 * Entity Framework context exposing six entity sets over a database whose mapping comes from an
 * existing model rather than from these classes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace PeltaFen.OnlineConsultant.Db.Model {
    // Names its EF settings, so EF needn't look for them among every type of the program.
    [DbConfigurationType(typeof(DatabaseConfiguration))]
    internal class DatabaseContext : DbContext {
        public DatabaseContext(string connectionString) : base(connectionString) { }
        /// <summary>
        /// Uses the connection string stored under the name DatabaseContext in the application
        /// configuration.
        /// </summary>
        public DatabaseContext() : base("name=DatabaseContext") { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder) {
            // EF calls this only when it would build the model from the classes by Code First,
            // which this throw forbids; the connection string must carry the model's metadata
            // instead.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Contact> Contacts { get; set; }
        public virtual DbSet<DialogData> DialogItems { get; set; }
        public virtual DbSet<Dialog> Dialogs { get; set; }
        public virtual DbSet<Group> Groups { get; set; }
        public virtual DbSet<Parameter> Parameters { get; set; }
        public virtual DbSet<Site> Sites { get; set; }
    }
}
