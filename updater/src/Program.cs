/*
 * Updates the installation in the program's own folder. Run with "copy" as the first argument, it
 * ends running processes named SyreTec and SyreTec Client. It then moves everything from the
 * update subfolder into the program folder and restarts SyreTec.exe. Copy reports success through
 * the shared complete flag, which Main checks before the restart.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace updater {
    class Program {
        /// <summary>
        /// Written by each Copy call as it finishes or fails; the top-level call's result is what
        /// Main reads.
        /// </summary>
        static bool complete = false;

        [STAThread]
        static void Main(string[] args) {
            // Any other first argument, or none, exits without doing anything.
            if (args.Length == 0)
                return;
            else {
                if (args[0] != "copy")
                    return;
            }
            Console.WriteLine("Cammand = copy");

            try {
                // Each process is killed and awaited, so it has ended before the copy below
                // overwrites files in this folder.
                if (Process.GetProcessesByName("SyreTec").Length > 0) {
                    foreach (Process p in Process.GetProcessesByName("SyreTec")) {
                        Console.WriteLine(p.ProcessName + " killed");
                        p.Kill();
                        p.WaitForExit();
                    }
                }
                if (Process.GetProcessesByName("SyreTec Client").Length > 0) {
                    foreach (Process p in Process.GetProcessesByName("SyreTec Client")) {
                        Console.WriteLine(p.ProcessName + " killed");
                        p.Kill();
                        p.WaitForExit();
                    }
                }
            }
            catch (Exception ex) {
                Console.WriteLine("Can't kill with : " + ex.Message);
            }
            // Assumes BaseDirectory ends with a path separator, so "update" becomes a subfolder.
            string path = AppDomain.CurrentDomain.BaseDirectory;
            Copy(path + "update", path);
            // The restart is skipped if any copy or delete threw.
            if (complete) {
                try {
                    string appstart = path + "SyreTec.exe";
                    Console.WriteLine(appstart);
                    Process process = new Process();
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.Verb = "runas";
                    info.FileName = appstart;

                    process.StartInfo = info;
                    process.Start();
                }
                catch (Exception ex) {
                    Console.WriteLine(ex.Message);
                }
            }
            // Waits for console input before the window closes.
            Console.Read();
        }

        static void Copy(string sourceDir, string targetDir, bool nested = false) {
            try {
                Directory.CreateDirectory(targetDir);
                //Copy all files and sub-directories
                foreach (string file in Directory.GetFiles(sourceDir))
                    File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)),true);
                // The nested call copies a subfolder and then empties it; the loop below then
                // removes the emptied folder. A nested failure is passed up, so a subfolder that was
                // not copied is never removed.
                foreach (string subdir in Directory.GetDirectories(sourceDir))
                    Copy(subdir, Path.Combine(targetDir, Path.GetFileName(subdir)), true);

                // Deletion starts only after every copy succeeded; an earlier exception leaves the
                // source untouched.
                DirectoryInfo d = new DirectoryInfo(sourceDir);
                //Delete all files and sub-directories
                FileInfo[] files = d.GetFiles();
                foreach (FileInfo f in files) {
                    f.Delete();
                }

                DirectoryInfo[] infos = d.GetDirectories();
                foreach (DirectoryInfo i in infos) {
                    // Recursive delete also removes anything added to the subfolder after it was
                    // copied.
                    i.Delete(true);
                }
                complete = true;
            }
            catch (Exception ex) {
                complete = false;
                // A nested failure is rethrown so only the top-level call prints the message.
                if (nested)
                    throw;
                Console.WriteLine(ex.Message);
            }
        }
    }
}
