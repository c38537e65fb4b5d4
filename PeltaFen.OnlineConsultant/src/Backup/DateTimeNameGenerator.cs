/*
 * Names a backup by its date and time to the millisecond, e.g. 20240131235959123, so names sort
 * as the dates do.
 */
using System;
using System.Globalization;

namespace PeltaFen.Backup
{
    public class DateTimeNameGenerator : IBackupNameGenerator
    {
        private const string FORMAT = "yyyyMMddHHmmssfff";

        public string GetName(DateTime backupDate)
        {
            return backupDate.ToString(FORMAT, CultureInfo.InvariantCulture);
        }

        public bool TryGetDate(string name, out DateTime backupDate)
        {
            return DateTime.TryParseExact(name, FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out backupDate);
        }
    }
}
