/*
 * Service settings that add a check delay and an attachment folder to the cloud client settings,
 * read from configuration after the base settings, and appended to the base text dump.
 */
using System;
using System.Linq;
using System.Text;
using CYBERO.Zeiterfassung.Service;
using Microsoft.EntityFrameworkCore;

namespace VelvoDex
{
    public class ServiceSettings : CYBERO.ComCloud.ComCloudClientSettings, IZeitCalcServiceSettings
    {
        public int CheckDelay { get; set; } = 3600;
        public string AttachmentPath { get; set; } = "";

        public override void LoadAppConfig()
        {
            base.LoadAppConfig();

            // The current value, 3600 unless changed, is passed as the default; Convert.ToInt32
            // fails on a value that is not numeric.
            CheckDelay = Convert.ToInt32( ReadConfigParam("CheckDelay", CheckDelay) );

            // The default folder is Attachments under ProgramDataPath.
            string defaultPath = System.IO.Path.Combine(ProgramDataPath, "Attachments");
            AttachmentPath = ReadConfigParam("AttachmentPath", defaultPath).ToString() ?? defaultPath;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Base settings come first, then one tab-separated name and value line per added
            // setting.
            sb.Append(base.ToString()).AppendLine();
            sb.Append("CheckDelay\t").Append(CheckDelay).AppendLine();
            sb.Append("AttachmentPath\t").Append(AttachmentPath).AppendLine();

            return sb.ToString();
        }
    }

}
