/*
 * The database is made from the shipped scripts and carries version 1.3.2; a database of another
 * version is deleted and made anew (AppManager.CheckDatabase's steps on SqlCeDbHelper).
 */
using System;
using PeltaFen.OnlineConsultant.Db;
using PeltaFen.OnlineConsultant.Db.Model;
using Xunit;

namespace Database.Tests
{
    /// <summary>
    /// Each test gets a new temporary DataDirectory from DatabaseTest, so there is no database file
    /// until CreateDatabase runs.
    /// </summary>
    public class CreationTests : DatabaseTest
    {
        [DbFact]
        public void ScriptsMakeTheDatabaseOfVersion132()
        {
            var helper = new SqlCeDbHelper();
            using (var context = new DatabaseContext())
                Assert.False(helper.ExistsDb(context));

            CreateDatabase();

            using (var context = new DatabaseContext())
            {
                Assert.True(helper.ExistsDb(context));
                // The version comes from what the scripts write; the row in Parameters named
                // Db.Version is where GetDbVersion reads it, as the 1.3.1 read below shows.
                Assert.Equal(new Version(1, 3, 2), helper.GetDbVersion(context));
            }
        }

        [DbFact]
        public void OlderDatabaseIsDeletedAndMadeAnew()
        {
            CreateDatabase();
            // A contact stored in the old database; the empty Contacts at the end shows that none
            // of its data outlives the delete.
            new DataProvider().InsertContact(new PeltaFen.OnlineConsultant.Data.ContactData("op@consultant.example"));
            using (var context = new DatabaseContext())
                context.Database.ExecuteSqlCommand("UPDATE [Parameters] SET [Value] = '1.3.1' WHERE [Name] = 'Db.Version'");

            var helper = new SqlCeDbHelper();
            using (var context = new DatabaseContext())
            {
                Assert.Equal(new Version(1, 3, 1), helper.GetDbVersion(context));
                // The context's connection is closed before its file is deleted.
                context.Database.Connection.Close();
                helper.DeleteDb(context);
                Assert.False(helper.ExistsDb(context));
            }
            CreateDatabase();

            using (var context = new DatabaseContext())
            {
                Assert.Equal(new Version(1, 3, 2), helper.GetDbVersion(context));
                Assert.Empty(context.Contacts);
            }
        }
    }
}
