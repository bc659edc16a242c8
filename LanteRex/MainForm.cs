/*
 * Runs a wizard window that drives an update run through a shared UpdateManager. The constructor
 * reads app settings into fields and picks a window title and side image from the SW setting. Init
 * must be called before the form is shown: it builds the manager and the start, package, process
 * and (optionally) download pages, which all share it, and wires its callbacks back to this form.
 * On Shown the form may take a lock file on a background thread, then poll the database for
 * logged-in users, or wait for a named process to exit, before FreeToUpdate shows Next. Worker
 * threads reach the UI only through Invoke. When the manager reports completion, DoFinished
 * records results, may launch a self-updater and exit, and FormClosing refuses to close while an
 * update is still running.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Data;
using System.Configuration;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Text;
using CYBERO.Delegates;
using CYBERO.AutoUpdate;
using CYBERO.Utils;
using LanteRex.Wizardseiten;
using System.Globalization;

namespace LanteRex
{
	/// <summary>
	/// Wizard window: pnlPage holds one page at a time, pnlNav holds the Back and Next buttons, and
	/// panel2 shows one product image chosen from SW.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Created in Init and shared by every page; it stays null until Init runs, and the Shown
		/// and FormClosing handlers dereference it.
		/// </summary>
		private CYBERO.AutoUpdate.UpdateManager update;
		private System.Windows.Forms.Panel pnlNav;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.PictureBox picDefault;
		private System.Windows.Forms.Panel pnlPage;
		private System.Windows.Forms.Button btnBack;

		/// <summary> 
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.PictureBox picPSK;
		/// <summary>
		/// When true, DoFinished writes each finished package's result into the SW_UPDATE table.
		/// </summary>
		private bool dblog = false;
		private string LogPath="";
		/// <summary>
		/// Threshold for both log methods: a message is written only when its level is strictly
		/// below this value, so the default 1 lets only level-0 messages through.
		/// </summary>
		private int LogLevel = 1;
		/// <summary>
		/// Serializes appends to the single log file from the UI thread and the worker threads.
		/// </summary>
		private object lockLog = new object();
		private string CnStr = "";
		private int DB_Type = DbUtils.ctFirebird;
		private string start_app = "";
		/// <summary>
		/// Directory for the update.lck file; an empty value turns off locking in Shown and
		/// FormClosing.
		/// </summary>
		private string lock_path = "";
		/// <summary>
		/// When true and no download is done, the start page waits until no recent user sessions
		/// remain in the database.
		/// </summary>
		private bool check_con = false;
		private string ExeVersion = "";
		private string SW = "";
		private string OS = "";
		private string PaketPath = "";
		/// <summary>
		/// Process name passed to Process.GetProcessesByName after a download, either to wait for
		/// it or to kill it; empty disables both.
		/// </summary>
		private string WaitForProc = "";
		/// <summary>
		/// Culture name used by SetLanguage during Init, so a caller must set it before calling
		/// Init.
		/// </summary>
		public string Language = "en-GB";
		public bool NoVersionCheck = false;
		public bool CleanupPackagesBeforeDownload = false;
		public bool KillWaitForProc = false;
		private string BackupPath = "";
		private bool DoDownload = false;
		private string LicenseString = "";
		private string VersionString = "";
		private bool ExitOnFinish = false;
		/// <summary>
		/// On by default; only the exact setting value FALSE (any case) switches it off.
		/// </summary>
		private bool DoServiceHandling = true;
		private Thread thr_lock = null;
		private Thread thr_user = null;
		private Thread thr_app = null;
		private Thread thr_kill = null;
		/// <summary>
		/// Page instances created in Init; akt_page is the page currently docked in pnlPage and
		/// drives the button logic.
		/// </summary>
		private PageStart pg_start = null;
		private PagePaket pg_pakete = null;
		private PageProcess pg_process = null;
		private PageDownload pg_download = null;
		private BasisPage akt_page = null;
		/// <summary>
		/// German defaults; SetLanguage replaces them with localized resource strings.
		/// </summary>
		private string str_restart = "Das Updateprogramm wird nun neu gestartet";
		private string str_isrunning = "Das Update wird gerade durchgeführt, Sie können die Anwendung nicht schließen";
		private string str_lock = "Update gesperrt. Warten auf Freigabe";
		private string str_btn_finished = "Fertig";
		private System.Windows.Forms.PictureBox picTacholog2;
		private System.Windows.Forms.PictureBox picZaarcNext;
		private System.Windows.Forms.PictureBox picKiArcDesk;
		private System.Windows.Forms.PictureBox picPSKat;
		private System.Windows.Forms.PictureBox picAZK2;
        private System.Windows.Forms.PictureBox picAZK2at;

        /// <summary>
        /// Exposes the shared manager to callers; null until Init has run.
        /// </summary>
        public CYBERO.AutoUpdate.UpdateManager Updater
        {
            get { return update; }
        }

        /// <summary>
        /// Reads configuration and chooses branding; the update objects are not created here but in
        /// Init.
        /// </summary>
        public MainForm()
		{
			//
			// Erforderlich für die Windows Form-Designerunterstützung
			//
			InitializeComponent();
		
			// One try covers all settings, so an exception on one key leaves that key and every
			// later key at its field default.
			try
			{
				this.Text = this.Text + " (" + Application.ProductVersion.ToString() + ")";
				// Case-insensitive check: any casing of TRUE enables database logging; other text
				// leaves it off.
				if (ConfigurationSettings.AppSettings["DBLOG"] != null)
					if (ConfigurationSettings.AppSettings["DBLOG"].ToUpper().Equals("TRUE"))
						dblog = true;

				if (ConfigurationSettings.AppSettings["START_APP"] != null)
					start_app = ConfigurationSettings.AppSettings["START_APP"];

				if (ConfigurationSettings.AppSettings["LOCK_PATH"] != null)
					lock_path = ConfigurationSettings.AppSettings["LOCK_PATH"];

				if (ConfigurationSettings.AppSettings["LOGPATH"] != null)
					LogPath = ConfigurationSettings.AppSettings["LOGPATH"];
				if (ConfigurationSettings.AppSettings["CNSTR"] != null)
					CnStr = ConfigurationSettings.AppSettings["CNSTR"];
				// DB_TYPE must be an integer; a non-numeric value throws and ends the reading of
				// all following settings through the outer catch.
				if (ConfigurationSettings.AppSettings["DB_TYPE"] != null)
					DB_Type = Convert.ToInt32(ConfigurationSettings.AppSettings["DB_TYPE"]);
				else
					DB_Type = DbUtils.ctFirebird;

				if (ConfigurationSettings.AppSettings["EXE_VERSION"] != null)
					ExeVersion = ConfigurationSettings.AppSettings["EXE_VERSION"];

				if (ConfigurationSettings.AppSettings["CHECK_CON"] != null)
				{
					if (ConfigurationSettings.AppSettings["CHECK_CON"].ToUpper().Equals("TRUE"))
						check_con = true;
				}
                if (ConfigurationSettings.AppSettings["SERVICE_HANDLING"] != null)
                {
                    if (ConfigurationSettings.AppSettings["SERVICE_HANDLING"].ToUpper().Equals("FALSE"))
                        DoServiceHandling = false;
                }
				// A missing LOGLEVEL gives Convert.ToInt32(null), which is 0, so with no such key
				// nothing is ever logged; only unparsable text falls back to 1.
				try
				{
					LogLevel = Convert.ToInt32(ConfigurationSettings.AppSettings["LOGLEVEL"]);
				}
				catch
				{
					LogLevel = 1;
				}
				if (ConfigurationSettings.AppSettings["SW"] != null)
					SW = ConfigurationSettings.AppSettings["SW"];
				if (ConfigurationSettings.AppSettings["OS"] != null)
					OS = ConfigurationSettings.AppSettings["OS"];
				if (ConfigurationSettings.AppSettings["PAKET_PATH"] != null)
					PaketPath = ConfigurationSettings.AppSettings["PAKET_PATH"];
				if (ConfigurationSettings.AppSettings["WAIT_FOR_PROC"] != null)
					WaitForProc = ConfigurationSettings.AppSettings["WAIT_FOR_PROC"];
                if (ConfigurationSettings.AppSettings["BACKUP_PATH"] != null)
                    BackupPath = ConfigurationSettings.AppSettings["BACKUP_PATH"];
                // Convert.ToBoolean accepts True or False in any casing; any other text throws and
                // the flag falls back to false.
                try
                {
                    if (ConfigurationSettings.AppSettings["NO_VERSION_CHECK"] != null)
                        NoVersionCheck = Convert.ToBoolean(ConfigurationSettings.AppSettings["NO_VERSION_CHECK"]);
                }
                catch
                {
                    NoVersionCheck = false;
                }
                try
                {
                    if (ConfigurationSettings.AppSettings["CLEANUP_PACKAGES_BEFORE_DOWNLOAD"] != null)
                        CleanupPackagesBeforeDownload = Convert.ToBoolean(ConfigurationSettings.AppSettings["CLEANUP_PACKAGES_BEFORE_DOWNLOAD"]);
                }
                catch
                {
                    CleanupPackagesBeforeDownload = false;
                }
                try
                {
                    if (ConfigurationSettings.AppSettings["KILL_WAIT_FOR_PROC"] != null)
                        KillWaitForProc = Convert.ToBoolean(ConfigurationSettings.AppSettings["KILL_WAIT_FOR_PROC"]);
                }
                catch
                {
                    KillWaitForProc = false;
                }
			}
			catch
			{
			}
            // SW is matched exactly after upper-casing; an unknown value keeps the designer title
            // and picDefault, and variants of one product share the same image.
            switch (SW.ToUpper())
            {
                case "PSK II":
                    this.Text = "PSK II - Update";
                    picPSK.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "PSK II OBD":
                    this.Text = "PSK II - Update";
                    picPSK.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "PSK II AT":
                    this.Text = "PSK II AT - Update";
                    picPSKat.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "PSK II AT OBD":
                    this.Text = "PSK II AT - Update";
                    picPSKat.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "TACHOLOG2":
                    this.Text = "tacholog² - Update";
                    picTacholog2.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "TACHOLOG2 SERVER":
                    this.Text = "tacholog² Server - Update";
                    picTacholog2.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "TACHOLOG2 TERMINAL":
                    this.Text = "tacholog² Softwareterminal - Update";
                    picTacholog2.Visible = true;
                    picDefault.Visible = false;
                    break;

                case "ZAARC.NEXT":
                    this.Text = "zaarc.next - Update";
                    picZaarcNext.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "ZAARC.NEXT SERVER":
                    this.Text = "zaarc.next Server - Update";
                    picZaarcNext.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "ZAARC.NEXT TERMINAL":
                    this.Text = "zaarc.next Softwareterminal - Update";
                    picZaarcNext.Visible = true;
                    picDefault.Visible = false;
                    break;

                case "KI.ARC.DESK":
                    this.Text = "KI.ARC.desk - Update";
                    picKiArcDesk.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "KI.ARC.DESK SERVER":
                    this.Text = "KI.ARC.desk Server - Update";
                    picKiArcDesk.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "KI.ARC.DESK TERMINAL":
                    this.Text = "KI.ARC.desk Softwareterminal - Update";
                    picKiArcDesk.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "AZK II":
                    this.Text = "AZK II - Update";
                    picAZK2.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "AZK II SERVER":
                    this.Text = "AZK II Server - Update";
                    picAZK2.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "PSK II AT AI":
                    this.Text = "PSK II AT AI - Update";
                    picAZK2at.Visible = true;
                    picDefault.Visible = false;
                    break;
                case "PSK II AT AI SERVER":
                    this.Text = "PSK II AT AI Server - Update";
                    picAZK2at.Visible = true;
                    picDefault.Visible = false;
                    break;

            }
        }
		//////////////////////
		// Eigene Funktionen
		/////////////////////
		public void Init(bool aDownload, string aLic, string aVersion, string aBasePath, string aTempPath, bool aExitOnFinish = false)
		{
			// Must be called once after construction and before the form is shown; aBasePath and
			// aTempPath override the manager defaults only when not empty.
			DoDownload = aDownload;
			LicenseString = aLic;
			VersionString = aVersion;
			ExitOnFinish = aExitOnFinish;

			// A fresh manager receives the executable version and sends both log callback styles
			// into this form's log file.
			update = new UpdateManager();
			update.ExeVersion = ExeVersion;
			update.OnLog = new LoggingDelegate(WriteLog);
			update.OnLogV2 = new LoggingDelegateV2(WriteLogV2);
			// DoFinished runs whenever the manager signals completion, and it relies on the pages
			// built below.
			update.OnFinished += new NotifyBoolDelegate(DoFinished);
            update.DoServiceHandling = DoServiceHandling;
            update.NoVersionCheck = NoVersionCheck;
			// An empty string keeps whatever path the manager uses by default.
			if (aBasePath != "")
				update.BasePath = aBasePath;
			if (aTempPath != "")
				update.TempPath = aTempPath;
            if (BackupPath != "")
                update.BackupPath = BackupPath;

			// Every page gets the same manager instance and SW, so state produced on one page
			// (found packages, progress) is seen by the next.
			pg_start = new PageStart();
			pg_start.update = update;
			pg_start.SW = SW;

			pg_pakete = new PagePaket();
			pg_pakete.update = update;
			pg_pakete.SW = SW;
			// The package page reports through this callback whether updates were found, which
			// controls Next.
			pg_pakete.OnScanned = new NotifyBoolDelegate(DoOnScanned);

			pg_process = new PageProcess();
			pg_process.update = update;
			pg_process.SW = SW;

			// The download page exists only in download mode; otherwise pg_download stays null and
			// the wizard never routes to it.
			if (DoDownload)
			{
                // Clears old package files before the download page is built; an exception from
                // file deletion is not caught here and reaches Init's caller.
                CleanupPackagesDir();

                pg_download = new PageDownload();
				pg_download.LicenseString = LicenseString;
				pg_download.VersionString = VersionString;
				pg_download.SW = SW;
				pg_download.OS = OS;
				pg_download.update = update;
				pg_download.DownloadPath = PaketPath;
                pg_download.KillWaitForProc = KillWaitForProc;
				pg_download.OnLog = new LoggingDelegate(WriteLog);
				pg_download.OnDownloaded = new NotifyBoolDelegate(DoOnDownloaded);
                pg_download.OnKillProcess = new NotifyVoidDelegate(DoKillWaitForProcess);

            }

			// SetLanguage must follow page creation because it writes texts into pg_pakete and
			// pg_process and would otherwise fail into its catch.
			SetPage(pg_start);
			SetLanguage(Language);

            // Level 0 is written whenever LogLevel is 1 or more.
            WriteLog("LanteRex started", 0);
        }

		/// <summary>
		/// Swaps the visible page: hides the current one, docks the new one to fill pnlPage, calls
		/// its Init on every visit, and refreshes the buttons; a null page hides the current one
		/// yet leaves akt_page unchanged.
		/// </summary>
		private void SetPage(BasisPage page)
		{
			if (akt_page != null)
				akt_page.Hide();

			if (page != null)
			{
				page.Parent = pnlPage;
				page.Dock = DockStyle.Fill;
				page.Show();
				page.Init();
				akt_page = page;
				SetNavButtons(page);
			}
		}

		/// <summary>
		/// Fixed button rules per page: the start page offers only Next, the package page offers
		/// Back and Next only if updates exist, the process and download pages hide both until a
		/// callback shows Next.
		/// </summary>
		private void SetNavButtons(BasisPage page)
		{
			if (page == pg_start)
			{
				btnBack.Visible = false;
				btnNext.Visible = true;
			}
			else if (page == pg_pakete)
			{
				btnBack.Visible = true;
				// Reflects the scan result known at entry; DoOnScanned updates it when a later
				// scan finishes.
				btnNext.Visible = pg_pakete.UpdatesAvailable;
			}
			else if (page == pg_process)
			{
				btnBack.Visible = false;
				btnNext.Visible = false;
			}
			else if (page == pg_download)
			{
				btnBack.Visible = false;
				btnNext.Visible = false;
			}
			else
			{
				btnBack.Visible = true;
				btnNext.Visible = true;
			}
		}

		/// <summary>
		/// Moves forward: start goes to download or packages depending on DoDownload, both of those
		/// go to the process page, and Next on the process page (shown with the finish text after
		/// DoFinished) closes the form.
		/// </summary>
		private void btnNext_Click(object sender, System.EventArgs e)
		{
			if (akt_page == pg_start)
			{
				if (DoDownload)
				{
					SetPage(pg_download);
				}
				else
				{
					SetPage(pg_pakete);
				}
			}
			else if (akt_page == pg_pakete)
				SetPage(pg_process);
			else if (akt_page == pg_download)
				SetPage(pg_process);
			else if (akt_page == pg_process)
				Close();
		}

		/// <summary>
		/// Back only returns to the start page from the package or download page; on other pages it
		/// does nothing.
		/// </summary>
		private void btnBack_Click(object sender, System.EventArgs e)
		{
			if (akt_page == pg_pakete)
				SetPage(pg_start);
			else if (akt_page == pg_download)
				SetPage(pg_start);
		}

		/// <summary>
		/// Ignores a scan result when the user has already left the package page, so Next on
		/// another page is not touched.
		/// </summary>
		private void DoOnScanned(bool aValue)
		{
			if (akt_page == pg_pakete)
				btnNext.Visible = aValue;
		}

		/// <summary>
		/// Called through the manager's OnFinished; records results, starts a self-update when
		/// requested, then shows the finish button and may exit.
		/// </summary>
		private void DoFinished(bool aValue)
		{
			bool restart = false;

			if (dblog)
			{
				WriteLog("Updateing table SW_UPDATE", 1);

				StringBuilder Cmd = new StringBuilder();

				// A new connection is opened for this one batch of updates and closed in the
				// finally block.
				IDbConnection con = DbUtils.GetDbConnection(DB_Type, CnStr);
				IDbCommand command = null;

				try
				{
					con.Open();

					// Only packages marked finished are written; status 1 means success and -1
					// failure, keyed by the package version.
					for (int i = 0; i < update.Count; i++)
					{
						UpdatePaket p = update[i];
						if (p.Finished)
						{
							Cmd.Length = 0;
							Cmd.Append("update sw_update set fl_finished=-1, update_time='now', status=");
							if (p.UpdateOK)
								Cmd.Append("1");
							else
								Cmd.Append("-1");
							Cmd.Append(" where sw_version='");
							// Prefixing with an empty string turns a null version into an empty
							// string, and doubling quotes keeps the literal intact, so version O'1
							// is sent as 'O''1'.
							Cmd.Append(("" + p.Version).Replace("'", "''"));
							Cmd.Append("'");
							command = DbUtils.GetDbCommand(Cmd.ToString(),con);
							command.ExecuteNonQuery();
						}
					}
				}
				catch(Exception ex)
				{
					// Any database error stops the remaining rows and is logged at level 0; the
					// update flow itself continues.
					WriteLog("Fehler (SW_UPDATE):\r\n" + ex.Message + "\r\n" + ex.StackTrace,0);
				}
				finally
				{
					if (con.State == ConnectionState.Open)
						con.Close();
				}
			}

			// For a restart the embedded selfupdate resource is written next to this executable
			// and started with this executable's quoted path as its argument.
			if (update.Restart)
			{
				MessageBox.Show(str_restart, "Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
				WriteLog("Extrahiere selfupdate.exe",1);
				try
				{
					ResourceManager rm = new ResourceManager("LanteRex.Properties.Resources",System.Reflection.Assembly.GetExecutingAssembly());
					byte[] selfupdate = (byte[])rm.GetObject("selfupdate");

					string exepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					exepath = Path.Combine(exepath, "selfupdate.exe");
					// FileMode.Create overwrites a selfupdate.exe left from an earlier run.
					FileStream os = new FileStream(exepath, FileMode.Create, FileAccess.Write);
					os.Write(selfupdate, 0, selfupdate.Length);
					os.Close();

					Process newProcess = new Process();
					newProcess.StartInfo.FileName = exepath;
					newProcess.StartInfo.Arguments = "\"" + Assembly.GetExecutingAssembly().Location + "\"";
					newProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
					newProcess.Start();
					WriteLog("\"" + exepath + "\"\"" + Assembly.GetExecutingAssembly().Location + "\" gestartet",1);
					// Set only after the process started, so a failed extraction keeps this
					// instance running with an error box.
					restart = true;
				}
				catch (Exception ex)
				{
					WriteLog("Fehler beim extrahieren der selfupdate.exe:\r\n" + ex.Message + "\r\n" + ex.StackTrace,0);
					MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			// Marshals to the UI thread when needed and shows Next with the finish caption.
			SetNextBtn(str_btn_finished);

			// Marking the manager finished lets FormClosing, raised by Application.Exit, pass
			// instead of cancelling the close.
			if (ExitOnFinish)
			{
				update.Finished = true;
			}

			if (restart || ExitOnFinish)
				Application.Exit();
		}

		/// <summary>
		/// Runs on the UI thread, re-invoking itself when called from a worker; it acts only while
		/// the download page is current.
		/// </summary>
		private void DoOnDownloaded(bool aValue)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new NotifyBoolDelegate(DoOnDownloaded), new object[] { aValue });
				return;
			}
			if (akt_page == pg_download)
			{
				// With a process name configured, Next stays hidden until CheckAppRunning sees all
				// such processes exit and calls FreeToUpdate.
				if (!WaitForProc.Equals(""))
				{
					thr_app = new Thread(new ThreadStart(CheckAppRunning));
					thr_app.IsBackground = true;
					thr_app.Start();
				}
				else
				{
					btnNext.Visible = true;
				}
			}
		}

        /// <summary>
        /// Kills the configured processes on a background thread so the UI does not block while
        /// they terminate.
        /// </summary>
        private void DoKillWaitForProcess()
        {
            if (!WaitForProc.Equals(""))
            {
                thr_kill = new Thread(new ThreadStart(KillWaitProcess));
                thr_kill.IsBackground = true;
                thr_kill.Start();
            }
        }

		/// <summary>
		/// Draws a dark gray line along the top edge of the navigation panel.
		/// </summary>
		private void pnlNav_Paint(object sender, PaintEventArgs e)
		{
			Pen BorderPen = new Pen(Color.DarkGray);
			Graphics g = pnlNav.CreateGraphics();
			g.DrawLine(BorderPen, 1, 0, pnlNav.Width, 0);
			g.Dispose();
			BorderPen.Dispose();
		}

		/// <summary>
		/// Re-invokes itself on the button's thread when needed; the caption shown is always
		/// str_btn_finished.
		/// </summary>
		private void SetNextBtn(string aText)
		{
			if (btnNext.InvokeRequired)
			{
				btnNext.Invoke(new NotifyStringDelegate(SetNextBtn), new object[] { aText });
			}
			else
			{
				btnNext.Text = str_btn_finished;
				btnNext.Visible = true;
			}
		}

		/// <summary>
		/// Appends one line to LanteRex.log in LogPath: with LogLevel 10, messages of levels 0 to 9
		/// are written, including the per-file deletes at level 9, while level 10 is dropped.
		/// </summary>
		public void WriteLog(string aMsg, int aLevel)
		{
			if (aLevel < LogLevel)
			{
				lock (lockLog)
				{
					try
					{
						string filename;

                        string file = "LanteRex.log";
						filename = Path.Combine(LogPath, file);
						// OpenOrCreate plus seeking to the end appends; with an empty LogPath,
						// Path.Combine yields a bare file name in the current directory.
						FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write);
						StreamWriter m_streamWriter = new StreamWriter(fs);
						m_streamWriter.BaseStream.Seek(0, SeekOrigin.End);

						StringBuilder sb = new StringBuilder();
						// Line format is timestamp, level in parentheses, then text, for example
						// 01.02.2024 13:05:09 (0): LanteRex started.
						sb.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
						sb.Append(" (");
						sb.Append(aLevel);
						sb.Append("): ");
						sb.Append(aMsg);

                        m_streamWriter.WriteLine(sb);
						m_streamWriter.Flush();
						m_streamWriter.Close();
						fs.Close();
					}
					catch(Exception)
					{
					}
				}
			}
		}

        /// <summary>
        /// Same filter, file and line format as WriteLog, with type, function and message joined by
        /// single spaces.
        /// </summary>
        public void WriteLogV2(string aType, string aFunction, string aMsg, int aLogLevel)
        {
            if (aLogLevel < LogLevel)
            {
                lock (lockLog)
                {
                    try
                    {
                        string filename;

                        string file = "LanteRex.log";
                        filename = Path.Combine(LogPath, file);
                        FileStream fs = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write);
                        StreamWriter m_streamWriter = new StreamWriter(fs);
                        m_streamWriter.BaseStream.Seek(0, SeekOrigin.End);

                        StringBuilder sb = new StringBuilder();
                        sb.Append(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
                        sb.Append(" (");
                        sb.Append(aLogLevel);
                        sb.Append("): ");
                        sb.Append(aType + " " + aFunction + " " + aMsg);

                        m_streamWriter.WriteLine(sb);
                        m_streamWriter.Flush();
                        m_streamWriter.Close();
                        fs.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Setting the thread's UI culture makes ResourceManager pick the matching localized
        /// ResStrings; a bad culture name or resource error is logged, and fields already set keep
        /// their new values.
        /// </summary>
        private void SetLanguage(string aLang)
		{
			try
			{
				System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(aLang);

				ResourceManager rm = new ResourceManager("LanteRex.ResStrings", System.Reflection.Assembly.GetExecutingAssembly());

				str_restart = rm.GetString("STR_RESTART");
				str_isrunning = rm.GetString("STR_IS_RUNNING");
				str_lock = rm.GetString("STR_LOCK");
				pg_pakete.setTitle(rm.GetString("PG_PAKET_TITLE"), rm.GetString("PG_PAKET_SUBTITLE"));
				pg_pakete.lblPaket.Text = rm.GetString("LBL_PAKET");
				pg_pakete.str_search = rm.GetString("STR_SEARCH");
				pg_pakete.str_nopakets = rm.GetString("STR_NOPAKET");
				pg_pakete.str_err_paket_path = rm.GetString("STR_ERR_PAKET_PATH");

				pg_process.setTitle(rm.GetString("PG_PRC_TITLE"), rm.GetString("PG_PRC_SUBTITLE"));
				pg_process.btnStart.Text = rm.GetString("PG_PRC_START");
				pg_process.lblTotalProgress.Text = rm.GetString("PG_PRC_PGR_TOTAL");
				pg_process.lblProgress.Text = rm.GetString("PG_PRC_PGR");
				pg_process.lblAktivity.Text = rm.GetString("PG_PRC_ACT");
				pg_process.str_start_paket = rm.GetString("STR_START_PAKET");
				pg_process.str_success = rm.GetString("STR_SUCCESS");
				pg_process.str_error = rm.GetString("STR_ERROR");
				pg_process.str_filecopy = rm.GetString("STR_FILECOPY");
				pg_process.str_makedir = rm.GetString("STR_MAKEDIR");
				pg_process.str_deletefile = rm.GetString("STR_DELETEFILE");
				pg_process.str_unzip = rm.GetString("STR_UNZIP");
				pg_process.str_exec = rm.GetString("STR_EXEC");
				pg_process.str_script = rm.GetString("STR_SCRIPT");
				pg_process.str_srv_start = rm.GetString("STR_SRV_START");
				pg_process.str_srv_stop = rm.GetString("STR_SRV_STOP");
				pg_process.str_selfupdate = rm.GetString("STR_SELFUPDATE");
				pg_process.str_wait = rm.GetString("STR_WAIT");
				pg_process.str_dircopy = rm.GetString("STR_DIRCOPY");
				pg_process.str_setparam = rm.GetString("STR_SETPARAM");
				pg_process.str_getparam = rm.GetString("STR_GETPARAM");
				pg_process.str_create_shortcut = rm.GetString("STR_CREATE_SHORTCUT");
				pg_process.str_check_registry = rm.GetString("STR_CHECK_REGISTRY");
				pg_process.str_check_file = rm.GetString("STR_CHECK_FILE");

				// Download texts are set only when the download page was created in Init.
				if (pg_download != null)
				{
					pg_download.setTitle(rm.GetString("PG_DL_TITLE"), rm.GetString("PG_DL_SUBTITLE"));
					pg_download.lblDownload.Text = rm.GetString("LBL_DOWNLOAD");
					pg_download.str_searching = rm.GetString("STR_SEARCH");
					pg_download.str_exceeded = rm.GetString("STR_UPD_EXCEEDED");
					pg_download.str_notallowed = rm.GetString("STR_UPD_NOTALLOWED");
					pg_download.str_download = rm.GetString("STR_UPD_DOWNLOAD");
					pg_download.str_nopaket = rm.GetString("STR_NOPAKET");
					pg_download.str_notactivated = rm.GetString("STR_UPD_NOTACTIVATED");
					pg_download.str_err_getinfo = rm.GetString("STR_ERR_GETINFO");
					pg_download.str_dl_success = rm.GetString("STR_DL_SUCCESS");
					pg_download.str_dl_error = rm.GetString("STR_DL_ERROR");
					pg_download.str_wait_logout = rm.GetString("STR_WAIT_LOGOUT");
                    pg_download.str_wait_logout_kill = rm.GetString("STR_WAIT_LOGOUT_KILL");
                }

				btnBack.Text = rm.GetString("BTN_BACK");
				btnNext.Text = rm.GetString("BTN_NEXT");
				// Caption used later by SetNextBtn when the update finishes.
				str_btn_finished = rm.GetString("BTN_FINISH");
			}
			catch(Exception e)
			{
				WriteLog("Fehler in SetLanguage: \r\n" + e.Message + "\r\n" + e.StackTrace, 0);
			}
		}

        /// <summary>
        /// Deletes only files directly inside PaketPath, not subdirectories, and does nothing when
        /// the option is off or the directory is missing.
        /// </summary>
        private void CleanupPackagesDir()
        {
            if (CleanupPackagesBeforeDownload)
            {
                if (Directory.Exists(PaketPath))
                {
                    WriteLog("Cleanup packages before download (" + PaketPath + ")", 1);
                    string[] files = Directory.GetFiles(PaketPath);
                    foreach (string file in files)
                    {
                        WriteLog("Deleting " + file, 9);
                        File.Delete(file);
                    }
                    WriteLog("Cleanup finished", 1);
                }
            }
        }

        // event handlers

		private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Closing is refused while an update has started but neither finished nor asked for a
			// restart; the warning caption is built from the SW prefix.
			if (update.Started && !update.Finished && !update.Restart)
			{
				string Cp = "TorneLix";
				bool KnownSoftware = true;
                // Longer prefixes are tested first because a longer name also starts with the
                // shorter ones and would otherwise match the wrong caption.
                if (SW.ToUpper().StartsWith("PSK II AT AI")) 
                    Cp = "PSK II AT AI";
                else if (SW.ToUpper().StartsWith("PSK II AT"))
                    Cp = "PSK II AT";
                else if (SW.ToUpper().StartsWith("PSK II"))
                    Cp = "PSK II";
                else if (SW.ToUpper().StartsWith("TACHOLOG2"))
                    Cp = "tacholog²";
                else if (SW.ToUpper().StartsWith("ZAARC.NEXT"))
                    Cp = "zaarc.next";
                else if (SW.ToUpper().StartsWith("KI.ARC.DESK"))
                    Cp = "KI.ARC.desk";
                else if (SW.ToUpper().StartsWith("AZK II"))
                    Cp = "AZK II";
                else
					KnownSoftware = false;
				if (KnownSoftware)
				{
					// Server or terminal variants append a suffix to the caption.
					if (SW.ToUpper().Contains(" SERVER"))
						Cp += " Server";
					if (SW.ToUpper().Contains(" TERMINAL"))
						Cp += " Softwareterminal";
				}

                MessageBox.Show(str_isrunning, Cp, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				e.Cancel = true;
			}
			else
			{
				// After a completed, non-restart update the configured START_APP program is
				// launched; a start failure is only logged.
				if (update.Started && update.Finished && !update.Restart)
				{
					if (!start_app.Equals(""))
					{
						// Programm starten
						try
						{
							Process newProcess = new Process();
							newProcess.StartInfo.FileName = ConfigurationSettings.AppSettings["START_APP"];
							WriteLog("Starte Anwendung: " + newProcess.StartInfo.FileName, 0);
							newProcess.Start();
						}
						catch(Exception ex)
						{
							WriteLog("Fehler beim Starten der Anwendung: " + ex.Message, 0);
						}
					}
				}

				// The lock file is removed on every allowed close, including restarts; File.Delete
				// on a missing file does not throw.
				if (!lock_path.Equals(""))
				{
					File.Delete(Path.Combine(lock_path, "update.lck"));
				}
			}
		}

		/// <summary>
		/// The user-check thread is created here but only started in GotLock, after any lock has
		/// been acquired.
		/// </summary>
		private void MainForm_Shown(object sender, System.EventArgs e)
		{
			if (check_con)
			{
				thr_user = new Thread(new ThreadStart(CheckUserThread));
				thr_user.IsBackground = true;
			}
			if (!lock_path.Equals(""))
			{
				// Next stays hidden and the start page shows the lock message until CreateLock
				// obtains update.lck.
				btnNext.Visible = false;
				pg_start.lblStatus.Text = str_lock;
				thr_lock = new Thread(new ThreadStart(CreateLock));
				thr_lock.IsBackground = true;
				thr_lock.Start();
			}
			else
			{
				GotLock();
			}
		}

		/// <summary>
		/// Continues after the lock is held, on the UI thread; with connection checking and no
		/// download the start page lists connected users and polling starts, otherwise the wizard
		/// is released at once.
		/// </summary>
		private void GotLock()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new NotifyVoidDelegate(GotLock));
				return;
			}
			if (check_con)
			{
				if (!DoDownload)
				{
					pg_start.lblStatus.Text = "";
					pg_start.lblCon.Visible = true;
					pg_start.lstCon.Visible = true;
					thr_user.Start();
				}
				else
					FreeToUpdate();
			}
			else
				FreeToUpdate();
		}

		/// <summary>
		/// Releases the wizard: on the start page it clears status, hides the user list and shows
		/// one continue image chosen by SW prefix; on the download page it searches for updates and
		/// notifies the page; Next is shown in either case.
		/// </summary>
		private void FreeToUpdate()
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new NotifyVoidDelegate(FreeToUpdate));
				return;
			}
			if (akt_page == pg_start)
			{
				pg_start.lblStatus.Text = "";
				pg_start.lblCon.Visible = false;
				pg_start.lstCon.Visible = false;
				pg_start.picWeiter.Visible = false;
				pg_start.picWeiterPSK.Visible = false;
				pg_start.picWeiterTacholog2.Visible = false;
                pg_start.picWeiterZaarcNext.Visible = false;
                pg_start.picWeiterKiArcDesk.Visible = false;
                pg_start.picWeiterAZK2.Visible = false;
                // Prefixes are again tested longest first, and only one continue image ends up
                // visible.
                if (SW.ToUpper().StartsWith("PSK II AT AI"))
                {
                    pg_start.picWeiterAZK2.Visible = true;
                }
                else if (SW.ToUpper().StartsWith("PSK II AT"))
                {
                    pg_start.picWeiterTacholog2.Visible = true;
                }
                else if (SW.ToUpper().StartsWith("PSK II"))
                {
                    pg_start.picWeiterPSK.Visible = true;
                }
                else if (SW.ToUpper().StartsWith("TACHOLOG2"))
				{
					pg_start.picWeiterTacholog2.Visible = true;
				}
                else if (SW.ToUpper().StartsWith("ZAARC.NEXT"))
                {
                    pg_start.picWeiterZaarcNext.Visible = true;
                }
                else if (SW.ToUpper().StartsWith("KI.ARC.DESK"))
                {
                    pg_start.picWeiterKiArcDesk.Visible = true;
                }
                else if (SW.ToUpper().StartsWith("AZK II"))
                {
                    pg_start.picWeiterAZK2.Visible = true;
                }
                else
                {
					pg_start.picWeiter.Visible = true;
				}
			}
			else if (akt_page == pg_download)
			{
				update.FindUpdates();
				pg_download.DoOnApplicationClosed();
			}
			btnNext.Visible = true;
		}

		/// <summary>
		/// Fills the start page list from a pipe-separated string; the trailing separator from
		/// CheckUserThread leaves an empty last entry, so a|b| gives three items.
		/// </summary>
		private void ShowConnectedUsers(string aUsers)
		{
			if (this.InvokeRequired)
			{
				this.Invoke(new NotifyStringDelegate(ShowConnectedUsers), new object[] { aUsers });
				return;
			}
			pg_start.lstCon.Items.Clear();
			string[] users = aUsers.Split('|');
			foreach (string s in users)
			{
				pg_start.lstCon.Items.Add(s);
			}
		}

		/// <summary>
		/// FileMode.CreateNew fails while update.lck exists, so this retries once per second until
		/// another instance deletes it in its FormClosing; any other failure, such as a missing
		/// directory, also retries without end.
		/// </summary>
		private void CreateLock()
		{
			string lockfile = Path.Combine(lock_path, "update.lck");
			bool done = false;
			while (!done)
			{
				try
				{
					FileStream fs = new FileStream(lockfile, FileMode.CreateNew, FileAccess.Write);
					fs.Close();
					done = true;
				}
				catch (Exception)
				{
					Thread.Sleep(1000);
				}
			}
			GotLock();
		}

		/// <summary>
		/// Polls every 10 seconds until no recent sessions remain, then calls FreeToUpdate and
		/// ends.
		/// </summary>
		private void CheckUserThread()
		{
			try
			{
				IDbConnection con = DbUtils.GetDbConnection(DB_Type, CnStr);
				IDbCommand command = null;
				IDataReader reader = null;
				StringBuilder sb = new StringBuilder();
				int users = 0;
				// Only rows without a logout time are read; the session-time filter is applied in
				// code below.
				string cmdText = "select * from user_log where logout_time is null";

				DateTime sessionTime;

				bool exit = false;
				while (!exit)
				{
					try
					{
						// The connection is reopened on every pass and closed again in the finally
						// block.
						con.Open();
						command = DbUtils.GetDbCommand(cmdText, con);
						sb.Length = 0;
						users = 0;
						reader = command.ExecuteReader();
						while (reader.Read())
						{
							sessionTime = Convert.ToDateTime(reader["SESSION_TIME"]);
							// A session counts when seen within the last 3 minutes: at 12:00 a row
							// with 11:58 counts and one with 11:56 does not.
							if (sessionTime > DateTime.Now.AddMinutes(-3))
							{
								sb.Append(reader["USER_NAME"].ToString());
								sb.Append(" (");
								sb.Append(reader["IP"].ToString());
								sb.Append(")");
								sb.Append("|");
								users++;
							}
						}
						reader.Close();
						if (users == 0)
						{
							exit = true;
							FreeToUpdate();
						}
						else
						{
							// Posts the database event EV_UPDATE on every pass that still finds
							// users.
							string sql = "EXECUTE BLOCK AS BEGIN POST_EVENT 'EV_UPDATE'; END;";
							try
							{
								command = DbUtils.GetDbCommand(sql, con);
								command.ExecuteScalar();
							}
							finally
							{
							}
							ShowConnectedUsers(sb.ToString());
						}
					}
					catch (Exception)
					{
					}
					finally
					{
						if (con.State == ConnectionState.Open)
							con.Close();
						if (!exit)
							Thread.Sleep(10000);	// auch nach einem Fehler warten
					}
				}
			}
			catch (Exception ex)
			{
				WriteLog("Fehler: \r\n" + ex.Message + "\r\n" + ex.StackTrace, 0);
			}
		}

		/// <summary>
		/// Takes a snapshot of the named processes and blocks this worker until each has exited;
		/// processes started afterwards are not awaited.
		/// </summary>
		private void CheckAppRunning()
		{
			Process[] myProcs = Process.GetProcessesByName(WaitForProc);
			foreach (Process p in myProcs)
			{
				p.WaitForExit();
			}
			FreeToUpdate();
		}

        /// <summary>
        /// Kills every process with the configured name, waits for each to end and releases its
        /// handle.
        /// </summary>
        private void KillWaitProcess()
        {
            Process[] myProcs = Process.GetProcessesByName(WaitForProc);
            foreach (Process p in myProcs)
            {
                p.Kill();
                p.WaitForExit();
                p.Dispose();
            }
        }

		#region Windows Form-Designercode
		/// <summary> 
		/// Bereinigung nach der Verwendung
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer containers are released only on explicit disposal, not during finalization.
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.pnlNav = new System.Windows.Forms.Panel();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.panel2 = new System.Windows.Forms.Panel();
			this.picDefault = new System.Windows.Forms.PictureBox();
			this.picPSKat = new System.Windows.Forms.PictureBox();
			this.picPSK = new System.Windows.Forms.PictureBox();
			this.picTacholog2 = new System.Windows.Forms.PictureBox();
			this.picZaarcNext = new System.Windows.Forms.PictureBox();
			this.picKiArcDesk = new System.Windows.Forms.PictureBox();
			this.picAZK2 = new System.Windows.Forms.PictureBox();
            this.picAZK2at = new System.Windows.Forms.PictureBox();
			this.pnlPage = new System.Windows.Forms.Panel();
			this.pnlNav.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picDefault)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picPSKat)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picPSK)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picTacholog2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picZaarcNext)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picKiArcDesk)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picAZK2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picAZK2at)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlNav
			// 
			this.pnlNav.Controls.Add(this.btnBack);
			this.pnlNav.Controls.Add(this.btnNext);
			this.pnlNav.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlNav.Location = new System.Drawing.Point(0, 377);
			this.pnlNav.Name = "pnlNav";
			this.pnlNav.Size = new System.Drawing.Size(632, 33);
			this.pnlNav.TabIndex = 0;
			this.pnlNav.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlNav_Paint);
			// 
			// btnBack
			// 
			this.btnBack.Location = new System.Drawing.Point(464, 6);
			this.btnBack.Name = "btnBack";
			this.btnBack.Size = new System.Drawing.Size(75, 23);
			this.btnBack.TabIndex = 1;
			this.btnBack.Text = "< &Zurück";
			this.btnBack.UseVisualStyleBackColor = true;
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnNext
			// 
			this.btnNext.Location = new System.Drawing.Point(545, 6);
			this.btnNext.Name = "btnNext";
			this.btnNext.Size = new System.Drawing.Size(75, 23);
			this.btnNext.TabIndex = 0;
			this.btnNext.Text = "&Weiter >";
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.picDefault);
			this.panel2.Controls.Add(this.picPSKat);
			this.panel2.Controls.Add(this.picPSK);
			this.panel2.Controls.Add(this.picTacholog2);
			this.panel2.Controls.Add(this.picZaarcNext);
			this.panel2.Controls.Add(this.picKiArcDesk);
			this.panel2.Controls.Add(this.picAZK2);
            this.panel2.Controls.Add(this.picAZK2at);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(200, 377);
			this.panel2.TabIndex = 1;
			// 
			// picDefault
			// 
			this.picDefault.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picDefault.Image = ((System.Drawing.Image)(resources.GetObject("picDefault.Image")));
			this.picDefault.Location = new System.Drawing.Point(0, 0);
			this.picDefault.Name = "picDefault";
			this.picDefault.Size = new System.Drawing.Size(200, 377);
			this.picDefault.TabIndex = 0;
			this.picDefault.TabStop = false;
			// 
			// picPSKat
			// 
			this.picPSKat.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picPSKat.Image = ((System.Drawing.Image)(resources.GetObject("picPSKat.Image")));
			this.picPSKat.Location = new System.Drawing.Point(0, 0);
			this.picPSKat.Name = "picPSKat";
			this.picPSKat.Size = new System.Drawing.Size(200, 377);
			this.picPSKat.TabIndex = 6;
			this.picPSKat.TabStop = false;
			this.picPSKat.Visible = false;
			// 
			// picPSK
			// 
			this.picPSK.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picPSK.Image = ((System.Drawing.Image)(resources.GetObject("picPSK.Image")));
			this.picPSK.Location = new System.Drawing.Point(0, 0);
			this.picPSK.Name = "picPSK";
			this.picPSK.Size = new System.Drawing.Size(200, 377);
			this.picPSK.TabIndex = 1;
			this.picPSK.TabStop = false;
			this.picPSK.Visible = false;
			// 
			// picTacholog2
			// 
			this.picTacholog2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picTacholog2.Image = ((System.Drawing.Image)(resources.GetObject("picTacholog2.Image")));
			this.picTacholog2.Location = new System.Drawing.Point(0, 0);
			this.picTacholog2.Name = "picTacholog2";
			this.picTacholog2.Size = new System.Drawing.Size(200, 377);
			this.picTacholog2.TabIndex = 3;
			this.picTacholog2.TabStop = false;
			this.picTacholog2.Visible = false;
			// 
			// picZaarcNext
			// 
			this.picZaarcNext.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picZaarcNext.Image = ((System.Drawing.Image)(resources.GetObject("picZaarcNext.Image")));
			this.picZaarcNext.Location = new System.Drawing.Point(0, 0);
			this.picZaarcNext.Name = "picZaarcNext";
			this.picZaarcNext.Size = new System.Drawing.Size(200, 377);
			this.picZaarcNext.TabIndex = 4;
			this.picZaarcNext.TabStop = false;
			this.picZaarcNext.Visible = false;
			// 
			// picKiArcDesk
			// 
			this.picKiArcDesk.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picKiArcDesk.Image = ((System.Drawing.Image)(resources.GetObject("picKiArcDesk.Image")));
			this.picKiArcDesk.Location = new System.Drawing.Point(0, 0);
			this.picKiArcDesk.Name = "picKiArcDesk";
			this.picKiArcDesk.Size = new System.Drawing.Size(200, 377);
			this.picKiArcDesk.TabIndex = 5;
			this.picKiArcDesk.TabStop = false;
			this.picKiArcDesk.Visible = false;
			// 
			// picAZK2
			// 
			this.picAZK2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picAZK2.Image = ((System.Drawing.Image)(resources.GetObject("picAZK2.Image")));
			this.picAZK2.Location = new System.Drawing.Point(0, 0);
			this.picAZK2.Name = "picAZK2";
			this.picAZK2.Size = new System.Drawing.Size(200, 377);
			this.picAZK2.TabIndex = 6;
			this.picAZK2.TabStop = false;
			this.picAZK2.Visible = false;
            // 
            // picAZK2at
            // 
			this.picAZK2at.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picAZK2at.Image = ((System.Drawing.Image)(resources.GetObject("picAZK2at.Image")));
			this.picAZK2at.Location = new System.Drawing.Point(0, 0);
			this.picAZK2at.Name = "picAZK2at";
			this.picAZK2at.Size = new System.Drawing.Size(200, 377);
			this.picAZK2at.TabIndex = 7;
			this.picAZK2at.TabStop = false;
			this.picAZK2at.Visible = false;
			// 
			// pnlPage
			// 
			this.pnlPage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlPage.Location = new System.Drawing.Point(200, 0);
			this.pnlPage.Name = "pnlPage";
			this.pnlPage.Size = new System.Drawing.Size(432, 377);
			this.pnlPage.TabIndex = 2;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(632, 410);
			this.Controls.Add(this.pnlPage);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.pnlNav);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "TorneLix Update";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.pnlNav.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picDefault)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picPSKat)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picPSK)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picTacholog2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picZaarcNext)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picKiArcDesk)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picAZK2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picAZK2at)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}
}
