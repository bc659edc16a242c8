/*
 * Exposes an HTTP API that turns REST calls into CrossPacket messages and hands them to a
 * ClientRegister for delivery, and lets callers confirm, delete and fetch queued packets through a
 * DbManager. The constructor builds the WebApplication and maps only a health route; the packet
 * routes are mapped in RunAsync, which then starts listening. Callers must set settings,
 * clientRegister and dbManager before RunAsync, since it reads the port from settings and the
 * handlers use the other two. Most routes come in pairs: the base form expects Base64 payloads,
 * the Plain form takes text.
 */
namespace ComCloudService
{
    using CYBERO;
    using CYBERO.ComCloud;
    using CYBERO.ComCloud.Push;
    using CYBERO.Utils;

    using Microsoft.AspNetCore.Builder;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;

    /// <summary>
    /// Log calls go through the inherited WriteLog; Worker assigns the inherited OnLogV2 before
    /// RunAsync.
    /// </summary>
    public class RestServer: BaseObject
    {

        /// <summary>
        /// Built once in the constructor; RunAsync adds the packet routes and starts it, and
        /// StopService stops it.
        /// </summary>
        public WebApplication webApp;

        /// <summary>
        /// Task returned by WebApplication.RunAsync; it completes when the web host stops.
        /// </summary>
        public Task webTask { get; set; }

        public ComCloudServiceSettings settings { get; set; }

        public ClientRegister clientRegister {  get; set; }

        public DbManager dbManager { get; set; }

        public RestServer()
        {
            // CreateBuilder is called without arguments, so the process command line is not passed
            // to the web host.
            var builder = WebApplication.CreateBuilder();

            builder.Services.AddEndpointsApiExplorer();
            builder.Services.AddSwaggerGen();

            webApp = builder.Build();

            // The Swagger JSON and UI are served only in the Development environment, while the
            // generator services above are registered in every environment.
            if (webApp.Environment.IsDevelopment())
            {
                webApp.UseSwagger();
                webApp.UseSwaggerUI();
            }

            // Health check: GET / answers with the plain text alive.
            webApp.MapGet("/", () => "alive");

        }

