using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace selfupdate
{
    /// <summary>
    /// Selbst-Update von LanteRex: selfupdate.exe "Pfad/LanteRex.exe"
    /// Wartet, bis LanteRex beendet ist, ersetzt es durch die neue Version (Pfad/LanteRex.exe.new)
    /// und startet es neu.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("selfupdate <Pfad der Anwendung>");
                return 1;
            }
            string target = args[0];
            string source = target + ".new";
            // Retries once a second for at most 60 attempts. Copying throws IOException while the
            // target is still running. If no .new file exists, the loop is skipped and the target
            // is started directly.
            for (int i = 0; i < 60 && File.Exists(source); i++)
            {
                Thread.Sleep(1000);
                try
                {
                    // Copy comes before delete, so a failed copy leaves the new version in place
                    // for the next attempt.
                    File.Copy(source, target, true);
                    File.Delete(source);
                }
                catch (IOException)
                {
                    // Anwendung läuft noch
                }
            }
            // The new file still exists only if every attempt failed. Exit code 2 then means "not
            // replaced", and the old version is not restarted.
            if (File.Exists(source))
            {
                return 2;
            }
            Process.Start(target);
            return 0;
        }
    }
}
