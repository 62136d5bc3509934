/*
 * Per-user settings of the client: each property reads and writes one named entry of the
 * ApplicationSettingsBase store through its string indexer and casts the stored object back to its
 * own type. Default is the one shared instance. Changes stay in memory until Save is called, as
 * ViewServer does after storing Lastserver, so a restart before that brings back the last saved or
 * default values. Config.loadDomain and Extensions.post read the login and internal proxy settings
 * each time they run, so their edits apply from the next call.
 */
using System.Configuration;

namespace SyreTec.Properties
{
    /// <summary>
    /// The client's per-user state, kept in user.config under LocalApplicationData\SyreTec. Lists
    /// from the web API are stored as JSON text.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this same object as synchronized and returns it, which is why the
        /// cast back to Settings works; property access then takes a lock, so reads and writes from
        /// several threads do not interleave.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The default "[]" is an empty JSON array, so a fresh install holds a parseable empty list
        /// rather than an empty string.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("[]")]
        public string AlternateDomain
        {
            // The indexer key must match the property name exactly: the base class builds its list
            // of settings from the attributed properties by name, and a key it does not know
            // throws SettingsPropertyNotFoundException.
            get { return (string)this["AlternateDomain"]; }
            set { this["AlternateDomain"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("[]")]
        public string ConfigList
        {
            get { return (string)this["ConfigList"]; }
            set { this["ConfigList"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ConfigTemplate
        {
            get { return (string)this["ConfigTemplate"]; }
            set { this["ConfigTemplate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string deviceID
        {
            get { return (string)this["deviceID"]; }
            set { this["deviceID"] = value; }
        }

        /// <summary>
        /// Boolean defaults are text such as "False", which the settings system converts to a bool
        /// when the value is first loaded; the getter then only unboxes it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DisableIPV6
        {
            get { return (bool)this["DisableIPV6"]; }
            set { this["DisableIPV6"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DisFromUser
        {
            get { return (bool)this["DisFromUser"]; }
            set { this["DisFromUser"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DNSLeak
        {
            get { return (bool)this["DNSLeak"]; }
            set { this["DNSLeak"] = value; }
        }

        /// <summary>
        /// This is not Config.domain: loadDomain builds the urls from that static field, and
        /// nothing here copies this setting into it.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string domain
        {
            get { return (string)this["domain"]; }
            set { this["domain"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HttpProxyAddress
        {
            get { return (string)this["HttpProxyAddress"]; }
            set { this["HttpProxyAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool HttpProxyIsAuthen
        {
            get { return (bool)this["HttpProxyIsAuthen"]; }
            set { this["HttpProxyIsAuthen"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HttpProxyPassword
        {
            get { return (string)this["HttpProxyPassword"]; }
            set { this["HttpProxyPassword"] = value; }
        }

        /// <summary>
        /// Ports are kept as text with the default "", so each user of them has to convert;
        /// internalProxyPort in Extensions.post shows what an empty port leads to.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HttpProxyPort
        {
            get { return (string)this["HttpProxyPort"]; }
            set { this["HttpProxyPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string HttpProxyUsername
        {
            get { return (string)this["HttpProxyUsername"]; }
            set { this["HttpProxyUsername"] = value; }
        }

        /// <summary>
        /// internalProxyAddress, Port, User and Password are read together by Extensions.post, only
        /// when UseInternalProxy is true and the request is not marked direct.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string internalProxyAddress
        {
            get { return (string)this["internalProxyAddress"]; }
            set { this["internalProxyAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string internalProxyPassword
        {
            get { return (string)this["internalProxyPassword"]; }
            set { this["internalProxyPassword"] = value; }
        }

        /// <summary>
        /// Extensions.post converts this with Convert.ToInt32: "3128" gives 3128, while the default
        /// "" throws a FormatException, which post catches and reports as an empty reply, so every
        /// request through an unset proxy fails with no error shown.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string internalProxyPort
        {
            get { return (string)this["internalProxyPort"]; }
            set { this["internalProxyPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string internalProxyUser
        {
            get { return (string)this["internalProxyUser"]; }
            set { this["internalProxyUser"] = value; }
        }

        /// <summary>
        /// The only boolean here whose default is true, so a fresh install starts with IsAuto on.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool IsAuto
        {
            get { return (bool)this["IsAuto"]; }
            set { this["IsAuto"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsBanUser
        {
            get { return (bool)this["IsBanUser"]; }
            set { this["IsBanUser"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsExpireUser
        {
            get { return (bool)this["IsExpireUser"]; }
            set { this["IsExpireUser"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsPasswordChange
        {
            get { return (bool)this["IsPasswordChange"]; }
            set { this["IsPasswordChange"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string keepListIP
        {
            get { return (string)this["keepListIP"]; }
            set { this["keepListIP"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string lastPortselected
        {
            get { return (string)this["lastPortselected"]; }
            set { this["lastPortselected"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastProxy
        {
            get { return (string)this["LastProxy"]; }
            set { this["LastProxy"] = value; }
        }

        /// <summary>
        /// ViewServer writes the picked server's name here and saves at once, so the choice
        /// outlives a restart.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Lastserver
        {
            get { return (string)this["Lastserver"]; }
            set { this["Lastserver"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastSsh
        {
            get { return (string)this["LastSsh"]; }
            set { this["LastSsh"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ListException
        {
            get { return (string)this["ListException"]; }
            set { this["ListException"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("[]")]
        public string Notifications
        {
            get { return (string)this["Notifications"]; }
            set { this["Notifications"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Password
        {
            get { return (string)this["Password"]; }
            set { this["Password"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("[]")]
        public string privateList
        {
            get { return (string)this["privateList"]; }
            set { this["privateList"] = value; }
        }

        /// <summary>
        /// Defaults to "{}", an empty JSON object, unlike the "[]" arrays of AlternateDomain,
        /// ConfigList, Notifications and privateList; code that parses it must expect an object,
        /// not an array.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("{}")]
        public string PrivateServerConfigList
        {
            get { return (string)this["PrivateServerConfigList"]; }
            set { this["PrivateServerConfigList"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ProxyLogin
        {
            get { return (string)this["ProxyLogin"]; }
            set { this["ProxyLogin"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("{}")]
        public string proxyServer
        {
            get { return (string)this["proxyServer"]; }
            set { this["proxyServer"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("{}")]
        public string ServerConfigList
        {
            get { return (string)this["ServerConfigList"]; }
            set { this["ServerConfigList"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("{}")]
        public string ServerList
        {
            get { return (string)this["ServerList"]; }
            set { this["ServerList"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string serverSsh
        {
            get { return (string)this["serverSsh"]; }
            set { this["serverSsh"] = value; }
        }

        /// <summary>
        /// The default "60" is kept as text, so it is parsed where it is used; a non-number stored
        /// here fails only at that point, not when it is saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("60")]
        public string sessionTime
        {
            get { return (string)this["sessionTime"]; }
            set { this["sessionTime"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SocksProxyAddress
        {
            get { return (string)this["SocksProxyAddress"]; }
            set { this["SocksProxyAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SocksProxyPort
        {
            get { return (string)this["SocksProxyPort"]; }
            set { this["SocksProxyPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("{}")]
        public string sshServer
        {
            get { return (string)this["sshServer"]; }
            set { this["sshServer"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool StartWithWindows
        {
            get { return (bool)this["StartWithWindows"]; }
            set { this["StartWithWindows"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string useAlterdomain
        {
            get { return (string)this["useAlterdomain"]; }
            set { this["useAlterdomain"] = value; }
        }

        /// <summary>
        /// Config.loadDomain uses this in place of scheme and domain only when UseChangeserver is
        /// true; with the default "" every url then becomes a bare path.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UseAlterUrl
        {
            get { return (string)this["UseAlterUrl"]; }
            set { this["UseAlterUrl"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseBypassmode1
        {
            get { return (bool)this["UseBypassmode1"]; }
            set { this["UseBypassmode1"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseBypassmode2
        {
            get { return (bool)this["UseBypassmode2"]; }
            set { this["UseBypassmode2"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseChangeserver
        {
            get { return (bool)this["UseChangeserver"]; }
            set { this["UseChangeserver"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseHttpsLogin
        {
            get { return (bool)this["UseHttpsLogin"]; }
            set { this["UseHttpsLogin"] = value; }
        }

        /// <summary>
        /// Extensions.post checks this on every request, so switching it takes effect from the next
        /// request without another loadDomain.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseInternalProxy
        {
            get { return (bool)this["UseInternalProxy"]; }
            set { this["UseInternalProxy"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseManualDomain
        {
            get { return (bool)this["UseManualDomain"]; }
            set { this["UseManualDomain"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseProxy
        {
            get { return (bool)this["UseProxy"]; }
            set { this["UseProxy"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Username
        {
            get { return (string)this["Username"]; }
            set { this["Username"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UseSocksProxy
        {
            get { return (bool)this["UseSocksProxy"]; }
            set { this["UseSocksProxy"] = value; }
        }
    }
}
