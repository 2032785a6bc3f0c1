/*
 * Entry point that starts WPF with the main window on an STA thread.
 */
using System;
using System.Windows;

namespace AutoBackupProWpf
{
    internal static class Program
    {
        [STAThread]
        private static void Main() => new Application().Run(new MainWindow());
    }
}
