/*
 * Connects this client to a cloud relay, using either a TCP connection from the base class or REST
 * calls to a configured URL, and picks between them on each send. Init loads the function register
 * from its file and starts a one-second control loop. That loop keeps TCP connected or serviced,
 * closes temporary connections after their timeout, polls REST for queued packets while no
 * connection exists, and starts recycling of the register. Packets from TCP, REST polling, REST
 * call replies and push notifications all end up in ProcessPacketAsync, which confirms queued
 * commands, raises OnDataReceived, sends incoming calls to registered or default handlers, and
 * matches results to earlier calls by result ident. Outgoing calls are recorded in the register
 * before sending and return their result ident at once, and the Firebase device token in FcmData
 * is sent once for each new value, over TCP or REST.
 */
using FirebaseAdmin.Messaging;
using Plugin.FirebasePushNotifications;
using System.Buffers.Text;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Web;
using CYBERO.Utils;
using CYBERO.Utils.Networking;

namespace CYBERO.ComCloud;
/// <summary>
/// Members used here but not declared, such as OwnGUID, AppType, SaidHello, LastHeartbeat and
/// LastConnected, come from BaseComCloudConnection; this class adds scheduling, dispatch and the
/// REST fallback around them.
/// </summary>
public class ComCloudConnection : BaseComCloudConnection
{
    // --------------------------------------------------------------------------
    // Constructors
    // --------------------------------------------------------------------------
    public ComCloudConnection(ComCloudClientSettings settings) 
    {
        _settings = settings;
        // OwnGUID set here is the source identity placed in every packet and in every REST path
        // built below.
        OwnGUID = _settings.GUID;
        AppType = _settings.AppType;

        // The register gets this connection and its file path now, but nothing is loaded until
        // Init calls ReadFromFile.
        _functionRegister = new(this);
        _functionRegister.FilePath = _settings.FunctionRegisterPath;
        // Handlers keyed by function name with the default comparer, so lookups are exact and
        // case-sensitive.
        _functionHandlers = new Dictionary<string, FunctionHandlerItem>();
    }
    // --------------------------------------------------------------------------
    // Methods for public Eventhandlers
    // --------------------------------------------------------------------------
    public event EventHandler<DataReceivedEventArgs>? OnDataReceived;
    /// <summary>
    /// Fallback for incoming calls whose function name has no entry in _functionHandlers; when this
    /// is null as well, such calls are dropped and no result is sent.
    /// </summary>
    public Action<FunctionCallDescriptor>? OnFunctionCalledDefault { get; set; }
    /// <summary>
    /// Fallback for results whose function name is not registered, including results whose ident
    /// the register cannot match, because the lookup name then becomes an empty string.
    /// </summary>
    public Action<FunctionResultDescriptor, CalledFunction>? OnFunctionResultDefault { get; set; }
    // --------------------------------------------------------------------------
    // internal
    // --------------------------------------------------------------------------
    private ComCloudClientSettings _settings;
    /// <summary>
    /// Created by Init; Stop and IsConnectedAsync dereference it with the null-forgiving operator,
    /// so both expect Init to have run first.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Holds the control loop started by Init; Stop cancels its token but does not await this task.
    /// </summary>
    private Task? _ctrlTask;
    /// <summary>
    /// Created on the first REST call by InitRest and reused for all later REST traffic.
    /// </summary>
    private HttpClient? _httpClient;
    // Functioncache
    private FunctionRegister _functionRegister;
    private Dictionary<string, FunctionHandlerItem> _functionHandlers;
    // Firebase Cloud Messaging
    private IFirebasePushNotification? _pushNotification;
    /// <summary>
    /// Holds the device token and whether it has reached the server; the token refresh handler
    /// resets Transferred so that SendPushInformation sends the new value.
    /// </summary>
    public FcmData FcmData { get; set; } = new();
    /// <summary>
    /// When true, OnPushNotificationReceived blocks its calling thread for ten seconds after
    /// starting packet processing.
    /// </summary>
    public bool IsBackground { get; set; } = false;
    // --------------------------------------------------------------------------
    // Initialisation
    // --------------------------------------------------------------------------
    public void Init()
    {
        // This token is the one the control loop watches, and also the one ConnectAsync receives
        // in the loop and in IsConnectedAsync.
        _cts = new CancellationTokenSource();
        // Blocks until the register file has been read, so the loop started next never works on an
        // unloaded register.
        _functionRegister.ReadFromFile().Wait();
        // Runs the loop on the thread pool; Init returns without waiting for it.
        _ctrlTask = Task.Run(() => CtrlTask(_cts.Token));

    }
    /// <summary>
    /// Cancels the loop and, only if a connection is already open, sends a close packet before
    /// closing it; the default aConnect of false means no temporary connection is opened just to
    /// say goodbye.
    /// </summary>
    public async Task Stop()
    {
        // Cancelling first stops the loop from reconnecting or processing while the close packet
        // goes out.
        _cts!.Cancel();
        if (await IsConnectedAsync())
        {
            await SendPacketAsync(CrossPacket.CreateClosePacket());
            CloseConnection();
        }
    }
    public async Task InitPush(IFirebasePushNotification pushNotification)
    {    // We keep the reference to the call later in the cleanup procedure.
        // Only the first call wires up events; later calls are ignored because _pushNotification
        // is already set.
        if (_pushNotification == null)
        {
            _pushNotification = pushNotification;

            if (_pushNotification != null)
            {
                // Each refreshed token is stored, marked as not transferred and offered to the
                // server straight away.
                _pushNotification.TokenRefreshed += (object? s, FirebasePushNotificationTokenEventArgs p) =>
                {
                    FcmData.DeviceToken = p.Token;
                    FcmData.Transferred = false;
                    SendPushInformation();
                };

                _pushNotification.NotificationReceived += OnPushNotificationReceived;
                // In PCL projects, you need to call AFTER you have created the event handler.
                await _pushNotification.RegisterForPushNotificationsAsync();
                // The token is read after registration completes; if it is empty,
                // SendPushInformation does nothing until a later refresh supplies one.
                FcmData.DeviceToken = _pushNotification.Token;
                SendPushInformation();
            }

        }
    }

