/*
 * Hosts the wizard in its own AppDomain. The constructor copies the test's output folder into a
 * fresh temp folder and writes a config file whose appSettings are built only from the given
 * key/value pairs. It then creates a WizardAgent inside the new domain. Because WizardAgent is a
 * MarshalByRefObject, the test holds a proxy, and every agent call runs in the other domain: it
 * invokes Program.Main by reflection and reads controls of the open MainForm on that form's UI
 * thread. Dispose closes the window through the agent before it unloads the domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using LanteRex;

namespace CYBERO.Tests.Net48
{
    /// <summary>
    /// LanteRex in einer eigenen AppDomain mit eigener Konfigurationsdatei (LanteRex.exe.config des Tests),
    /// gestartet wie Program.Main mit Argumenten; der Test fragt das Fenster über den Agenten ab.
    /// </summary>
    public sealed class LanteRexRun : IDisposable
    {
        /// <summary>
        /// Owned by this run and unloaded in Dispose.
        /// </summary>
        private readonly AppDomain _domain;
        public WizardAgent Agent { get; }
        public string Dir { get; }

        /// <summary>Das Programmverzeichnis der Kopie von LanteRex (mit ihrer LanteRex.exe.config)</summary>
        public string App { get; }

        public LanteRexRun(params string[] aKeyValues)
        {
            Dir = NewDir();
            App = Path.Combine(Dir, "app");
            // CodeBase is a file URI, and LocalPath turns it into a folder path.
            string bin = Path.GetDirectoryName(new Uri(typeof(LanteRexRun).Assembly.CodeBase).LocalPath);
            foreach (string file in Directory.GetFiles(bin, "*", SearchOption.AllDirectories))
            {
                // Substring drops the bin folder and its separator but keeps subfolders, so
                // bin/de/x.dll is copied to App/de/x.dll.
                string dest = Path.Combine(App, file.Substring(bin.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.Copy(file, dest);
            }
            // The test assembly's own config is the template, so its other sections stay and only
            // appSettings is replaced.
            XDocument config = XDocument.Load(Path.Combine(bin, "CYBERO.Tests.Net48.dll.config"));
            XElement settings = config.Root.Element("appSettings");
            settings.RemoveNodes();
            // Even indexes are keys and odd indexes are values. An odd count throws at
            // aKeyValues[i + 1]. Example: ("BASE_PATH", "%DIR%/base") becomes add key=BASE_PATH
            // value=<Dir>/base.
            for (int i = 0; i < aKeyValues.Length; i += 2)
            {
                settings.Add(new XElement("add", new XAttribute("key", aKeyValues[i]), new XAttribute("value", aKeyValues[i + 1].Replace("%DIR%", Dir))));
            }
            string configFile = Path.Combine(App, "LanteRex.exe.config");
            config.Save(configFile);
            // ApplicationBase and ConfigurationFile make the new domain load assemblies from the
            // copy and read the written config.
            _domain = AppDomain.CreateDomain("LanteRex-" + Path.GetFileName(Dir), null, new AppDomainSetup { ApplicationBase = App, ConfigurationFile = configFile });
            // The agent is created inside the new domain, and the cast applies to the returned
            // proxy.
            Agent = (WizardAgent)_domain.CreateInstanceAndUnwrap(typeof(WizardAgent).Assembly.FullName, typeof(WizardAgent).FullName);
        }

        public static string NewDir()
        {
            // The "N" format gives 32 hex digits without dashes, so each call gets a folder of its
            // own.
            string dir = Path.Combine(Path.GetTempPath(), "lanterex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Eine neue Firebird-Datenbank mit dem Schema von LanteRex (LanteRex/lanterex.sql), dann aSql</summary>
        public static string CreateDatabase(params string[] aSql)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "CYBERO.slnx"))) dir = dir.Parent;
            // Lines starting with "--" are dropped before the split on ';', so a semicolon in such
            // a line cannot split a statement.
            string schema = string.Join("\n", File.ReadAllLines(Path.Combine(dir.FullName, "LanteRex", "lanterex.sql")).Where(l => !l.StartsWith("--")));
            // Empty pieces, such as the one after the last ';', are removed, and aSql runs after
            // the schema. The result is used by the tests as the connection string.
            return Firebird.CreateDatabase(schema.Split(';').Where(s => s.Trim() != "").Concat(aSql).ToArray());
        }

        public static void Assert(Func<bool> aCondition, int aSeconds = 30)
        {
            // The condition is always tried once, then every 200 ms until the wall-clock deadline
            // passes.
            DateTime end = DateTime.Now.AddSeconds(aSeconds);
            while (!Try(aCondition))
            {
                if (DateTime.Now > end) throw new TimeoutException("condition not met within " + aSeconds + " s");
                Thread.Sleep(200);
            }
        }

        private static bool Try(Func<bool> aCondition)
        {
            // Any exception counts as not yet met. For example, Form() is null before the window
            // exists, and Find throws when no control has the name.
            try { return aCondition(); } catch (Exception) { return false; }
        }

        public void Dispose()
        {
            // Closing first lets Program.Main end before its domain is unloaded.
            Agent.Close();
            AppDomain.Unload(_domain);
        }
    }

    /// <summary>
    /// Läuft in der AppDomain von LanteRex
    /// </summary>
    public class WizardAgent : MarshalByRefObject
    {
        /// <summary>
        /// Set only by Start; it stays null when Main is called directly.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// An empty string means no error so far; otherwise it holds the text of the exception that
        /// ended Main.
        /// </summary>
        private string _error = "";

        /// <summary>Program.Main, blockiert bis zum Ende (ohne Fenster bei /SCRIPT)</summary>
        public void Main(params string[] aArgs)
        {
            // Program and its Main are not public, hence the lookup by name. Exceptions from Main
            // arrive wrapped in a TargetInvocationException.
            typeof(MainForm).Assembly.GetType("LanteRex.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { aArgs });
        }

        /// <summary>Program.Main mit dem Wizard in eigenem Thread; kehrt zurück, sobald das Fenster da ist</summary>
        public void Start(params string[] aArgs)
        {
            _thread = new Thread(() =>
            {
                try { Main(aArgs); } catch (Exception ex) { _error = ex.ToString(); }
            });
            // Windows Forms needs a single-threaded apartment.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            // Returns once the window has a handle or Main has failed, whichever comes first.
            LanteRexRun.Assert(() => _error != "" || (Form() != null && Form().IsHandleCreated));
            if (_error != "") throw new InvalidOperationException(_error);
        }

        /// <summary>
        /// False before Start and after Main has returned.
        /// </summary>
        public bool Running => _thread != null && _thread.IsAlive;

        private MainForm Form() => Application.OpenForms.OfType<MainForm>().FirstOrDefault();

        private T OnForm<T>(Func<MainForm, T> aFunc)
        {
            MainForm frm = Form();
            // Control.Invoke runs the lambda on the form's UI thread and blocks until it returns
            // the boxed result.
            return (T)frm.Invoke(new Func<T>(() => aFunc(frm)));
        }

        /// <summary>
        /// Searches nested controls as well; [0] throws when nothing has that name.
        /// </summary>
        private Control Find(MainForm aForm, string aName) => aForm.Controls.Find(aName, true)[0];

        public string Text(string aControl) => OnForm(f => Find(f, aControl).Text);

        public bool Visible(string aControl) => OnForm(f => Find(f, aControl).Visible);

        /// <summary>Das Steuerelement liegt ganz im Inhaltsbereich seiner Seite (die Seite ist ausgelegt)</summary>
        public bool LaidOut(string aControl) => OnForm(f => Find(f, aControl).Parent.ClientRectangle.Contains(Find(f, aControl).Bounds));

        /// <summary>
        /// Each item is reported through its ToString.
        /// </summary>
        public string[] Items(string aControl) => OnForm(f => ((ListBox)Find(f, aControl)).Items.Cast<object>().Select(o => o.ToString()).ToArray());

        public int Value(string aControl) => OnForm(f => ((ProgressBar)Find(f, aControl)).Value);

        /// <summary>
        /// Returns true only to fit OnForm's generic result.
        /// </summary>
        public void Click(string aControl) => OnForm(f => { ((Button)Find(f, aControl)).PerformClick(); return true; });

        /// <summary>Beantwortet die offene Meldung (MessageBox) und gibt ihren Titel zurück; "" wenn keine offen ist</summary>
        public string AnswerMessage(DialogResult aResult)
        {
            // The first visible open form other than MainForm is taken as the message box.
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is MainForm) && f.Visible);
            if (box == null) return "";
            return (string)box.Invoke(new Func<string>(() =>
            {
                // Setting DialogResult on a modal form closes it, and ShowDialog returns this
                // value.
                box.DialogResult = aResult;
                return box.Text;
            }));
        }

        /// <summary>Schließt das Fenster wie der Benutzer und wartet auf das Ende von Program.Main</summary>
        public void Close()
        {
            // The window is closed only while Main still runs and a form exists; Join then waits
            // at most 30 s.
            if (Running && Form() != null)
            {
                OnForm(f => { f.Close(); return true; });
            }
            _thread?.Join(30000);
        }

        /// <summary>
        /// A null lease keeps the proxy alive for as long as the test holds it.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }
}