        public Task RunAsync()
        {
            // aData is neither a route value nor a complex type, so minimal APIs bind it from the
            // query string. It must be Base64, and it is decoded here, so a malformed value throws
            // in the handler before SendData runs. The response is the bool from SendData.
            webApp.MapPost("/sendData/{src}/{dest}", (string src, string dest, string aData) => {
                WriteLog("Debug", "POST/sendData", "Send data " + src + " -> " + dest, LogLevels.StatusMsg3);
                return SendData(src, dest, Convert.FromBase64String(aData));
            });

            // Plain variant: aData is taken as text and sent as its UTF-8 bytes, e.g. ?aData=hi
            // becomes the two bytes 0x68 0x69.
            webApp.MapPost("/sendDataPlain/{src}/{dest}", (string src, string dest, string aData) => {
                WriteLog("Debug", "POST/sendDataPlain", "Send data " + src + " -> " + dest, LogLevels.StatusMsg3);
                return SendData(src, dest, System.Text.Encoding.UTF8.GetBytes(aData) );
            });

            // CallOnEndpointParams is a complex type, so it is read from the JSON body. The two
            // flags passed to CallOnEndpoint are plain and async; this route is Base64 and
            // synchronous. The response is the int from CallOnEndpoint.
            webApp.MapPost("/callOnEndpoint/{aSource}/{aDest}", (string aSource, string aDest, CallOnEndpointParams aParams) => {
                WriteLog("Debug", "POST/callOnEndpoint", "Send data " + aSource + " -> " + aDest, LogLevels.StatusMsg3);
                return CallOnEndpoint(aSource, aDest, aParams, false, false);
            });

            webApp.MapPost("/callOnEndpointPlain/{aSource}/{aDest}", (string aSource, string aDest, CallOnEndpointParams aParams) => {
                WriteLog("Debug", "POST/callOnEndpointPlain", "Send data " + aSource + " -> " + aDest, LogLevels.StatusMsg3);
                return CallOnEndpoint(aSource, aDest, aParams, true, false);
            });

            // The async routes set the second flag, which picks the async packet factory and is
            // also passed on to RedirectPacket.
            webApp.MapPost("/callOnEndpointAsync/{aSource}/{aDest}", (string aSource, string aDest, CallOnEndpointParams aParams) => {
                WriteLog("Debug", "POST/callOnEndpointAsync", "Send data " + aSource + " -> " + aDest, LogLevels.StatusMsg3);
                return CallOnEndpoint(aSource, aDest, aParams, false, true);
            });

            webApp.MapPost("/callOnEndpointAsyncPlain/{aSource}/{aDest}", (string aSource, string aDest, CallOnEndpointParams aParams) => {
                WriteLog("Debug", "POST/callOnEndpointAsyncPlain", "Send data " + aSource + " -> " + aDest, LogLevels.StatusMsg3);
                return CallOnEndpoint(aSource, aDest, aParams, true, true);
            });

            // The function-result routes mirror the call routes: the first flag chooses UTF-8 text
            // over Base64, the second the async packet factory.
            webApp.MapPost("/sendFunctionResult/{aSource}/{aDest}", (string aSource, string aDest, FunctionResultParams aParams) => {
                WriteLog("Debug", "POST/sendFunctionResult", "Send data " + aSource + " -> " + aDest, LogLevels.StatusMsg3);
                return SendFunctionResult(aSource, aDest, aParams, false, false);
            });

            webApp.MapPost("/sendFunctionResultPlain/{aSource}/{aDest}", (string aSource, string aDest, FunctionResultParams aParams) => {
                WriteLog("Debug", "POST/sendFunctionResultPlain", "Send data " + aSource + " -> " + aDest, LogLevels.StatusMsg3);
                return SendFunctionResult(aSource, aDest, aParams, true, false);
            });

            webApp.MapPost("/sendFunctionResultAsync/{aSource}/{aDest}", (string aSource, string aDest, FunctionResultParams aParams) => {
                WriteLog("Debug", "POST/sendFunctionResultAsync", "Send data " + aSource + " -> " + aDest, LogLevels.StatusMsg3);
                return SendFunctionResult(aSource, aDest, aParams, false, true);
            });

            webApp.MapPost("/sendFunctionResultAsyncPlain/{aSource}/{aDest}", (string aSource, string aDest, FunctionResultParams aParams) => {
                WriteLog("Debug", "POST/sendFunctionResultAsyncPlain", "Send data " + aSource + " -> " + aDest, LogLevels.StatusMsg3);
                return SendFunctionResult(aSource, aDest, aParams, true, true);
            });

            // aOriginalPacket and aMessageID come from the query string. The handler returns
            // nothing, so the framework answers with an empty success response unless an exception
            // escapes.
            webApp.MapPost("/confirmReceipt/{aSource}/{aDest}/{aResultIdent}", (string aSource, string aDest, string aResultIdent, int aOriginalPacket, ulong aMessageID) => {
                WriteLog("Debug", "POST/confirmReceipt", "Receiver: " + aDest +" Message: "+ aMessageID.ToString()+" ("+aResultIdent+")", LogLevels.StatusMsg3);
                if (aOriginalPacket == CrossPacket.cmdCallOnEndpointAsync || aOriginalPacket == CrossPacket.cmdCallOnEndpointQueued) // only send Confirmation as HBF result in this case
                {
                    // The confirmation is sent from aSource to aDest as an async function result
                    // with code rcConfirmation and an empty payload.
                    CrossPacket packet = CrossPacket.CreateFunctionResultAsync(aSource, aDest, aResultIdent, (byte)ResultCodes.rcConfirmation, new byte[0]);
                    clientRegister.RedirectPacket(packet, true, true);
                }
                // This deletion runs for every original command and removes the stored packet that
                // matches both the result ident and the message ID.
                dbManager.DeletePacket(aResultIdent, aMessageID);
            });

            // Both confirmReceiptByID routes differ only in their number of segments and delete by
            // message ID alone, unlike confirmReceipt, which also matches the result ident.
            webApp.MapPost("/confirmReceiptByID/{aSource}/{aDest}/{aMessageID}", (string aSource, string aDest, ulong aMessageID) => {
                WriteLog("Debug", "POST/confirmReceiptByID", "Receiver: " + aDest + " Message: " + aMessageID.ToString(), LogLevels.StatusMsg3);
                dbManager.DeletePacket(aMessageID);
            });

            webApp.MapPost("/confirmReceiptByID/{aSource}/{aMessageID}", (string aSource,  ulong aMessageID) => {
                WriteLog("Debug", "POST/confirmReceiptByID", " Message: " + aMessageID.ToString(), LogLevels.StatusMsg3);
                dbManager.DeletePacket(aMessageID);
            });

            // PushData is read from the JSON body. AppType is optional and is 0 when the query
            // string omits it. EndpointLogin runs before the push data is stored.
            webApp.MapPut("/setPushInfo/{aIdent}", (string aIdent, PushData aData, int AppType = 0) => {
                WriteLog("Debug", "PUT/setPushInfo", "Set Firebase-Token for " + aIdent + " to " + aData.FirebaseToken, LogLevels.StatusMsg3);
                dbManager.EndpointLogin(aIdent, AppType);
                dbManager.SetPushInformation(aIdent, aData);
            });

            webApp.MapGet("/getQueuedPackets/{aIdent}", (string aIdent) => {
                WriteLog("Debug", "GET/getQueuedPackets", "aIdent: " + aIdent, LogLevels.StatusMsg3);
                // Whatever GetQueueRest returns is serialized into the response by the framework.
                return dbManager.GetQueueRest(aIdent);
            });

            webTask = webApp.RunAsync("https://0.0.0.0:"+settings.RestSrvPort.ToString()); // start the REST server

            WriteLog("Info", "RestServer.RunAsync", "Service started", LogLevels.StatusMsg1);

            // The returned task stays pending until the web host stops, so a caller that awaits it
            // is held for the whole service lifetime.
            return webTask;

        }

