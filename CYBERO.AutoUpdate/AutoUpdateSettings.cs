/*
 * Holds the auto-update configuration as public fields with defaults and fills them from
 * configuration parameters in LoadAppConfig, after the base class has loaded its own values.
 * ToString gives the base text plus one labelled line per setting for logging. UpdateManager's
 * settings constructor copies the paths, the connection values and NoVersionCheck from an
 * instance, so LoadAppConfig has to run before that constructor for configured values to take
 * effect.
 */
using System;
using System.Text;
using CYBERO.Utils;

namespace CYBERO.AutoUpdate
{
    public class AutoUpdateSettings : BaseSettings
    {
        /// <summary>
        /// Read from the TEMP_PATH key, not from a key of its own name. UpdateManager uses it as
        /// PaketPath, the folder it scans for downloaded packages.
        /// </summary>
        public String PackagePath = "";
        public String BasePath = "";
        public String WorkPath = "";
        public String BackupPath = "";
        public String ClientPath = "";
        public String SW = "";
        public int LizKeyMode = 1;
        public String LizKey = "";
        public int VersionMode = 1;
        public String VersionFile = "";
        public String VersionParam = "";
        public string ServiceURL = "";
        public int UpdateMode = 1;
        public int ErrorTimeout = 180;
        public int NoUpdateTimeout = 3600;//3600 sec = 1 h
        public int CleanUpPackages = 1;
        public bool NoVersionCheck = false;

        public override void LoadAppConfig()
        {
            base.LoadAppConfig();
            // A zero LogLevel after the base load is replaced by 1; any other value is kept.
            if (LogLevel == 0) LogLevel = 1;
            PackagePath = ReadConfigParam("TEMP_PATH", "").ToString();
            BasePath = ReadConfigParam("BASE_PATH", "").ToString();
            WorkPath = ReadConfigParam("WORK_PATH", "").ToString();
            BackupPath = ReadConfigParam("BACKUP_PATH", "").ToString();
            ClientPath = ReadConfigParam("CLIENT_PATH", "").ToString();
            SW = ReadConfigParam("SW", "").ToString();
            // Convert.ToInt32 throws on a non-numeric value. Because the fields are assigned in
            // order, an exception leaves the fields below it at their earlier values.
            LizKeyMode = Convert.ToInt32(ReadConfigParam("LizKeyMode", 1));
            LizKey = ReadConfigParam("LizKey", "").ToString();
            VersionMode = Convert.ToInt32(ReadConfigParam("VersionMode", 1));
            VersionFile = ReadConfigParam("VersionFile", "").ToString();
            VersionParam = ReadConfigParam("VersionParam", "").ToString();
            ServiceURL = ReadConfigParam("ServiceURL", "").ToString();
            UpdateMode = Convert.ToInt32(ReadConfigParam("UpdateMode", 1));
            ErrorTimeout = Convert.ToInt32(ReadConfigParam("ErrorTimeout", 180));
            NoUpdateTimeout = Convert.ToInt32(ReadConfigParam("NoUpdateTimeout", 3600));
            CleanUpPackages = Convert.ToInt32(ReadConfigParam("CleanUpPackages", 1));
            // For text values Convert.ToBoolean accepts only true or false, in any letter case,
            // and throws on anything else.
            NoVersionCheck = Convert.ToBoolean(ReadConfigParam("NoVersionCheck", false));
        }
        /// <summary>
        /// LizKey and NoVersionCheck are not written, and PackagePath appears under the label
        /// TempPath.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.AppendLine();
            sb.Append("TempPath: ");
            sb.AppendLine(PackagePath);
            sb.Append("BasePath: ");
            sb.AppendLine(BasePath);
            sb.Append("WorkPath: ");
            sb.AppendLine(WorkPath);
            sb.Append("BackupPath: ");
            sb.AppendLine(BackupPath);
            sb.Append("ClientPath: ");
            sb.AppendLine(ClientPath);
            sb.Append("SW: ");
            sb.AppendLine(SW);
            sb.Append("LizKeyMode: ");
            sb.AppendLine(LizKeyMode.ToString());
            sb.Append("VersionMode: ");
            sb.AppendLine(VersionMode.ToString());
            sb.Append("VersionFile: ");
            sb.AppendLine(VersionFile);
            sb.Append("VersionParam: ");
            sb.AppendLine(VersionParam);
            sb.Append("ServiceURL: ");
            sb.AppendLine(ServiceURL);
            sb.Append("UpdateMode: ");
            sb.AppendLine(UpdateMode.ToString());
            sb.Append("CleanUpPackages: ");
            sb.AppendLine(CleanUpPackages.ToString());
            sb.Append("ErrorTimeout: ");
            sb.AppendLine(ErrorTimeout.ToString());
            sb.Append("NoUpdateTimeout: ");
            sb.AppendLine(NoUpdateTimeout.ToString());
            return sb.ToString();
        }
    }
}
