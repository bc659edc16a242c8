using System.Diagnostics;

namespace CYBERO.Utils
{
    /// <summary>
    /// Convenience class for reading/writing system specific stuff
    /// </summary>
    public class ShellUtils
    {
        /// <summary>
        /// Gets the standard shell output of a certain command
        /// </summary>
        /// <param name="aCommand">The command to execute</param>
        /// <returns>Command output</returns>
        public static string GetProcessOutput(string aCommand)
        {
            //Create process
            Process pProcess = new Process();

            // All three helpers need bash at /bin/bash.
            pProcess.StartInfo.FileName = "/bin/bash";
            // aCommand goes between double quotes as the bash -c script, so bash still expands
            // variables and backquotes inside it.
            pProcess.StartInfo.Arguments = "-c \"" + aCommand + "\"";
            pProcess.StartInfo.UseShellExecute = false;
            pProcess.StartInfo.RedirectStandardOutput = true;

            //Start process
            pProcess.Start();

            // Only the first output line is returned. It is null when the command prints nothing.
            string strResults = pProcess.StandardOutput.ReadLine();
            pProcess.StandardOutput.ReadToEnd(); // Rest lesen, sonst wartet der Prozess auf die volle Pipe
            pProcess.WaitForExit();

            return strResults;
        }

        /// <summary>
        /// Gets the standard shell output of a certain command
        /// </summary>
        /// <param name="aCommand">The command to execute</param>
        /// <returns>Command output</returns>
        public static string GetProcessOutputAll(string aCommand)
        {
            //Create process
            Process pProcess = new Process();

            pProcess.StartInfo.FileName = "/bin/bash";
            pProcess.StartInfo.Arguments = "-c \"" + aCommand + "\"";
            pProcess.StartInfo.UseShellExecute = false;
            pProcess.StartInfo.RedirectStandardOutput = true;

            //Start process
            pProcess.Start();

            // Reading to the end before WaitForExit keeps a full output pipe from blocking the
            // child while this side waits.
            string strResults = pProcess.StandardOutput.ReadToEnd();
            pProcess.WaitForExit();

            return strResults;
        }

        /// <summary>
        /// Executes a shell command
        /// </summary>
        /// <param name="aCommand">Command to execute</param>
        public static void ExecuteCommand(string aCommand)
        {
            //Create process
            Process pProcess = new Process();

            // Returns right after starting the process. It neither waits for exit nor redirects
            // output, so the command's output goes to this process's console.
            pProcess.StartInfo.FileName = "/bin/bash";
            pProcess.StartInfo.Arguments = "-c \"" + aCommand + "\"";
            pProcess.StartInfo.UseShellExecute = false;

            //Start process
            pProcess.Start();
        }
    }
}
