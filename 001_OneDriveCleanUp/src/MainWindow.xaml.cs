/*
 * Runs the app's periodic work from the main window. Once content is rendered, Loop reloads
 * Starter.Config and, when it is enabled, runs Starter.Iterate. It shows or hides the window per
 * ShowWindows, shuts down when Terminate is set, then sleeps. Loaded hands this window to
 * Starter.mainWindow.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.ComponentModel;

namespace OneDriveCleanUp
{
    public partial class MainWindow : Window
    {
        public Boolean ShowWindows = false;
        public Boolean Terminate = false;

        private Boolean _isRunning = false;

        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }

        protected override async void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Loop never returns, so this handler stays suspended for the app's lifetime.
            await Loop();
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Starter.mainWindow = this;
        }

        public async Task Loop()
        {
            while (true)
            {
                ConfigHandler.GetConfiguration(typeof(Starter.Config), false);

                if (Starter.Config.Enabled)
                {
                    if (this.ShowWindows)
                        Application.Current.MainWindow.Show();
                    else
                        Application.Current.MainWindow.Hide();

                    // Set around the awaited Iterate so a new pass is not begun while one is in
                    // progress.
                    if (!this._isRunning)
                    {
                        this._isRunning = true;
                        await Starter.Iterate();
                        this._isRunning = false;
                    }

                    if (this.Terminate)
                    {
                        LogWriter.Info("Application finished");
                        Application.Current.Shutdown();
                    }

                    if (this.ShowWindows)
                    {
                        // Waits 1.8 seconds after a pass before showing the window again.
                        await Task.Delay(1800);
                        Application.Current.MainWindow.Show();
                    }
                    else
                    {
                        Application.Current.MainWindow.Hide();
                    }
                }
                else if (this.Terminate)
                {
                    LogWriter.Info("Application finished");
                    Application.Current.Shutdown();
                }

                // Runs on every pass, enabled or not; RunEachMinutes of 5 gives a 300000 ms wait.
                await Task.Delay(Starter.Config.RunEachMinutes * 60000);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancels every close it handles, leaving Shutdown as the exit.
            e.Cancel = true;
        }
    }
}
