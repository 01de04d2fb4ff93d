/*
 * Frees local disk space by making everything below the OneDrive folder online-only. Iterate reads
 * the folder from the OneDrive environment variable and runs MakeOnlineOnly on a pool thread. That
 * method walks every file and folder, sets the unpinned attribute, clears the pinned one, and
 * counts the entries it changed. While the walk runs, a status text is shown on mainWindow, so
 * mainWindow must be assigned before Iterate is called. Config holds the defaults that apply when
 * no policy value is read.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace OneDriveCleanUp
{
    public static class Starter
    {
        public static MainWindow mainWindow;

        // Filled from the policy key by ConfigHandler.GetConfiguration in MainWindow.Loop.
        public static class Config
        {
            public static Boolean Enabled { get; set; } = true;
            public static int RunEachMinutes { get; set; } = 5;
        }

        // The attributes that "attrib +P" and "attrib +U" set on OneDrive's files.
        private const FileAttributes Pinned = (FileAttributes)0x80000;
        private const FileAttributes Unpinned = (FileAttributes)0x100000;

        public static async Task Iterate()
        {
            string oneDrive = Environment.GetEnvironmentVariable("OneDrive");
            // An unset variable, or a path that no longer exists, only logs a warning and leaves
            // the status text untouched.
            if (String.IsNullOrEmpty(oneDrive) || !Directory.Exists(oneDrive))
            {
                LogWriter.Warning("OneDrive folder not found, nothing to clean up: " + oneDrive);
                return;
            }

            mainWindow.tbInformation.Text = "Freeing OneDrive space, please wait...";
            try
            {
                // The walk runs off the calling thread, and the text box is touched only before
                // and after it.
                int count = await Task.Run(() => MakeOnlineOnly(oneDrive));
                LogWriter.Info(string.Format("OneDrive clean-up set {0} items in {1} online-only", count, oneDrive));
            }
            catch (Exception e)
            {
                LogWriter.Error("OneDrive clean-up failed: " + e.Message);
            }
            finally
            {
                // The status text is cleared in finally, so it is cleared on success and after a
                // logged failure alike.
                mainWindow.tbInformation.Text = "";
            }
        }

        // Does what "attrib +U -P" does for every file and folder below the given folder.
        private static int MakeOnlineOnly(string folder)
        {
            int count = 0;
            // Errors raised by the enumeration itself are not caught per entry; they end the walk
            // and reach the catch in Iterate.
            foreach (string entry in Directory.EnumerateFileSystemEntries(folder, "*", SearchOption.AllDirectories))
            {
                try
                {
                    FileAttributes attributes = File.GetAttributes(entry);
                    // Only an entry with the unpinned bit set and the pinned bit clear is skipped.
                    // For example, an entry with both bits set gives Pinned|Unpinned, which is not
                    // Unpinned, so it is rewritten and counted.
                    if ((attributes & (Pinned | Unpinned)) != Unpinned)
                    {
                        // Every other attribute bit of the entry is kept as it was.
                        File.SetAttributes(entry, (attributes & ~Pinned) | Unpinned);
                        count++;
                    }
                }
                catch (Exception e)
                {
                    LogWriter.Warning("Cannot set " + entry + " online-only: " + e.Message);
                }
            }
            return count;
        }
    }
}
