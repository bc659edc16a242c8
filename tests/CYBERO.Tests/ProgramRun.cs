/*
 * Starts a built program of the solution as a separate dotnet process in a fresh temp directory.
 * The constructor copies the build output and writes appsettings.json with the test's values over
 * the shipped ones. Start launches the process and gathers stdout and stderr into one buffer, and
 * Dispose kills the process tree and removes the directory. The static helpers WaitFor, Sql, Query
 * and RepoRoot serve the tests around it.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

namespace CYBERO.Tests;

/// <summary>
/// Startet ein Programm der Lösung wie im README (dotnet &lt;Programm&gt;.dll) in einem eigenen Verzeichnis,
/// mit der mitgelieferten appsettings.json und den Werten des Tests darüber.
/// </summary>
public sealed class ProgramRun : IDisposable
{
    public static string RepoRoot { get; } = FindRoot();

    /// <summary>
    /// For a base directory bin/Debug/net10.0/, the trailing separator is trimmed so that
    /// DirectoryInfo names net10.0, and Parent.Name gives Debug.
    /// </summary>
    private static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent!.Name;

    private readonly string _assembly;
    private readonly StringBuilder _output = new();
    private Process? _process;

    public string Dir { get; }

    public ProgramRun(string aProjectDir, string aAssembly, Dictionary<string, object?> aSettings)
    {
        _assembly = aAssembly;
        Dir = Directory.CreateTempSubdirectory("cybero-").FullName;
        string bin = Path.Combine(RepoRoot, aProjectDir, "bin", Configuration, "net10.0");
        foreach (string file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
        {
            string dest = Path.Combine(Dir, Path.GetRelativePath(bin, file));
            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
            File.Copy(file, dest);
        }
        var json = JsonNode.Parse(File.ReadAllText(Path.Combine(bin, "appsettings.json")))!.AsObject();
        foreach (var setting in aSettings)
        {
            // Keys are set at the top level only, replacing any existing value; a null value
            // becomes JSON null.
            json[setting.Key] = JsonValue.Create(setting.Value);
        }
        File.WriteAllText(Path.Combine(Dir, "appsettings.json"), json.ToJsonString());
    }

    public string Output
    {
        get { lock (_output) return _output.ToString(); }
    }

    public void Start(params string[] aArgs)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Dir, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(_assembly + ".dll");
        foreach (string arg in aArgs) info.ArgumentList.Add(arg);
        _process = Process.Start(info)!;
        // The handlers are attached before the BeginReadLine calls, so no line is lost, and both
        // streams append under the same lock that Output takes.
        _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public void Dispose()
    {
        if (_process != null && !_process.HasExited)
        {
            // Kill(true) ends the whole process tree.
            _process.Kill(true);
            _process.WaitForExit();
        }
        // An IOException, for example from files still in use, leaves the directory in place
        // instead of failing the test.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }

    /// <summary>Wartet, bis die Bedingung erfüllt ist (höchstens aSeconds Sekunden).</summary>
    public static bool WaitFor(Func<bool> aCondition, int aSeconds = 30)
    {
        var end = DateTime.Now.AddSeconds(aSeconds);
        while (DateTime.Now < end)
        {
            try
            {
                // Exceptions count as not yet fulfilled, so a condition can query a database that
                // is not ready yet.
                if (aCondition()) return true;
            }
            catch (Exception) { }
            Thread.Sleep(200);
        }
        // A last check after the deadline runs outside the try, so an exception there reaches the
        // caller.
        return aCondition();
    }

    public static void Sql(string aDbFile, string aSql)
    {
        using var con = new SqliteConnection("Data Source=" + aDbFile);
        con.Open();
        using var cmd = new SqliteCommand(aSql, con);
        cmd.ExecuteNonQuery();
    }

    public static List<string> Query(string aDbFile, string aSql)
    {
        var result = new List<string>();
        using var con = new SqliteConnection("Data Source=" + aDbFile);
        con.Open();
        using var reader = new SqliteCommand(aSql, con).ExecuteReader();
        while (reader.Read())
        {
            var fields = new string[reader.FieldCount];
            // NULL becomes an empty field and values use the invariant culture, so a row (EP-A, 1)
            // reads "EP-A|1".
            for (int i = 0; i < reader.FieldCount; i++) fields[i] = reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture)!;
            result.Add(string.Join("|", fields));
        }
        return result;
    }

    private static string FindRoot()
    {
        // Walks upward until CYBERO.slnx is found; if there is none, Parent becomes null and the
        // loop throws.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "CYBERO.slnx"))) dir = dir.Parent!;
        return dir.FullName;
    }
}
