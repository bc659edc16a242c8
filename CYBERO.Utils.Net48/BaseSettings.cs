/*
 * Holds connection, logging, proxy, mail, feature and TLS settings as public fields with built-in
 * defaults, and fills them from the application's appSettings when LoadAppConfig is called. Every
 * read goes through ReadConfigParam, which returns the configured string or the given default, so
 * numeric and boolean fields are converted afterwards. Several settings accept alternative key
 * spellings that are tried only when the first key yields an empty or zero value. WriteConfigParam
 * writes one key back to the executable's config file, and ToString lists a subset of the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;

namespace CYBERO.Utils
{
    /// <summary>
    /// Marked serializable so the whole settings object can go through the .NET serialization
    /// formatters.
    /// </summary>
    [Serializable]
    public class BaseSettings
    {
        #region Properties

        public string CnStr = "";
        public int CnType = 2;
        public int CnPool = 0;
        public int CnPoolReset = 500;

        public bool LogOff = false;
        public string LogPath = "";
        public int LogLevel = 0;
        public int LogSize = 1024;

        public string ProxyHost = "";
        public int ProxyPort = 0;
        public string ProxyUser = "";
        public string ProxyPwd = "";

        public string SmtpServer = "smtprelay.example";
        public int SmtpPort = 25;
        public string SmtpUser = "relaymailuser";
        public string SmtpPwd = "<SMTP_PASSWORD>";
        public string EMailDisplayName = "";

        public int LanguageID = 1;

        public bool UseAlkSingleSearch = false;

        public bool UseGoogleGeocoding = false;

        public string TlsVersion = "Tls12";
        public int SslTimeout = 30;
        public string SslCertificate = "";
        
        #endregion
        

        #region Methods

        /// <summary>
        /// Fields keep their defaults until this runs. A present value that does not parse, such as
        /// CnType=abc or LOGOFF=1, makes Convert throw; the exception leaves this method with the
        /// fields read so far already changed.
        /// </summary>
        public virtual void LoadAppConfig()
        {
            this.CnStr = this.ReadConfigParam("CnStr", "").ToString();
            // CnStr wins when non-empty; the upper-case key is consulted only if CnStr is missing
            // or empty.
            if (this.CnStr.Length == 0) this.CnStr = this.ReadConfigParam("CNSTR", "").ToString();
            this.CnType = Convert.ToInt32(this.ReadConfigParam("CnType", 2));
            this.CnPool = Convert.ToInt32(this.ReadConfigParam("CnPool", 0));
            this.CnPoolReset = Convert.ToInt32(this.ReadConfigParam("CnPoolReset", 500));
            this.LogOff = Convert.ToBoolean(this.ReadConfigParam("LOGOFF", false));
            this.LogPath = this.ReadConfigParam("LogPath", "").ToString();
            if (this.LogPath.Length == 0) this.LogPath = this.ReadConfigParam("LOG_PATH", "").ToString();
            if (this.LogPath.Length == 0) this.LogPath = this.ReadConfigParam("LOGPATH", "").ToString();
            this.LogLevel = Convert.ToInt32(this.ReadConfigParam("LogLevel", 0));
            // Because the fallback triggers on zero, an explicit LogLevel of 0 still lets
            // LOG_LEVEL, and then LOGLEVEL, supply the level.
            if (this.LogLevel == 0) this.LogLevel = Convert.ToInt32(this.ReadConfigParam("LOG_LEVEL", 0));
            if (this.LogLevel == 0) this.LogLevel = Convert.ToInt32(this.ReadConfigParam("LOGLEVEL", 0));
            this.LogSize = Convert.ToInt32(this.ReadConfigParam("LogSize", 1024));
            this.LanguageID = Convert.ToInt32(this.ReadConfigParam("LanguageID", 1));

            this.ProxyHost = this.ReadConfigParam("ProxyHost", "").ToString();
            // PROXY_ADR is read only when ProxyHost is missing or empty.
            if (this.ProxyHost == "") this.ProxyHost = this.ReadConfigParam("PROXY_ADR", "").ToString();
            this.ProxyPort = Convert.ToInt32(this.ReadConfigParam("ProxyPort", 0));
            // The other PROXY_* keys are read only when a host is known: ProxyHost set and
            // ProxyPort absent makes PROXY_PORT the port, while without a host PROXY_PORT,
            // PROXY_USER and PROXY_PWD are ignored.
            if (this.ProxyPort == 0 && this.ProxyHost != "") this.ProxyPort = Convert.ToInt32(this.ReadConfigParam("PROXY_PORT", 0));
            this.ProxyUser = this.ReadConfigParam("ProxyUser", "").ToString();
            if (this.ProxyHost != "" && this.ProxyUser == "") this.ProxyUser = this.ReadConfigParam("PROXY_USER", "").ToString();
            this.ProxyPwd = this.ReadConfigParam("ProxyPwd", "").ToString();
            if (this.ProxyHost != "" && this.ProxyPwd == "") this.ProxyPwd = this.ReadConfigParam("PROXY_PWD", "").ToString();

            this.SmtpServer = this.ReadConfigParam("SmtpServer", "smtprelay.example").ToString();
            this.SmtpPort = Convert.ToInt32(this.ReadConfigParam("SmtpPort", 25));
            this.SmtpUser = this.ReadConfigParam("SmtpUser", "relaymailuser").ToString();
            this.SmtpPwd = this.ReadConfigParam("SmtpPwd", "<SMTP_PASSWORD>").ToString();
            this.EMailDisplayName = this.ReadConfigParam("MailDisplayName", "").ToString();
            
            this.UseAlkSingleSearch = Convert.ToBoolean(this.ReadConfigParam("UseAlkSingleSearch", false));
            this.UseGoogleGeocoding = Convert.ToBoolean(this.ReadConfigParam("UseGoogleGeocoding", false));

            this.TlsVersion = this.ReadConfigParam("TlsVersion", "Tls12").ToString();
            this.SslTimeout = Convert.ToInt32(this.ReadConfigParam("SslTimeout", 30));
            this.SslCertificate = this.ReadConfigParam("SslCertificate", "").ToString();
        }

        /// <summary>
        /// Returns the raw appSettings string when the key exists, otherwise aDefaultValue in its
        /// own type, so callers must convert. Any exception, for example from a malformed config
        /// file, is swallowed and also yields the default.
        /// </summary>
        public object ReadConfigParam(string aParamname, object aDefaultValue)
        {
            try
            {
                if (ConfigurationManager.AppSettings[aParamname] != null) return ConfigurationManager.AppSettings[aParamname].ToString();
                else return aDefaultValue;
            }
            catch
            {
                return aDefaultValue;
            }
        }

        /// <summary>
        /// The key is removed before Add so that afterwards it holds just aValue.
        /// </summary>
        public void WriteConfigParam(string aParamname, string aValue)
        {
            Configuration lDefaultConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            lDefaultConfig.AppSettings.Settings.Remove(aParamname);
            lDefaultConfig.AppSettings.Settings.Add(aParamname, aValue);
            // Saves the file of the running executable. The appSettings already loaded and read by
            // ReadConfigParam are cached and may keep the old value until that section is
            // refreshed.
            lDefaultConfig.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Lists connection, logging, proxy, mail and TLS fields one per line, in groups separated
        /// by blank lines. LogOff, CnPoolReset, LanguageID, EMailDisplayName and the two Use flags
        /// are not included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder ls = new StringBuilder();
            ls.Append("CnStr: ").AppendLine(this.CnStr);
            ls.Append("CnType: ").AppendLine(this.CnType.ToString());
            ls.Append("CnPool: ").AppendLine(this.CnPool.ToString());
            ls.AppendLine();
            ls.Append("LogPath: ").AppendLine(this.LogPath);
            ls.Append("LogLevel: ").AppendLine(this.LogLevel.ToString());
            ls.Append("LogSize: ").AppendLine(this.LogSize.ToString());
            ls.AppendLine();
            ls.Append("ProxyHost: ").AppendLine(this.ProxyHost);
            ls.Append("ProxyPort: ").AppendLine(this.ProxyPort.ToString());
            ls.Append("ProxyUser: ").AppendLine(this.ProxyUser);
            ls.Append("ProxyPwd: ").AppendLine(this.ProxyPwd);
            ls.AppendLine();
            ls.Append("SmtpServer: ").AppendLine(this.SmtpServer);
            ls.Append("SmtpPort: ").AppendLine(this.SmtpPort.ToString());
            ls.Append("SmtpUser: ").AppendLine(this.SmtpUser);
            ls.Append("SmtpPwd: ").AppendLine(this.SmtpPwd);
            ls.Append("TlsVersion: ").AppendLine(this.TlsVersion);
            ls.Append("SslTimeout: ").AppendLine(this.SslTimeout.ToString());
            ls.Append("SslCertificate: ").AppendLine(this.SslCertificate);
            return ls.ToString();
        }

        #endregion
    }
}
