/*
 * Holds the client and the service settings. Each class starts from field defaults, and
 * LoadAppConfig overrides them by reading named keys through ReadConfigParam after the base class
 * has loaded its own values. The client side turns ConnectMode into feature flags and derives the
 * function register file path from the executable name. The service side sets ports, worker counts
 * and the operation mode; ClientRegister reads its GUID and operationMode when routing packets. In
 * both classes, ToString lists selected values line by line.
 */
using Google.Apis.Auth.OAuth2;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Text;
using CYBERO.Utils;
using CYBERO.Utils.Networking;

namespace CYBERO.ComCloud
{
    public class ComCloudClientSettings : BaseSettings
    {
        /// <summary>
        /// ConnectMode is a bit set: 1 enables TCP, 4 enables REST and 8 enables temporary TCP. The
        /// default 7 turns TCP and REST on and temporary TCP off.
        /// </summary>
        public bool TcpEnabled => (ConnectMode & 1) > 0;
        public bool TemporaryTcpEnabled => (ConnectMode & 8) > 0;
        public bool RestEnabled => (ConnectMode & 4) > 0;

        public string Host { get; set; } = "comservice.example";

        public int Port { get; set; } = 7029;

        public bool UseSSL { get; set; } = true;

        public string RestURL { get; set; } = "https://comservice.example:7032/";

        public int PacketPullIntervall { get; set; } = 30;

        public int TempTcpTimeout { get; set; } = 60;

        public string GUID { get; set; } = "GENERATE";

        public int ServiceMode { get; set; } = 2;

        public int ConnectMode { get; set; } = 7;

        public byte AppType { get; set; }

        /// <summary>
        /// Holds only a file name until LoadAppConfig replaces it with a full path.
        /// </summary>
        public string FunctionRegisterPath { get; set; } = "functioncalls.json";

        public ComCloudClientSettings() : base()
        {
        }

        public ComCloudClientSettings(IConfiguration aConfig) : base(aConfig)
        {
        }

        public override void LoadAppConfig()
        {
            base.LoadAppConfig();
            // ReadConfigParam gets the current value as fallback, so a missing key keeps the
            // initializer or a previously loaded value.
            Host = ReadConfigParam("ComsHost", Host).ToString() ?? Host;
            Port = Convert.ToInt32(ReadConfigParam("ComsPort", Port));
            UseSSL = Convert.ToBoolean(ReadConfigParam("ComsUseSsl", UseSSL));
            RestURL = ReadConfigParam("ComsRestUrl", RestURL).ToString() ?? RestURL;
            ServiceMode = Convert.ToInt32(ReadConfigParam("ComsServiceMode", ServiceMode));
            ConnectMode = Convert.ToInt32(ReadConfigParam("ComsConnectMode", ConnectMode));
            // On Windows, bit 8 is swapped for plain TCP: bit 1 is set, then masking with 247
            // clears bit 8. For example, 12 becomes 13 and then 5, leaving TCP and REST enabled.
            if (OperatingSystem.IsWindows() && ((ConnectMode & 8) == 8))
            {
                // Die temporäre TCP für Defaultplatform Windows abschalten
                ConnectMode = ConnectMode | 1;
                ConnectMode = ConnectMode & 247;
            }
            GUID = ReadConfigParam("GUID", GUID).ToString() ?? GUID;
            // Unlike the other keys, this falls back to the literal 0 rather than the current
            // AppType.
            AppType = Convert.ToByte(ReadConfigParam("ComsAppType", 0)); // 0 = Wert aus GUID nehmen
            // The executable name prefixes the file name; for example, a process named app with
            // ProgramDataPath /data yields /data/app_functioncalls.json.
            string exefile = Path.GetFileNameWithoutExtension(Environment.ProcessPath) ?? "";
            string fcdpath = "";
            if (ProgramDataPath != "")
            {
                fcdpath = Path.Combine(ProgramDataPath, exefile + "_" + FunctionRegisterPath);
            }
            else
            {
                // With no ProgramDataPath, the file goes next to the executable; a null
                // ProcessPath gives an empty directory and so a path relative to the working
                // directory.
                fcdpath = Path.GetDirectoryName(Environment.ProcessPath) ?? "";
                fcdpath = Path.Combine(fcdpath, exefile + "_" + FunctionRegisterPath);
            }
            // A FunctionRegisterPath key replaces the derived path completely.
            FunctionRegisterPath = ReadConfigParam("FunctionRegisterPath", fcdpath).ToString() ?? fcdpath;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(base.ToString());
            sb.Append("Host:\t\t").AppendLine(Host);
            sb.Append("Port:\t\t").AppendLine(Port.ToString());
            sb.Append("UseSSL:\t\t").AppendLine(UseSSL.ToString());
            sb.Append("RestURL:\t\t").AppendLine(RestURL);
            sb.Append("ServiceMode:\t\t").AppendLine(ServiceMode.ToString());
            sb.Append("ConnectMode:\t\t").AppendLine(ConnectMode.ToString());
            sb.Append("GUID:\t\t").AppendLine(GUID);
            return sb.ToString();
        }
    }

