/*
 * Holds application settings as public fields and fills them from JSON configuration files and, on
 * Windows, from a product's registry entry. LoadAppConfig reads every field through
 * ReadConfigParam, and most reads pass the field's current value as the default, so a missing key
 * keeps it. If no product code was set beforehand, LoadAppConfig reads one and looks up the
 * product's data directory in the registry. From that directory it derives the connection string,
 * log path and certificate path when they are still empty, then rereads all settings from any
 * config files found there.
 */
using Microsoft.Extensions.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Linq;

namespace CYBERO.Utils
{
    [Serializable]
    public class BaseSettings
    {
        /// <summary>
        /// Source for ReadConfigParam. Each CreateConfigurationBuilder call replaces it as a whole,
        /// so keys from earlier files are no longer visible afterwards.
        /// </summary>
        private IConfiguration? config;
        /// <summary>
        /// Candidate file names, built once by InitConfigFiles and reused for every directory
        /// checked.
        /// </summary>
        private List<string>? configFiles;


        public string CnStr = "";
        public int CnType = 2;
        public int CnPool = 0;
        public int CnPoolReset = 500;
        public bool LogOff;
        public string LogPath = "";
        public int LogLevel;
        public int LogSize = 1024;
        public int ProxyPort;
        public string ProxyHost = "";
        public string ProxyUser = "";
        public string ProxyPwd = "";
        public string SmtpServer = "smtprelay.mailservice.example";
        public int SmtpPort = 25;
        public string SmtpUser = "mailrelayuser";
        public string SmtpPwd = "<smtp-password>";
        public string EMailDisplayName = "";
        public int LanguageID = 1;
        public bool UseAlkSingleSearch;
        public bool UseGoogleGeocoding;
        public bool UseInfowareGeocoding;
        public string InfowareDataPath = "";
        public int InfowareLogLevel;
        public int ProductCode;
        public string TlsVersion = "Tls12";
        public int SslTimeout = 30;
        public string SslCertificate = "";
        public string SslCertificatePwd = "<certificate-password>";
        public string ProgramDataPath = "";


        public BaseSettings()
        {
            CreateConfigurationBuilder();
        }

        /// <summary>
        /// Uses the given configuration as is; the file list is only built later, when a config
        /// file check needs it.
        /// </summary>
        public BaseSettings(IConfiguration aConfig)
        {
            config = aConfig;
        }

        /// <summary>
        /// Adds each candidate file as optional JSON, so absent files are skipped. With the
        /// standard builder, a key in a later file overrides the same key from an earlier one, so
        /// product.json has the last word. With an empty aPath the names stay relative.
        /// </summary>
        public void CreateConfigurationBuilder(string aPath = "")
        {
            InitConfigFiles();

            IConfigurationBuilder configBuilder = new ConfigurationBuilder();
            foreach (string file in configFiles)
            {
                configBuilder.AddJsonFile(Path.Combine(aPath, file), true);
            }
            config = configBuilder.Build();
        }

        /// <summary>
        /// DoLoadAppConfig does not read ProductCode, so it is read here only while still 0. A code
        /// set beforehand skips the registry step entirely.
        /// </summary>
        public virtual void LoadAppConfig()
        {
            DoLoadAppConfig();

            if (ProductCode == 0)
            {
                ProductCode = Convert.ToInt32(ReadConfigParam("ProductCode", 0));
                ReadProductRegistryDataPath(ProductCode);
            }
        }

