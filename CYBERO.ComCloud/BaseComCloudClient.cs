/*
 * Wraps a ComCloudConnection as a client, built either from ready settings or from configuration.
 * Init resolves the client GUID, creates the connection, attaches the default call and result
 * handlers, and starts it. After Init, the other members forward to that shared connection: push
 * setup, heartbeat, background and foreground switching, stopping, and remote function calls whose
 * parameters and access token are serialized to JSON. CalledFunction describes one function call
 * and formats it as a tab-separated line.
 */
using Microsoft.Extensions.Configuration;
using Plugin.FirebasePushNotifications;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using CYBERO.Utils.Networking;
// ReSharper disable InconsistentlySynchronizedField

namespace CYBERO.ComCloud
{
    public class BaseComCloudClient
    {
        public ComCloudClientSettings Settings { get;  }

        public virtual string DefaultEndpoint { get => _defaultEndpoint; set => _defaultEndpoint = value; }
        public virtual string AccessToken { get => _accessToken; set => _accessToken = value; }

        public
        event EventHandler<GuidChangedEventArgs>? GuidChanged;

        public string GUID { get; set; } = "";
        /// <summary>
        /// Only a changed token is stored. It is then marked as not yet transferred and push
        /// information is sent again, so setting the same value twice sends nothing.
        /// </summary>
        public string FcmToken
        {
            set
            {               
                if (_connection.FcmData.DeviceToken != value)
                {
                    _connection.FcmData.DeviceToken = value;
                    _connection.FcmData.Transferred = false;
                    _connection.SendPushInformation();
                }                
            }
            get =>
                _connection.FcmData.DeviceToken;
           
        }
        
        protected string _defaultEndpoint = "";
        protected string _accessToken = "";
        protected ComCloudConnection _connection;
        private IFirebasePushNotification? _pushNotification;
        

        public BaseComCloudClient(ComCloudClientSettings settings)
        {

            Settings = settings;
            
        }

        /// <summary>
        /// Settings are built from the configuration before LoadAppConfig runs. The push plugin may
        /// be null and is kept only to be handed to the connection in InitPush.
        /// </summary>
        public BaseComCloudClient(IConfiguration aConfig, IFirebasePushNotification? pushNotification = null)
        {
            Settings = new(aConfig);
            Settings.LoadAppConfig();
            _pushNotification = pushNotification;
        }

        /// <summary>
        /// Initialisiert - stellt Verbindung her
        /// </summary>
        public virtual bool Init()
        {

            _GetGUID();
            // If no GUID was resolved, for example because the setting is empty, Init returns
            // false before any connection is created.
            if (GUID == "") return false;

            _connection = new ComCloudConnection(Settings);

            // The handlers are attached before _connection.Init() is called.
            _connection.OnFunctionCalledDefault += OnFunctionCalledDefault;
            _connection.OnFunctionResultDefault += OnFunctionResultDefault;

            _connection.IsServer = false;
            _connection.UseSSL = Settings.UseSSL;
            _connection.Init();            
            return true;
        }
        protected virtual void OnFunctionCalledDefault(FunctionCallDescriptor aDescriptor)
        {
            // Incoming calls that no override handles are answered with frUnknownFunction and an
            // empty payload. The answer goes to the caller's Source under its ResultIdent.
            _connection.SendFunctionResult(aDescriptor.Source, aDescriptor.ResultIdent, CrossPacket.frUnknownFunction, new byte[0]);
        }
        protected virtual void OnFunctionResultDefault(FunctionResultDescriptor aDescriptor, CalledFunction aCalledFunction)
        {
        }
        public virtual async Task InitPush()
        {
            await _connection.InitPush(_pushNotification);           
        }
        public DateTime GetLastHeartbeat()
        {
            return _connection.GetLastHeartbeat();
        }
        public virtual async Task EnterBackground()
        {

            // The flag is set before the connection check, so it holds even when no close is sent.
            _connection.IsBackground = true;

            if (await _connection.IsConnectedAsync(false))
            {
                // The close packet goes out while the connection is still open, and only then is
                // the connection closed locally.
                await _connection.SendPacketAsync(CrossPacket.CreateClosePacket());

                _connection.CloseConnection();
                
            }
      
        }
        public virtual async Task EnterForeground()
        {
            _connection.IsBackground = false;

            await _connection.IsConnectedAsync(true);
        }
        public virtual async Task StopConnection()
        {

            await _connection.Stop();
            
        }
        
