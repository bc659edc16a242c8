/*
 * Serves time-tracking shift operations as remote functions on a cloud connection and pushes the
 * resulting changes to a driver's other app endpoints. Init registers one handler per command.
 * Each handler passes its logic to DefaultHandler, which parses the JSON request, opens a DI scope
 * with the two database contexts, checks login and licence, and then runs the logic, which sends
 * its own result. Saving or re-requesting a fixed app-sourced shift starts a report generation
 * call on another endpoint. That call's answer arrives in On_GenerateReportResponse and is
 * forwarded as a report notification to the shift's driver.
 */
using Mapster;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Extensions.DependencyInjection;
using VelvoDex.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CYBERO.ComCloud;
using CYBERO.ComCloud.EF;
using CYBERO.ComCloud.EF.Data;
using CYBERO.ComCloud.EF.Models;
using CYBERO.Utils;
using CYBERO.Zeiterfassung;
using CYBERO.Zeiterfassung.Interface;
using CYBERO.Zeiterfassung.Interface.Common;
using CYBERO.Zeiterfassung.Interface.Models;
using CYBERO.Zeiterfassung.Models;
using CYBERO.Zeiterfassung.Service;
using CYBERO.Zeiterfassung.Service.Data;
using CYBERO.Zeiterfassung.Service.Entities;

namespace VelvoDex
{
    public class ComCloudClient : PxComCloudClient
    {
        /// <summary>
        /// Only read for AttachmentPath, the root folder under which uploaded attachment files are
        /// written.
        /// </summary>
        private ServiceSettings _serviceSettings;

        public ComCloudClient(ComCloudClientSettings settings, ILogging logging, IServiceScopeFactory scopeFactory, ServiceSettings serviceSettings) : base(settings, logging, scopeFactory)
        {
            _serviceSettings = serviceSettings;
        }

        public override bool Init()
        {
            // The base initialisation runs first, and its result is returned unchanged; the
            // registrations below happen whatever it returned.
            bool result = base.Init();

            // Each command name is bound to a request handler; the third argument is null because
            // these functions only answer incoming calls.
            _connection.RegisterFunction(ZeiterfassungFunctions.CmdGetSchicht, On_GetSchichtRequest, null);
            _connection.RegisterFunction(ZeiterfassungFunctions.CmdSetSchicht, On_SetSchichtRequest, null);
            _connection.RegisterFunction(ZeiterfassungFunctions.CmdGetProfile, On_GetProfileRequest, null);

            _connection.RegisterFunction(ZeiterfassungFunctions.CmdGetReports, On_GetSchichtReports, null);

            _connection.RegisterFunction(ZeiterfassungFunctions.CmdAddSchichtAttachment, On_AddSchichtAttachment, null);
            _connection.RegisterFunction(ZeiterfassungFunctions.CmdGetSchichtAttachment, On_GetSchichtAttachment, null);
            
            // GenerateReport gets only a result callback, because this client calls it on another
            // endpoint and receives the answer here.
            _connection.RegisterFunction("GenerateReport", null, On_GenerateReportResponse);

            return result;
        }

        private async void On_GetSchichtRequest(FunctionCallDescriptor aDescriptor)
        {
            Logging?.WriteLog("Info", "ComCloudClient.On_GetSchichtRequest", "called", LogLevels.StatusMsg1);

            DefaultHandler<GetSchichtRequest>(aDescriptor, async (request, lres, zcontext, context) =>
            {
                // A driver id from the login takes precedence over the one in the request; if both
                // are null, the query is not restricted to any driver.
                int? fahrer_id = lres.FahrerID ?? request.Params.FahrerId;

                IQueryable<ZeSchicht> query = zcontext.ZeSchicht.AsNoTracking();
                if (fahrer_id != null)
                {
                    query = query.Where(e => e.FahrerId == fahrer_id.Value);
                }

                // Overlap test with strict bounds: for a range 08:00–12:00, a shift 11:00–14:00
                // matches, but a shift 12:00–13:00 does not because 12:00 < 12:00 is false. The
                // five child collections are loaded without soft-deleted rows, and AsSplitQuery
                // loads them with separate SQL queries instead of one large join.
                var items = await query
                    .Where(e => e.Von < request.Params.Bis)
                    .Where(e => e.Bis > request.Params.Von)
                    .Include(e => e.Zeitgruppen.Where(e => e.Deleted == null))
                    .Include(e => e.Zulagen.Where(e => e.Deleted == null))
                    .Include(e => e.Zeiten.Where(e => e.Deleted == null))
                    .Include(e => e.Laender.Where(e => e.Deleted == null))
                    .Include(e => e.Fahrzeuge.Where(e => e.Deleted == null))
                    .AsSplitQuery()
                    .ToListAsync();
                    

                List<ZeSchichtDto> schichten = Mapster.TypeAdapter.Adapt<List<ZeSchichtDto>>(items);

                var response = new GetSchichtResponse();
                response.Data.AddRange(schichten);

                await _connection.SendFunctionResult(aDescriptor, CrossPacket.frOK, response);
            });
        }

