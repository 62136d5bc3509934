/*
 * Stops matching client processes, then recursively deletes a folder under local application data,
 * printing any delete error instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ClearCache
{
    class Program
    {
        static void Main(string[] args)
        {
            // The path is joined with a backslash, so it assumes Windows separators.
            string profile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SyreTec";

            // The running clients are closed first, so they no longer hold or write the files
            // being deleted.
            killSybeZo();

            try
            {
                if (Directory.Exists(profile))
                    Directory.Delete(profile, true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public static void killSybeZo()
        {
            if (Process.GetProcessesByName("SyreTec Client").Length > 0)
            {
                foreach (Process proc in Process.GetProcessesByName("SyreTec Client"))
                {
                    proc.Kill();
                    // Waiting for exit lets the process release its files before Main deletes
                    // them.
                    proc.WaitForExit();
                }
            }
        }
    }
}
