/*
 * Runs the built updater.exe and ClearCache.exe as child mono processes against a temporary folder
 * tree. Processes named like the client run beside them, and the tests check which files the
 * programs copy or delete and that they end those processes. xUnit makes a new instance for each
 * test, so each test gets its own folder: the constructor creates it and Dispose removes it with
 * everything inside.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SyreTec.Tests
{
    /// <summary>
    /// Runs updater.exe and ClearCache.exe under mono as a user would, beside stand-in processes
    /// (copies of /bin/sleep) named as the client's processes.
    /// </summary>
    public class ConsoleProgramsTests : IDisposable
    {
        /// <summary>
        /// The Guid in "N" form is 32 hex digits with no hyphens or braces, which gives each
        /// instance its own folder name.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "syretec-" + Guid.NewGuid().ToString("N"));

        public ConsoleProgramsTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// The program is copied under the wanted name because a process takes its name from its
        /// executable file, so the programs under test see it by that name. Sleeping 60 seconds
        /// keeps it alive longer than a normal test run.
        /// </summary>
        private Process StartStandIn(string name, string program = "/bin/sleep", string arguments = "60")
        {
            string file = Path.Combine(root, name);
            File.Copy(program, file);
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
        }

        private static void RunMono(string exe, string arguments, Action<ProcessStartInfo> setUp = null)
        {
            // The exe path is quoted so a path with spaces stays one argument. MONO_IOMAP=all lets
            // Mono map Windows-style paths and letter case onto the Linux file system.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            setUp?.Invoke(info);
            using (Process process = Process.Start(info))
            {
                // Closing stdin gives any console read end of input instead of a wait. Reading
                // stdout to the end keeps the child from blocking on a full pipe, and the exit
                // wait is capped at one minute.
                process.StandardInput.Close();
                process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), exe + " did not end");
            }
        }

        private static void End(Process process)
        {
            // Only a live process is killed. This runs in finally blocks, so a failed assert still
            // leaves no process behind.
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.Dispose();
        }

        [Fact]
        public void Updater_copy_applies_the_staged_update_and_closes_the_client()
        {
            string install = Path.Combine(root, "install");
            string update = Path.Combine(install, "update");
            Directory.CreateDirectory(Path.Combine(update, "app"));
            File.WriteAllText(Path.Combine(update, "SyreTec.exe.config"), "new config");
            File.WriteAllText(Path.Combine(update, "app", "openvpn.txt"), "new file");
            string updater = Path.Combine(install, "updater.exe");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.exe"), updater);
            Process client = StartStandIn("SyreTec");
            try
            {
                // Without the copy argument the updater leaves both the client and the staged
                // files in place.
                RunMono(updater, "");
                Assert.False(client.HasExited);
                Assert.False(File.Exists(Path.Combine(install, "SyreTec.exe.config")));
                Assert.True(File.Exists(Path.Combine(update, "app", "openvpn.txt")));

                // With copy, the updater closes the client, brings the config and the app folder
                // from update into install, and leaves update empty.
                RunMono(updater, "copy");
                Assert.True(client.WaitForExit(10000));
                Assert.Equal("new config", File.ReadAllText(Path.Combine(install, "SyreTec.exe.config")));
                Assert.Equal("new file", File.ReadAllText(Path.Combine(install, "app", "openvpn.txt")));
                Assert.Empty(Directory.GetFileSystemEntries(update));

                // A subfolder that can't be copied (a file stands where it goes) stays staged.
                Directory.CreateDirectory(Path.Combine(update, "tools"));
                File.WriteAllText(Path.Combine(update, "tools", "plink.txt"), "new tool");
                // A plain file named tools in install blocks creating that folder, so the staged
                // file must still be under update afterwards.
                File.WriteAllText(Path.Combine(install, "tools"), "old file");
                RunMono(updater, "copy");
                Assert.Equal("new tool", File.ReadAllText(Path.Combine(update, "tools", "plink.txt")));
            }
            finally
            {
                End(client);
            }
        }

        [Fact]
        public void ClearCache_deletes_the_profile_folder_and_closes_the_client()
        {
            string profile = Path.Combine(root, "share", "SyreTec");
            Directory.CreateDirectory(Path.Combine(profile, "SyreTec.exe_Url_x", "1.0.0.0"));
            File.WriteAllText(Path.Combine(profile, "SyreTec.exe_Url_x", "1.0.0.0", "user.config"), "<configuration/>");
            // The running client keeps writing into the folder, so it must be closed before the delete.
            Process client = StartStandIn("SyreTec Client", "/bin/sh", "-c \"i=0; while :; do i=$((i+1)); echo x > " + profile + "/$i.tmp; done\"");
            try
            {
                RunMono(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ClearCache.exe"), "", info =>
                {
                    // Mono takes the per-user local data folder from XDG_DATA_HOME, so this points
                    // it at root/share, where the profile was created.
                    info.EnvironmentVariables["HOME"] = root;
                    info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(root, "share");
                });
                Assert.False(Directory.Exists(profile));
                Assert.True(client.WaitForExit(10000));
            }
            finally
            {
                End(client);
            }
        }
    }
}