        private async void On_SetSchichtRequest(FunctionCallDescriptor aDescriptor)
        {
            Logging?.WriteLog("Info", "ComCloudClient.On_SetSchichtRequest", "called", LogLevels.StatusMsg1);

            DefaultHandler<SetSchichtRequest>(aDescriptor, async (request, lres, zcontext, context) =>
            {
                int? fahrer_id = lres.FahrerID ?? request.Params.FahrerId;

                // The caller's DTO is mapped to an entity; its Id is echoed back as
                // SourceSchichtId next to the stored shift so the caller can match the two.
                ZeSchicht source_schicht = request.Params.Schicht.Adapt<ZeSchicht>();
                ZeitDbManager manager = new ZeitDbManager(Logging);
                ZeSchicht res_schicht = await manager.SetSchicht(zcontext, source_schicht, fahrer_id);
                
                var response = new SetSchichtResponse();
                response.SourceSchichtId = source_schicht.Id;
                response.Schicht = res_schicht?.Adapt<ZeSchichtDto>();

                // The result is sent before report generation and notifications run. An exception
                // thrown after this point still reaches DefaultHandler's catch, which sends an
                // error result for the same call.
                await _connection.SendFunctionResult(aDescriptor, CrossPacket.frOK, response);

                // Report generation is requested only for shifts from the driver app source whose
                // stored result is fixed (FlFixiert non-zero), and only when a driver id is known;
                // the caller's access token is passed on.
                if (source_schicht.Source == (int)ZeiterfassungSources.LpFahrerApp)
                {
                    if (res_schicht != null && res_schicht.FlFixiert != 0)
                    {
                        if (fahrer_id != null)
                        {
                            await Request_LpGeneration(fahrer_id.Value, res_schicht.Id, request.Access.access_token);
                        }
                    }
                }

                if (response.Schicht != null)
                {
                    if (fahrer_id != null)
                    {
                        // Other endpoints of the same driver are told about the change;
                        // aDescriptor.Source, the calling endpoint, is passed as the one to
                        // exclude.
                        await Notify_SchichtChanged(context, fahrer_id.Value, aDescriptor.Source, response.Schicht);
                    }
                }
            });
        }

        private async void On_GetSchichtReports(FunctionCallDescriptor aDescriptor)
        {
            Logging?.WriteLog("Info", "ComCloudClient.On_GetSchichtReports", "called", LogLevels.StatusMsg1);

            DefaultHandler<GetSchichtReportsRequest>(aDescriptor, async (request, lres, zcontext, context) =>
            {
                // Loads the listed shifts by id only, with no driver filter in the query itself.
                var items = await zcontext.ZeSchicht
                    .AsNoTracking()
                    .Where(e => request.Params.SchichtIds.Contains(e.Id))
                    .ToListAsync();

                foreach (var schicht in items)
                {
                    // Nothing is requested unless the login is tied to a driver; that login driver
                    // id is used for every qualifying shift.
                    if (lres.FahrerID != null)
                    {
                        if (schicht.Source == (int)ZeiterfassungSources.LpFahrerApp && schicht.FlFixiert != 0)
                        {
                            await Request_LpGeneration(lres.FahrerID.GetValueOrDefault(), schicht.Id, request.Access.access_token);
                            // Requests are spaced one second apart, so five qualifying shifts
                            // delay the reply by at least about five seconds.
                            await Task.Delay(1000);
                        }
                    }
                }

                // An empty OK only acknowledges the call; the generated reports arrive later
                // through On_GenerateReportResponse.
                await _connection.SendFunctionResult(aDescriptor, CrossPacket.frOK, "");
            });
        }