    // === Controller-Tasks =====================================================
    private async Task CtrlTask(CancellationToken ct)
    {
        // PeriodicTimer does not overlap ticks, so a slow connect, poll or process step delays the
        // next tick instead of running alongside it.
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(1000));
        try
        {
            // MinValue makes a REST poll due on the first tick that finds no connection.
            DateTime lastRestPull = DateTime.MinValue;
           
            // When the token is cancelled, WaitForNextTickAsync throws OperationCanceledException
            // outside the inner try, which ends the method through the finally.
            while (await timer.WaitForNextTickAsync(ct))
            {
                try
                {
                    // Permanent TCP mode reconnects whenever the link is down and otherwise reads
                    // incoming data and handles keep-alive.
                    if (_settings.TcpEnabled)
                    {
                        if (IsConnected())
                        {
                            await ProcessAsync(ct);
                        }
                        else
                        {
                            await ConnectAsync(_settings.Host, _settings.Port, _cts!.Token);

                        }
                    }
                    else if (_settings.TemporaryTcpEnabled && IsConnected())
                    {
                        // Temporary mode only services a connection that IsConnectedAsync opened
                        // for a send; this branch never opens one itself.
                        await ProcessAsync(ct);
                        // Closes once TempTcpTimeout seconds have passed since LastConnected; with
                        // a timeout of 30 and LastConnected at 10:00:00, the close happens on the
                        // first tick after 10:00:30, and if LastConnected is null the lifted
                        // comparison is false and nothing closes.
                        if (LastConnected?.AddSeconds(_settings.TempTcpTimeout) < DateTime.Now)
                        {
                            await SendPacketAsync( CrossPacket.CreateClosePacket());
                            CloseConnection();
                            WriteLog("Debug", "ComCloudConnection.CtrlTask", "Temporary TCP-connection closed",LogLevels.DebugInfo2);
                        }
                    }

                    // Polling runs only while no TCP connection exists, at most once per
                    // PacketPullIntervall seconds; with an interval of 5 and a poll finishing at
                    // 12:00:00, the next poll is due on the first tick after 12:00:05.
                    if (_settings.RestEnabled && !IsConnected() && lastRestPull.AddSeconds(_settings.PacketPullIntervall) < DateTime.Now) {
                        await Rest_GetQueuedPackets();
                        // Stamped after the poll completes, so the interval counts from the end of
                        // the previous poll.
                        lastRestPull=DateTime.Now;
                    }
                    // Recycling starts when DropOnFinishedInterval seconds have passed since the
                    // last run and none is in progress; it is not awaited, so the tick carries on.
                    if ((DateTime.Now - _functionRegister.LastRecycleRun).TotalSeconds > _functionRegister.DropOnFinishedInterval && !_functionRegister.IsRecycling)
                    {
                        // start new Recycling-process in separate Thread
                        _ = Task.Run(() => _functionRegister.RecycleList());
                    }

                }
                catch (OperationCanceledException)
                {
                    // Cancellation thrown from inside a tick also ends the loop; any other
                    // exception ends only the current tick.
                    return;
                }
                catch (Exception)
                {
                }
            }
        }
        finally
        {

        }
    }
    // --------------------------------------------------------------------------
    // TCP-processing
    // --------------------------------------------------------------------------
    // === Receiving Packets ===================================================
    public override async Task ProcessAsync(CancellationToken ct = default)
    {
        // if not said hello -> send indicator
        if (!SaidHello)
        {
            // A hello goes out whenever SaidHello is false, so clearing the flag below makes the
            // next ProcessAsync send it again.
            SendSayHello();
        }
        else if (LastSayHello.AddSeconds(3) < DateTime.Now && SayHelloSendingState == SendingState.Waiting)
        { // if not answered (in certain time) -> send again
            // If three seconds pass after the last hello while its response is still Waiting, the
            // flag is cleared to trigger a resend on the next call.
            SaidHello = false;
           
        }
        await base.ProcessAsync();
        //send a reuest to keep the connection open
        if (LastHeartbeat.AddMinutes(1) < DateTime.Now)
        {
            // Since ProcessPacketAsync refreshes LastHeartbeat on every packet, a heartbeat is
            // sent only after a full minute with no incoming packet.
            SendHeartbeat();
        }
    }

    /// <summary>
    /// Handles every packet source in one place and always returns true: processed is never
    /// changed, and exceptions are logged rather than thrown.
    /// </summary>
    protected override async Task<bool> ProcessPacketAsync(CrossPacket packet)
    {
        var processed = true;
        // Any packet counts as a sign of life and resets the one-minute heartbeat timer used in
        // ProcessAsync.
        LastHeartbeat = DateTime.Now;
        try
        {
            
            switch (packet.Command)
            {
                case CrossPacket.cmdSayHelloResponse:
                    WriteLog("Debug", "ComCloudConnection.ProcessPacket", "SayHallo: Server Response OK", LogLevels.DebugInfo1);
                    // Marking Sent stops ProcessAsync from resending hello; push information is
                    // offered again because the server has now acknowledged this client.
                    SayHelloSendingState = SendingState.Sent;
                    SendPushInformation();
  
                    break;
                case CrossPacket.cmdHeartbeat:
                    WriteLog("Debug", "ComCloudConnection.ProcessPacket", "cmdHeartbeat", LogLevels.DebugInfo1);
                    SendPacket(CrossPacket.CreateHearbeatResponse());
                    break;
                case CrossPacket.cmdSendData:
                case CrossPacket.cmdSendDataQueued:
                    WriteLog("Debug", "ComCloudConnection.ProcessPacket", "SendData", LogLevels.DebugInfo1);
                    // Queued variants are confirmed before subscribers run, so an exception in a
                    // subscriber cannot stop the confirmation.
                    if (packet.Command == CrossPacket.cmdSendDataQueued)
                    {
                        await ConfirmPacket(packet);
                    }
                    // Subscribers run synchronously here; an exception from one is caught by the
                    // outer handler and logged.
                    OnDataReceived?.Invoke(this, new DataReceivedEventArgs(packet));
                    break;
                case CrossPacket.cmdCallOnEndpoint:
                case CrossPacket.cmdCallOnEndpointAsync:
                case CrossPacket.cmdCallOnEndpointQueued:
                    WriteLog("Debug", "ComCloudConnection.ProcessPacket", $"CallOnEndpoint {packet.FunctionName}", LogLevels.DebugInfo1);
                    if (packet.Command == CrossPacket.cmdCallOnEndpointQueued)
                    {
                        await ConfirmPacket(packet);
                    }
                    try
                    {
                        // A registered handler takes precedence, otherwise OnFunctionCalledDefault
                        // is used; with neither, the call is dropped and no result goes back.
                        var handler = GetFunctionHandler(packet.FunctionName);
                        if (handler != null)
                        {
                            // The handler is expected to reply through SendFunctionResult with
                            // this descriptor, which carries the source, the result ident and the
                            // original packet type.
                            handler(new FunctionCallDescriptor(packet, this));
                        }
                        
                    }
                    catch (Exception ex)
                    {
                        WriteLog("Error", "ComCloudConnection.ProcessPacket", ex.Message, LogLevels.ERROR);
                    }
                    break;
                case CrossPacket.cmdFunctionResult:
                case CrossPacket.cmdFunctionResultAsync:
                case CrossPacket.cmdFunctionResultQueued:
                    WriteLog("Debug", "ComCloudConnection.ProcessPacket", $"FunctionResult", LogLevels.DebugInfo1);
                    if (packet.Command == CrossPacket.cmdFunctionResultQueued)
                    {
                        await ConfirmPacket(packet);
                    }
                    // The register maps the result ident back to the call recorded by
                    // CallOnEndpoint and stores the status code; when SetStatus returns null, the
                    // lookup below uses an empty name.
                    var calledFunction = _functionRegister.SetStatus(packet.ResultIdent,packet.GetStatusCode());
                   
                    var ResultHandler = GetResultHandler(calledFunction?.FunctionName ?? "");
                    if (ResultHandler != null)
                    { 
                        // calledFunction can be null here, so result handlers must allow for it.
                        ResultHandler(new FunctionResultDescriptor(packet), calledFunction); 
                    }
                    break;
                default:
                    WriteLog("Debug", "ComCloudConnection.ProcessPacket", "Unknown Packet", LogLevels.DebugInfo1);
                    break;
            }
        }
        catch (Exception ex)
        {
            WriteLog("Error", "ComCloudConnection.ProcessPacket", ex.Message+Environment.NewLine+ex.StackTrace ,LogLevels.ERROR);
        }
        return processed;
    }
    /// <summary>
    /// Used for packets from REST polling and push notifications, which are confirmed here whatever
    /// their command; queued commands are then confirmed again inside ProcessPacketAsync.
    /// </summary>
    protected async Task<bool> ProcessPacketAsync(CrossPacket packet, bool ForceConfirmation)
    {
        if(ForceConfirmation)
        {
            await ConfirmPacket(packet);
        }
        return await ProcessPacketAsync(packet);
    }
    /// <summary>
    /// Lets outside code feed received packets through the same dispatch, without forced
    /// confirmation.
    /// </summary>
    public async Task<bool> PubProcessPacketAsync(CrossPacket packet)
    {
        return await ProcessPacketAsync(packet);
    }
    /// <summary>
    /// Confirms over TCP only if a connection is already open, without opening a temporary one;
    /// otherwise it falls back to REST.
    /// </summary>
    protected async Task ConfirmPacket(CrossPacket packet)
    {
        WriteLog("Debug", "ComCloudConnection.ConfirmPacket", "Confirm: " + packet.ToString(),10);
        if (IsConnected())
        { // send over TCP if possible
            SendPacket(packet.CreateConfirmation(OwnGUID));
        }
        else
        {
            // Send over REST if not connected
            await Rest_confirmReceipt(packet);
        }
    }
    // === Function handling ===================================================

    protected Action<FunctionCallDescriptor>? GetFunctionHandler(string aFunctionName)
    {
        // A registered name always wins over the default handler.
        if (_functionHandlers.TryGetValue(aFunctionName, out FunctionHandlerItem? value))
        {
            return value.FunctionHandler;
        }
        else
        {
            return OnFunctionCalledDefault;
        }
    }

    /// <summary>
    /// Shares _functionHandlers with GetFunctionHandler, so one registration covers both serving
    /// calls under that name and receiving results of calls made to it.
    /// </summary>
    protected Action<FunctionResultDescriptor, CalledFunction>? GetResultHandler(string aFunctionName)
    {
        if (_functionHandlers.TryGetValue(aFunctionName, out FunctionHandlerItem ?value))
        {
            return value.ResultHandler;
        }
        else
        {
            return OnFunctionResultDefault;
        }
    }

    public void RegisterFunction(string aFunctionName, Action<FunctionCallDescriptor> aHandler, Action<FunctionResultDescriptor,CalledFunction> aResultHandler)
    {
        var fri = new FunctionHandlerItem();
        fri.FunctionName = aFunctionName;
        fri.FunctionHandler = aHandler;
        fri.ResultHandler = aResultHandler;
        // Dictionary.Add throws ArgumentException for a name that is already registered; call
        // UnregisterFunction first to replace handlers.
        _functionHandlers.Add(aFunctionName, fri);
    }

    public void UnregisterFunction(String aFunctionName)
    {
        // Removing an unknown name does nothing; later calls and results for a removed name fall
        // back to the defaults.
        _functionHandlers.Remove(aFunctionName);
    }

    public DateTime GetLastHeartbeat()
    {
        return LastHeartbeat;
    }

    // === Sending functions ===================================================
    public async Task SendData(string aDest, string aData)
    {
        // IsConnectedAsync(true) may open a temporary TCP connection, and REST is used only when
        // TCP stays unavailable.
        if (await IsConnectedAsync(true))
        {
            await SendPacketAsync(CrossPacket.CreateSendData(OwnGUID, aDest, aData));
        }
        else
        {
            // The text goes to the Plain endpoint as the aData query parameter.
            await Rest_sendData(aDest, aData);
        }
    }
    public async Task SendData(string aDest, byte[] aData)
    {
        if (await IsConnectedAsync(true))
        {
            await SendPacketAsync(CrossPacket.CreateSendData(OwnGUID, aDest, aData));
        }
        else
        {
            // The bytes are Base64-encoded into the aData query parameter.
            await Rest_sendData(aDest, aData);
        }
    }
    /// <summary>
    /// Returns the new result ident at once; the result itself arrives later through the result
    /// handler registered for aFunction, or through the default.
    /// </summary>
    public async Task<string> CallOnEndpoint(string aDest, String aFunction, string aData, FunctionCallOptions? aOptions =null)
    {
        // create ID of result
        string resultident = Guid.NewGuid().ToString();
        // add to function register
        byte[] data = Encoding.UTF8.GetBytes(aData);
        // Registered before sending so the register already knows the ident when a result arrives;
        // false here and true in CallOnEndpointA mark the two kinds of call.
        _functionRegister.AddFunction(aDest, resultident, aFunction, data, aOptions, false);


        if (await IsConnectedAsync(true))
        {
            await _CallFunction(false, aDest,  aFunction,  data,  resultident,  aOptions);
         }
        else
        {
            // Over REST the text goes unencoded to the Plain endpoint; the UTF-8 bytes above serve
            // only the register and TCP.
            await Rest_callOnEndpoint(aDest, resultident, aFunction, aData);
        }
        return resultident;
    }
    public async Task<string> CallOnEndpoint(string aDest, String aFunction, byte[] aData, FunctionCallOptions? aOptions = null)
    {
        // create ID of result
        string resultident = Guid.NewGuid().ToString();
        // add to function register
        _functionRegister.AddFunction(aDest, resultident, aFunction, aData, aOptions, false);
        if (await IsConnectedAsync(true))
        {
            await _CallFunction(false, aDest, aFunction, aData, resultident, aOptions);
        }
        else
        {
            // The bytes go Base64-encoded to the endpoint without the Plain suffix.
            await Rest_callOnEndpoint(aDest, resultident, aFunction, aData);
        }
        return resultident;
    }
    /// <summary>
    /// Same flow as CallOnEndpoint but with the async command variants, which SendFunctionResult on
    /// the receiving side answers through SendFunctionResultA.
    /// </summary>
    public async Task<string> CallOnEndpointA(string aDest, String aFunction, string aData, FunctionCallOptions? aOptions=null)
    {
        // create ID of result
        var resultident=Guid.NewGuid().ToString();
        // add to function register
        byte[] data = Encoding.UTF8.GetBytes(aData);
        _functionRegister.AddFunction(aDest, resultident, aFunction, data, aOptions, true);
        if (await IsConnectedAsync(true))
        {
            await _CallFunction(true, aDest, aFunction, data, resultident, aOptions);
        }
        else
        {
            await Rest_callOnEndpointA(aDest, resultident, aFunction, aData);
        }
        return resultident;
    }
    public async Task<string> CallOnEndpointA(string aDest, String aFunction, byte[] aData, FunctionCallOptions? aOptions = null)
    {
        // create ID of result
        var resultident = Guid.NewGuid().ToString();
        // add to function register
        _functionRegister.AddFunction(aDest, resultident, aFunction, aData, aOptions, true);
        if (await IsConnectedAsync(true))
        {
            await _CallFunction(true, aDest, aFunction, aData, resultident, aOptions);
        }
        else
        {
            await Rest_callOnEndpointA(aDest, resultident, aFunction, aData);
        }
        return resultident;
    }
    /// <summary>
    /// Sends nothing if no connection can be obtained at this point; the public callers check first
    /// and route to REST instead.
    /// </summary>
    internal async Task _CallFunction(bool aAsync, string aDest, string aFunction, byte[] aData, string aResIdent, FunctionCallOptions? aOptions)
    {
        if (await IsConnectedAsync(true))
        {
            if (aAsync)
            {
                await SendPacketAsync(CrossPacket.CreateCallOnEndpointAsync(OwnGUID, aDest, aFunction, aData, aResIdent));
            }
            else
            {
                await SendPacketAsync(CrossPacket.CreateCallOnEndpoint(OwnGUID, aDest, aFunction, aData, aResIdent));
            }
        }
    }
    public async Task SendFunctionResult(FunctionCallDescriptor aDescriptor, byte aCode, String aData)
    {
        // Only a plain cmdCallOnEndpoint gets the synchronous result command; async and queued
        // calls both get the async result variant.
        if (aDescriptor.OriginalPacketType == CrossPacket.cmdCallOnEndpoint)
        {
            await SendFunctionResult(aDescriptor.Source, aDescriptor.ResultIdent, aCode, aData);
        }
        else
        {
            await SendFunctionResultA(aDescriptor.Source, aDescriptor.ResultIdent, aCode, aData);
        }
    }
    public async Task SendFunctionResult(FunctionCallDescriptor aDescriptor, byte aCode, byte[] aData)
    {
        if (aDescriptor.OriginalPacketType == CrossPacket.cmdCallOnEndpoint)
        {
            await SendFunctionResult(aDescriptor.Source, aDescriptor.ResultIdent, aCode, aData);
        }
        else
        {
            await SendFunctionResultA(aDescriptor.Source, aDescriptor.ResultIdent, aCode, aData);
        }
    }
    public async Task SendFunctionResult<T>(FunctionCallDescriptor aDescriptor, byte aCode, T aData)
    {
        // Serialises aData to JSON text and passes it to the string overload, so over REST it
        // reaches the Plain endpoint.
        var res=JsonSerializer.Serialize(aData);
        await SendFunctionResult(aDescriptor,aCode, res);
        
    }
    public async Task SendFunctionResult(string aDest, string aResultIdent, byte aCode, byte[] aData)
    {
        if (await IsConnectedAsync(true))
        {
            var p = CrossPacket.CreateFunctionResult(OwnGUID, aDest, aResultIdent, aCode, aData);
            await SendPacketAsync(p);
        }
        else
        {
            await Rest_sendFunctionResult(aDest, aResultIdent, aCode, aData);
        }
    }

    public async Task SendFunctionResult(string aDest, string aResultIdent, byte aCode, String aData)
    {
        if (await IsConnectedAsync(true))
        {
            var p = CrossPacket.CreateFunctionResult(OwnGUID, aDest, aResultIdent, aCode, Encoding.UTF8.GetBytes(aData));
            await SendPacketAsync(p);
        }
        else
        {
            await Rest_sendFunctionResult(aDest, aResultIdent, aCode, aData);
        }
    }
    public async Task SendFunctionResultA(string aDest, string aResultIdent, byte aCode, byte[] aData)
    {
        if (await IsConnectedAsync(true))
        {
            var p = CrossPacket.CreateFunctionResultAsync(OwnGUID, aDest, aResultIdent, aCode, aData);
            await SendPacketAsync(p);
        }
        else
        {
            await Rest_sendFunctionResultA(aDest, aResultIdent, aCode, aData);
        }
    }

    public async Task SendFunctionResultA(string aDest, string aResultIdent, byte aCode, String aData)
    {
        if (await IsConnectedAsync(true))
        {
            var p = CrossPacket.CreateFunctionResultAsync(OwnGUID, aDest, aResultIdent, aCode, Encoding.UTF8.GetBytes(aData));
            await SendPacketAsync(p);
        }
        else
        {
            await Rest_sendFunctionResultA(aDest, aResultIdent, aCode, aData);
        }
    }
    /// <summary>
    /// Opens a connection only when temporary TCP is enabled and aConnect is true; in permanent
    /// mode reconnecting is left to the control loop.
    /// </summary>
    public async Task<bool> IsConnectedAsync(bool aConnect=false)
    {
        if(IsConnected())
        {
            return true;
        }
        if (_settings.TemporaryTcpEnabled & aConnect)
        {
            if (await ConnectAsync(_settings.Host, _settings.Port, _cts!.Token))
            {
                // A fresh temporary connection sends hello at once instead of waiting for the next
                // ProcessAsync tick.
                SendSayHello();
            }
        }
        // Checked again because ConnectAsync may have failed or been skipped.
        return IsConnected();
    }
    // --------------------------------------------------------------------------
    // REST-processing
    // --------------------------------------------------------------------------
    private void InitRest()
    {
        // BaseAddress lets GET calls use relative paths, while POST and PUT build absolute URIs
        // from RestURL themselves.
        _httpClient = new HttpClient();
        _httpClient.BaseAddress = new Uri(_settings.RestURL);
    }

    /// <summary>
    /// Any failure, including a non-success status that makes GetStringAsync throw, is logged and
    /// returned as an empty string, which Rest_GetQueuedPackets treats as no data.
    /// </summary>
    private async Task<string?> MakeRestCall_Get(string aCall)
    {
        if (_httpClient == null)
        {
            InitRest();
        }
        try
        {
            // Make the HTTP GET request and retrieve the response as a string
            string responseBody = await _httpClient!.GetStringAsync(aCall);

            return responseBody;
        }
        catch (Exception ex)
        {
            WriteLog("Error", "ComCloudConnection.MakeRestCall_Get", ex.Message, LogLevels.ERROR);
            return string.Empty;
        }
    }
    /// <summary>
    /// Returns the response for every HTTP status and null only when an exception occurs, so
    /// callers have to judge the status themselves.
    /// </summary>
    private async Task<HttpResponseMessage?> MakeRestCall_Post(string aCall, string aBody="", List<KeyValuePair<string, string>>? aParams= null)
    {
        if (_httpClient == null)
        {
            InitRest();
        }
        try
        {
            HttpContent? body = null;
            // An empty aBody sends the request with no content.
            if (aBody != "")
            {
                body = new StringContent(aBody, Encoding.UTF8, "application/json");
                // add content-typ application/json
                
            }
            // RestURL is joined directly to the relative call path, so RestURL must end with a
            // slash for the paths built here, such as sendData/{OwnGUID}/{aDest}/.
            var uriBuilder= new UriBuilder(_settings.RestURL + aCall);
            if (aParams != null)
            {
                // Any query already present in the combined URL is kept; ToString of the parsed
                // collection URL-encodes the values, so callers pass them unencoded.
                var query = HttpUtility.ParseQueryString(uriBuilder.Query);
                foreach (var param in aParams)
                {
                    query[param.Key] = param.Value;
                }
                uriBuilder.Query = query.ToString();
            }
            var uri=uriBuilder.ToString();
            var  response = await _httpClient!.PostAsync(uri, body);
            
            return response;
        }
        catch (Exception ex)
        {
            WriteLog("Error", "ComCloudConnection.MakeRestCall_Post", ex.Message, LogLevels.ERROR);
            return null;
        }
    }
    /// <summary>
    /// Same URL and body handling as MakeRestCall_Post; in this class only Rest_setFirebaseToken
    /// uses it.
    /// </summary>
    private async Task<HttpResponseMessage?> MakeRestCall_Put(string aCall, string aBody = "", List<KeyValuePair<string, string>>? aParams = null)
    {
        if (_httpClient == null)
        {
            InitRest();
        }
        try
        {
            HttpContent? body = null;
            if (aBody != "")
            {
                body = new StringContent(aBody, Encoding.UTF8, "application/json");
            }
            var uriBuilder = new UriBuilder(_settings.RestURL + aCall);
            if (aParams != null)
            {
                var query = HttpUtility.ParseQueryString(uriBuilder.Query);
                foreach (var param in aParams)
                {
                    query[param.Key] = param.Value;
                }
                uriBuilder.Query = query.ToString();
            }
            var uri=uriBuilder.ToString();
            var response = await _httpClient!.PutAsync(uri, body);
            return response;
        }
        catch (Exception ex)
        {
            WriteLog("Error", "ComCloudConnection.MakeRestCall_Put", ex.Message, LogLevels.ERROR);
            return null;
        }
    }

    // --- handle communication -----------------------------------------------