        public void StopService()
        {
            // StopAsync is not awaited, so the method logs and returns before the web host has
            // finished stopping.
            webApp.StopAsync();

            WriteLog("Info", "RestServer.StopService", "Stopping web application", LogLevels.StatusMsg1);
        }

        /// <summary>
        /// Wraps the raw bytes in a SendData packet and returns true only when RedirectPacket
        /// returns a value above zero.
        /// </summary>
        private bool SendData(string aSrc, string aDest, byte[] aData)
        {
            CrossPacket packet = CrossPacket.CreateSendData(aSrc, aDest, aData);
            int res = clientRegister.RedirectPacket(packet, true, false);

            return res > 0;
        }

        /// <summary>
        /// Picks one of four packet factories from aPlain and aAsync. In plain mode RawData is
        /// passed on as a string; otherwise it is Base64-decoded first. The method returns what
        /// RedirectPacket returns, or -1 when anything throws, for example a FormatException from
        /// invalid Base64 or a null aParams.
        /// </summary>
        private int CallOnEndpoint(string aSource, string aDest, CallOnEndpointParams aParams, bool aPlain, bool aAsync = false)
        {
            int result = 0;

            try
            {
                CrossPacket packet;

                if (aAsync)
                {
                    if (aPlain)
                    {
                        packet = CrossPacket.CreateCallOnEndpointAsyncPlain(aSource, aDest, aParams.Function, aParams.RawData, aParams.ResultIdent);
                    }
                    else
                    {
                        packet = CrossPacket.CreateCallOnEndpointAsync(aSource, aDest, aParams.Function, Convert.FromBase64String(aParams.RawData), aParams.ResultIdent);
                    }
                   
                }
                else
                {
                    if (aPlain)
                    {
                        packet = CrossPacket.CreateCallOnEndpointPlain(aSource, aDest, aParams.Function, aParams.RawData, aParams.ResultIdent);
                    }
                    else
                    {
                        packet = CrossPacket.CreateCallOnEndpoint(aSource, aDest, aParams.Function, Convert.FromBase64String(aParams.RawData), aParams.ResultIdent);
                    }
                }
                result = clientRegister.RedirectPacket(packet, true, aAsync);

            }
            catch (Exception ex)
            {
                WriteLog("Error", "RestServer.CallOnEndpoint", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                result = -1;
            }

            return result;
        }

        /// <summary>
        /// Makes the same four-way choice as CallOnEndpoint, but both modes yield bytes: in plain
        /// mode RawData is UTF-8 encoded, otherwise Base64-decoded. ResultCode is narrowed to a
        /// byte for the packet, and the result is -1 on any exception.
        /// </summary>
        private int SendFunctionResult(string aSource, string aDest, FunctionResultParams aParams, bool aPlain, bool aAsync = false)
        {
            int result = 0;

            try
            {
                CrossPacket packet;

                if (aAsync)
                {
                    if (aPlain)
                    {
                        packet = CrossPacket.CreateFunctionResultAsync(aSource, aDest, aParams.ResultIdent, (byte)aParams.ResultCode, System.Text.Encoding.UTF8.GetBytes(aParams.RawData));
                    }
                    else
                    {
                        packet = CrossPacket.CreateFunctionResultAsync(aSource, aDest, aParams.ResultIdent, (byte)aParams.ResultCode, Convert.FromBase64String(aParams.RawData));
                    }
                    
                }
                else
                {
                    if (aPlain)
                    {
                        packet = CrossPacket.CreateFunctionResult(aSource, aDest, aParams.ResultIdent, (byte)aParams.ResultCode, System.Text.Encoding.UTF8.GetBytes( aParams.RawData ));
                    }
                    else
                    {
                        packet = CrossPacket.CreateFunctionResult(aSource, aDest, aParams.ResultIdent, (byte)aParams.ResultCode, Convert.FromBase64String(aParams.RawData));
                    }
                }
                result = clientRegister.RedirectPacket(packet, true, aAsync);

            }
            catch (Exception ex)
            {
                WriteLog("Error", "RestServer.SendFunctionResult", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                result = -1;
            }

            return result;
        }

    }
}
