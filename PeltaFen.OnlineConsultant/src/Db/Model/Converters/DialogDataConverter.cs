/*
 * Maps between the stored Dialog entity and the program's DialogData in both directions.
 * ConvertBack rebuilds the contact and the client info. It also rebuilds every stored message,
 * presence and redirect item, in creation order. Convert copies the dialog's own fields and the
 * client info, but no contact and no items. Both methods return null for null input.
 */
using System;
using System.Linq;
using PeltaFen.OnlineConsultant.Communication.Data;
using PeltaFen.OnlineConsultant.Data;

namespace PeltaFen.OnlineConsultant.Db.Model.Converters
{
  // The program's dialog, not the entity Db.Model.DialogData of the enclosing namespace.
  using DialogData = PeltaFen.OnlineConsultant.Data.DialogData;

  static class DialogDataConverter
  {

    /// <summary>
    /// Convert <see cref="Dialog" /> to <see cref="DialogData" />
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static DialogData ConvertBack(Dialog data)
    {
      if (data == null) return null;

      // The contact goes through AppContactDataConverter, and the unread count is passed to the
      // constructor rather than set as a property.
      DialogData res = new DialogData(data.Id, AppContactDataConverter.ConvertBack(data.Contact), data.UnreadedMessages)
      {
        Begin = data.Begin,
        End = data.End,
        Subject = data.Subject,
        Info = GetClientInfo(data)
      };

      // Items are replayed in creation order so the chat view shows them chronologically, each
      // with its stored Sent flag.
      foreach (var item in data.DialogItems.OrderBy(i => i.Created))
      {
        // Items of any other type are skipped, so they don't appear in the rebuilt dialog.
        if (item is Message)
        {
          // Each entity is wrapped in an EntityContainer so the Sent flag stored with the item
          // travels with it.
          res.Messages.Add(new EntityContainer(MessageDataConverter.ConvertBack((Message)item)) { Sent = item.Sent });
        }

        else if (item is Presence)
        {
          res.Messages.Add(new EntityContainer(PresenceDataConverter.ConvertBack((Presence)item)) { Sent = item.Sent });
        }
        else if (item is RedirectDialog)
        {
          res.Messages.Add(new EntityContainer(RedirectDialogDataConverter.ConvertBack((RedirectDialog)item)) { Sent = item.Sent });
        }
      }

      return res;
    }

    /// <summary>
    /// Builds the client info from the stored dialog, including the browser value that Convert
    /// writes.
    /// </summary>
    private static ClientInfo GetClientInfo(Dialog data)
    {
      // Reads the same fourteen fields that SetPropertyValuesFromClientInfo writes, so a dialog
      // converted and read back keeps its client info. ConvertBack always gets a ClientInfo
      // object, even when Convert received none.
      return new ClientInfo()
      {
        Browser = data.Browser,
        IpAddress = data.IpAddress,
        Location = data.Location,
        Name = data.Name,
        Organization = data.Organization,
        StartPageName = data.StartPageName,
        PageName = data.PageName,
        Provider = data.Provider,
        StartPageUri = data.StartPageUri,
        PageUri = data.PageUri,
        Source = data.Source,
        DialogsCount = data.DialogsCount,
        VisitsCount = data.VisitsCount,
        ScanPagesCount = data.ScanPagesCount
      };
    }

    /// <summary>
    /// Convert <see cref="DialogData" /> to <see cref="Dialog" />
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static Dialog Convert(DialogData data)
    {
      if (data == null) return null;

      var res = new Dialog()
      {
        Id = data.Id,
        Begin = data.Begin,
        End = data.End,
        Subject = data.Subject,
        UnreadedMessages = data.UnreadedMessages
      };

      // When Info is null the client fields keep the Dialog's defaults, which ConvertBack still
      // wraps in a non-null ClientInfo.
      if (data.Info != null)
      {
        SetPropertyValuesFromClientInfo(data.Info, res);
      }

      return res;
    }

    /// <summary>
    /// A field added to ClientInfo must also be added here and in GetClientInfo, or it is dropped
    /// on a round trip.
    /// </summary>
    private static void SetPropertyValuesFromClientInfo(ClientInfo clientInfo, Dialog dialog)
    {
      dialog.Browser = clientInfo.Browser;
      dialog.DialogsCount = clientInfo.DialogsCount;
      dialog.IpAddress = clientInfo.IpAddress;
      dialog.Location = clientInfo.Location;
      dialog.Name = clientInfo.Name;
      dialog.Organization = clientInfo.Organization;
      dialog.PageName = clientInfo.PageName;
      dialog.StartPageName = clientInfo.StartPageName;
      dialog.Provider = clientInfo.Provider;
      dialog.ScanPagesCount = clientInfo.ScanPagesCount;
      dialog.PageUri = clientInfo.PageUri;
      dialog.StartPageUri = clientInfo.StartPageUri;
      dialog.Source = clientInfo.Source;
      dialog.VisitsCount = clientInfo.VisitsCount;
    }
  }
}
