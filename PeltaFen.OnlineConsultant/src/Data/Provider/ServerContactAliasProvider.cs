/*
 * Keeps contact nicknames in a local dictionary and sends each change to the server through the
 * ComManager queue.
 */
using System;
using System.Collections.Generic;
using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant.Data.Provider
{
    class ServerContactAliasProvider : AliasProvider<String>
    {
        private ComManager _comManager;
        protected Dictionary<String, string> Aliases { get; private set; }
        public ContactData AuthorizedContact {get; set;}
        public ServerContactAliasProvider(ComManager comManager)
        {
            if (comManager == null) throw new ArgumentNullException();
            _comManager = comManager;
            Aliases = new Dictionary<String, String>();
        }

        #region AliasProvider<String>
        public override string GetAlias(string obj)
        {
            // Throws KeyNotFoundException for an unknown contact, so callers check AliasExist
            // first.
            return Aliases[obj];
        }

        public override void SetAlias(string obj, string alias)
        {
            Aliases[obj] = alias;
            // The local copy is updated before the command is queued, and listeners are told last,
            // so handlers already read the new alias.
            _comManager.AddToQueue(CommandBuilder.UpdateContactCommand(obj, alias, AuthorizedContact));
            OnAliasChanged(obj, alias);
        }

        public override bool AliasExist(string obj)
        {
            return Aliases.ContainsKey(obj);
        }
        #endregion

        public void Clear()
        {
            // Clears only the local copy: nothing is sent to the server and no change event is
            // raised.
            Aliases.Clear();
        }
    }
}
