using SingleInstance;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace SyreTec
{
    /// <summary>
    /// Main Application used to Multi Instance Prevention, Embedded Libraries, Language Changes.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Application Startup on Main Thread. Mainly to load EmbeddedAssemblies.
        /// </summary>
        [STAThread]
        private void OnStartup(object sender, StartupEventArgs e)
        {
            // Culture is fixed to en-US on this thread only, so text and number formatting do not
            // follow the Windows regional settings.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            //Register embedded libs
            EmbeddedAssembly.Load("SyreTec.lib.Newtonsoft.Json.dll", "Newtonsoft.Json.dll");
            EmbeddedAssembly.Load("SyreTec.lib.DotRas.dll", "DotRas.dll");
            EmbeddedAssembly.Load("SyreTec.lib.Xceed.Wpf.Toolkit.dll", "Xceed.Wpf.Toolkit.dll");
            EmbeddedAssembly.Load("SyreTec.lib.Microsoft.Win32.TaskScheduler.dll", "Microsoft.Win32.TaskScheduler.dll");
            EmbeddedAssembly.Load("SyreTec.lib.Microsoft.Xaml.Behaviors.dll", "Microsoft.Xaml.Behaviors.dll");


            //AppDomain that actually loads the libraries
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            // The window is created only after the resolve handler is attached, so libraries it
            // references can be found; creating it earlier would fail to load them.
            SingleApplication.Run(new LoginWindow());
        }


        /// <summary>
        /// Called by the runtime only when normal probing cannot find an assembly.
        /// </summary>
        private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return EmbeddedAssembly.Get(args.Name);
        }
    }

}
