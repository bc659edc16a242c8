/*
 * Runs a command line through /bin/bash -c in three ways: returning only the first line of its
 * output, returning all of its output, or starting it without waiting.
 */
using System;
using System.Diagnostics;

namespace CYBERO.Utils
{
    public class ShellUtils
    {

        public static String GetProcessOutput(String aCommand)
        {
            var process = new Process
            {
                StartInfo = {
                FileName = "/bin/bash",
                ArgumentList = { "-c", aCommand }, 
                UseShellExecute = false,
                RedirectStandardOutput = true
                }
            };
            process.Start();
            // ReadLine returns null when the command prints nothing.
            string result = process.StandardOutput.ReadLine();//get the output
            process.StandardOutput.ReadToEnd();//read the rest, else the process waits on the full pipe
            process.WaitForExit();
            return result;
        }

        public static String GetProcessOutputAll(String aCommand)
        {
            var process = new Process
            {
                StartInfo = {
                FileName = "/bin/bash",
                ArgumentList = { "-c", aCommand },
                UseShellExecute = false,
                RedirectStandardOutput = true
                }
            };
            process.Start();
            // Blocks until the command closes its output before waiting for exit, so a command
            // that never ends keeps this call waiting.
            string result = process.StandardOutput.ReadToEnd();//get the output
            process.WaitForExit();
            return result;
        }

        public static void ExecuteCommand(String aCommand)
        {
            var process = new Process
            {
                StartInfo = {
                FileName = "/bin/bash",
                ArgumentList = { "-c", aCommand },
                UseShellExecute = false
                }
            };
            // Returns right after starting, without waiting; output is not redirected, so it goes
            // to this process's standard output.
            process.Start();
        }

    }
}
