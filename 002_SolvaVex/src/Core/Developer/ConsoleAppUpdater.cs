/*
 * Installs a chosen build on a background thread. The destination folder is worked out on the
 * calling thread from the console's short name. The worker downloads the package to a temporary
 * file, writes each entry under that folder and deletes the temporary file, and the outcome is
 * then raised through consoleUpdateFinished. Subscribe before starting; each call starts its own
 * independent worker.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using SolvaVex.ViewModel;

namespace SolvaVex.Core.Developer
{
    /// <summary>
    /// On failure, success is false and error holds the message; on success, error stays null.
    /// Branch and number always name the build that was asked for.
    /// </summary>
    public class ConsoleUpdateFinishedEventArgs : EventArgs
    {
        public bool success;
        public string build_branch;
        public int build_number;
        public string error;
    }

    /// <summary>
    /// Installs a build of the console app: downloads its zip package and unpacks it over the
    /// console app's folder, replacing the files already there.
    /// </summary>
    public class ConsoleAppUpdater
    {
        public event EventHandler<ConsoleUpdateFinishedEventArgs> consoleUpdateFinished;

        private SolvaVexModel m_solvavex_model;

        public ConsoleAppUpdater(SolvaVexModel solvavex_model)
        {
            m_solvavex_model = solvavex_model;
        }

        public void StartConsoleUpdateAsync(ConsoleAppBuildInfo build_info)
        {
            // This is read before the worker starts, so the model is touched only on the calling
            // thread.
            string destination = DeveloperSettings.DeveloperUpdateFilePaths.GetLocalRootPath(m_solvavex_model.ConsoleModel.ConsoleShortName);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) =>
            {
                ConsoleUpdateFinishedEventArgs args = new ConsoleUpdateFinishedEventArgs();
                args.build_branch = build_info.Branch;
                args.build_number = build_info.BuildNumber;

                // GetTempFileName creates an empty file with a unique name, and DownloadFile then
                // overwrites it. The finally block removes it whether or not the install worked.
                string package_path = Path.GetTempFileName();
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(build_info.PackageUrl, package_path);
                    }

                    using (ZipArchive package = ZipFile.OpenRead(package_path))
                    {
                        foreach (ZipArchiveEntry entry in package.Entries)
                        {
                            string target = Path.Combine(destination, entry.FullName);
                            // The entry's parent folders are created first, so nested entries can
                            // be written even when the package has no folder entries for them.
                            // Passing true to ExtractToFile overwrites files already there.
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            // Folder entries have no name and nothing to extract.
                            if (entry.Name != "")
                            {
                                entry.ExtractToFile(target, true);
                            }
                        }
                    }

                    args.success = true;
                }
                catch (Exception ex)
                {
                    args.success = false;
                    args.error = "Failed to install build " + build_info.Branch + " #" + build_info.BuildNumber + ": " + ex.Message;
                }
                finally
                {
                    File.Delete(package_path);
                }

                e.Result = args;
            };
            // BackgroundWorker raises this on the starting thread's synchronization context, such
            // as the WPF dispatcher, so handlers can touch the UI when StartConsoleUpdateAsync was
            // called from it.
            worker.RunWorkerCompleted += (sender, e) => { consoleUpdateFinished?.Invoke(this, (ConsoleUpdateFinishedEventArgs)e.Result); };
            worker.RunWorkerAsync();
        }
    }
}
