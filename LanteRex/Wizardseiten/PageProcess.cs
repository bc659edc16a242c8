/*
 * Shows the progress of an update run by the UpdateManager held in update. The first Init
 * subscribes this page's handlers to its events, and the Start button begins the run. Package
 * starts, actions and results are added as indented lines to the activity list. The package bar
 * follows the length and step events, and the total bar moves once per finished package.
 */
using System;
using System.Windows.Forms;
using CYBERO.AutoUpdate;
using CYBERO.Delegates;
using LanteRex.Basisklassen;

namespace LanteRex.Wizardseiten
{
    /// <summary>
    /// Startet das Update und zeigt Pakete, Aktionen und Fortschritt über die Ereignisse des UpdateManagers
    /// </summary>
    public partial class PageProcess : BasisTitlePage
    {
      public string SW = "";
      /// <summary>
      /// The handlers join these public texts into the log lines and read them at each event, so a
      /// change made before or during the run shows up in later lines.
      /// </summary>
      public string str_start_paket = "Starte Paket";
      public string str_success = "Erfolgreich";
      public string str_error = "Fehler";
      public string str_filecopy = "Kopiere nach";
      public string str_makedir = "Verzeichnis angelegt";
      public string str_deletefile = "Lösche Datei";
      public string str_unzip = "Entpacke";
      public string str_exec = "Starte";
      public string str_script = "Starte Updatescript";
      public string str_srv_start = "Starte Service";
      public string str_srv_stop = "Stoppe Service";
      public string str_selfupdate = "Selbst-Update";
      public string str_wait = "Warten...";
      public string str_dircopy = "Kopiere Ordner";
      public string str_setparam = "Schreibe Registry-Schlüssel";
      public string str_getparam = "Lese Registry-Schlüssel";
      public string str_create_shortcut = "Verknüpfung erstellt";
      public string str_check_registry = "Registry-Schlüssel";
      public string str_check_file = "Prüfe";
      public PageProcess()
      {
        InitializeComponent();
      }
      protected override bool DoInit()
      {
        // update must be assigned before the first Init. Init sets Inited once this returns true,
        // so later calls skip the subscriptions and no handler is attached twice.
        if (!Inited)
        {
          update.OnStartPaket += new NotifyStringDelegate(DoStartPaket);
          update.OnBeforeAction += new NotifyIntStrDelegate(DoBeforeAction);
          update.OnAfterAction += new NotifyIntIntStrDelegate(DoAfterAction);
          update.OnPaketLength += new NotifyIntDelegate(DoPaketLength);
          update.OnPaketStep += new NotifyIntDelegate(DoPaketStep);
          update.OnShowMessage += new NotifyStrStrDelegate(DoShowMessage);
          // The total bar takes one step per package; the minimum of 1 turns a Count of 0 into
          // Maximum 1.
          pgbTotal.Maximum = Math.Max(1, update.Count);
        }
        return true;
      }
      private void btnStart_Click(object sender, EventArgs e)
      {
        // Disabled first so that a second click cannot start another run; nothing in this class
        // enables it again.
        btnStart.Enabled = false;
        update.StartUpdate();
      }
      private string ActionText(int aCode)
      {
        switch (aCode)
        {
          case UpdateAktion.FileCopy: return str_filecopy;
          case UpdateAktion.Unzip: return str_unzip;
          case UpdateAktion.Execute: return str_exec;
          case UpdateAktion.Script: return str_script;
          case UpdateAktion.FileDelete: return str_deletefile;
          case UpdateAktion.MakeDir: return str_makedir;
          case UpdateAktion.DirCopy: return str_dircopy;
          case UpdateAktion.ServiceStart: return str_srv_start;
          case UpdateAktion.ServiceStop: return str_srv_stop;
          case UpdateAktion.Selfupdate: return str_selfupdate;
          case UpdateAktion.Wait: return str_wait;
          case UpdateAktion.SetParam: return str_setparam;
          case UpdateAktion.GetParam: return str_getparam;
          case UpdateAktion.CreateShortcut: return str_create_shortcut;
          case UpdateAktion.CheckRegistry: return str_check_registry;
          case UpdateAktion.CheckFile: return str_check_file;
        }
        // A code not listed gives an empty text, so its line shows only the indentation and the
        // message.
        return "";
      }
      private void AddLine(string aText)
      {
        lstAktivity.Items.Add(aText);
        // Scrolling to the last item keeps the newest entry in view.
        lstAktivity.TopIndex = lstAktivity.Items.Count - 1;
      }
      private void DoStartPaket(string aVersion)
      {
        if (InvokeRequired)
        {
          // Invoke runs this same method on the UI thread and waits for it, so the else branch
          // only ever runs there.
          Invoke(new NotifyStringDelegate(DoStartPaket), new object[]{aVersion});
        }
        else
        {
          pgbPaket.Value = 0;
          AddLine(str_start_paket + " " + aVersion);
        }
      }
      private void DoBeforeAction(int aCode, string aMsg)
      {
        if (InvokeRequired)
        {
          Invoke(new NotifyIntStrDelegate(DoBeforeAction), new object[]{aCode, aMsg});
        }
        else
        {
          AddLine("  " + ActionText(aCode) + " " + aMsg);
        }
      }
      private void DoAfterAction(int aCode, int aStatus, string aMsg)
      {
        if (InvokeRequired)
        {
          Invoke(new NotifyIntIntStrDelegate(DoAfterAction), new object[]{aCode, aStatus, aMsg});
        }
        else
        {
          // Only status 1 counts as success; any other value logs the error text with the message.
          if (aStatus == 1)
            AddLine("    " + str_success);
          else
            AddLine("    " + str_error + ": " + aMsg);
        }
      }
      private void DoPaketLength(int aLength)
      {
        if (InvokeRequired)
        {
          Invoke(new NotifyIntDelegate(DoPaketLength), new object[]{aLength});
        }
        else
        {
          // A length of 0 becomes Maximum 1, and Value starts again at 0 for the new package.
          pgbPaket.Maximum = Math.Max(1, aLength);
          pgbPaket.Value = 0;
        }
      }
      private void DoPaketStep(int aStep)
      {
        if (InvokeRequired)
        {
          Invoke(new NotifyIntDelegate(DoPaketStep), new object[]{aStep});
        }
        else
        {
          // Steps above the range are capped. With Maximum 5, step 7 shows 5 but does not count as
          // finished. Step 5 fills the bar and moves the total bar on by one, which stays capped
          // at its own Maximum.
          pgbPaket.Value = Math.Min(aStep, pgbPaket.Maximum);
          if (aStep == pgbPaket.Maximum && pgbTotal.Value < pgbTotal.Maximum)
            pgbTotal.Value++;
        }
      }
      private bool DoShowMessage(string aModus, string aMessage)
      {
        // Blocks until the user answers and returns true only for Yes.
        return MessageBox.Show(aMessage, "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
      }
    }
}
