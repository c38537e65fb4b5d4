/*
 * Observable list of dialogs that also maps each dialog's Id to the dialog, so the base class can
 * look dialogs up by key.
 */
using System.Collections.Generic;

namespace PeltaFen.OnlineConsultant
{
	public class ObservableCollectionWithMappingOfDialogs:ObservableCollectionWithMappingOfItems<string, Data.DialogData>
    {
		public ObservableCollectionWithMappingOfDialogs()
		{
		}

        public ObservableCollectionWithMappingOfDialogs(IEnumerable<Data.DialogData> collection)
            : base(collection)
		{
		}

		protected override string GetKey(Data.DialogData item)
		{
			return item.Id;
		}

        /// <summary>
        /// Проверяет ключевое значение
        /// </summary>
        /// <param name="key">ключ</param>
		protected override bool CheckKey(string key)
		{
			// Dialogs with a null or empty Id stay in the list but get no key mapping.
			return !string.IsNullOrEmpty(key);
		}
    }
}