private async Task Rest_GetQueuedPackets()
    {
       // Asks the server for packets queued for this client's GUID.
       var resp=await MakeRestCall_Get($"getQueuedPackets/{OwnGUID}/");
        try
        {
            if (!string.IsNullOrEmpty(resp))
            {
                // The reply is a JSON list of envelopes; each is turned back into a CrossPacket,
                // and any for which GetPacket returns null is skipped.
                var res = JsonSerializer.Deserialize<List<RestPacketEnvelopeHelper>>(resp);
                //process all packets via normal ProcessPacket-method
                foreach (var item in res)
                {
                    var pp = item.GetPacket();
                    if (pp != null) { 
                        // Forced confirmation tells the server that each polled packet arrived,
                        // over TCP if a connection is open by then, otherwise over REST.
                        await ProcessPacketAsync(pp, true);
                    }
                }
            }
        }
        catch(Exception ex)
        {
            WriteLog("Error", "ComCloudConnection.Rest_GetQueuedPackets", ex.Message, LogLevels.ERROR);
        }
    }
    /// <summary>
    /// Chooses one of three URL forms depending on which identifiers the packet carries: result
    /// ident and source, source only, or neither.
    /// </summary>
    private async Task Rest_confirmReceipt(CrossPacket packet)
    {
        try
        {
            StringBuilder s=new StringBuilder();
            var resultIdent=packet.ResultIdent;
            var srcIdent=packet.SrcIdentifier;
            // With both set the path becomes
            // confirmReceipt/{OwnGUID}/{src}/{resultIdent}/?aOriginalPacket={Command}&aMessageID={MessageID},
            // with the message id URL-encoded.
            if(resultIdent!="" && srcIdent!="")
            {
                s.Append("confirmReceipt/");
                s.Append(OwnGUID).Append("/");
                s.Append(srcIdent).Append("/");
                s.Append(resultIdent).Append("/");
                s.Append("?");
                s.Append("aOriginalPacket=").Append(packet.Command.ToString());
                s.Append("&aMessageID=").Append(HttpUtility.UrlEncode(packet.MessageID.ToString()));
                
            }
            else if(srcIdent!="")
            {   // Function
                s.Append("confirmReceiptByID/");
                s.Append(OwnGUID).Append("/");
                s.Append(srcIdent).Append("/");
                s.Append(packet.MessageID).Append("/");
            }
            else
            {
                s.Append("confirmReceiptByID/");
                s.Append(OwnGUID).Append("/");
                s.Append(packet.MessageID).Append("/");
             
            }
            await MakeRestCall_Post(s.ToString());
        }
        catch (Exception ex)
        {
            WriteLog("Error", "ComCloudConnection.Rest_confirmPacket", ex.Message, LogLevels.ERROR);
        }
    }

    /// <summary>
    /// AppType travels in the query string of the path itself; success is judged by the HTTP
    /// status, and a null response counts as failure.
    /// </summary>
    private async Task<bool> Rest_setFirebaseToken(string aInfo)
    {
        var b = $"setPushInfo/{OwnGUID}?AppType={AppType.ToString()}";
        var response = await MakeRestCall_Put(b, aInfo);
        return response?.IsSuccessStatusCode == true;
    }
    private async Task Rest_sendData(string aDest, string aData)
    {
        // The text is sent as the aData query parameter, not as a request body.
        var call = $"sendDataPlain/{OwnGUID}/{aDest}/";
        List<KeyValuePair<string, string>> p = new()
        {
            new KeyValuePair<string, string>("aData",aData)
        };
        await MakeRestCall_Post(call,"", p);
    }
    private async Task Rest_sendData(string aDest, byte[] aData)
    {
        var call = $"sendData/{OwnGUID}/{aDest}/";
        List<KeyValuePair<string, string>> p = new()
        {
            new KeyValuePair<string, string>("aData",Convert.ToBase64String(aData))
        };
        await MakeRestCall_Post(call, "", p);
    }

    /// <summary>
    /// Posts function, data and result ident as JSON, then reads the reply body as a status code
    /// and, when it parses as a byte, dispatches a local result packet.
    /// </summary>
    private async Task _Rest_callOnEndpoint(string aMethod, string aDest, string aResultIdent, String aFunction, String aData)
    {
        var call = $"{aMethod}/{OwnGUID}/{aDest}/";
        var payload = new
        {
            Function = aFunction,
            RawData = aData,
            ResultIdent = aResultIdent
        };

        var body=JsonSerializer.Serialize(payload);
        var x = await MakeRestCall_Post(call, body);
        if (x!=null)
        {
            body = await x.Content.ReadAsStringAsync();
            // A reply of "200" gives code 200, while "300" or non-numeric text fails byte.TryParse
            // and nothing is dispatched.
            if(byte.TryParse(body,out var code))
            {
                // The result packet uses this client as both source and destination with empty
                // data, so the register and result handler treat it like a result received over
                // TCP.
                var p = CrossPacket.CreateFunctionResult(OwnGUID, OwnGUID, aResultIdent, code, new Byte[0]);
                WriteLog("Info", "ComCloudConnection._Rest_callOnEndpoint", "REST-Result: " + p.ToString(),11);
                await ProcessPacketAsync(p);
            }
        }
    }
    private async Task Rest_callOnEndpoint(string aDest, string aResultIdent, String aFunction, String aData)
    {
        await _Rest_callOnEndpoint("callOnEndpointPlain", aDest,aResultIdent, aFunction, aData);
    }

    /// <summary>
    /// Byte payloads go Base64-encoded to the endpoint without the Plain suffix; text goes
    /// unchanged to the Plain one.
    /// </summary>
    private async Task Rest_callOnEndpoint(string aDest, string aResultIdent, String aFunction, byte[] aData)
    {    
        await _Rest_callOnEndpoint("callOnEndpoint", aDest,aResultIdent, aFunction, Convert.ToBase64String(aData));
    }
    private async Task Rest_callOnEndpointA(string aDest, string aResultIdent, String aFunction, String aData)
    {
        await _Rest_callOnEndpoint("callOnEndpointAsyncPlain", aDest, aResultIdent, aFunction, aData);
    }

    private async Task Rest_callOnEndpointA(string aDest, string aResultIdent, String aFunction, byte[] aData)
    {
        await _Rest_callOnEndpoint("callOnEndpointAsync", aDest, aResultIdent, aFunction, Convert.ToBase64String(aData));
    }

    /// <summary>
    /// Posts result ident, code and data as JSON; the four wrappers below pick Plain for text or
    /// Base64 for bytes, with or without the Async suffix.
    /// </summary>
    private async Task Rest_sendFunctionResult(string aMethod, string aDest, string aResultIdent, byte aCode, String aData)
    {
        var call = $"{aMethod}/{OwnGUID}/{aDest}/";
        var payload = new
        {
            ResultIdent=aResultIdent,
            ResultCode=aCode,
            RawData=aData
        };
        var body = JsonSerializer.Serialize(payload);
        var x = await MakeRestCall_Post(call, body);
        if (x != null)
        {
            body = await x.Content.ReadAsStringAsync();
            if (byte.TryParse(body, out var code))
            {
                // Status der Übertragung eines Ergebnisses: kein Ergebnis eines eigenen Aufrufs
                WriteLog("Info", "ComCloudConnection.Rest_sendFunctionResult", "REST-Result: " + aResultIdent + " -> " + code,11);
            }
        }
    }
    private async Task Rest_sendFunctionResult(string aDest, string aResultIdent, byte aCode, String aData)
    {
        await Rest_sendFunctionResult("sendFunctionResultPlain", aDest, aResultIdent, aCode, aData);
    }
    private async Task Rest_sendFunctionResult(string aDest, string aResultIdent, byte aCode, byte[] aData)
    {
        var b = Convert.ToBase64String(aData);
        await Rest_sendFunctionResult("sendFunctionResult", aDest, aResultIdent, aCode, b);
    }
    private async Task Rest_sendFunctionResultA(string aDest, string aResultIdent, byte aCode, String aData)
    {
        await Rest_sendFunctionResult("sendFunctionResultAsyncPlain", aDest, aResultIdent, aCode, aData);
    }

    private async Task Rest_sendFunctionResultA(string aDest, string aResultIdent, byte aCode, byte[] aData)
    {
        var b = Convert.ToBase64String(aData);
        await Rest_sendFunctionResult("sendFunctionResultAsync", aDest, aResultIdent, aCode, b);
    }
    /// <summary>
    /// Sends the token at most once for each value: Transferred is set after a TCP send or a
    /// successful REST PUT, and the refresh handler clears it.
    /// </summary>
    public async Task SendPushInformation()
    {
        // Skipped when the token is already transferred or empty; it is called again after every
        // hello response.
        if (!FcmData.Transferred && FcmData.DeviceToken!="")
        {
            var info = new
            {
                FirebaseToken = FcmData.DeviceToken
            };
            var infoJson = JsonSerializer.Serialize(info);
            if(await IsConnectedAsync(true))
            {
                var p= CrossPacket.CreatePushInformation(infoJson);
                await SendPacketAsync(p);
            }
            else if (!await Rest_setFirebaseToken(infoJson))
            {
                return; // nicht übertragen: beim nächsten Hello noch einmal
            }
            // After a TCP send this flag is set without waiting for an acknowledgement from the
            // server.
            FcmData.Transferred= true;
        }
    }

    /// <summary>
    /// Accepts only messages that carry both Type and Content keys with Type equal to "packet", and
    /// decodes Content as a Base64 CrossPacket.
    /// </summary>
    public void OnPushNotificationReceived(object source, FirebasePushNotificationDataEventArgs args)
    {
        if (args.Data.ContainsKey("Type") && args.Data.ContainsKey("Content"))
        {
            if (args.Data["Type"].ToString() == "packet")
            {
                // Null Content becomes an empty byte array; Content that is not valid Base64 makes
                // Convert.FromBase64String throw FormatException out of this handler.
                var b = Convert.FromBase64String(args.Data["Content"]?.ToString() ?? "");

                var packet = new CrossPacket(b);
                // Processing runs on the thread pool with forced confirmation, so the notification
                // callback returns without waiting for dispatch.
                _=Task.Run(async () =>
                {
                    await ProcessPacketAsync(packet, true);
                });
                if(IsBackground)
                {
                    // In background mode the callback thread is held for 10 × 1000 ms while the
                    // processing task runs.
                    System.Threading.Thread.Sleep(10 * 1000);
                }
            }

        }
        else
        {
            // Logged only when a key is missing; messages that have both keys but another Type are
            // ignored without a log entry.
            WriteLog("Info", "ComCloudConnection.OnPushNotificationReceived", "Invalid Push-Message", 1);
        }
    }
}
