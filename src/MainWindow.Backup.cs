/*
 * Runs one backup from the window's current settings. It gathers the enabled source paths, the
 * destination and an optional password, does the file work on a thread-pool thread, then keeps the
 * result as the base of the next run, stores the time and reports it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AtlasPlatform;

namespace AutoBackupProWpf
{
    public partial class MainWindow
    {
        // The previous backup of this run, the base of the next incremental one
        private BackupJob lastJob;

        private async Task ExecuteBackupAsync(bool silent)
        {
            if (string.IsNullOrWhiteSpace(destinationRoot))
                throw new InvalidOperationException(T("The destination folder is not set.", "ยังไม่ได้ตั้งโฟลเดอร์ปลายทาง"));
            // ToList takes a fixed copy here, so the background work is not affected by rows added
            // while it runs.
            var paths = sources.Where(IsSourceEnabled).Select(s => s.Path).ToList();
            var dest = destinationRoot;
            // Encryption needs both the box ticked and a non-empty password; otherwise null is
            // passed and files are copied plain.
            var password = _encryptionEnabled && !string.IsNullOrEmpty(_encryptionPassword) ? _encryptionPassword : null;
            // When JobFolderExists rejects lastJob, null is passed and the engine copies every
            // file without linking.
            var previous = JobFolderExists(lastJob) ? lastJob : null;

            // After the await, the rest runs back on the UI thread, so the fields and the message
            // box are touched there.
            var job = await Task.Run(() => BackupEngine.Run(paths, dest, password, previous));

            // Only reached when Run returns; if it throws, lastJob and lastBackupAt keep their
            // earlier values.
            lastJob = job;
            lastBackupAt = DateTime.Now;
            // The "o" round-trip format is what the constructor reads back with DateTime.TryParse.
            AtlasAI.Remember("lastBackup", lastBackupAt.Value.ToString("o"));
            ReportHealthToGuardian();
            if (!silent)
                MessageBox.Show(T($"Backup complete: {JobTotalFiles(job):N0} files, {JobSizeBytes(job):N0} bytes.\n{JobLinkedFiles(job):N0} files linked to the previous backup, {JobBytesSaved(job):N0} bytes saved.",
                                  $"สำรองข้อมูลเสร็จแล้ว: {JobTotalFiles(job):N0} ไฟล์, {JobSizeBytes(job):N0} ไบต์\nลิงก์กับการสำรองครั้งก่อน {JobLinkedFiles(job):N0} ไฟล์, ประหยัด {JobBytesSaved(job):N0} ไบต์"),
                    "ATLAS Backup™", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