        /// <summary>
        /// Can run twice. The second pass, after the registry step, uses the values from the first
        /// pass and the derived values as defaults, so only keys present in the new files change
        /// them. CnPool, CnPoolReset and LOGOFF use fixed defaults instead and are reset when their
        /// keys are absent. A value that Convert cannot parse makes its exception leave this
        /// method.
        /// </summary>
        private void DoLoadAppConfig()
        {
            CnStr = ReadConfigParam("CnStr", CnStr).ToString();
            // The upper-case spelling is read only while CnStr is still empty.
            if (CnStr.Length == 0)
            {
                CnStr = ReadConfigParam("CNSTR", CnStr).ToString();
            }
            CnType = Convert.ToInt32(ReadConfigParam("CnType", CnType));

            CnPool = Convert.ToInt32(ReadConfigParam("CnPool", 0));
            CnPoolReset = Convert.ToInt32(ReadConfigParam("CnPoolReset", 500));

            LogOff = Convert.ToBoolean(ReadConfigParam("LOGOFF", false));

            LogPath = ReadConfigParam("LogPath", LogPath).ToString();
            // Alternate spellings are tried in order only while the value is still empty. For
            // example, with LogPath unset and LOG_PATH set, LOG_PATH wins and LOGPATH is not read.
            if (LogPath.Length == 0)
            {
                LogPath = ReadConfigParam("LOG_PATH", LogPath).ToString();
            }
            if (LogPath.Length == 0)
            {
                LogPath = ReadConfigParam("LOGPATH", LogPath).ToString();
            }
            LogLevel = Convert.ToInt32(ReadConfigParam("LogLevel", LogLevel));
            // 0 counts as unset, so an explicit LogLevel of 0 still lets LOG_LEVEL and then
            // LOGLEVEL replace it.
            if (LogLevel == 0)
            {
                LogLevel = Convert.ToInt32(ReadConfigParam("LOG_LEVEL", LogLevel));
            }
            if (LogLevel == 0)
            {
                LogLevel = Convert.ToInt32(ReadConfigParam("LOGLEVEL", LogLevel));
            }
            LogSize = Convert.ToInt32(ReadConfigParam("LogSize", LogSize));


            LanguageID = Convert.ToInt32(ReadConfigParam("LanguageID", LanguageID));


            ProxyHost = ReadConfigParam("ProxyHost", ProxyHost).ToString();
            if (ProxyHost == "")
            {
                ProxyHost = ReadConfigParam("PROXY_ADR", ProxyHost).ToString();
            }
            ProxyPort = Convert.ToInt32(ReadConfigParam("ProxyPort", ProxyPort));
            // The legacy port key is tried only when a proxy host is configured. Without a host,
            // ProxyPort keeps what the first key or the field gave.
            if (ProxyPort == 0 && ProxyHost != "")
            {
                ProxyPort = Convert.ToInt32(ReadConfigParam("PROXY_PORT", ProxyPort));
            }

            ProxyUser = ReadConfigParam("ProxyUser", ProxyUser).ToString();
            // Likewise, user and password fall back to their legacy keys only when a host is set
            // and the first key left them empty.
            if (ProxyHost != "" && ProxyUser == "")
            {
                ProxyUser = ReadConfigParam("PROXY_USER", ProxyUser).ToString();
            }
            ProxyPwd = ReadConfigParam("ProxyPwd", ProxyPwd).ToString();
            if (ProxyHost != "" && ProxyPwd == "")
            {
                ProxyPwd = ReadConfigParam("PROXY_PWD", ProxyPwd).ToString();
            }


            SmtpServer = ReadConfigParam("SmtpServer", SmtpServer).ToString();
            SmtpPort = Convert.ToInt32(ReadConfigParam("SmtpPort", SmtpPort));
            SmtpUser = ReadConfigParam("SmtpUser", SmtpUser).ToString();
            SmtpPwd = ReadConfigParam("SmtpPwd", SmtpPwd).ToString();
            EMailDisplayName = ReadConfigParam("MailDisplayName", EMailDisplayName).ToString();


            UseAlkSingleSearch = Convert.ToBoolean(ReadConfigParam("UseAlkSingleSearch", UseAlkSingleSearch));
            UseGoogleGeocoding = Convert.ToBoolean(ReadConfigParam("UseGoogleGeocoding", UseGoogleGeocoding));
            UseInfowareGeocoding = Convert.ToBoolean(ReadConfigParam("UseInfowareGeocoding", UseInfowareGeocoding));
            InfowareLogLevel = Convert.ToInt32(ReadConfigParam("InfowareLogLevel", InfowareLogLevel));
            InfowareDataPath = ReadConfigParam("InfowareDataPath", InfowareDataPath).ToString();


            TlsVersion = ReadConfigParam("TlsVersion", TlsVersion).ToString();
            SslTimeout = Convert.ToInt32(ReadConfigParam("SslTimeout", SslTimeout));
            SslCertificate = ReadConfigParam("SslCertificate", SslCertificate).ToString();


            try
            {
                // An empty LogPath makes CreateDirectory throw. That and any other failure are
                // swallowed, so a missing log directory is not reported here.
                Directory.CreateDirectory(LogPath);
            }
            catch
            {
                // ignore exception
            }

            // Unlike most fields, the default here is a fixed literal rather than the current
            // value, so a pass without this key resets it.
            SslCertificatePwd = ReadConfigParam("SslCertificatePwd", "<certificate-password>").ToString();
        }

