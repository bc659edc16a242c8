/*
 * Sends a CrossPacket to one device as a Firebase Cloud Messaging data message. The constructor
 * reads the FcmSettings section and creates the default FirebaseApp, which
 * FirebaseMessaging.DefaultInstance needs before any send. PushPacket base64-encodes the packet
 * buffer into a NotificationPayload and blocks on PushFCMAsync. PushFCMAsync builds the message
 * and reports success or failure through a PushResponse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using Microsoft.Extensions.Configuration;
using CYBERO.ComCloud.Push.Models;
using CYBERO.Utils;

namespace CYBERO.ComCloud.Push;

public class CloudPushSender : BaseObject
{
    public string FcmSenderID { get; set; }
    public string FcmServerKey { get; set; }
    public DbManager? dbManager { get; set; }
    public ComCloudServiceSettings? Settings { get; set; }

    public CloudPushSender() : base()
    {
        var settingsBuilder = new ConfigurationBuilder();
        // Keys in appsettings.local.json override appsettings.json, and the local file may be
        // absent.
        settingsBuilder.AddJsonFile("appsettings.json").AddJsonFile("appsettings.local.json", true);
        IConfigurationRoot settingsFile = settingsBuilder.Build();

        var keyBuilder = new ConfigurationBuilder();
        // Not marked optional, so the constructor throws if this file is missing.
        keyBuilder.AddJsonFile("sa-private-key.json");
        IConfigurationRoot keyFile = keyBuilder.Build();


        IConfigurationSection fcmSetting = settingsFile.GetSection("FcmSettings");
        // A missing key leaves the matching property null.
        if (fcmSetting["SenderID"] != null)
        {
            FcmSenderID = fcmSetting["SenderID"].ToString();
        }

        if (fcmSetting["ServerKey"] != null)
        {
            FcmServerKey = fcmSetting["ServerKey"].ToString();
        }

        // PrivateKeyFile has no null check, so a missing key throws here.
        FirebaseApp.Create(new AppOptions()
        {
            Credential = GoogleCredential.FromFile(fcmSetting["PrivateKeyFile"].ToString())
        });

    }

    public PushResponse PushPacket(PushData aDevice, CrossPacket aPacket)
    {
        WriteLog("Debug", "CloudPushSender.PushPacket",$"{aPacket.ToString()} to {aDevice.FirebaseToken}", LogLevels.DebugInfo1);
        var payload = new NotificationPayload
        {
            Type = "packet",
            Content = Convert.ToBase64String(aPacket.Buffer)
        };
        // Blocks the caller until the send finishes; PushFCMAsync catches its own exceptions, so
        // Result holds a response.
        Task<PushResponse> t = PushFCMAsync(aDevice, payload);
        t.Wait();
        return t.Result;
    }

    async Task<PushResponse> PushFCMAsync(PushData aDevice, NotificationPayload aPayload)
    {
        PushResponse response = new PushResponse();


        try
        {
            // Only Type and Content are sent; the payload's Function is dropped. The APNs
            // content-available flag with priority 5 and push type background delivers it as a
            // silent background push.
            Message message = new Message()
            {
                Data =  new Dictionary<string, string>()
                {
                    { "Type", aPayload.Type },
                    { "Content", aPayload.Content }
                },
                Token = aDevice.FirebaseToken,
                Apns = new ApnsConfig()
                {
                    Aps = new Aps()
                    {
                        ContentAvailable = true
                    },
                    Headers = new Dictionary<string, string>()
                    {
                        { "apns-priority", "5" },
                        { "apns-push-type", "background" }
                    }
                }
            };
            try
            {
                // The message ID returned by SendAsync is discarded.
                await FirebaseMessaging.DefaultInstance.SendAsync(message);
                response.IsSuccess = true;
                response.Message = "Sent successfully";
            }
            catch (FirebaseMessagingException fmEx)
            {
                WriteLog("Error", "CloudPushSender.PushFCMAsync.FirebaseMessage", fmEx.Message, LogLevels.DebugInfo1);
                response.IsSuccess = false;
                response.Message = fmEx.Message;
            }
        }
        catch (Exception ex)
        {
            WriteLog("Error", "CloudPushSender.PushFCMAsync", ex.Message, LogLevels.DebugInfo1);
            response.IsSuccess = false;
            response.Message = ex.Message;
        }
        return response;
    }
}
