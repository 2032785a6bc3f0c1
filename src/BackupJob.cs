/*
 * Snapshot folder and counts that one backup run returns to its caller.
 */
namespace AutoBackupProWpf
{
    public class BackupJob
    {
        public string DestinationPath { get; set; }
        public long SizeBytes { get; set; }
        public long TotalFiles { get; set; }
        public long LinkedFiles { get; set; }
    }
}
