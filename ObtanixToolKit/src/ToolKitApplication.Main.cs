using System;
using System.Diagnostics;
using System.Threading;
using Obtanix.Servlink.Serial;

namespace Obtanix.ToolKit
{
    public partial class ToolKitApplication
    {
        /// <summary>
        /// Starts the program: the diagnostics log, the services the main window asks for, the
        /// main window (App) with the file named on the command line (a tool or settings file) to
        /// open, and the shared serial host, activated off the window's thread once it runs.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Trace.Listeners.Add(new ToolKitDiagnosticTraceListner(new ToolKitDiagnosticsFileStream()));
            Trace.AutoFlush = true;
            ToolKitApplication services = Singleton;
            services.RegisterServices();
            App app = new App(services, args.Length > 0 ? args[0] : null);
            services.FollowToolDocuments(app);
            app.Startup += delegate
            {
                ThreadPool.QueueUserWorkItem(delegate
                {
                    services.SharedSerialClient = SharedSerialHostActivation.ActivateHostSync(app.Synchronizer);
                    app.SharedSerialHostActivationComplete();
                });
            };
            app.InitializeComponent();
            app.Run();
            if (services.SharedSerialClient != null)
            {
                services.SharedSerialClient.Close();
            }
        }
    }
}
