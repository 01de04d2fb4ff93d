using Microsoft.Win32;
using System.Windows;

namespace OneDriveCleanUp
{
    public partial class App : Application
    {
        protected override void OnStartup (StartupEventArgs e)
        {
            base.OnStartup(e);
            ConfigHandler.RegKeyPolicyBase = @"SOFTWARE\Policies\RalreZa\OneDriveCleanUp";

            // Subscribes to the static SystemEvents, so the handler stays attached for the life of
            // the application.
            SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
        }
        private async void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (e.Reason == SessionEndReasons.SystemShutdown || e.Reason == SessionEndReasons.Logoff)
            {
                // Set before the first await, because this async void handler returns to its
                // caller there, and Cancel is only seen if already set.
                e.Cancel = true;
                LogWriter.Info("User logoff detected. Starting a last run");
                // Both flags are set before Loop is awaited so that this last run sees them.
                Starter.mainWindow.ShowWindows = true;
                Starter.mainWindow.Terminate = true;
                await Starter.mainWindow.Loop();
                LogWriter.Info("Closing application due to a timeout");
            }
        }
    }
}
