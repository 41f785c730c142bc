/*
 * Updates another application in place. The application's folder is first copied into a backup
 * folder under the user's documents folder. A zip is then downloaded from the given URL into a
 * temp folder, extracted, and copied over the application folder. Finally the backup is zipped,
 * the temp and backup folders are deleted, and the updated executable is restarted. Work runs in
 * this order: constructor, Load, download completion handler, then CompleteUpdateProcess on a
 * worker thread. Progress bars are driven by the shared totalFiles/copiedFs pair, which is
 * recounted before each copy phase.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Updater
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Root working folder under the user's documents folder; it holds the temp and backup
        /// folders and the OldBackup.zip archive.
        /// </summary>
        private string documentsFolder = "";
        private string tempFolder = "";
        private const string oldBackupZipFile = "OldBackup.zip";
        private string backupFolder = "";
        private string downloadUrl;
        private string tempZipFile = "";
        private string extractFolder = "";
        private string toUpdateAppFolderPath;
        private string toUpdateAppExecutablePath;
        /// <summary>
        /// totalFiles and copiedFs both count files plus directories, because CopyDirectory
        /// increments copiedFs once per file and once per subdirectory; the two must be counted the
        /// same way for the percentage to reach 100.
        /// </summary>
        private int totalFiles = 0;
        private int copiedFs = 0;
        /// <summary>
        /// culture is accepted but not read here; the other two arguments fix where the update
        /// comes from and which folder is overwritten.
        /// </summary>
        public Form1(string downloadUrl, string culture,string toUpdateAppExecutablePath)
        {
            InitializeComponent();



            this.documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            this.documentsFolder = Path.Combine(this.documentsFolder, "Norletro");


            // Both branches end with the documents, temp and backup folders in place, since
            // Directory.CreateDirectory does nothing for a folder that already exists.
            if (!Directory.Exists(documentsFolder))
            {

                Directory.CreateDirectory(this.documentsFolder);
                this.tempFolder = Path.Combine(this.documentsFolder, "temp");
                if (!Directory.Exists(this.tempFolder))
                {
                    Directory.CreateDirectory(this.tempFolder);

                }

                this.backupFolder = Path.Combine(this.documentsFolder, "backup");
                MessageBox.Show("3 " + this.tempFolder);
                if (!Directory.Exists(this.backupFolder))
                {
                    Directory.CreateDirectory(this.backupFolder);

                }

            }
            else
            {
                Directory.CreateDirectory(this.documentsFolder);
                this.tempFolder = Path.Combine(this.documentsFolder, "temp");
                if (!Directory.Exists(this.tempFolder))
                {
                    Directory.CreateDirectory(this.tempFolder);

                }

                this.backupFolder = Path.Combine(this.documentsFolder, "backup");
                if (!Directory.Exists(this.backupFolder))
                {
                    Directory.CreateDirectory(this.backupFolder);
                }
            }

            this.downloadUrl = downloadUrl;
            this.toUpdateAppExecutablePath = toUpdateAppExecutablePath;
            this.toUpdateAppFolderPath = Path.GetDirectoryName(toUpdateAppExecutablePath);
            // Sizes the backup phase: everything under the application's folder, recursively.
            this.totalFiles = Directory.GetFiles(this.toUpdateAppFolderPath, "*", System.IO.SearchOption.AllDirectories).Length
                + Directory.GetDirectories(this.toUpdateAppFolderPath, "*", System.IO.SearchOption.AllDirectories).Length;
        }

        /// <summary>
        /// After the await the method resumes on the UI thread, so the labels can be set directly;
        /// only the copy itself runs on a worker.
        /// </summary>
        private async void Form1_Load(object sender, EventArgs e)
        {
            this.BringToFront();
            this.label1.Text = "Backuping";
            await Task.Run(() => this.CopyDirectory(this.toUpdateAppFolderPath, this.backupFolder, true,ref copiedFs, true));
            this.label1.Text = "Backup Completed";
            this.label2.Text = "Downloading";
            // The download is started only after the backup finishes, so the backup reflects the
            // files before they are overwritten.
            this.StartDownloadWithProgress();

        }


        /// <summary>
        /// Progress is counted in the copiedFs field shared with the caller, and backupCopy selects
        /// which bar shows it.
        /// </summary>
        private void CopyDirectory(string sourceDir, string destinationDir, bool recursive, ref int copiedFiles, bool backupCopy = false)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDir);

            if (!dir.Exists)
                throw new DirectoryNotFoundException("Source directory not found: " + dir.FullName);

            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.       
            Directory.CreateDirectory(destinationDir);

            // Get the files in the directory and copy them to the new location.
            foreach (FileInfo file in dir.GetFiles())
            {
                string temppath = Path.Combine(destinationDir, file.Name);
                // Overwrites existing files, which is how the extracted update replaces the
                // application's files.
                file.CopyTo(temppath, true);

                this.copiedFs++;
                
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (recursive)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destinationDir, subdir.Name);
                    CopyDirectory(subdir.FullName, temppath,true, ref copiedFs,backupCopy);
                    // A subdirectory is counted after its contents have been copied.
                    this.copiedFs++;
                }
            }

            // Example: 3 files plus one subfolder holding 2 files gives totalFiles 6; after the
            // subfolder's files the count is 5 (83%), and after counting the subfolder itself it
            // is 6 (100%). The clamp keeps the value within the bar's default 0–100 range.
            double percent = this.totalFiles > 0 ? Math.Min(100.0, (double)this.copiedFs / this.totalFiles * 100) : 100;

            if (backupCopy)
            {
                this.UpdateProgress(this.backupProgress, percent);
            }
            else
            {
                this.UpdateProgress(this.updateProgressBar, percent);
            }


        }


        private void UpdateProgress(ProgressBar bar, double percent)
        {
            bar.Invoke(new MethodInvoker(delegate {
                // Invoke marshals the update to the UI thread because CopyDirectory runs on worker
                // threads; the cast truncates, so 83.3 becomes 83.
                bar.Value = (int) percent;
            }));


        }

        private void StartDownloadWithProgress()
        {
            if (this.tempFolder == "" || this.tempFolder == null) return;

            using (WebClient client = new WebClient())
            {
                client.DownloadProgressChanged += Client_DownloadProgressChanged;
                client.DownloadFileCompleted += Client_DownloadFileCompleted;

                try
                {
                    this.downloadProgress.Value = 0;
                    this.downloadProgress.Maximum = 100;
                    this.tempZipFile = Path.Combine(this.tempFolder, "update.zip");
                    // WebClient raises its progress and completion events on the UI thread that
                    // started the download, so the handlers touch controls directly.
                    client.DownloadFileAsync(new Uri(this.downloadUrl), tempZipFile);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Update Error :" + ex.Message);
                }
            }
        }
        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.downloadProgress.Value = e.ProgressPercentage;

        }

        /// <summary>
        /// The update continues only when the download was neither cancelled nor failed.
        /// </summary>
        private async void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                this.label2.Text = "Download Canceled";
            }
            else
            {
                if (e.Error != null)
                {
                    MessageBox.Show("Download Error :" + e.Error.Message);
                    this.label2.Text = "Download Error";

                }
                else
                {
                    this.label2.Text = "Download Completed";
                    try
                    {
                        // Extraction runs on the UI thread; the copy and cleanup then move to a
                        // worker, and any exception from it is rethrown at the await and caught
                        // below.
                        this.ExtractZipFile();

                        await Task.Run(() => this.CompleteUpdateProcess());
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Update Error :" + ex.Message);
                    }
                }
            }
        }

        private void ExtractZipFile()
        {
            this.extractFolder = Path.Combine(this.tempFolder, "Extracted");
            if (Directory.Exists(this.extractFolder))
            {
                // Removes a previous extraction so ExtractToDirectory does not hit existing files.
                Directory.Delete(this.extractFolder, true);
            }
            if (!Directory.Exists(this.extractFolder))
            {
                Directory.CreateDirectory(extractFolder);
            }
            // The encoding is used for entry names that are not flagged as UTF-8 in the archive.
            ZipFile.ExtractToDirectory(this.tempZipFile, this.extractFolder, Encoding.UTF8);
        }

        private void CompleteUpdateProcess()
        {
            // Reuses the counter from the backup phase, so it is reset and totalFiles is recounted
            // for the extracted tree.
            this.copiedFs = 0;

            this.totalFiles = Directory.GetFiles(this.extractFolder, "*", System.IO.SearchOption.AllDirectories).Length
                + Directory.GetDirectories(this.extractFolder, "*", System.IO.SearchOption.AllDirectories).Length;

            CopyDirectory(this.extractFolder, this.toUpdateAppFolderPath, true, ref this.copiedFs);
            this.label3.Invoke(new MethodInvoker(delegate {
                this.label3.Text = "Update Completed. Clearing temp files and folders.";
            }));
            // The temp folder, including update.zip and the extracted files, is deleted only after
            // the copy into the application folder has finished.
            this.DeleteFilesAndDirectories(this.tempFolder);
            // The backup must be zipped before its folder is deleted below.
            this.zipOldBackup(this.backupFolder);
            this.DeleteFilesAndDirectories(this.backupFolder);
            this.label3.Invoke(new MethodInvoker(delegate {
                this.label3.Text = "Completed";
            }));
            Thread.Sleep(500);
            // Relaunches the updated application, then closes this form's application on the UI
            // thread.
            Process.Start(this.toUpdateAppExecutablePath);
            this.Invoke(new MethodInvoker(delegate {
                Application.Exit();
            }));
        }

        private void DeleteFilesAndDirectories(string path)
        {
            foreach (string subfolder in Directory.GetDirectories(path))
            {
                this.DeleteFilesAndDirectories(subfolder);
            }

            foreach (string file in Directory.GetFiles(path))
            {
                File.Delete(file);
            }

            // The recursive delete removes the path itself, so the temp and backup folders
            // disappear and the constructor recreates them on the next run.
            Directory.Delete(path,true);
        }

        private void zipOldBackup(string oldBackupFolder)
        {
            // ZipFile.CreateFromDirectory throws if the target file exists, so any earlier archive
            // is removed first.
            if (File.Exists(Path.Combine(this.documentsFolder,oldBackupZipFile)))
            {
                File.Delete(Path.Combine(this.documentsFolder, oldBackupZipFile));
            }

            // includeBaseDirectory is true, so the archive's entries sit under a top-level
            // "backup" folder.
            ZipFile.CreateFromDirectory(oldBackupFolder, Path.Combine(this.documentsFolder, oldBackupZipFile), CompressionLevel.NoCompression, true);
        }

    }
}
