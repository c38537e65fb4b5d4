/*
 * The program's settings: the connection to the consultant server, updates, sign-in, dialogs,
 * notifications, window layout, error reports and the web services. User-scoped values are
 * saved per user; application-scoped ones come from the program's config file. Defaults stand in
 * the attributes and in app.config. Besides the members of ApplicationSettingsBase, the windows
 * call Reset for a single property, Copy for the values as last saved, UserInterfaceSetting and
 * NotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq.Expressions;

namespace PeltaFen.OnlineConsultant.Properties {
    
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Created once, when the type is first used, and wrapped by Synchronized so reads and
        /// writes from several threads go through one lock; every caller of Default gets this same
        /// wrapper and sees the others' changes.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// EventTracer reads the report address and the report contact details through this
        /// instance, and the notificator extension reads the group lists and both notify options
        /// from it.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// A new instance that holds the values as they were last saved, apart from the changes
        /// made to <see cref="Default"/> since.
        /// </summary>
        public static Settings Copy {
            get {
                // Each read builds a new, unsynchronized instance that loads its values from the
                // provider on first access, so two reads give two independent objects and an edit
                // made on one copy stays on that copy.
                return new Settings();
            }
        }
        
        /// <summary>
        /// True for the settings that only keep the layout of the windows.
        /// </summary>
        public static bool UserInterfaceSetting(string name) {
            // The comparison is ordinal and so exact and case-sensitive:
            // "Interface_MainWindow_Top" gives true, "interface_MainWindow_Top" and "ServerHost"
            // give false, and null gives false instead of throwing.
            return name != null && name.StartsWith("Interface_", StringComparison.Ordinal);
        }
        
        /// <summary>
        /// Sets one property back to its default value, e.g. <c>Reset(() => Interface_MainWindow_Top)</c>.
        /// </summary>
        public void Reset<T>(Expression<Func<T>> property) {
            // The lambda body must be a plain member access such as () =>
            // Interface_MainWindow_Top; any other shape fails this cast with an
            // InvalidCastException. Only the member's name is taken, so the lambda itself never
            // runs.
            var name = ((MemberExpression)property.Body).Member.Name;
            // DefaultValue is the attribute text; set as SerializedValue, it is turned back into
            // the property's type when PropertyValue is read, so "900" becomes the double 900 and
            // "00:00:30" a TimeSpan of 30 seconds. A name missing from Properties makes this line
            // throw.
            var defaultValue = new SettingsPropertyValue(Properties[name]) { SerializedValue = Properties[name].DefaultValue };
            // Writing through the indexer raises PropertyChanged, so bound controls show the
            // default at once; the value stays in memory until Save is called.
            this[name] = defaultValue.PropertyValue;
        }
        
        /// <summary>
        /// Tells the bindings that a property changed in place (e.g. items of a collection).
        /// </summary>
        public void NotifyPropertyChanged(string propertyName) {
            // Adding to or removing from a StringCollection such as QuickSentences never passes
            // through the indexer, so no event fires; raising it here with the property's name is
            // what makes bindings read the collection again.
            OnPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Getter only: code cannot change the host, and every user of the installed program reads
        /// the same value.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("consultant.example")]
        public string ServerHost {
            get {
                return ((string)(this["ServerHost"]));
            }
        }
        
        /// <summary>
        /// Same default text as ServerHost but its own key, so the two can differ once the config
        /// sets them separately.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("consultant.example")]
        public string ServerDomain {
            get {
                return ((string)(this["ServerDomain"]));
            }
        }
        
        /// <summary>
        /// The text "5222" is converted to an int on first read, and the getter casts the stored
        /// object straight to int.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5222")]
        public int ServerPort {
            get {
                return ((int)(this["ServerPort"]));
            }
        }
        
        /// <summary>
        /// TimeSpan text is read as hours:minutes:seconds, so "00:00:30" is 30 seconds; every
        /// TimeSpan setting below uses the same form.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:30")]
        public global::System.TimeSpan ConnectionTimeout {
            get {
                return ((global::System.TimeSpan)(this["ConnectionTimeout"]));
            }
        }
        
        /// <summary>
        /// Its own key, separate from ConnectionTimeout, although both default to 30 seconds.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:30")]
        public global::System.TimeSpan AuthorizationTimeout {
            get {
                return ((global::System.TimeSpan)(this["AuthorizationTimeout"]));
            }
        }
        
        /// <summary>
        /// Also 30 seconds by default, and read-only in code like the other connection timeouts.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:30")]
        public global::System.TimeSpan ReconnectTimeout {
            get {
                return ((global::System.TimeSpan)(this["ReconnectTimeout"]));
            }
        }
        
        /// <summary>
        /// The text "True" is converted to a bool; no setter exists, so only the config can change
        /// it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool KeepAliveConnection {
            get {
                return ((bool)(this["KeepAliveConnection"]));
            }
        }
        
        /// <summary>
        /// "00:01:00" is one minute, 60 seconds, twice the 30-second connection timeouts.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:01:00")]
        public global::System.TimeSpan KeepAliveInterval {
            get {
                return ((global::System.TimeSpan)(this["KeepAliveInterval"]));
            }
        }
        
        /// <summary>
        /// False by default and without a setter, so it is the same for every user of the program.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseMockClient {
            get {
                return ((bool)(this["UseMockClient"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://consultant.example/")]
        public global::System.Uri ApplicationUrl {
            get {
                return ((global::System.Uri)(this["ApplicationUrl"]));
            }
        }
        
        /// <summary>
        /// Held as a string, not a Uri, and relative: it has no scheme or host of its own.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("update/info.xml")]
        public string ApplicationInfoUrl {
            get {
                return ((string)(this["ApplicationInfoUrl"]));
            }
        }
        
        /// <summary>
        /// An int, 3 by default; nothing here bounds it, so a zero or negative config value is
        /// returned as it stands.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int AttemptCountOfUpdateDownloads {
            get {
                return ((int)(this["AttemptCountOfUpdateDownloads"]));
            }
        }
        
        /// <summary>
        /// True by default and without a setter, so no code path here can turn update checks off
        /// per user.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CheckApplicationUpdate {
            get {
                return ((bool)(this["CheckApplicationUpdate"]));
            }
        }
        
        /// <summary>
        /// "04:00:00" is four hours, 14400 seconds.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("04:00:00")]
        public global::System.TimeSpan CheckApplicationUpdateInterval {
            get {
                return ((global::System.TimeSpan)(this["CheckApplicationUpdateInterval"]));
            }
        }
        
        /// <summary>
        /// User-scoped with a setter, so it can change at run time and is kept across restarts once
        /// Save is called; False by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ReadyToUpdate {
            get {
                return ((bool)(this["ReadyToUpdate"]));
            }
            set {
                this["ReadyToUpdate"] = value;
            }
        }
        
        /// <summary>
        /// No default attribute, unlike most settings here, so its first value is whatever the user
        /// config or app.config holds.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string AuthorizationData_UserName {
            get {
                return ((string)(this["AuthorizationData_UserName"]));
            }
            set {
                this["AuthorizationData_UserName"] = value;
            }
        }
        
        /// <summary>
        /// Also without a default attribute; it is read and written as a plain string like any
        /// other user setting.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string AuthorizationData_Password {
            get {
                return ((string)(this["AuthorizationData_Password"]));
            }
            set {
                this["AuthorizationData_Password"] = value;
            }
        }
        
        /// <summary>
        /// False by default; each user keeps a separate choice.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveAuthorizationData {
            get {
                return ((bool)(this["SaveAuthorizationData"]));
            }
            set {
                this["SaveAuthorizationData"] = value;
            }
        }
        
        /// <summary>
        /// True by default, unlike SaveAuthorizationData; the two are independent keys.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AuthorizeOnStartup {
            get {
                return ((bool)(this["AuthorizeOnStartup"]));
            }
            set {
                this["AuthorizeOnStartup"] = value;
            }
        }
        
        /// <summary>
        /// Five seconds; getter only, unlike AutoHideClosedDialogTimeout below, which has a setter.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:05")]
        public global::System.TimeSpan AutoCloseNotificationTimeout {
            get {
                return ((global::System.TimeSpan)(this["AutoCloseNotificationTimeout"]));
            }
        }
        
        /// <summary>
        /// One minute by default; the setter stores any TimeSpan, including zero or negative
        /// values, without a check.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:01:00")]
        public global::System.TimeSpan AutoHideClosedDialogTimeout {
            get {
                return ((global::System.TimeSpan)(this["AutoHideClosedDialogTimeout"]));
            }
            set {
                this["AutoHideClosedDialogTimeout"] = value;
            }
        }
        
        /// <summary>
        /// False by default; user-scoped with a setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CloseOpenedDialogsOnAwayState {
            get {
                return ((bool)(this["CloseOpenedDialogsOnAwayState"]));
            }
            set {
                this["CloseOpenedDialogsOnAwayState"] = value;
            }
        }
        
        /// <summary>
        /// The default is XML for a serialized string array with one element, so the first read
        /// gives a StringCollection holding only "Operators".
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <string>Operators</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection AutoCreateDialogForGroups {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AutoCreateDialogForGroups"]));
            }
        }
        
        /// <summary>
        /// Same XML as AutoCreateDialogForGroups, but each property deserializes its own
        /// StringCollection, so changing one list leaves the other untouched.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <string>Operators</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection DisableCloseDialogForGroups {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["DisableCloseDialogForGroups"]));
            }
        }
        
        /// <summary>
        /// LoadSettings adds each name here to the notificator's category filter when
        /// NotifyOnOperatorsMessages is on; by default that is the single name "Operators".
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <string>Operators</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection OperatorGroups {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["OperatorGroups"]));
            }
        }
        
        /// <summary>
        /// Added to the same category filter when NotifyOnClientsMessages is on, so with both
        /// options at their defaults the filter holds "Operators" and "Clients".
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <string>Clients</string>
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection ClientGroups {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ClientGroups"]));
            }
        }
        
        /// <summary>
        /// "00:10:00" is ten minutes; the setter accepts any TimeSpan.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:10:00")]
        public global::System.TimeSpan ChangeOperatorStatusOnIdleTimeout {
            get {
                return ((global::System.TimeSpan)(this["ChangeOperatorStatusOnIdleTimeout"]));
            }
            set {
                this["ChangeOperatorStatusOnIdleTimeout"] = value;
            }
        }
        
        /// <summary>
        /// 30 seconds; one of three chat-state timeouts read independently.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:30")]
        public global::System.TimeSpan ChatStateActiveTimeout {
            get {
                return ((global::System.TimeSpan)(this["ChatStateActiveTimeout"]));
            }
        }
        
        /// <summary>
        /// 5 seconds, the shortest of the three chat-state timeouts.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:05")]
        public global::System.TimeSpan ChatStatePausedTimeout {
            get {
                return ((global::System.TimeSpan)(this["ChatStatePausedTimeout"]));
            }
        }
        
        /// <summary>
        /// "00:02:00" is 120 seconds; the defaults run 5, 30 and 120 seconds, but nothing here
        /// keeps the three in any order.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:02:00")]
        public global::System.TimeSpan ChatStateInactiveTimeout {
            get {
                return ((global::System.TimeSpan)(this["ChatStateInactiveTimeout"]));
            }
        }
        
        /// <summary>
        /// True by default and without a setter.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool NotifyOnChatStateChanged {
            get {
                return ((bool)(this["NotifyOnChatStateChanged"]));
            }
        }
        
        /// <summary>
        /// "00:00:05" is five seconds; read-only in code.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:05")]
        public global::System.TimeSpan Request_RepeateInterval {
            get {
                return ((global::System.TimeSpan)(this["Request_RepeateInterval"]));
            }
        }
        
        /// <summary>
        /// One minute by default and user-scoped, a separate key from
        /// Interface_RefreshInterval_Sites, whose default is 15 seconds.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:01:00")]
        public global::System.TimeSpan RequestSiteListInterval {
            get {
                return ((global::System.TimeSpan)(this["RequestSiteListInterval"]));
            }
            set {
                this["RequestSiteListInterval"] = value;
            }
        }
        
        /// <summary>
        /// The int 50 by default; no bound is checked here.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50")]
        public int QueryBatchSize {
            get {
                return ((int)(this["QueryBatchSize"]));
            }
        }
        
        /// <summary>
        /// 100 by default, ten times MessageHistoryPackageSize, but the two are read independently
        /// and nothing here ties one to the other.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int MessageHistoryRequestPackageSize {
            get {
                return ((int)(this["MessageHistoryRequestPackageSize"]));
            }
        }
        
        /// <summary>
        /// 10 by default; read-only in code.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MessageHistoryPackageSize {
            get {
                return ((int)(this["MessageHistoryPackageSize"]));
            }
        }
        
        /// <summary>
        /// The digits after the dot are fractions of a second, so "00:00:00.05" is 50 milliseconds.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:00.05")]
        public global::System.TimeSpan MessageHistoryPauseBetweenProcessingPackages {
            get {
                return ((global::System.TimeSpan)(this["MessageHistoryPauseBetweenProcessingPackages"]));
            }
        }
        
        /// <summary>
        /// False by default; the setter only stores the flag.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutorunApplication {
            get {
                return ((bool)(this["AutorunApplication"]));
            }
            set {
                this["AutorunApplication"] = value;
            }
        }
        
        /// <summary>
        /// True by default; user-scoped with a setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CollapseToTrayOnCloseMainWindow {
            get {
                return ((bool)(this["CollapseToTrayOnCloseMainWindow"]));
            }
            set {
                this["CollapseToTrayOnCloseMainWindow"] = value;
            }
        }
        
        /// <summary>
        /// Stored as plain text; nothing here checks it against known culture names.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"")]
        public string Culture {
            get {
                return ((string)(this["Culture"]));
            }
            set {
                this["Culture"] = value;
            }
        }
        
        /// <summary>
        /// The default XML has no string elements, so the first read gives an empty
        /// StringCollection rather than null.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
<ArrayOfString xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection CurrentSpellingDictionary {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["CurrentSpellingDictionary"]));
            }
            set {
                this["CurrentSpellingDictionary"] = value;
            }
        }
        
        /// <summary>
        /// No default attribute, unlike CurrentSpellingDictionary; edits to the collection itself
        /// bypass this setter and raise no change event.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection QuickSentences {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["QuickSentences"]));
            }
            set {
                this["QuickSentences"] = value;
            }
        }
        
        /// <summary>
        /// "00:00:00.3" is 300 milliseconds.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:00.3")]
        public global::System.TimeSpan QuickSentences_DelayOfOpening {
            get {
                return ((global::System.TimeSpan)(this["QuickSentences_DelayOfOpening"]));
            }
        }
        
        /// <summary>
        /// The text "Left" is converted to the WPF Dock enum by name, so the config must hold a
        /// member name: Left, Top, Right or Bottom.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Left")]
        public global::System.Windows.Controls.Dock NotificationsDock {
            get {
                return ((global::System.Windows.Controls.Dock)(this["NotificationsDock"]));
            }
            set {
                this["NotificationsDock"] = value;
            }
        }
        
        /// <summary>
        /// LoadSettings builds a category filter when this option or NotifyOnOperatorsMessages is
        /// true; with both false the notificator gets a null filter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool NotifyOnClientsMessages {
            get {
                return ((bool)(this["NotifyOnClientsMessages"]));
            }
            set {
                this["NotifyOnClientsMessages"] = value;
            }
        }
        
        /// <summary>
        /// When true, LoadSettings adds every OperatorGroups name to the category filter; True by
        /// default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool NotifyOnOperatorsMessages {
            get {
                return ((bool)(this["NotifyOnOperatorsMessages"]));
            }
            set {
                this["NotifyOnOperatorsMessages"] = value;
            }
        }
        
        /// <summary>
        /// True by default; user-scoped with a setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseSoundNotifications {
            get {
                return ((bool)(this["UseSoundNotifications"]));
            }
            set {
                this["UseSoundNotifications"] = value;
            }
        }
        
        /// <summary>
        /// The default is a local file path given as text, converted to a file Uri on read; the
        /// setter takes any Uri.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"C:\Windows\Media\notify.wav")]
        public global::System.Uri SoundUriClientsMessages {
            get {
                return ((global::System.Uri)(this["SoundUriClientsMessages"]));
            }
            set {
                this["SoundUriClientsMessages"] = value;
            }
        }
        
        /// <summary>
        /// Same form as SoundUriClientsMessages, but a separate key with its own file.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"C:\Windows\Media\chimes.wav")]
        public global::System.Uri SoundUriOperatorsMessages {
            get {
                return ((global::System.Uri)(this["SoundUriOperatorsMessages"]));
            }
            set {
                this["SoundUriOperatorsMessages"] = value;
            }
        }
        
        /// <summary>
        /// Its name starts with "Interface_", so UserInterfaceSetting reports it as layout; every
        /// setting from here to Interface_RefreshInterval_Visitors shares that prefix.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_MainWindow_Left {
            get {
                return ((double)(this["Interface_MainWindow_Left"]));
            }
            set {
                this["Interface_MainWindow_Left"] = value;
            }
        }
        
        /// <summary>
        /// Like Left, 0 by default; with a CenterScreen startup location both positions start at
        /// the screen's origin.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_MainWindow_Top {
            get {
                return ((double)(this["Interface_MainWindow_Top"]));
            }
            set {
                this["Interface_MainWindow_Top"] = value;
            }
        }
        
        /// <summary>
        /// Width and height default to 900 by 650.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("900")]
        public double Interface_MainWindow_Width {
            get {
                return ((double)(this["Interface_MainWindow_Width"]));
            }
            set {
                this["Interface_MainWindow_Width"] = value;
            }
        }
        
        /// <summary>
        /// 650 by default; a double, so fractional sizes are kept as they are.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("650")]
        public double Interface_MainWindow_Height {
            get {
                return ((double)(this["Interface_MainWindow_Height"]));
            }
            set {
                this["Interface_MainWindow_Height"] = value;
            }
        }
        
        /// <summary>
        /// The text "CenterScreen" is converted to the WindowStartupLocation enum by member name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CenterScreen")]
        public global::System.Windows.WindowStartupLocation Interface_MainWindow_WindowStartupLocation {
            get {
                return ((global::System.Windows.WindowStartupLocation)(this["Interface_MainWindow_WindowStartupLocation"]));
            }
            set {
                this["Interface_MainWindow_WindowStartupLocation"] = value;
            }
        }
        
        /// <summary>
        /// The text "Normal" is converted to the WindowState enum by member name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.WindowState Interface_MainWindow_WindowState {
            get {
                return ((global::System.Windows.WindowState)(this["Interface_MainWindow_WindowState"]));
            }
            set {
                this["Interface_MainWindow_WindowState"] = value;
            }
        }
        
        /// <summary>
        /// 220 by default; stored apart from the window's own width.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("220")]
        public double Interface_MainWindow_ContactsListWidth {
            get {
                return ((double)(this["Interface_MainWindow_ContactsListWidth"]));
            }
            set {
                this["Interface_MainWindow_ContactsListWidth"] = value;
            }
        }
        
        /// <summary>
        /// Only position and startup location are kept for this window; no width or height keys
        /// exist for it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_AuthorizationWindow_Left {
            get {
                return ((double)(this["Interface_AuthorizationWindow_Left"]));
            }
            set {
                this["Interface_AuthorizationWindow_Left"] = value;
            }
        }
        
        /// <summary>
        /// 0 by default, like the other Top settings.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_AuthorizationWindow_Top {
            get {
                return ((double)(this["Interface_AuthorizationWindow_Top"]));
            }
            set {
                this["Interface_AuthorizationWindow_Top"] = value;
            }
        }
        
        /// <summary>
        /// CenterScreen, like the main window, while the other dialogs below default to
        /// CenterOwner.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CenterScreen")]
        public global::System.Windows.WindowStartupLocation Interface_AuthorizationWindow_WindowStartupLocation {
            get {
                return ((global::System.Windows.WindowStartupLocation)(this["Interface_AuthorizationWindow_WindowStartupLocation"]));
            }
            set {
                this["Interface_AuthorizationWindow_WindowStartupLocation"] = value;
            }
        }
        
        /// <summary>
        /// 0 by default; one of five layout keys for this window.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_BlockClientWindow_Left {
            get {
                return ((double)(this["Interface_BlockClientWindow_Left"]));
            }
            set {
                this["Interface_BlockClientWindow_Left"] = value;
            }
        }
        
        /// <summary>
        /// 0 by default; user-scoped with a setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_BlockClientWindow_Top {
            get {
                return ((double)(this["Interface_BlockClientWindow_Top"]));
            }
            set {
                this["Interface_BlockClientWindow_Top"] = value;
            }
        }
        
        /// <summary>
        /// Width and height default to 420 by 300, the same size as SendDialogToMailWindow.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("420")]
        public double Interface_BlockClientWindow_Width {
            get {
                return ((double)(this["Interface_BlockClientWindow_Width"]));
            }
            set {
                this["Interface_BlockClientWindow_Width"] = value;
            }
        }
        
        /// <summary>
        /// 300 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double Interface_BlockClientWindow_Height {
            get {
                return ((double)(this["Interface_BlockClientWindow_Height"]));
            }
            set {
                this["Interface_BlockClientWindow_Height"] = value;
            }
        }
        
        /// <summary>
        /// The text "CenterOwner" is converted to the WindowStartupLocation enum by member name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CenterOwner")]
        public global::System.Windows.WindowStartupLocation Interface_BlockClientWindow_WindowStartupLocation {
            get {
                return ((global::System.Windows.WindowStartupLocation)(this["Interface_BlockClientWindow_WindowStartupLocation"]));
            }
            set {
                this["Interface_BlockClientWindow_WindowStartupLocation"] = value;
            }
        }
        
        /// <summary>
        /// 0 by default; one of five layout keys for this window.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_ConfigWindow_Left {
            get {
                return ((double)(this["Interface_ConfigWindow_Left"]));
            }
            set {
                this["Interface_ConfigWindow_Left"] = value;
            }
        }
        
        /// <summary>
        /// 0 by default; user-scoped with a setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_ConfigWindow_Top {
            get {
                return ((double)(this["Interface_ConfigWindow_Top"]));
            }
            set {
                this["Interface_ConfigWindow_Top"] = value;
            }
        }
        
        /// <summary>
        /// Width and height default to 640 by 480.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("640")]
        public double Interface_ConfigWindow_Width {
            get {
                return ((double)(this["Interface_ConfigWindow_Width"]));
            }
            set {
                this["Interface_ConfigWindow_Width"] = value;
            }
        }
        
        /// <summary>
        /// 480 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("480")]
        public double Interface_ConfigWindow_Height {
            get {
                return ((double)(this["Interface_ConfigWindow_Height"]));
            }
            set {
                this["Interface_ConfigWindow_Height"] = value;
            }
        }
        
        /// <summary>
        /// CenterOwner by default, like the other dialog windows.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CenterOwner")]
        public global::System.Windows.WindowStartupLocation Interface_ConfigWindow_WindowStartupLocation {
            get {
                return ((global::System.Windows.WindowStartupLocation)(this["Interface_ConfigWindow_WindowStartupLocation"]));
            }
            set {
                this["Interface_ConfigWindow_WindowStartupLocation"] = value;
            }
        }
        
        /// <summary>
        /// 0 by default; one of five layout keys for this window.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_SendDialogToMailWindow_Left {
            get {
                return ((double)(this["Interface_SendDialogToMailWindow_Left"]));
            }
            set {
                this["Interface_SendDialogToMailWindow_Left"] = value;
            }
        }
        
        /// <summary>
        /// 0 by default; user-scoped with a setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Interface_SendDialogToMailWindow_Top {
            get {
                return ((double)(this["Interface_SendDialogToMailWindow_Top"]));
            }
            set {
                this["Interface_SendDialogToMailWindow_Top"] = value;
            }
        }
        
        /// <summary>
        /// Width and height default to 420 by 300.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("420")]
        public double Interface_SendDialogToMailWindow_Width {
            get {
                return ((double)(this["Interface_SendDialogToMailWindow_Width"]));
            }
            set {
                this["Interface_SendDialogToMailWindow_Width"] = value;
            }
        }
        
        /// <summary>
        /// 300 by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double Interface_SendDialogToMailWindow_Height {
            get {
                return ((double)(this["Interface_SendDialogToMailWindow_Height"]));
            }
            set {
                this["Interface_SendDialogToMailWindow_Height"] = value;
            }
        }
        
        /// <summary>
        /// CenterOwner by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CenterOwner")]
        public global::System.Windows.WindowStartupLocation Interface_SendDialogToMailWindow_WindowStartupLocation {
            get {
                return ((global::System.Windows.WindowStartupLocation)(this["Interface_SendDialogToMailWindow_WindowStartupLocation"]));
            }
            set {
                this["Interface_SendDialogToMailWindow_WindowStartupLocation"] = value;
            }
        }
        
        /// <summary>
        /// Holds a TimeSpan, not a position, yet the "Interface_" prefix makes UserInterfaceSetting
        /// count it as layout; 15 seconds by default.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:15")]
        public global::System.TimeSpan Interface_RefreshInterval_Sites {
            get {
                return ((global::System.TimeSpan)(this["Interface_RefreshInterval_Sites"]));
            }
            set {
                this["Interface_RefreshInterval_Sites"] = value;
            }
        }
        
        /// <summary>
        /// Also 15 seconds and also counted by UserInterfaceSetting because of its prefix.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00:00:15")]
        public global::System.TimeSpan Interface_RefreshInterval_Visitors {
            get {
                return ((global::System.TimeSpan)(this["Interface_RefreshInterval_Visitors"]));
            }
            set {
                this["Interface_RefreshInterval_Visitors"] = value;
            }
        }
        
        /// <summary>
        /// False by default; user-scoped with a setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ErrorReportAutoSend {
            get {
                return ((bool)(this["ErrorReportAutoSend"]));
            }
            set {
                this["ErrorReportAutoSend"] = value;
            }
        }
        
        /// <summary>
        /// False by default; user-scoped with a setter.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ErrorReportingConfigured {
            get {
                return ((bool)(this["ErrorReportingConfigured"]));
            }
            set {
                this["ErrorReportingConfigured"] = value;
            }
        }
        
        /// <summary>
        /// InitReporter reads this once, sets it as the reporter's RequestUri and passes it to
        /// TryGetProxy, so a change after setup does not reach the reporter.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://consultant.example/report")]
        public global::System.Uri ErrorReportUri {
            get {
                return ((global::System.Uri)(this["ErrorReportUri"]));
            }
        }
        
        /// <summary>
        /// When TrySendReport gets no login it fills the report dialog from this and the two keys
        /// below, and after a confirmed dialog it writes the entered values back.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ErrorReport_UserName {
            get {
                return ((string)(this["ErrorReport_UserName"]));
            }
            set {
                this["ErrorReport_UserName"] = value;
            }
        }
        
        /// <summary>
        /// An explicit login passed to TrySendReport takes this key's place in the dialog, and a
        /// confirmed dialog overwrites it.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ErrorReport_UserEmail {
            get {
                return ((string)(this["ErrorReport_UserEmail"]));
            }
            set {
                this["ErrorReport_UserEmail"] = value;
            }
        }
        
        /// <summary>
        /// Read and written by TrySendReport together with the name and e-mail; it has no default
        /// attribute.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string ErrorReport_UserPhone {
            get {
                return ((string)(this["ErrorReport_UserPhone"]));
            }
            set {
                this["ErrorReport_UserPhone"] = value;
            }
        }
        
        /// <summary>
        /// Read as an absolute Uri; getter only.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://consultant.example/cabinet")]
        public global::System.Uri PersonalCabinetUri {
            get {
                return ((global::System.Uri)(this["PersonalCabinetUri"]));
            }
        }
        
        /// <summary>
        /// A format string with four placeholders, {0} to {3}, which String.Format fills in order,
        /// so a call with fewer than four arguments throws a FormatException.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{0}?login={1}&hash={2}&tz={3}")]
        public string PersonalCabinetLoginUriTemplete {
            get {
                return ((string)(this["PersonalCabinetLoginUriTemplete"]));
            }
        }
        
        /// <summary>
        /// Read as an absolute Uri; getter only.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://consultant.example/cabinet/logout")]
        public global::System.Uri PersonalCabinetLogoutUri {
            get {
                return ((global::System.Uri)(this["PersonalCabinetLogoutUri"]));
            }
        }
        
        /// <summary>
        /// Four placeholders, {0} to {3}, filled in order by String.Format; the format inserts the
        /// values as given and does not escape them for a URL.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://consultant.example/history/send?user={0}&dialog={1}&to={2}&comment={3}")]
        public string SendHistoryUriTemplate {
            get {
                return ((string)(this["SendHistoryUriTemplate"]));
            }
        }
        
        /// <summary>
        /// A plain string; nothing here checks that it is a valid address.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("support@consultant.example")]
        public string SupportMail {
            get {
                return ((string)(this["SupportMail"]));
            }
        }
        
        /// <summary>
        /// Read as an absolute Uri; getter only.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://consultant.example/upload")]
        public global::System.Uri UploadFileUri {
            get {
                return ((global::System.Uri)(this["UploadFileUri"]));
            }
        }
        
        /// <summary>
        /// A long; the default 10485760 is 10 × 1024 × 1024 bytes, 10 MiB.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10485760")]
        public long UploadFileMaxSize {
            get {
                return ((long)(this["UploadFileMaxSize"]));
            }
        }
    }
}
