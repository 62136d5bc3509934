/*
 * Helpers that build a preset toolkit message box and switch launch at logon on or off through
 * Windows Task Scheduler.
 */
using System;
using System.Windows;
using Microsoft.Win32.TaskScheduler;

namespace SyreTec
{
    class tool
    {

        /// <summary>
        /// Returns a new box that is not yet shown, with the texts set here; callers change the
        /// caption, message and buttons as needed.
        /// </summary>
        public static Xceed.Wpf.Toolkit.MessageBox customBox()
        {
            Xceed.Wpf.Toolkit.MessageBox result;
            result = new Xceed.Wpf.Toolkit.MessageBox();
            result.CancelButtonContent = "Cancel";
            result.CloseButtonVisibility = Visibility.Visible;
            result.NoButtonContent = "No";
            result.YesButtonContent = "Yes";
            result.OkButtonContent = "Click Me !";
            result.Caption = "My custom caption";
            result.Text = "My custom message";
            return result;
        }
        /// <summary>
        /// With enable true, removes the Run-key entry and then registers a logon task; with false,
        /// deletes that task. Each step has its own empty catch. A registry failure, from missing
        /// rights or from OpenSubKey returning null, therefore does not stop the task registration.
        /// </summary>
        public static void setTaskStartup(bool enable)
        {
            if (enable == true)
            {
                try
                {
                    // WOW6432Node is the 32-bit registry view under HKEY_LOCAL_MACHINE.
                    String keyName = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Run";

                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName, true);
                    // The false argument means an absent value is not an error.
                    key.DeleteValue("SyreTec", false);
                    key.Close();
                }
                catch
                {

                }

                try
                {
                    using (TaskService ts = new TaskService())
                    {
                        TaskDefinition td = ts.NewTask();
                        td.RegistrationInfo.Description = "Startup Program";
                        td.Triggers.Add(new LogonTrigger { Enabled = true });
                        // Starts the executable from the application folder with the --startup
                        // argument, using that folder as the working directory.
                        td.Actions.Add(new ExecAction(AppDomain.CurrentDomain.BaseDirectory + "SyreTec.exe", "--startup", AppDomain.CurrentDomain.BaseDirectory));
                        td.Principal.Id = "Author";
                        td.Principal.RunLevel = TaskRunLevel.Highest;
                        // A logon while the task is still running does not start a second
                        // instance.
                        td.Settings.MultipleInstances = TaskInstancesPolicy.IgnoreNew;
                        td.Settings.DisallowStartIfOnBatteries = false;
                        td.Settings.StopIfGoingOnBatteries = false;
                        td.Settings.AllowHardTerminate = true;
                        td.Settings.StartWhenAvailable = false;
                        td.Settings.IdleSettings.StopOnIdleEnd = true;
                        td.Settings.IdleSettings.RestartOnIdle = false;
                        td.Settings.AllowDemandStart = true;
                        td.Settings.Enabled = true;
                        td.Settings.Hidden = false;
                        td.Settings.RunOnlyIfIdle = false;
                        td.Settings.WakeToRun = false;
                        ts.RootFolder.RegisterTaskDefinition("SyreTec", td);
                    }
                }
                catch
                {

                }
            }
            else
            {
                try
                {
                    using (TaskService ts = new TaskService())
                    {
                        // The true argument makes a missing task throw, and the catch absorbs it,
                        // so disabling when no task is registered has no effect.
                        ts.RootFolder.DeleteTask("SyreTec", true);
                    }
                }
                catch
                {

                }
            }
        }
    }
}