        public async Task<string> CallOnEndpoint(string aService, string aFunction, Dictionary<string, object>? aParameters = null, FunctionCallOptions? aOptions = null)
        {
            // Each call carries the current access token alongside the caller's parameters, and
            // both are serialized to a single JSON string.
            FunctionCallParameters pars= new();
            pars.Access.access_token = _accessToken;

            if (aParameters != null)
                foreach (var p in aParameters)
                {
                    pars.Parameters.Add(p.Key, p.Value);
                }

            var params_string = JsonSerializer.Serialize(pars);


            // The destination joins endpoint and service with ">", so "hub" and "users" give
            // "hub>users". The returned id comes straight from the connection.
            var id= await _connection.CallOnEndpoint(DefaultEndpoint + ">" + aService, aFunction, params_string, aOptions);
            
            return id;
        }
        public async Task<string> CallOnEndpointA(string aService, string aFunction, Dictionary<string, object>? aParameters = null, FunctionCallOptions? aOptions = null)
        {
            FunctionCallParameters pars = new();
            pars.Access.access_token = _accessToken;
            if (aParameters != null)
                foreach (var p in aParameters)
                {
                    pars.Parameters.Add(p.Key, p.Value);
                }
            
            var params_string = JsonSerializer.Serialize(pars);

            // The payload and destination are built the same way as in CallOnEndpoint, but the
            // call goes through the connection's CallOnEndpointA.
            return await _connection.CallOnEndpointA(DefaultEndpoint + ">" + aService, aFunction, params_string, aOptions);
        }
        private void _GetGUID()
        {
            // "GENERATE" is matched case-insensitively. A new GUID is created and GuidChanged is
            // raised only while no GUID is set yet. Any other non-empty setting is copied as is.
            if ((GUID == "") && (Settings.GUID.ToUpper() == "GENERATE"))
            {
                Guid guid = Guid.NewGuid();
                GUID = guid.ToString();                
                GuidChanged?.Invoke(this, new GuidChangedEventArgs { Guid = GUID });
            }
            else
                if ((Settings.GUID != "") &&(Settings.GUID.ToUpper() != "GENERATE"))
                GUID = Settings.GUID;
            // Writing back replaces "GENERATE" with the resolved value, so a later call does not
            // generate again. With an empty setting and no GUID, both stay "".
            Settings.GUID = GUID;
           

        }
       
    }

    public class CalledFunction
    {
        public FunctionCallOptions Options { get; set; } = new (60);

        public string Destination { get; set; } = "";
        public string ResultIdent { get; set; } = "";
        public string FunctionName { get; set; }
        public int Status { get; set; }
        public byte[] RawData { get; set; } = new byte[0];
        public bool IsAsync { get; set; }
        public DateTime CallTime { get; set; } = DateTime.Now;
        public DateTime LastStateChange { get; set; } = DateTime.Now;
        /// <summary>
        /// The output looks like "ident\tname\tData-length: 12\tstatus\toptions", and Options must
        /// be non-null for it to work.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb
                .Append(ResultIdent).Append("\t")
                .Append(FunctionName).Append("\t")
                .Append("Data-length: ").Append(RawData.Length).Append("\t")
                .Append(Status).Append("\t")
                .Append(Options.ToString())
                ;

            return sb.ToString();
        }
    }
}