        /// <summary>
        /// Returns the configured value as a string when the key exists, otherwise aDefaultValue
        /// unchanged, so callers convert with ToString or Convert. Any exception, such as one from
        /// a null configuration, also yields the default.
        /// </summary>
        public object ReadConfigParam(string aParamname, object aDefaultValue)
        {
            try
            {
                if (config[aParamname] != null)
                {
                    return config[aParamname].ToString();
                }
                else
                {
                    return aDefaultValue;
                }
            }
            catch
            {
                return aDefaultValue;
            }
        }

        public void WriteConfigParam(string aParamname, string aValue)
        {
        }

        /// <summary>
        /// Passwords appear only as *** or as an empty string, and the connection string goes
        /// through DbPool.MaskConnectionString. The certificate password is left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder lwInfo = new();

            lwInfo.Append("CnStr: ").AppendLine(DbPool.MaskConnectionString(CnStr));
            lwInfo.Append("CnType: ").AppendLine(CnType.ToString());
            lwInfo.Append("CnPool: ").AppendLine(CnPool.ToString());
            lwInfo.AppendLine();
            lwInfo.Append("LogPath: ").AppendLine(LogPath);
            lwInfo.Append("LogLevel: ").AppendLine(LogLevel.ToString());
            lwInfo.Append("LogSize: ").AppendLine(LogSize.ToString());
            lwInfo.AppendLine();
            lwInfo.Append("ProxyHost: ").AppendLine(ProxyHost);
            lwInfo.Append("ProxyPort: ").AppendLine(ProxyPort.ToString());
            lwInfo.Append("ProxyUser: ").AppendLine(ProxyUser);
            lwInfo.Append("ProxyPwd: ").AppendLine(string.IsNullOrEmpty(ProxyPwd) ? "" : "***");
            lwInfo.AppendLine();
            lwInfo.Append("SmtpServer: ").AppendLine(SmtpServer);
            lwInfo.Append("SmtpPort: ").AppendLine(SmtpPort.ToString());
            lwInfo.Append("SmtpUser: ").AppendLine(SmtpUser);
            lwInfo.Append("SmtpPwd: ").AppendLine(string.IsNullOrEmpty(SmtpPwd) ? "" : "***");

            lwInfo.Append("TlsVersion: ").AppendLine(TlsVersion);
            lwInfo.Append("SslTimeout: ").AppendLine(SslTimeout.ToString());
            lwInfo.Append("SslCertificate: ").AppendLine(SslCertificate);

            return lwInfo.ToString();
        }

        /// <summary>
        /// Runs once per instance; later calls keep the cached list. The app-specific entry uses
        /// GetAppName, so a process named worker adds appsettings.worker.json.
        /// </summary>
        private void InitConfigFiles()
        {
            if (configFiles != null)
            {
                return;
            }

            configFiles = new List<string>
            {
                "appsettings.json",
                "appsettings.local.json",
                "appsettings.Development.json",
                "appsettings.development.json",
                "appsettings." + GetAppName() + ".json",
                "product.json"
            };
        }

