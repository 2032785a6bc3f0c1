/*
 * One source folder: its path and the flag its row's check box sets.
 */
namespace AutoBackupProWpf
{
    public class SourceItem
    {
        public string Path { get; set; }
        public bool IsEnabled { get; set; }
    }
}
