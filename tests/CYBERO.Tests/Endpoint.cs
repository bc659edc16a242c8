/*
 * Wraps one ComCloudConnection as a test endpoint. The constructor builds client settings,
 * attaches the handlers that fill the three queues and then calls Init. Has and Call poll those
 * queues, and Dispose stops the connection. The queues are concurrent because callbacks fill them
 * while the test thread reads them.
 */
using System.Collections.Concurrent;
using CYBERO.ComCloud;

namespace CYBERO.Tests;

/// <summary>
/// Ein Endpunkt über den Client der Bibliothek (ComCloudConnection): beantwortet jeden Aufruf mit
/// "echo:" und den Aufrufdaten und sammelt empfangene Daten, Aufrufe und Funktionsergebnisse.
/// </summary>
public sealed class Endpoint : IDisposable
{
    public ComCloudConnection Connection { get; }
    public ConcurrentQueue<string> Data { get; } = new();
    public ConcurrentQueue<(string Function, int Status, string Data)> Results { get; } = new();
    public ConcurrentQueue<(string Function, string Data)> Calls { get; } = new();

    public Endpoint(string aGuid, int aPort = 7030, int aConnectMode = 1, string aRestUrl = "https://localhost:7032/", string? aFunctionRegister = null, bool aSsl = false, string aHost = "localhost")
    {
        // Without a given path, each instance gets a fresh temp file for its pending function
        // calls, so endpoints with the same GUID share no register unless the test passes one.
        var settings = new ComCloudClientSettings
        {
            Host = aHost, Port = aPort, UseSSL = aSsl, GUID = aGuid, ConnectMode = aConnectMode, RestURL = aRestUrl,
            PacketPullIntervall = 1,
            FunctionRegisterPath = aFunctionRegister ?? Path.Combine(Path.GetTempPath(), "cybero-" + aGuid + "-" + Guid.NewGuid() + ".json")
        };
        Connection = new ComCloudConnection(settings) { IsServer = false, UseSSL = aSsl };
        Connection.OnDataReceived += (s, e) => Data.Enqueue(e.Data.GetDataString());
        Connection.OnFunctionCalledDefault = d =>
        {
            Calls.Enqueue((d.FunctionName, d.GetDataString()));
            d.SendData("echo:" + d.GetDataString());
        };
        // f can be null, and the function name is then recorded as empty.
        Connection.OnFunctionResultDefault = (r, f) => Results.Enqueue((f?.FunctionName ?? "", r.StatusCode, r.GetDataString()));
        Connection.Init();
    }

    public bool Has<T>(ConcurrentQueue<T> aQueue, Func<T, bool> aMatch, int aSeconds = 20)
    {
        return ProgramRun.WaitFor(() => aQueue.Any(aMatch), aSeconds);
    }

    /// <summary>Ruft aFunction auf aDest auf und wartet auf das Endergebnis (kein Zwischenstatus 5..8)</summary>
    public (int Status, string Data) Call(string aDest, string aFunction, string aData, int aSeconds = 30)
    {
        int count = Results.Count;
        Connection.CallOnEndpoint(aDest, aFunction, aData).Wait();
        // Only results added after the call count, and statuses 5 to 8 are skipped, so for results
        // 5 and then 1 the call returns status 1.
        Assert.True(ProgramRun.WaitFor(() => Results.Skip(count).Any(r => r.Function == aFunction && (r.Status < 5 || r.Status > 8)), aSeconds), aFunction + ": no result");
        var result = Results.Skip(count).First(r => r.Function == aFunction && (r.Status < 5 || r.Status > 8));
        return (result.Status, result.Data);
    }

    public void Dispose()
    {
        // Stop is waited for, so the connection has ended when Dispose returns.
        Connection.Stop().Wait();
    }
}
