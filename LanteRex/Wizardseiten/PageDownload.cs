/*
 * Asks the update service which packages exist for the licence, version, software and OS, then
 * queues them in a download manager and downloads them on a background thread. Each list row is
 * stored as the string "text|percent|icon", written by SetLogLine and decoded by the owner-draw
 * handler. Row 0 holds the overall status, and row 1+i holds package i. SetLogLine and
 * DoProgressDownload marshal themselves onto the UI thread via Invoke, so the background thread
 * can call them. When the download ends, the page shows a dialog and reports the outcome through
 * OnDownloaded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CYBERO.Delegates;
using CYBERO.AutoUpdate.Interface;
using System.Threading;
using CYBERO.AutoUpdate;
using LanteRex.Basisklassen;

namespace LanteRex.Wizardseiten
{
    public partial class PageDownload : BasisTitlePage
    {
      /// <summary>
      /// The setter appends the current SW value at assignment time. SW must therefore be set
      /// first, or the message carries the old or empty name.
      /// </summary>
      public string str_wait_logout 
      {
        get { return str_wait_logout_full;}
        set 
        { 
          str_wait_logout_full=value + " " + SW;
        }
      }
      /// <summary>
      /// Every "%program%" placeholder is replaced with SW when the value is assigned, so SW must
      /// already be set at that point.
      /// </summary>
      public string str_wait_logout_kill
      {
        get { return str_wait_logout_full_kill; }
        set 
        { 
          str_wait_logout_full_kill=value.Replace("%program%", SW); 
        }
      }
      public string str_searching="Suche nach Updates ...";
      public string str_exceeded="Ihr Wartungsvertrag ist abgelaufen";
      public string str_notallowed="Update nicht erlaubt";
      public string str_download="Updates werden heruntergeladen ..."; 
      public string str_nopaket = "Derzeit ist kein neues Update verfügbar"; 
      public string str_notactivated = "Lizenz unvollständig (Bis-Datum)";
      public string str_err_getinfo="Fehler beim Laden der Updateinfo. Prüfen Sie Ihre Internet Verbindung"; 
      public string str_dl_success="Download erfolgreich abgeschlossen";
      public string str_dl_error="Download mit Fehler abgeborchen";
      public string LicenseString="";
      public string VersionString="";
      public string SW="";
      public string OS="";
      public string DownloadPath="";
      public bool KillWaitForProc = false;
      public LoggingDelegate OnLog = null;
      public NotifyBoolDelegate OnDownloaded = null;
      public NotifyVoidDelegate OnKillProcess = null;
      /// <summary>
      /// Both are created only in DoInit, and only when at least one update is reported.
      /// </summary>
      DownloadManager download = null;
      private Thread thr_download = null;
      private string str_wait_logout_full = "Bitte schließen Sie das Programm";
      private string str_wait_logout_full_kill = "%program% muss zum Installieren beendet werden. Möchten Sie %program% jetzt beenden?";
      public PageDownload()
      {
        InitializeComponent();
      }
      /// <summary>
      /// Runs on the UI thread and calls Update so the "searching" row is painted before the
      /// blocking service call. It returns true on every path, including errors.
      /// </summary>
      protected override bool DoInit()
      {
        lstDownload.Items.Clear();
        lstDownload.Items.Add(str_searching);
        this.Update();
        LanteRexServiceProxy service = new LanteRexServiceProxy();
        UpdateInfoResponse dlinfo = null;
        WriteLog("Lade Anzahl der Updates für: Version='" + VersionString + "' - Software='" + SW + "' - OS='" + OS + "'", 2);
        // Any exception from the service leaves dlinfo null. Only the error line is shown and
        // nothing is downloaded.
        try
        {
          dlinfo = service.GetUpdateInfoOS(LicenseString, VersionString, SW, OS); 
        }
        catch
        {
          SetLogLine(0, str_err_getinfo, -1, 1);
        }
        if (dlinfo!=null)
        {
          // Status 1 means the query succeeded. The values -1, -2 and -3 each map to their own
          // message, and any other status falls back to the generic info error.
          if (dlinfo.status==1)
          {
            if (dlinfo.update_count > 0)
            {
              download = new DownloadManager();
              download.TempPath = DownloadPath;
              download.OnLog = new LoggingDelegate(WriteLog);
              download.LizKey = LicenseString;
              download.OnProgressDownload = new NotifyIntLongLongDelegate(DoProgressDownload);
              WriteLog("Anzahl der verfügbaren Updates: " + dlinfo.update_count, 2);
              SetLogLine(0, str_download, -1, -1);
              // Each package gets row 1+i with 0 percent and no icon. DoProgressDownload relies on
              // this, because it maps row aId back to package aId-1.
              for (int i = 0; i < dlinfo.update_count; i++)
              {
                SetLogLine(1 + i, dlinfo.updates[i].new_version, 0, -1);
                download.AddPaket(dlinfo.updates[i].new_version, 
                                  dlinfo.updates[i].id, 
                                  dlinfo.updates[i].md5_hash, 
                                  dlinfo.updates[i].length, 
                                  "");
              }
              // As a background thread, it does not keep the process alive if the window closes.
              thr_download = new Thread(DownloadData);
              thr_download.IsBackground = true;
              thr_download.Start();
            }
            else
            {
              SetLogLine(0, str_nopaket, -1, 0);
            }
          }
          else if(dlinfo.status==-1)
          {
            SetLogLine(0, str_notallowed, -1, 1);
          }
          else if (dlinfo.status==-2)
          {
            SetLogLine(0, str_exceeded, -1, 1);
          }
          else if (dlinfo.status == -3)
          {
            SetLogLine(0, str_notactivated, -1, 1);
          }
          else
          {
            SetLogLine(0, str_err_getinfo, -1, 1);
          }
        }
        return true;
      }
      private void WriteLog(string aMsg, int aLevel)
      {
        if (OnLog!=null)
        {
          OnLog(aMsg, aLevel);
        }
      }
      /// <summary>
      /// Runs on the download thread. New status lines are appended after the last existing row.
      /// </summary>
      private void DownloadData()
      { 
        int dl_success = 0;
        dl_success = download.StartDownload();
        // Only a return value of 1 counts as success; any other value is treated as a failed
        // download.
        if (dl_success == 1)
        {
          SetLogLine(lstDownload.Items.Count, str_dl_success, -1, 0);
          SetLogLine(lstDownload.Items.Count, str_wait_logout_full, -1, -1);
          string sw_title = "tornelix update";
          bool knownsw=true;
          // Longer prefixes are tested before the shorter prefixes they begin with, so the most
          // specific match wins. An unmatched SW keeps the default title and gets no suffixes.
          if (SW.ToUpper().StartsWith("PSK II AT AI"))
            sw_title = "PSK II AT AI";
          else if (SW.ToUpper().StartsWith("PSK II AT"))
            sw_title = "PSK II AT";
          else if (SW.ToUpper().StartsWith("PSK II"))
            sw_title = "PSK II";
          else if (SW.ToUpper().StartsWith("TACHOLOG2"))
            sw_title = "tacholog²";
          else if (SW.ToUpper().StartsWith("ZAARC.NEXT"))
            sw_title = "zaarc.next";
          else if (SW.ToUpper().StartsWith("KI.ARC.DESK"))
            sw_title = "KI.ARC.desk";
          else if (SW.ToUpper().StartsWith("AZK II"))
            sw_title = "AZK II";
          else
            knownsw=false;
          if (knownsw)
          {
            if (SW.ToUpper().Contains(" SERVER"))
              sw_title += " Server";
            if (SW.ToUpper().Contains(" TERMINAL"))
              sw_title += " Softwareterminal";
            sw_title += " - Update";
          }
          // The Yes/No dialog appears only when killing is enabled and a handler is attached.
          // Otherwise an information dialog with OK is shown, and OnDownloaded fires either way
          // after the dialog closes.
          if (KillWaitForProc && (OnKillProcess!=null))
          {
            if (MessageBox.Show(str_wait_logout_full_kill, 
                                sw_title,
                                MessageBoxButtons.YesNo, 
                                MessageBoxIcon.Question).Equals(DialogResult.Yes))
            {
              OnKillProcess();
            }
          }
          else
          {
            MessageBox.Show(str_wait_logout_full,
                            sw_title,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
          }
          if (OnDownloaded!=null)
            OnDownloaded(true);
        }
        else
        {
          SetLogLine(lstDownload.Items.Count, str_dl_error, -1, 1); 
          if (OnDownloaded!=null)
            OnDownloaded(false);
        }
      }
      
      /// <summary>
      /// Reports progress for list row aId. Row aId shows package aId-1, because row 0 holds the
      /// status.
      /// </summary>
      private void DoProgressDownload(int aId, long aPos, long aMax)
      {
        if (lstDownload.InvokeRequired)
        {
          lstDownload.Invoke(new NotifyIntLongLongDelegate(DoProgressDownload), new object[]{aId, aPos, aMax});
        }
        else
	      {
          // For example, aPos 512 and aMax 2048 give 25 percent. Only exactly 100 percent switches
          // the row to icon 0, the first image.
          int prz=(int)((float)aPos/(float)aMax*100.0);
          int icon=-1;
          if (prz==100)
            icon=0;
          SetLogLine(aId, download[aId-1].Version, prz, icon );
        }
      }
      /// <summary>
      /// Rewrites the last row with the wait message plus icon 0, the first image.
      /// </summary>
      public void DoOnApplicationClosed()
      {
        SetLogLine(lstDownload.Items.Count-1, str_wait_logout_full, -1, 0);
      }
      /// <summary>
      /// A percent or icon of -1 means that part is not drawn.
      /// </summary>
      private void SetLogLine(int aNr, string aMsg, int aProz, int aBild)
      {
        if (lstDownload.InvokeRequired)
        {
          lstDownload.Invoke(new NotifyIntStrIntIntDelegate(SetLogLine), new object[]{aNr, aMsg, aProz, aBild});
        }
        else
        {
          // The list is padded with empty rows up to index aNr. For example, with 3 rows and aNr
          // 5, rows 3, 4 and 5 are added and row 5 is then overwritten.
          while (lstDownload.Items.Count < aNr + 1)
            lstDownload.Items.Add("");
          string msg = aMsg + "|" + aProz.ToString() + "|" + aBild.ToString();
          lstDownload.Items[aNr] = msg;
        }
      }
      /// <summary>
      /// Decodes "text|percent|icon". A field that is missing or not numeric becomes -1 through the
      /// catch blocks, and an item without any "|" is drawn as plain text.
      /// </summary>
      private void lstDownload_DrawItem(object sender, DrawItemEventArgs e)
      {
        // An index of -1 occurs when the list has no item to paint.
        if (e.Index < 0)
          return;
        e.DrawBackground();
        char[] sep=new char[]{'|'};
        string[] col=lstDownload.Items[e.Index].ToString().Split(sep);
        int bild = -1;
        int progress = -1;
        string txt = "";
        if (col.Length>1)
        {
          txt = col[0];
          try
          {
            progress = Convert.ToInt32(col[1]);
          }
          catch 
          {
            progress= -1;
          }
          try
          {
            bild = Convert.ToInt32(col[2]);
          }
          catch
          { bild = -1;
          }
        }
        else
          txt = col[0];
        Point p;
        if (bild > -1)
        {
          p = new Point(e.Bounds.X, e.Bounds.Y);
          e.Graphics.DrawImage(imgList.Images[bild], p);
        }
        // The text always starts 16 pixels in, leaving space for the icon even when no icon is
        // drawn.
        p = new Point(e.Bounds.X+16, e.Bounds.Y);
        Brush b=Brushes.Black;
        e.Graphics.DrawString(txt, e.Font, b, p, StringFormat.GenericDefault);
        if (progress > -1)
        {
          // The bar is 100 pixels wide and placed 110 pixels from the right edge, so one percent
          // equals one pixel. Values above 100 are clamped to the frame.
          if (progress>100) progress=100;
          Rectangle r = new Rectangle();
          r.X = e.Bounds.X + e.Bounds.Width - 110;
          r.Y = e.Bounds.Y + 2;
          r.Height = e.Bounds.Height - 4;
          b=Brushes.Green;
          Pen bor=new Pen(Color.Black);
          r.Width = progress;
          e.Graphics.FillRectangle(b, r);
          r.Width = 100;
          e.Graphics.DrawRectangle(bor, r);
        }
        if (e.Index == lstDownload.SelectedIndex)
          e.DrawFocusRectangle();
      }
    }
}