        private async void On_GetProfileRequest(FunctionCallDescriptor aDescriptor)
        {
            Logging?.WriteLog("Info", "ComCloudClient.On_GetProfileRequest", "called", LogLevels.StatusMsg1);

            DefaultHandler<GetProfileRequest>(aDescriptor, async (request, lres, zcontext, context) =>
            {
                if (lres.FahrerID == null)
                {
                    // no profile available for calling user
                    await _connection.SendFunctionResult(aDescriptor, CrossPacket.frInvalidParameters, "");
                    return;
                }

                ZeitDbManager manager = new ZeitDbManager(Logging);
                // The driver's configuration profile is read through ZeitDbManager and mapped to
                // the DTO that goes back to the caller.
                IConfigProfile configProfile = await manager.GetConfigProfile(zcontext, lres.FahrerID.Value);

                GetProfileResponse response = new GetProfileResponse();
                response.Profile = configProfile.Adapt<ZeProfileDto>();

                await _connection.SendFunctionResult(aDescriptor, CrossPacket.frOK, response);
            });
        }

        private async void On_AddSchichtAttachment(FunctionCallDescriptor aDescriptor)
        {
            Logging?.WriteLog("Info", "ComCloudClient.On_AddSchichtAttachment", "called", LogLevels.StatusMsg1);

            DefaultHandler<AddAttachmentRequest>(aDescriptor, async (request, lres, zcontext, context) =>
            {
                // If the login has no driver, or the driver or its Mandant is not found, mand_num
                // stays 0 and the file goes into folder "0".
                Fahrer? fahrer = await zcontext.Fahrer.AsNoTracking().FirstOrDefaultAsync(e => e.Id == lres.FahrerID);
                int mand_num = 0;
                if (fahrer != null)
                {
                    Mandant? mandant = await zcontext.Mandant.AsNoTracking().FirstOrDefaultAsync(e => e.Id == fahrer.MandantId);
                    mand_num = mandant?.Nummer ?? 0;
                }

                string file_path = Path.Combine(_serviceSettings.AttachmentPath, mand_num.ToString());

                try
                {
                    // Creating the folder succeeds when it already exists, so each upload can call
                    // it. Every step in this try block is covered by the catch below: folder
                    // creation, naming, Base64 decoding and writing. Any failure answers
                    // ErrorOnProcessing before any database row is added.
                    Directory.CreateDirectory(file_path);
                    file_path = Path.Combine(file_path, Path.GetFileName(request.Params.FileName)); // nur der Dateiname: bleibt im Ordner des Mandanten
                    // On a name clash a counter is inserted before the extension: if "bericht.pdf"
                    // exists, "bericht_1.pdf" is tried, then "bericht_2.pdf", until a free name is
                    // found.
                    int i = 1;
                    while (File.Exists(file_path))
                    {
                        string fileName = Path.GetFileNameWithoutExtension(request.Params.FileName) + "_" + i++;
                        fileName += Path.GetExtension(request.Params.FileName);
                        file_path = Path.Combine(_serviceSettings.AttachmentPath, mand_num.ToString());
                        file_path = Path.Combine(file_path, fileName);
                    }

                    // Content arrives as Base64; text that is not valid Base64 throws here and
                    // lands in the catch.
                    byte[] file_data = Convert.FromBase64String(request.Params.Content);
                    await File.WriteAllBytesAsync(file_path, file_data);
                }
                catch (Exception ex)
                {
                    Logging?.WriteLog("Error", "ComCloudClient.On_AddSchichtAttachment", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                    await _connection.SendFunctionResult(aDescriptor, CrossPacket.frErrorOnProcessing, "");
                    return;
                }

                // Both rows are written inside one transaction. The first SaveChanges is needed so
                // the database assigns atch.Id before the link row refers to it.
                using var	transaction	= await	zcontext.Database.BeginTransactionAsync();
                try
                {
                    Attachment atch = new Attachment();
                    // Dateiname holds the full path on disk, and OriginalName holds the name the
                    // caller sent; On_GetSchichtAttachment reads the file by the former and
                    // returns the latter.
                    atch.Dateiname = file_path;
                    atch.OriginalName = request.Params.FileName;
                    atch.Updated = DateTime.Now;
                    await zcontext.Attachment.AddAsync(atch);
                    await zcontext.SaveChangesAsync();

                    var item = new ZeSchichtAttachment
                    {
                        ZeSchichtId = request.Params.SchichtId,
                        ZulageId = request.Params.ZulageId,
                        AttachmentId = atch.Id
                    };
                    await zcontext.ZeSchichtAttachment.AddAsync(item);
                    await zcontext.SaveChangesAsync();

                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    // Rolling back removes the Attachment row when the link row could not be
                    // saved.
                    await transaction.RollbackAsync();
                    Logging?.WriteLog("Error", "ComCloudClient.On_AddSchichtAttachment", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                    await _connection.SendFunctionResult(aDescriptor, CrossPacket.frErrorOnProcessing, "");
                    return;
                }

                await _connection.SendFunctionResult(aDescriptor, CrossPacket.frOK, new AddAttachmentResponse()
                {
                    SchichtId = request.Params.SchichtId,
                    ZulageId = request.Params.ZulageId
                });
                if (lres.FahrerID != null)
                {
                    // The other endpoints receive the original Base64 content; a missing ZulageId
                    // is sent as 0.
                    await Notify_SchichtAttachmentAdded(context, lres.FahrerID.Value, aDescriptor.Source, request.Params.SchichtId, request.Params.ZulageId.GetValueOrDefault(), request.Params.FileName, request.Params.Content);
                }
            });
        }

        private async void On_GetSchichtAttachment(FunctionCallDescriptor aDescriptor)
        {
            Logging?.WriteLog("Info", "ComCloudClient.On_GetSchichtAttachment", "called", LogLevels.StatusMsg1);

            DefaultHandler<GetAttachmentRequest>(aDescriptor, async (request, lres, zcontext, context) =>
            {
                // With EF Core's default null semantics, a null ZulageId in the request matches
                // links that have no Zulage. Only the first matching link is used.
                ZeSchichtAttachment? assignment = await zcontext.ZeSchichtAttachment
                    .AsNoTracking()
                    .Where(e => e.ZeSchichtId == request.Params.SchichtId)
                    .Where(e => e.ZulageId == request.Params.ZulageId)
                    .Where(e => lres.FahrerID == null || zcontext.ZeSchicht.Any(s => s.Id == e.ZeSchichtId && s.FahrerId == lres.FahrerID))    // nur Schichten des Fahrers
                    .FirstOrDefaultAsync();

                // Not-found cases answer frOK with Status 0, so the caller can tell them apart
                // from processing errors.
                if (assignment == null)
                {
                    // not found
                    await _connection.SendFunctionResult(aDescriptor, CrossPacket.frOK,
                        new GetAttachmentResponse()
                        {
                            Status = 0    // not found
                        });
                    return;
                }

                Attachment? attachment = await zcontext.Attachment
                    .AsNoTracking()
                    .Where(e => e.Id == assignment.AttachmentId)
                    .FirstOrDefaultAsync();

                if (attachment == null)
                {
                    // not found (dead link)
                    await _connection.SendFunctionResult(aDescriptor, CrossPacket.frOK,
                        new GetAttachmentResponse()
                        {
                            Status = 0    // not found
                        });
                    return;
                }

                // A row whose file is missing or unreadable fails here and answers
                // ErrorOnProcessing rather than Status 0.
                try
                {
                    byte[] bytes = await File.ReadAllBytesAsync(attachment.Dateiname);

                    await _connection.SendFunctionResult(aDescriptor, CrossPacket.frOK,
                        new GetAttachmentResponse()
                        {
                            Status = 1,    // ok
                            SchichtId = request.Params.SchichtId,
                            ZulageId = request.Params.ZulageId,
                            Filename = attachment.OriginalName,
                            Content = Convert.ToBase64String(bytes)
                        });
                }
                catch (Exception ex)
                {
                    Logging.WriteLog("Error", "ComCloudClient.On_GetSchichtAttachment", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                    await _connection.SendFunctionResult(aDescriptor, CrossPacket.frErrorOnProcessing, "");
                }
            });
        }

        /// <summary>
        /// Common frame for all request handlers: parse, scope, login check, licence check, then
        /// the logic. The logic sends its own success result; this method only sends results for
        /// rejections and unhandled exceptions.
        /// </summary>
        private async void DefaultHandler<T>(FunctionCallDescriptor aDescriptor, Func<T, ComsLoginResult, ZeitDbContext, BaseComCloudDbContext, Task> aLogic) where T : BaseRequest
        {
            // parse JSON request
            T? request = ParseRequest<T>(aDescriptor);
            // A null parse result is answered with InvalidParameters before any scope or database
            // context is created.
            if (request == null)
            {
                await _connection.SendFunctionResult(aDescriptor, CrossPacket.frInvalidParameters, "");    // invalid arguments
                return;
            }

            // Each call gets its own scope, so both contexts live until the awaited logic finishes
            // and are disposed when the using block ends.
            using (IServiceScope scope = ScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<BaseComCloudDbContext>();
                var zeit_context = scope.ServiceProvider.GetRequiredService<ZeitDbContext>();

                // Login is checked against the base context using the access data in the request;
                // the result also supplies the driver id and licence flags the handlers use.
                ComsLoginResult login_res = await CheckLogin(context, aDescriptor, request.Access);

                if (login_res.Code != CrossPacket.frOK)    // not logged in?
                {
                    await _connection.SendFunctionResult(aDescriptor, login_res.Code, "");
                    return;
                }

                // Access requires at least one of the two licences; either one is enough.
                if (!login_res.HasZeiterfassung && !login_res.HasLenkprotokoll)
                {
                    await _connection.SendFunctionResult(aDescriptor, CrossPacket.frNoPermission, "");    // insufficient license rights
                    return;
                }

                try
                {
                    await aLogic(request, login_res, zeit_context, context);
                }
                catch (Exception ex)
                {
                    Logging.WriteLog("Error", "ComCloudClient.DefaultHandler", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.ERROR);
                    // The inner exception is logged separately because database errors often carry
                    // their detail there.
                    if (ex.InnerException != null)
                    {
                        Logging?.WriteLog("Error", "ComCloudClient.DefaultHandler", ex.InnerException.Message + Environment.NewLine + ex.InnerException.StackTrace, LogLevels.ERROR);
                    }

                    await _connection.SendFunctionResult(aDescriptor, CrossPacket.frErrorOnProcessing, "");                          // unexpected error
                }
            }
        }

        /// <summary>
        /// Callback for GenerateReport answers. Only OK answers tagged "Lenkprotokoll" are handled,
        /// and Options.Tag carries the shift id set in Request_LpGeneration. Errors are only
        /// logged, because this is a response and there is no call left to answer.
        /// </summary>
        private async void On_GenerateReportResponse(FunctionResultDescriptor aDescriptor, CalledFunction aCalledFunction)
        {
            Logging?.WriteLog("Info", "ComCloudClient.On_GenerateReportResponse", $"called (StatusCode: {aDescriptor.StatusCode})", LogLevels.StatusMsg1);

            if (aDescriptor.StatusCode == CrossPacket.frOK)
            {
                try
                {
                    if (aCalledFunction.Options.TagString == "Lenkprotokoll")
                    {
                        // The body is a JSON list read with upper snake-case names, so a property
                        // content is read from "CONTENT"; only the first element's content is
                        // forwarded.
                        var request = JsonSerializer.Deserialize<List<GenerateReportResponse>>(aDescriptor.GetDataString(),
                            new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseUpper });

                        if (request != null && (request.Count >= 1))
                        {
                            await Notify_SchichtReportChanged(aCalledFunction.Options.Tag, request[0].content);
                        }
                    }
                }
                catch(Exception ex)
                {
                    Logging?.WriteLog("Error", "ComCloudClient.On_GenerateReportResponse", ex.Message + Environment.NewLine + ex.StackTrace, LogLevels.StatusMsg1);
                }
            }
        }

        private async Task Request_LpGeneration(int aFahrerID, int aSchichtID, string aAccessToken)
        {
            var request = new GenerateReportRequest();
            // The same report id 6001 is also sent in the payload of Notify_SchichtReportChanged.
            request.report_id = 6001;
            request.access.access_token = aAccessToken;

            // In this interpolated verbatim string, doubled braces produce single braces and
            // doubled quotes produce single quotes. The result is a JSON document with one field
            // whose Value is the shift id as text; for shift 42, the Value is "42".
            request.report_params = 
$@"{{
    ""Fields"": [
        {{
            ""ID"": 1,
            ""DisplayText"": ""Schicht ID"",
            ""InputType"": 1,
            ""UseComboBoxStyle"": false,
            ""Required"": false,
            ""Format"": """",
            ""Fix"": 0,
            ""FieldCheckState"": -1,
            ""GroupType"": -1,
            ""Value"": ""{aSchichtID}"",
            ""Members"": [
            ]
        }}
    ],
    ""Selections"": [
    ]
}}";

            // Serialized with default options, so the request's properties keep their declared
            // names, such as report_id.
            string json_request = JsonSerializer.Serialize(request);

            var options = new FunctionCallOptions(60);
            // TagString and Tag travel with the call and come back as aCalledFunction.Options in
            // On_GenerateReportResponse, which is how the answer finds its shift.
            options.TagString = "Lenkprotokoll";
            options.Tag = aSchichtID;
            await _connection.CallOnEndpoint("ReportServicePX", "GenerateReport", json_request, options);
        }

        private async Task Notify_SchichtChanged(BaseComCloudDbContext aContext, int aFahrerID, string aExcludeEndpoint, ZeSchichtDto aSchicht)
        {
            // The DTO is wrapped in an envelope and serialized, then sent to the driver's app
            // endpoints except aExcludeEndpoint.
            FahrerAppRequestEnvelope<ZeSchichtDto> envelope = new FahrerAppRequestEnvelope<ZeSchichtDto>(aSchicht);
            string json = JsonSerializer.Serialize(envelope);

            await SendFahrerAppNotification(aContext, aFahrerID, aExcludeEndpoint, ZeiterfassungFunctions.NotifySchichtChanged, json);
        }

        private async Task Notify_SchichtReportChanged(int aSchichtID, string aContent)
        {
            // Called from the response callback outside any request, so it creates its own scope
            // and contexts.
            using (IServiceScope scope = ScopeFactory.CreateScope())
            {
                var context = scope.ServiceProvider.GetRequiredService<BaseComCloudDbContext>();
                var zeit_context = scope.ServiceProvider.GetRequiredService<ZeitDbContext>();

                // The shift is looked up only to find its driver; for an unknown shift id nothing
                // is sent.
                var entity = await zeit_context.ZeSchicht.AsNoTracking().FirstOrDefaultAsync(e => e.Id == aSchichtID);
                if (entity == null)
                {
                    return;
                }

                // The anonymous object serializes with the names exactly as written
                // (ze_schicht_id, report, content).
                var payload = new
                {
                    ze_schicht_id = aSchichtID,
                    report = 6001,
                    content = aContent
                };

                string json = JsonSerializer.Serialize(payload);

                // An empty string is passed as the endpoint to exclude, since a report answer has
                // no calling endpoint.
                await SendFahrerAppNotificationA(context, entity.FahrerId, "", ZeiterfassungFunctions.NotifySchichtReportChanged, json);
            }
        }

        public async Task Notify_SchichtAttachmentAdded(BaseComCloudDbContext aContext, int aFahrerID, string aExcludeEndpoint, int aSchichtId, int aZulageId, string aFileName, string aContent)
        {
            // The payload repeats the shift, Zulage, file name and unchanged Base64 content
            // received in On_AddSchichtAttachment.
            NotifySchichtAttachmentAddedRequest payload = new NotifySchichtAttachmentAddedRequest()
            {
                SchichtId = aSchichtId,
                ZulageId = aZulageId,
                Filename = aFileName,
                Content = aContent
            };

            string json = JsonSerializer.Serialize(payload);

            await SendFahrerAppNotification(aContext, aFahrerID, aExcludeEndpoint, ZeiterfassungFunctions.NotifySchichtAttachmentAdded, json);
        }
    }
}
