/*
 * Checks a version number passed as the first argument against a version string fetched over HTTP.
 * If the remote version is newer and the user agrees, it replaces the editor executable beside
 * this program with a downloaded copy. Main stores the remote version in a shared field, then
 * hands off through UpdateEditor, which stops running editor processes, to ReplaceEditorEXE and
 * then DownloadComplete. Most paths end in Environment.Exit, usually through ExitMessage, so these
 * methods rarely return to their callers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Net;

namespace GeminiUpdater
{
    class Program
    {
        /// <summary>
        /// Ends with a backslash so that file names can be appended directly.
        /// </summary>
        static string currentDirectory = null;
        /// <summary>
        /// Set by Main from the server response and read again by DownloadComplete for its success
        /// message.
        /// </summary>
        static Version currentVersion = null;

        static void Main(string[] args)
        {
            Console.Title = "Gemini Updater";

            currentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";

            if (!File.Exists(currentDirectory + "Gemini.exe"))
            {
                ExitMessage("Gemini.exe not found in executing directory.");
            }

            // The caller's version must be supplied; with no argument the program exits at once
            // with code 1 and prints nothing.
            if (args.Length == 0)
            {
                Environment.Exit(1);
            }

            // Example: args[0] "1.2.0" against a server value of "1.3" compares component by
            // component, major 1 equals 1 and minor 2 is less than 3, so an update is offered.
            Version appVersion = new Version(args[0]);
            Console.WriteLine("Comparing existing version to current version, please wait...");
            Console.WriteLine();
            try
            {
                string requestURL = "http://updates.example/Gemini/VersionInfo.dat";
                WebRequest request = WebRequest.Create(requestURL);
                WebResponse response = request.GetResponse();
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    currentVersion = new Version(reader.ReadToEnd());
                }

                // An equal or newer local version falls through to the up-to-date message.
                if (appVersion < currentVersion)
                {
                    Console.WriteLine("Version {0} is available. You are currently using version {1}.", currentVersion, appVersion);
                    Console.WriteLine("Would you like to update now? (Y or N)");
                    if (Console.ReadLine().ToUpper() == "Y")
                    {
                        Console.WriteLine();
                        UpdateEditor();
                    }
                    else
                    {
                        ExitMessage("Update Cancelled.");
                    }
                }
                else
                {
                    ExitMessage("Current version is up to date.");
                }
            }
            catch (WebException)
            {
                ExitMessage("Failed to connect to online server.", "Please ensure that your computer is connected to the internet.");
            }
            catch
            {
            }

            // Each branch of the try ends in a call that terminates the process, so this line is
            // reached only after the empty catch has swallowed a non-network exception.
            ExitMessage("An unexpected error occurred during the update.");
        }

        private static void UpdateEditor()
        {
            // Process names are matched without the .exe extension.
            Process[] processes = Process.GetProcessesByName("Gemini");
            if (processes.Length > 0)
            {
                Console.WriteLine("One or more instances of Gemini are still running.");
                Console.WriteLine("Ensure that all data is saved, then press ENTER to continue.");
                Console.WriteLine();
                // The pause gives the user a chance to save work before the processes are killed.
                Console.ReadLine();
                foreach (Process p in processes)
                {
                    try
                    {
                        // A process may have quit on its own during the pause, so Kill is skipped
                        // for it; WaitForExit then makes sure the executable is no longer held
                        // open before it is overwritten.
                        if (!p.HasExited)
                        {
                            p.Kill();
                        }
                        p.WaitForExit();
                    }
                    catch
                    {
                        ExitMessage("An error occurred while closing Gemini.exe.");
                    }
                }
            }
            ReplaceEditorEXE();
        }

        private static void ReplaceEditorEXE()
        {
            Console.WriteLine();
            Console.WriteLine("Download commencing, please wait...");
            WebClient web = new WebClient();
            try
            {
                // DownloadData returns the whole file before WriteAllBytes opens the target, so a
                // failed download throws before the existing executable is touched.
                File.WriteAllBytes(currentDirectory + "Gemini.exe", web.DownloadData(new Uri("http://updates.example/Gemini/Gemini.exe")));
                DownloadComplete();
            }
            catch
            {
                ExitMessage("An unexpected error occurred during the update.");
            }
        }

        private static void DownloadComplete()
        {
            Console.WriteLine();
            Console.WriteLine("Download Complete!");
            Console.WriteLine("Gemini has been updated to version {0}.", currentVersion);
            Console.WriteLine();
            Console.WriteLine("Would you like to restart Gemini now? (Y or N)");
            if (Console.ReadLine().ToUpper() == "Y")
            {
                try
                {
                    Process.Start(currentDirectory + "Gemini.exe");
                    // Exits right after launching so the updater does not stay open alongside the
                    // restarted editor.
                    Environment.Exit(1);
                }
                catch
                {
                    ExitMessage("Failed to restart the editor.");
                }
            }
            else
            {
                ExitMessage("Thank you for using Gemini!");
            }
        }

        /// <summary>
        /// Prints each message line, waits for ENTER, then terminates with exit code 1 whatever the
        /// outcome, so no caller continues past this call.
        /// </summary>
        private static void ExitMessage(params string[] messages)
        {
            foreach (string message in messages)
            {
                Console.WriteLine(message);
            }
            Console.WriteLine();
            Console.WriteLine("Press ENTER to exit.");
            Console.ReadLine();
            Environment.Exit(1);

        }
    }
}
