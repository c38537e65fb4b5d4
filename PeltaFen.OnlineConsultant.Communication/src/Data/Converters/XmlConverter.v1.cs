/*
 * Translates between the program's entity objects and XMPP message stanzas whose payload sits in a
 * child data element, and the namespace of that element tells which kind of entity it is. Reading
 * goes through FromXml, which picks a parser by the first data namespace it recognizes. Each
 * parser builds the entity, fills the shared fields (contact, sender, direction, thread, error)
 * through InitEntity or InitMessage, then reads its own attributes and children. Writing goes
 * through ToXml, which dispatches on the exact runtime type to a private overload. That overload
 * starts from the message element built by GetElement and appends a data element. The BareJid flag
 * shapes how contact ids are read and the format string shapes how dates are written; both are
 * instance state used by every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace PeltaFen.OnlineConsultant.Communication.Data.Converters
{
    /// <summary>
    /// XML converter v1.
    /// </summary>
    public class XmlConverterV1 : IXmlDataConverter
    {
        /// <summary>
        /// Default pattern for writing dates; "zz" emits the UTC offset as signed hours, so a time
        /// of 14:05:09 at offset +3 comes out with a time part of 14:05:09+03. Only the ToXml
        /// overloads use it, while reading uses DateTime.Parse.
        /// </summary>
        private string _DateTimeFormatString = "yyyy-MM-ddTHH:mm:sszz";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="T:XmlConverterV1"/> class.
        /// </summary>
        public XmlConverterV1()
        {
            // With false, GetContact keeps the whole from value as the contact id, resource part
            // included.
            BareJid = false;
        }

        #region IXmlDataConverter implementation
        /// <summary>
        /// Gets or sets a value indicating whether <see cref="T:XmlConverterV1"/> use bare jid.
        /// </summary>
        /// <value>
        /// <c>true</c> if use bare jid; otherwise, <c>false</c>.
        /// </value>
        public bool BareJid { get; set; }

        /// <summary>
        /// Gets or sets the date time format string.
        /// </summary>
        /// <value>
        /// The date time format string.
        /// </value>
        public string DateTimeFormatString
        {
            get { return _DateTimeFormatString; }
            set
            {
                // Null and empty are rejected before the trial formatting below, so the stored
                // pattern is never empty.
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException();
                }
                // Tryng to use
                DateTime.Now.ToString(value);
                // Reaching this line means the trial call did not throw; an invalid pattern raises
                // FormatException there and the previous value stays in place.
                _DateTimeFormatString = value;
            }
        }

        /// <summary>
        /// Convert an entity data to an XML element.
        /// </summary>
        /// <param name="entity">
        /// A <see cref="EntityData"/>
        /// </param>
        /// <returns>
        /// A <see cref="XElement"/>
        /// </returns>
        public XElement ToXml(EntityData entity)
        {
            // The argument exception carries no parameter name, so callers see only the exception
            // type.
            if (entity == null)
            {
                throw new ArgumentNullException();
            }

            // Dispatch compares exact runtime types, so a subclass of any listed type is not
            // matched and falls through to NotSupportedException. Because the test is exact, the
            // order of the checks does not matter.
            Type entityType = entity.GetType();

            if (entityType == typeof(ClientData))
            {
                return ToXml((ClientData)entity);
            }

            if (entityType == typeof(MessageHistoryInfoData))
            {
                return ToXml((MessageHistoryInfoData)entity);
            }

            if (entityType == typeof(MessageHistoryData))
            {
                return ToXml((MessageHistoryData)entity);
            }
            
            if (entityType == typeof(DialogsData))
            {
                return ToXml((DialogsData)entity);
            }

            if (entityType == typeof(SiteListData))
            {
                return ToXml((SiteListData)entity);
            }

            if (entityType == typeof(VisitorListData))
            {
                return ToXml((VisitorListData)entity);
            }

            if (entityType == typeof(RenameContactData))
            {
                return ToXml((RenameContactData)entity);
            }

            // Types without a branch here, including a plain MessageData or EntityData, cannot be
            // written through this entry point.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Convert an XML element to an entity.
        /// </summary>
        /// <param name="element">
        /// A <see cref="XElement"/>
        /// </param>
        /// <returns>
        /// A <see cref="EntityData"/>
        /// </returns>
        public EntityData FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException();
            }

            // Element only looks at direct children. The first namespace found wins, so an element
            // that carried two recognized data children would be read by the earlier branch.
            if (element.Element(XName.Get("data", "evrolor:data:client")) != null)
            {
                return GetClientData(element);
            }

            if (element.Element(XName.Get("data", "evrolor:data:history:info")) != null)
            {
                return GetMessageHistoryInfo(element);
            }

            if (element.Element(XName.Get("data", "evrolor:data:history")) != null)
            {
                return GetMessageHistory(element);
            }

            // Either dialogs namespace alone is enough; GetDialogs treats a missing one as an
            // empty list.
            if (element.Element(XName.Get("data", "evrolor:data:dialogs:opened")) != null || 
                element.Element(XName.Get("data", "evrolor:data:dialogs:new")) != null)
            {
                return GetDialogs(element);
            }


            if (element.Element(XName.Get("data", "evrolor:data:sites")) != null)
            {
                return GetSitesList(element);
            }


            if (element.Element(XName.Get("data", "evrolor:data:visitors")) != null)
            {
                return GetVisitorsList(element);    
            }

            // An element whose data child has an unlisted namespace, or that has no data child at
            // all, is rejected here.
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// The attribute must exist, because its Value is read without a null check.
        /// </summary>
        private ContactData GetContact(XAttribute attr)
        {
            string id;
            if (BareJid)
            {
                // Splitting on '/' with empty entries removed keeps the part before the first
                // slash, so "a/b" yields "a" and "/b" yields "b". An empty value leaves no parts,
                // and indexing the array then throws.
                string[] parts = attr.Value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                id = parts[0];
            }
            else
            {
                id = attr.Value;
            }

            // The display name starts out equal to the id; nothing here reads a separate name from
            // the stanza.
            return new ContactData(id) { Name = id };
        }

        private string GetId(XElement element)
        {
            XAttribute attr = element.Attribute("id");
            if (attr == null)
            {
                // Null is passed straight into the entity constructors when a stanza has no id
                // attribute.
                return null;
            }

            return attr.Value;
        }

        private bool HasError(XElement element, out ErrorData data)
        {
            // Only the error child in the jabber:client namespace counts; an error element in
            // another namespace is ignored.
            XElement errorElement = element.Element(XName.Get("error", "jabber:client"));
            if (errorElement != null)
            {
                data = ErrorData.Convert(errorElement);
                return true;
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Always returns a Local-kind value: either the converted stamp or the current local time
        /// when the stanza has no delay element.
        /// </summary>
        private DateTime GetDateOfCreation(XElement element)
        {
            XElement delayElement = element.Element(XName.Get("x", "jabber:x:delay"));
            if (delayElement != null)
            {
                // delay element can have local time, but Utc time should be used
                string time = delayElement.Attribute("stamp").Value;
                // The fixed offsets expect a stamp laid out as four-digit year, two-digit month
                // and two-digit day, one separator character, then hh:mm:ss, which is the legacy
                // jabber:x:delay layout. A shorter stamp makes Substring throw, and a missing
                // stamp attribute makes Value throw.
                DateTime created = new DateTime(
                    Int32.Parse(time.Substring(0, 4)),   // Year
                    Int32.Parse(time.Substring(4, 2)),   // Month
                    Int32.Parse(time.Substring(6, 2)),   // Day
                    Int32.Parse(time.Substring(9, 2)),   // Hour
                    Int32.Parse(time.Substring(12, 2)),  // Minute
                    Int32.Parse(time.Substring(15, 2)),  // Second
                    DateTimeKind.Utc);
                // The stamp is read as UTC and shifted to the machine's zone. The history and
                // dialog parsers later undo this shift when they relabel Created.
                return created.ToLocalTime();
            }

            return DateTime.Now;
        }

        private void InitEntity(XElement element, EntityData data)
        {
            // Contact and Sender are built by two separate calls, so they are distinct objects
            // holding the same id. The from attribute is required, as GetContact reads it
            // directly.
            data.Contact = GetContact(element.Attribute("from"));
            data.Sender = GetContact(element.Attribute("from"));
            // Every parsed entity is marked incoming. GetElement relies on this value when
            // writing, because only outgoing entities get a to attribute.
            data.Direction = DirectionType.Incoming;

            XElement childElement;

            // The thread child is looked up in the stanza's own namespace, not a fixed one, so it
            // matches whatever namespace the message element uses.
            if ((childElement = element.Element(XName.Get("thread", element.Name.NamespaceName))) != null)
            {
                data.DialogId = childElement.Value;
            }

            ErrorData errorData;
            // Error is only assigned when present, so a value set earlier by a constructor is kept
            // otherwise.
            if (HasError(element, out errorData))
            {
                data.Error = errorData;
            }
        }

        /// <summary>
        /// Runs InitEntity first, so the message-level fields are layered on top of the shared
        /// ones.
        /// </summary>
        private void InitMessage(XElement element, MessageData data)
        {
            InitEntity(element, data);

            XElement childElement;
            if ((childElement = element.Element(XName.Get("body", element.Name.NamespaceName))) != null)
            {
                data.Text = childElement.Value;
            }

            if ((childElement = element.Element(XName.Get("subject", element.Name.NamespaceName))) != null)
            {
                data.Subject = childElement.Value;
            }
        }

        /// <summary>
        /// FromXml only calls this when the history-info data child exists, so dataElement below is
        /// never null on that path.
        /// </summary>
        private MessageHistoryInfoData GetMessageHistoryInfo(XElement element)
        {
            MessageHistoryInfoData data = new MessageHistoryInfoData(GetId(element), GetDateOfCreation(element));

            InitEntity(element, data);

            // Result is derived from ErrorMsg after InitEntity has run, so it reflects any error
            // child found there.
            if (!String.IsNullOrEmpty(data.ErrorMsg))
            {
                data.Result = CommandResultType.Error;
            }
            else
            {
                data.Result = CommandResultType.Ok;
            }

            XElement dataElement = element.Element(XName.Get("data", "evrolor:data:history:info"));
            XAttribute attr;
            if ((attr = dataElement.Attribute("begin")) != null)
            {
                // DateTime.Parse uses the current culture, so the begin, end and localTime texts
                // must be in a form that culture accepts.
                data.Begin = DateTime.Parse(attr.Value);
            }

            if ((attr = dataElement.Attribute("end")) != null)
            {
                data.End = DateTime.Parse(attr.Value);
            }

            if ((attr = dataElement.Attribute("contact_id")) != null)
            {
                data.ContactId = attr.Value;
            }

            // Runs after InitEntity, so a dialog_id attribute overrides a DialogId taken from the
            // thread child.
            if ((attr = dataElement.Attribute("dialog_id")) != null)
            {
                data.DialogId = attr.Value;
            }

            if ((attr = dataElement.Attribute("count")) != null)
            {
                data.Count = Int32.Parse(attr.Value);
            }

            if ((attr = dataElement.Attribute("localTime")) != null)
            {
                data.LocalTime = DateTime.Parse(attr.Value);
            }

            return data;
        }

        private MessageData GetMessage(XElement element)
        {
            // Used for each nested history entry, which goes through the same id, delay stamp,
            // from, thread, body and subject reading as a top-level message.
            MessageData data = new MessageData(GetId(element), GetDateOfCreation(element));
    
            InitMessage(element, data);

            return data;
        }

        /// <summary>
        /// Mirrors GetMessageHistoryInfo and additionally reads paging attributes and the nested
        /// messages.
        /// </summary>
        private MessageHistoryData GetMessageHistory(XElement element)
        {
            MessageHistoryData data = new MessageHistoryData(GetId(element), GetDateOfCreation(element));

            InitEntity(element, data);

            if (!String.IsNullOrEmpty(data.ErrorMsg))
            {
                data.Result = CommandResultType.Error;
            }
            else
            {
                data.Result = CommandResultType.Ok;
            }

            XElement dataElement = element.Element(XName.Get("data", "evrolor:data:history"));
            XAttribute attr;
            if ((attr = dataElement.Attribute("begin")) != null)
            {
                data.Begin = DateTime.Parse(attr.Value);
            }

            if ((attr = dataElement.Attribute("end")) != null)
            {
                data.End = DateTime.Parse(attr.Value);
            }

            if ((attr = dataElement.Attribute("contact_id")) != null)
            {
                data.ContactId = attr.Value;
            }

            if ((attr = dataElement.Attribute("dialog_id")) != null)
            {
                data.DialogId = attr.Value;
            }

            if ((attr = dataElement.Attribute("count")) != null)
            {
                data.Count = Int32.Parse(attr.Value);
            }

            if ((attr = dataElement.Attribute("start")) != null)
            {
                data.Start = Int32.Parse(attr.Value);
            }

            if ((attr = dataElement.Attribute("total")) != null)
            {
                data.Total = Int32.Parse(attr.Value);
            }

            if ((attr = dataElement.Attribute("localTime")) != null)
            {
                data.LocalTime = DateTime.Parse(attr.Value);
            }

            LinkedList<EntityData> history = new LinkedList<EntityData>();
            // Only message children in the history namespace are read. Other children are skipped,
            // and an empty data element yields an empty list rather than null.
            foreach (XElement childElement in dataElement.Elements(XName.Get("message", "evrolor:data:history")))
            {
                MessageData entity = GetMessage(childElement);
                
                if (data.LocalTime.HasValue)
                {
                    // This undoes the ToLocalTime applied by GetDateOfCreation and labels the
                    // stamp's own clock reading as Local. At offset +3, a stamp of 12:00 becomes
                    // 15:00 local, then 12:00 UTC, then 12:00 Local. It happens only when the
                    // response carries localTime.
                    entity.Created = new DateTime(entity.Created.ToUniversalTime().Ticks, DateTimeKind.Local);
                }

                history.AddLast(entity);
            }

            data.History = history;

            return data;
        }

        /// <summary>
        /// Every listed child, including client_name, must be present, because each Value is read
        /// without a null check.
        /// </summary>
        private void GetClientInfo(XElement element, ClientInfo info, string ns)
        {
            GetCommonVisitorInfo(element, info, ns);

            info.Name = element.Element(XName.Get("client_name", ns)).Value;
        }

        /// <summary>
        /// Serves both top-level client stanzas and each message nested in a dialogs list, so every
        /// nested message also needs its own client data child.
        /// </summary>
        private ClientData GetClientData(XElement element)
        {
            ClientData data = new ClientData(GetId(element), GetDateOfCreation(element));
            
            InitMessage(element, data);
            
            XElement contentElement = element.Element(XName.Get("data", "evrolor:data:client"));

            // A fresh ClientInfo replaces whatever the constructor set before GetClientInfo fills
            // it.
            data.Info = new ClientInfo();
            GetClientInfo(contentElement, data.Info, "evrolor:data:client");

            return data;
        }

        private EntityData GetDialogs(XElement element)
        {
            DialogsData data = new DialogsData(GetId(element), GetDateOfCreation(element));
            
            InitEntity(element, data);

            if (!String.IsNullOrEmpty(data.ErrorMsg))
            {
                data.Result = CommandResultType.Error;
            }
            else
            {
                data.Result = CommandResultType.Ok;
            }

            // Both the opened and the new data elements are read; a missing one gives an empty
            // list.
            XElement dataElement = element.Element(XName.Get("data", "evrolor:data:dialogs:opened"));

            // Each list is built separately and assigned before the next data element is read, so
            // OpenDialogs and NewDialogs never share a list.
            LinkedList<ClientData> dialogs = new LinkedList<ClientData>();
            foreach (XElement childElement in (dataElement != null ? dataElement.Elements(XName.Get("message", "evrolor:data:dialogs:opened")) : Enumerable.Empty<XElement>()))
            {
                ClientData dlgData = GetClientData(childElement);
                // The same relabeling as in GetMessageHistory, but done unconditionally: the UTC
                // reading of the stamp is kept and marked Local.
                dlgData.Created = new DateTime(dlgData.Created.ToUniversalTime().Ticks, DateTimeKind.Local);
    
                dialogs.AddLast(dlgData);
            }

            data.OpenDialogs = dialogs;

            dataElement = element.Element(XName.Get("data", "evrolor:data:dialogs:new"));

            dialogs = new LinkedList<ClientData>();
            foreach (XElement childElement in (dataElement != null ? dataElement.Elements(XName.Get("message", "evrolor:data:dialogs:new")) : Enumerable.Empty<XElement>()))
            {
                ClientData dlgData = GetClientData(childElement);
                dlgData.Created = new DateTime(dlgData.Created.ToUniversalTime().Ticks, DateTimeKind.Local);

                dialogs.AddLast(dlgData);
            }

            data.NewDialogs = dialogs;

            return data;
        }

        private SiteData GetSiteData(XElement element)
        {
            // All four attributes are required, as each Value is read directly. The visitors count
            // is parsed with the current culture.
            SiteData data = new SiteData()
                                {
                                    Id = element.Attribute("id").Value,
                                    Name = element.Attribute("name").Value,
                                    Address = element.Attribute("address").Value,
                                    VisitorsCount = Int32.Parse(element.Attribute("visitors").Value)
                                };

            return data;
        }

        private EntityData GetSitesList(XElement element)
        {
            // Site lists carry no creation date from a delay element, unlike the message-based
            // entities.
            SiteListData data = new SiteListData(GetId(element));

            InitEntity(element, data);

            if (!String.IsNullOrEmpty(data.ErrorMsg))
            {
                data.Result = CommandResultType.Error;
            }
            else
            {
                data.Result = CommandResultType.Ok;
            }

            XElement dataElement = element.Element(XName.Get("data", "evrolor:data:sites"));

            LinkedList<SiteData> sites = new LinkedList<SiteData>();
            // Only site elements that are direct children of the data element are read.
            foreach (XElement childElement in dataElement.Elements(XName.Get("site", "evrolor:data:sites")))
            {
                sites.AddLast(GetSiteData(childElement));
            }

            data.Sites = sites;

            return data;
        }

        private void GetCommonVisitorInfo(XElement element, VisitorInfo info, string ns)
        {
            // The chained assignment gives the start page and the current page the same raw text
            // before any unescaping.
            info.StartPageUri = info.PageUri = element.Element(XName.Get("site", ns)).Value;
            info.StartPageName = info.PageName = element.Element(XName.Get("page", ns)).Value;
            info.Source = element.Element(XName.Get("source", ns)).Value;
            info.Location = element.Element(XName.Get("location", ns)).Value;
            info.Provider = element.Element(XName.Get("provider", ns)).Value;
            info.Organization = element.Element(XName.Get("organization", ns)).Value;
            info.IpAddress = element.Element(XName.Get("address", ns)).Value;
            info.Browser = element.Element(XName.Get("browser", ns)).Value;
            // The three counters use int.Parse with the current culture and throw on non-numeric
            // text.
            info.VisitsCount = int.Parse(element.Element(XName.Get("visits", ns)).Value);
            info.DialogsCount = int.Parse(element.Element(XName.Get("dialogs", ns)).Value);
            info.ScanPagesCount = int.Parse(element.Element(XName.Get("scan_pages", ns)).Value);

            if (!string.IsNullOrEmpty(info.PageUri))
            {
                // Only PageUri is decoded, so StartPageUri keeps the escaped form: "a%20b" becomes
                // "a b" in PageUri but stays "a%20b" in StartPageUri. Source is decoded the same
                // way.
                info.PageUri = Uri.UnescapeDataString(info.PageUri);
            }

            if (!string.IsNullOrEmpty(info.Source))
            {
                info.Source = Uri.UnescapeDataString(info.Source);
            }
        }

        private EntityData GetVisitorsList(XElement element)
        {
            VisitorListData data = new VisitorListData(GetId(element)); 

            InitEntity(element, data);

            if (!String.IsNullOrEmpty(data.ErrorMsg))
            {
                data.Result = CommandResultType.Error;
            }
            else
            {
                data.Result = CommandResultType.Ok;
            }

            XElement dataElement = element.Element(XName.Get("data", "evrolor:data:visitors"));

            LinkedList<VisitorData> visitors = new LinkedList<VisitorData>();
            foreach (XElement childElement in dataElement.Elements(XName.Get("visitor", "evrolor:data:visitors")))
            {
                VisitorInfo visitorInfo = new VisitorInfo();

                GetCommonVisitorInfo(childElement, visitorInfo, "evrolor:data:visitors");

                // Parsing uses the invariant culture, so "12.5" always means twelve and a half
                // seconds whatever the machine locale.
                visitorInfo.TimeOfPresence = TimeSpan.FromSeconds(double.Parse(childElement.Element(XName.Get("presence", "evrolor:data:visitors")).Value, CultureInfo.InvariantCulture));
                visitorInfo.Status = TypeConverter.ToVisitorStatus(childElement.Element(XName.Get("status", "evrolor:data:visitors")).Value);


                // The visitor id comes from an id child element, not from an attribute as GetId
                // reads for stanzas.
                VisitorData visitorData = new VisitorData(childElement.Element(XName.Get("id", "evrolor:data:visitors")).Value);
                visitorData.Info = visitorInfo;
                visitorData.DialogId = childElement.Element(XName.Get("dialog_id", "evrolor:data:visitors")).Value;
                visitorData.OperatorId = childElement.Element(XName.Get("operator_id", "evrolor:data:visitors")).Value;
                visitorData.SiteId = childElement.Element(XName.Get("site_id", "evrolor:data:visitors")).Value;
                
                visitors.AddLast(visitorData);
            }

            data.Visitors = visitors;

            return data;
        }

        private XElement GetElement(EntityData entity)
        {
            // The element has no namespace. Contact must be non-null, and its id becomes the to
            // attribute for outgoing entities and the from attribute otherwise.
            XElement container = new XElement(XName.Get("message"),
                new XAttribute((entity.Direction == DirectionType.Outgoing) ? "to" : "from", entity.Contact.Id),
                new XAttribute("type", "headline"));

            // Limiting this to outgoing entities keeps a second from attribute off the element;
            // the incoming case already uses from for the contact, and XElement rejects duplicate
            // attribute names.
            if ((entity.Direction == DirectionType.Outgoing) && (entity.Sender != null))
            {
                container.Add(new XAttribute("from", entity.Sender.Id));
            }

            if (!String.IsNullOrEmpty(entity.Id))
            {
                container.Add(new XAttribute("id", entity.Id));   
            }

            if (!String.IsNullOrEmpty(entity.DialogId))
            {
                // The thread child mirrors what InitEntity reads back into DialogId.
                container.Add(new XElement("thread", entity.DialogId));
            }

            return container;
        }

        private XElement GetElement(MessageData entity)
        {
            // The cast selects the EntityData overload explicitly, since calling GetElement with a
            // MessageData would pick this method again.
            XElement container = GetElement((EntityData)entity);

            if (!String.IsNullOrEmpty(entity.Subject))
            {
                container.Add(new XElement("subject", entity.Subject));
            }

            return container;
        }
        
        #region CreateXml from data
        /// <summary>
        /// Optional fields are written only when set, so a null date or a zero count produces no
        /// attribute, and the reader then leaves those properties untouched.
        /// </summary>
        private XElement ToXml(MessageHistoryInfoData entity)
        {
            XElement container = GetElement((EntityData)entity);

            XElement dataElement  = new XElement(XName.Get("data", "evrolor:data:history:info"));

            container.Add(dataElement);

            if (entity.Begin != null)
            {
                // Dates are written with the configurable pattern and the current culture, while
                // the reader parses them with DateTime.Parse.
                dataElement.Add(new XAttribute("begin", entity.Begin.Value.ToString(_DateTimeFormatString)));
            }

            if (entity.End != null)
            {
                dataElement.Add(new XAttribute("end", entity.End.Value.ToString(_DateTimeFormatString)));
            }

            if (!String.IsNullOrEmpty(entity.ContactId))
            {
                dataElement.Add(new XAttribute("contact_id", entity.ContactId));
            }

            if (!String.IsNullOrEmpty(entity.DialogId))
            {
                dataElement.Add(new XAttribute("dialog_id", entity.DialogId));
            }

            if (entity.Count != 0)
            {
                dataElement.Add(new XAttribute("count", entity.Count));
            }

            if (entity.LocalTime != null)
            {
                dataElement.Add(new XAttribute("localTime", entity.LocalTime.Value.ToString(_DateTimeFormatString)));
            }

            return container;
        }

        /// <summary>
        /// Same attribute rules as the info overload, plus start and total, and then the nested
        /// history messages.
        /// </summary>
        private XElement ToXml(MessageHistoryData entity)
        {
            XElement container = GetElement((EntityData)entity);
            
            XElement dataElement  = new XElement(XName.Get("data", "evrolor:data:history"));
            
            container.Add(dataElement);
            
            if (entity.Begin != null)
            {
                dataElement.Add(new XAttribute("begin", entity.Begin.Value.ToString(_DateTimeFormatString)));
            }

            if (entity.End != null)
            {
                dataElement.Add(new XAttribute("end", entity.End.Value.ToString(_DateTimeFormatString)));
            }

            if (!String.IsNullOrEmpty(entity.ContactId))
            {
                dataElement.Add(new XAttribute("contact_id", entity.ContactId));
            }

            if (!String.IsNullOrEmpty(entity.DialogId))
            {
                dataElement.Add(new XAttribute("dialog_id", entity.DialogId));
            }

            if (entity.Count != 0)
            {
                dataElement.Add(new XAttribute("count", entity.Count));
            }

            if (entity.Start != 0)
            {
                dataElement.Add(new XAttribute("start", entity.Start));
            }

            if (entity.Total != 0)
            {
                dataElement.Add(new XAttribute("total", entity.Total));
            }

            if (entity.LocalTime != null)
            {
                dataElement.Add(new XAttribute("localTime", entity.LocalTime.Value.ToString(_DateTimeFormatString)));
            }

            if (entity.History != null && entity.History.Count() > 0)
            {
                foreach (EntityData historyMessage in entity.History)
                {
                    XElement msgElement;

                    // MessageData entries also get their subject, while any other EntityData gets
                    // only the common message element. Each is added straight under the data
                    // element.
                    if (historyMessage is MessageData)
                    {
                        msgElement = GetElement((MessageData)historyMessage);
                    }
                    else
                    {
                        msgElement = GetElement(historyMessage);
                    }

                    dataElement.Add(msgElement);
                }
                               
            }

            return container;
        }

        /// <summary>
        /// Only a localTime attribute taken from Created is written; no dialog lists are
        /// serialized.
        /// </summary>
        private XElement ToXml(DialogsData entity)
        {
            XElement container = GetElement((EntityData)entity);

            XElement dataElement = new XElement(XName.Get("data", "evrolor:data:dialogs"), new XAttribute("localTime", entity.Created.ToString(_DateTimeFormatString)));

            container.Add(dataElement);

            return container;
        }

        private XElement ToXml(ClientData entity)
        {
            // The MessageData overload is used so that the subject is included. Info must be
            // non-null.
            XElement container = GetElement((MessageData)entity);

            // The start page values are written into the site and page elements, which
            // GetCommonVisitorInfo reads back into both start and current page. Integer content is
            // formatted by LINQ to XML in invariant form.
            XElement dataElement = new XElement(XName.Get("data", "evrolor:data:client"), 
                new XElement(XName.Get("client_name", "evrolor:data:client"), entity.Info.Name),
                new XElement(XName.Get("site", "evrolor:data:client"), entity.Info.StartPageUri),
                new XElement(XName.Get("page", "evrolor:data:client"), entity.Info.StartPageName), 
                new XElement(XName.Get("source", "evrolor:data:client"), entity.Info.Source), 
                new XElement(XName.Get("location", "evrolor:data:client"), entity.Info.Location),
                new XElement(XName.Get("provider", "evrolor:data:client"), entity.Info.Provider),
                new XElement(XName.Get("organization", "evrolor:data:client"), entity.Info.Organization),
                new XElement(XName.Get("address", "evrolor:data:client"), entity.Info.IpAddress),
                new XElement(XName.Get("browser", "evrolor:data:client"), entity.Info.Browser),
                new XElement(XName.Get("visits", "evrolor:data:client"), entity.Info.VisitsCount),
                new XElement(XName.Get("dialogs", "evrolor:data:client"), entity.Info.DialogsCount), 
                new XElement(XName.Get("scan_pages", "evrolor:data:client"), entity.Info.ScanPagesCount));

            container.Add(dataElement);

            return container;
        }

        private XElement ToXml(SiteListData entity)
        {
            XElement container = GetElement((EntityData)entity);
            
            XElement sitesElement;
            // Site elements go inside a sites wrapper within data, and a null Sites list leaves
            // that wrapper empty.
            XElement dataRoot = new XElement(XName.Get("data", "evrolor:data:sites"), sitesElement = new XElement(XName.Get("sites", "evrolor:data:sites")));

            if (entity.Sites != null)
            {
                foreach (SiteData item in entity.Sites)
                {
                    // XAttribute does not accept a null value, so every site needs non-null Id,
                    // Name and Address.
                    sitesElement.Add(new XElement(XName.Get("site", "evrolor:data:sites"), 
                        new XAttribute("id", item.Id),
                        new XAttribute("name", item.Name),
                        new XAttribute("address", item.Address),
                        new XAttribute("visitors", item.VisitorsCount)));
                }
            }

            container.Add(dataRoot);

            return container;
        }

        private XElement ToXml(VisitorListData entity)
        {
            XElement container = GetElement((EntityData)entity);

            XElement dataElement = new XElement(XName.Get("data", "evrolor:data:visitors"));
            container.Add(dataElement);

            if (entity.Sites != null)
            {
                StringBuilder siteIds = new StringBuilder();
                int counter = 0;
                // The count is taken first so that the loop can leave out the comma after the last
                // id: for ids a, b and c, commas follow only the first two, giving "a,b,c". An
                // empty list writes an empty sites attribute.
                int count = entity.Sites.Count();
                foreach (SiteData site in entity.Sites)
                {
                    siteIds.Append(site.Id);

                    counter++;

                    if (counter < count)
                    {
                        siteIds.Append(",");
                    }
                }

                dataElement.Add(new XAttribute("sites", siteIds.ToString()));
            }

            return container;
        }

        private XElement ToXml(RenameContactData entity)
        {
            XElement container = GetElement((EntityData)entity);

            XElement dataElement = new XElement(XName.Get("data", "evrolor:data:client:rename"));
            container.Add(dataElement);

            // Contact.Id is used both for the message's to or from attribute and for contact_id.
            // ContactName must be non-null for XAttribute.
            dataElement.Add(new object[]
                                {
                                    new XAttribute("contact_id", entity.Contact.Id), 
                                    new XAttribute("contact_name", entity.ContactName)
                                });

            return container;
        }
        #endregion
    }
}