    public class ComCloudServiceSettings : BaseSettings
    {
        /// <summary>
        /// These are public fields rather than properties; the values here apply until
        /// LoadAppConfig runs.
        /// </summary>
        public int ClientPort = 7030;
        public int ClientSslPort = 7029;
        public int RestSrvPort = 7032;
        public int CrossPort = 7033;

        public int ClientWorkerCount = 4;
        public int CrossWorkerCount = 1;

        public int ClientInfoInterval = 60;

        public OperationMode operationMode = OperationMode.CloudNode;

        public string GUID = "";

        public string DefaultGateway = "comservice.example";
        public int GatewayPort = 7029;

        public string ListenAddr = "";
        public string SslListenAddr = "";
        public bool MultiInstance = false;
        public string AttachmentDir = "";

        public override void LoadAppConfig()
        {
            base.LoadAppConfig();
            // Each key here falls back to a fixed literal, not the current field value, so a
            // missing key resets the field; for GatewayPort that literal is 7030, while the
            // initializer is 7029.
            ClientPort = Convert.ToInt32(ReadConfigParam("ClientPort", 7030));
            ClientSslPort = Convert.ToInt32(ReadConfigParam("ClientSslPort", 7029));
            RestSrvPort = Convert.ToInt32(ReadConfigParam("RestSrvPort", 7032));
            CrossPort = Convert.ToInt32(ReadConfigParam("CrossPort", 7033));
            ClientWorkerCount = Convert.ToInt32(ReadConfigParam("ClientWorkerCount", 4));
            CrossWorkerCount = Convert.ToInt32(ReadConfigParam("CrossWorkerCount", 1));
            ClientInfoInterval = Convert.ToInt32(ReadConfigParam("ClientInfoInterval", 60));
            // The integer read, with fallback 1, is cast straight to OperationMode.
            operationMode = (OperationMode)Convert.ToInt32(ReadConfigParam("OperationMode", 1));
            // The null-conditional and null-coalescing operators turn a null result into an empty
            // string.
            GUID = ReadConfigParam("GUID", "")?.ToString() ?? "";
            DefaultGateway = ReadConfigParam("DefaultGateway", "comservice.example")?.ToString() ?? "comservice.example";
            GatewayPort = Convert.ToInt32(ReadConfigParam("GatewayPort", 7030));
            ListenAddr = ReadConfigParam("ListenAddr", "")?.ToString() ?? "";
            SslListenAddr = ReadConfigParam("SslListenAddr", "")?.ToString() ?? "";
            MultiInstance = Convert.ToBoolean(ReadConfigParam("MultiInstance", false));
            AttachmentDir = ReadConfigParam("AttachmentDir", "")?.ToString() ?? "";
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(base.ToString());
            sb.Append("ClientPort: ").Append(ClientPort).AppendLine();
            sb.Append("ClientSslPort: ").Append(ClientSslPort).AppendLine();
            sb.Append("RestSrvPort: ").Append(RestSrvPort).AppendLine();
            sb.Append("CrossPort: ").Append(CrossPort).AppendLine();
            sb.Append("ClientWorkerCount: ").Append(ClientWorkerCount).AppendLine();
            sb.Append("CrossWorkerCount: ").Append(CrossWorkerCount).AppendLine();
            sb.Append("ClientInfoInterval: ").Append(ClientInfoInterval).AppendLine();
            sb.Append("OperationMode: ").Append(this.operationMode).AppendLine();
            sb.Append("GUID: ").Append(GUID).AppendLine();
            sb.Append("DefaultGateway: ").Append(DefaultGateway).AppendLine();
            sb.Append("GatewayPort: ").Append(GatewayPort).AppendLine();
            sb.Append("ListenAddr: ").Append(ListenAddr).AppendLine();
            sb.Append("SslListenAddr: ").Append(SslListenAddr).AppendLine();
            sb.Append("MultiInstance: ").Append(MultiInstance).AppendLine();
            return sb.ToString();
        }

    }
}
