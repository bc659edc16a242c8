/*
 * Reads the command-line switches, configures the main form from them, and then either shows that
 * form interactively or runs the update script headless. Switch names are matched
 * case-insensitively, and an unknown argument is ignored. In script mode no message loop is
 * started. The updater thread is started and joined, so the process returns only after that thread
 * finishes.
 */
using System;
using System.Windows.Forms;

namespace LanteRex
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
          // Each of these defaults holds when its switch is absent. Every boolean starts false,
          // and language falls back to en-GB.
          bool autodl = false;
          string lic = "";
          string version = "";
          string lang = "en-GB";
          bool script = false;
          string script_file = "";
          // Parameter /BASEPATH <C:\SELNERO>
          string basePath = "";
          // Parameter /TEMPPATH <C:\TEMP>
          string tempPath = "";
          bool exitOnFinish = false;
          bool noVersionCheck = false;
          bool cleanupPackagesBeforeDownload = false;
          bool killWaitForProc = false;

          // Switches that take a value consume the following argument too. For example, "/lic ABC
          // /download" sets lic to "ABC" and autodl to true.
          for (int i=0; i<args.Length; i++)
          {
            // ToUpper makes "/download", "/Download" and "/DOWNLOAD" equivalent.
            if (args[i].ToUpper().Equals("/DOWNLOAD"))
            {
              autodl = true;
            }
            else if (args[i].ToUpper().Equals("/EXITONFINISH"))
            {
              exitOnFinish = true;
            }
            else if (args[i].ToUpper().Equals("/NOVERSIONCHECK"))
            {
              noVersionCheck = true;
            }
            else if (args[i].ToUpper().Equals("/CLEANUPPACKAGESBEFOREDOWNLOAD"))
            {
              cleanupPackagesBeforeDownload = true;
            }
            else if (args[i].ToUpper().Equals("/KILLWAITFORPROC"))
            {
              killWaitForProc = true;
            }
            else if (args[i].ToUpper().Equals("/LIC"))
            {
                if (args.Length>i+1)
                    lic = args[i+1];
              // The index is advanced even when no value follows. A trailing "/LIC" therefore
              // leaves lic empty and simply ends the loop.
              i++;
            }
            else if (args[i].ToUpper().Equals("/VERSION"))
            {
                if (args.Length > i + 1)
                    version = args[i + 1];
              i++;
            }
            else if (args[i].ToUpper().Equals("/LANG"))
            {
              if (args.Length > i + 1)
                lang = args[i+1];
              i++;
            }
            else if (args[i].ToUpper().Equals("/SCRIPT"))
            {
              // The script flag is set even if no file name follows, in which case script_file
              // stays empty.
              script = true;
              if (args.Length > i + 1)
                 script_file = args[i+1];
              i++;
            }
            else if (args[i].ToUpper().Equals("/BASEPATH"))
            {
                // Double quotes are stripped, so a quoted value such as "C:\My Dir" is stored
                // without its quote marks.
                if (args.Length > i + 1)
                    basePath = args[i + 1].Replace("\"", "");
                i++;
            }
            else if (args[i].ToUpper().Equals("/TEMPPATH"))
            {
                if (args.Length > i + 1)
                    tempPath = args[i + 1].Replace("\"", "");
                i++;
            }
          }
          Application.EnableVisualStyles();
          Application.SetCompatibleTextRenderingDefault(false);
          MainForm frm = new MainForm();
          frm.Language = lang;
          frm.NoVersionCheck = noVersionCheck;
          frm.CleanupPackagesBeforeDownload = cleanupPackagesBeforeDownload;
          frm.KillWaitForProc = killWaitForProc;
          frm.Init(autodl, lic, version, basePath, tempPath, exitOnFinish);
          // Without /SCRIPT the form runs as a normal window. With it, the updater works without
          // any form message loop.
          if (!script)
            Application.Run(frm);
          else
          {
            // Join blocks Main until the update thread ends, which keeps the process alive for the
            // whole run.
            frm.Updater.AddUpdateScript(script_file);
            // Start Updatethread
            frm.Updater.StartUpdate();
            // Warte auf Beendigung
            frm.Updater.thread.Join();
          }
        }
    }
}