        /// <summary>
        /// Prefers the running executable's file name without extension. If that lookup throws or
        /// yields nothing, it falls back to the entry assembly name, then the executing assembly
        /// name, then Default.
        /// </summary>
        public string GetAppName()
        {
            try
            {
                var processPath = Process.GetCurrentProcess().MainModule?.FileName;
                if (!string.IsNullOrWhiteSpace(processPath))
                {
                    return Path.GetFileNameWithoutExtension(processPath);
                }
            }
            catch { }

            var entryAssemblyName = Assembly.GetEntryAssembly()?.GetName().Name;
            if (entryAssemblyName == null)
            {
                entryAssemblyName = Assembly.GetExecutingAssembly().GetName().Name ?? "Default";
            }
            return entryAssemblyName;
        }

        public void ReadProductRegistryDataPath(int aProductCode)
        {
            // Codes not defined in ProductCodes end here with nothing changed.
            if (!Enum.GetValues(typeof(ProductCodes)).Cast<ProductCodes>().Any(e => (int)e == aProductCode))
            {
                return;
            }

            // Each listed code maps to a registry key. A defined code that is not listed falls to
            // the default branch and returns below.
            string lwRegistryPath;
            ProductCodes pcode = (ProductCodes)aProductCode;
            switch (pcode)
            {
                case ProductCodes.tacholog2:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\TorneLix\TachoLOG2";
                    break;
                case ProductCodes.tacholog2Server:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\TorneLix\TachoLOG2 - Server";
                    break;
                case ProductCodes.tacholog2Client:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\TorneLix\TachoLOG2 - Client";
                    break;
                case ProductCodes.tacholog2Terminal:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\TorneLix\TachoLOG2 - Softwareterminal";
                    break;

                case ProductCodes.zaarcNext:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\ralrino\zaarc.next";
                    break;
                case ProductCodes.zaarcNextServer:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\ralrino\zaarc.next - Server";
                    break;
                case ProductCodes.zaarcNextClient:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\ralrino\zaarc.next - Client";
                    break;
                case ProductCodes.zaarcNextTerminal:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\ralrino\zaarc.next - Softwareterminal";
                    break;

                case ProductCodes.kiArcDesk:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Dravitra\KI-ARC desk";
                    break;
                case ProductCodes.kiArcDeskServer:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dravitra\KI-ARC desk - Server";
                    break;
                case ProductCodes.kiArcDeskClient:
                    lwRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Dravitra\KI-ARC desk - Client";
                    break;

                default:
                    lwRegistryPath = "";
                    break;
            }
            if (lwRegistryPath == "")
            {
                return;
            }

            string dataPath = "";
            // Off Windows the registry is not read, dataPath stays empty, and the method ends.
            if (OperatingSystem.IsWindows())
            {
                // If the key is missing, GetValue returns null. The empty check below lets null
                // through, but Directory.Exists(null) is false, so the method still ends.
                dataPath = (string)Microsoft.Win32.Registry.GetValue(lwRegistryPath, "DataPath", "");
            }
            if (dataPath == "")
            {
                return;
            }
            if (!Directory.Exists(dataPath))
            {
                return;
            }
            ProgramDataPath = dataPath;

            // A connection string is derived only when configuration gave none. Five of the mapped
            // codes get SQLite and the rest get Firebird.
            if (CnStr == "")
            {
                CnType = pcode switch
                {
                    ProductCodes.tacholog2 or ProductCodes.tacholog2Terminal or ProductCodes.zaarcNext or ProductCodes.zaarcNextTerminal or ProductCodes.kiArcDesk => DbUtils.ctSQLite,
                    _ => DbUtils.ctFirebird,
                };
                if (CnType == DbUtils.ctSQLite)
                {
                    // The SQLite database is data/work.db under the data directory. For example,
                    // dataPath /srv/app gives Data Source = /srv/app/data/work.db.
                    CnStr = "Data Source = " + Path.Combine(dataPath, "data", "work.db");
                }
                else
                if (CnType == DbUtils.ctFirebird)
                {
                    string lwPort = "";
                    string lwPwd = "";
                    // Port and password values are chosen per product family; the database file is
                    // data/work.fdb under the data directory.
                    switch (pcode)
                    {
                        case ProductCodes.tacholog2:
                        case ProductCodes.tacholog2Server:
                        case ProductCodes.tacholog2Client:
                        case ProductCodes.tacholog2Terminal:
                            lwPort = "###PORT5PELMEMEX###";
                            lwPwd = "###PWD5PELMEMEX###";
                            break;
                        case ProductCodes.zaarcNext:
                        case ProductCodes.zaarcNextServer:
                        case ProductCodes.zaarcNextClient:
                        case ProductCodes.zaarcNextTerminal:
                        case ProductCodes.kiArcDesk:
                        case ProductCodes.kiArcDeskServer:
                        case ProductCodes.kiArcDeskClient:
                            lwPort = "###PORT5ZA###";
                            lwPwd = "###PWD5ZA###";
                            break;
                    }
                    CnStr = "Server=127.0.0.1;Port=" + lwPort + ";Database=" + Path.Combine(dataPath, "data", "work.fdb") + ";DIALECT=3;User=###USER###" + ";Password=" + lwPwd;
                }
            }

            // The log folder is LogFiles/postfix under the data directory. The postfix is the app
            // name with every occurrence of the family folder name removed, ignoring case, and one
            // leading underscore dropped. For example, family folder abc and app name abc_Sync
            // give LogFiles/Sync. An app named just abc gives an empty postfix, which Path.Combine
            // skips, so its logs land directly in LogFiles.
            if (LogPath == "")
            {
                string lwProductPath = pcode switch
                {
                    ProductCodes.tacholog2 or
                        ProductCodes.tacholog2Server or
                        ProductCodes.tacholog2Client or
                        ProductCodes.tacholog2Terminal => "tacholog2",
                    ProductCodes.zaarcNext or
                        ProductCodes.zaarcNextServer or
                        ProductCodes.zaarcNextClient or
                        ProductCodes.zaarcNextTerminal => "zaarc.next",
                    ProductCodes.kiArcDesk or
                        ProductCodes.kiArcDeskServer or
                        ProductCodes.kiArcDeskClient => "KI.ARC.desk",
                    _ => "",
                };

                string lwPostfix = GetAppName();
                if (!lwProductPath.Equals(""))
                {
                    lwPostfix = lwPostfix.Replace(lwProductPath, "", StringComparison.OrdinalIgnoreCase);
                }

                lwPostfix = lwPostfix.StartsWith('_') ? lwPostfix[1..] : lwPostfix;
                LogPath = Path.Combine(dataPath, "LogFiles", lwPostfix);
            }

            // Without a configured certificate, a fixed .pfx file name in the application's base
            // directory is used.
            if (SslCertificate == "")
            {
                SslCertificate = Path.Combine(AppContext.BaseDirectory, "tornelix.pfx");
            }

            // When the data directory holds any candidate config file, the configuration is
            // rebuilt from that directory alone and every setting is read again, so its files
            // override the first pass. The registry step is not repeated, because DoLoadAppConfig
            // does not call it.
            if (CheckConfigFileExists(dataPath))
            {
                CreateConfigurationBuilder(dataPath);
                DoLoadAppConfig();
            }

        }

        /// <summary>
        /// True when at least one candidate file name exists under aPath.
        /// </summary>
        private bool CheckConfigFileExists(string aPath = "")
        {
            InitConfigFiles();

            return configFiles.Any(f => File.Exists(Path.Combine(aPath, f)));
        }
    }
}
