// Stand-in for "ReportServicePX", another product's report renderer that ZeitService calls through
// ComCloudService. It connects as endpoint "ReportServicePX" (Coms* settings in appsettings.json) and answers
// GenerateReport with a plain text report made from the request it is given (report id and parameters),
// in the answer format ZeitService reads: [{"FILENAME": ..., "CONTENT": base64}].
using System.Text;
using System.Text.Json;
using CYBERO.ComCloud;

var settings = new ComCloudClientSettings();
settings.LoadAppConfig();
settings.GUID = "ReportServicePX";

var connection = new ComCloudConnection(settings) { IsServer = false, UseSSL = settings.UseSSL };
connection.RegisterFunction("GenerateReport", call =>
{
    using var request = JsonDocument.Parse(call.GetDataString());
    int reportId = request.RootElement.GetProperty("report_id").GetInt32();
    string report = "Report " + reportId + "\n" + request.RootElement.GetProperty("report_params").GetString();
    var answer = new[]
    {
        new Dictionary<string, string> { ["FILENAME"] = "report_" + reportId + ".txt", ["CONTENT"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(report)) }
    };
    call.SendData(JsonSerializer.Serialize(answer));
    Console.WriteLine("GenerateReport " + reportId + " for " + call.Source);
}, null!);
connection.Init();

Console.WriteLine("ReportServicePX connects to " + settings.Host + ":" + settings.Port);
await Task.Delay(Timeout.Infinite);
