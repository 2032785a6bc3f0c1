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
            var paths = sources.Where(ge).Select(s => s.Path).ToList();
            var dest = destinationRoot;
            var password = _encryptionEnabled && !string.IsNullOrEmpty(_encryptionPassword) ? _encryptionPassword : null;
            var previous = gf(lastJob) ? lastJob : null;

            var job = await Task.Run(() => BackupEngine.Run(paths, dest, password, previous));

            lastJob = job;
            lastBackupAt = DateTime.Now;
            AtlasAI.Remember("lastBackup", lastBackupAt.Value.ToString("o"));
            gg();
            if (!silent)
                MessageBox.Show(T($"Backup complete: {hc(job):N0} files, {hb(job):N0} bytes.\n{hd(job):N0} files linked to the previous backup, {he(job):N0} bytes saved.",
                                  $"สำรองข้อมูลเสร็จแล้ว: {hc(job):N0} ไฟล์, {hb(job):N0} ไบต์\nลิงก์กับการสำรองครั้งก่อน {hd(job):N0} ไฟล์, ประหยัด {he(job):N0} ไบต์"),
                    "ATLAS Backup™", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
