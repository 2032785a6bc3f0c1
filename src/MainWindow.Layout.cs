/*
 * Builds the window's single scrolling panel in code. It has source folder rows with an add box, a
 * destination box, an encryption check box with a password box, and the run button. The controls
 * push their values into the fields declared here through event handlers, and the backup code
 * reads those fields when it runs. The source rows are redrawn from the sources collection
 * whenever it changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using AtlasPlatform;

namespace AutoBackupProWpf
{
    public partial class MainWindow
    {
        private string destinationRoot;
        private DateTime? lastBackupAt;
        private bool _encryptionEnabled;
        private string _encryptionPassword;

        public MainWindow()
        {
            sources = new ObservableCollection<SourceItem>();
            // A missing or unparsable stored value leaves lastBackupAt null.
            if (DateTime.TryParse(AtlasAI.Recall("lastBackup"), out var last)) lastBackupAt = last;

            Title = "ATLAS Backup™";
            Width = 640; Height = 560;
            var pnl = new StackPanel { Margin = new Thickness(24, 20, 24, 24) };

            // Source folders: one row per item, rebuilt whenever the collection changes
            pnl.Children.Add(Heading(T("Source folders", "โฟลเดอร์ต้นทาง")));
            var rows = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
            // Every add or remove clears and rebuilds all rows. Ticking a row changes only the
            // item, not the collection, so it causes no rebuild.
            sources.CollectionChanged += (_, __) =>
            {
                rows.Children.Clear();
                foreach (var src in sources) rows.Children.Add(SourceRow(src));
            };
            pnl.Children.Add(rows);
            var addBox = Field();
            var addBtn = Btn(T("Add", "เพิ่ม"), (_, __) =>
            {
                // Blank input is ignored and the path is trimmed. It is not checked here; a
                // missing folder only fails when the backup runs.
                if (string.IsNullOrWhiteSpace(addBox.Text)) return;
                sources.Add(new SourceItem { Path = addBox.Text.Trim(), IsEnabled = true });
                addBox.Clear();
            });
            addBtn.Margin = new Thickness(10, 0, 0, 0);
            var addRow = new DockPanel { Margin = new Thickness(0, 0, 0, 16) };
            // The button is docked right and added first, so the text box, as the last child,
            // fills the remaining width.
            DockPanel.SetDock(addBtn, Dock.Right);
            addRow.Children.Add(addBtn); addRow.Children.Add(addBox);
            pnl.Children.Add(addRow);

            // Destination
            pnl.Children.Add(Heading(T("Destination folder", "โฟลเดอร์ปลายทาง")));
            var destBox = Field();
            destBox.Margin = new Thickness(0, 0, 0, 16);
            // The raw text is stored untrimmed on each keystroke, including while it is empty.
            destBox.TextChanged += (_, __) => destinationRoot = destBox.Text;
            pnl.Children.Add(destBox);

            // Encryption
            var encBox = new CheckBox { Content = T("AES-256 encryption", "เข้ารหัส AES-256"), Foreground = B("#e2e8f0"), FontSize = 12, Margin = new Thickness(0, 0, 0, 6) };
            // Click follows user toggles, keeping the flag equal to the box's checked state.
            encBox.Click += (_, __) => _encryptionEnabled = encBox.IsChecked == true;
            pnl.Children.Add(encBox);
            pnl.Children.Add(Heading(T("Password", "รหัสผ่าน")));
            var pwdBox = new PasswordBox { Background = B("#1a2535"), Foreground = B("#e2e8f0"), BorderBrush = B("#263244"), Padding = new Thickness(6, 4, 6, 4), Margin = new Thickness(0, 0, 0, 20) };
            // The password is held as a plain string, and the backup reads it only when encryption
            // is ticked.
            pwdBox.PasswordChanged += (_, __) => _encryptionPassword = pwdBox.Password;
            pnl.Children.Add(pwdBox);

            var runBtn = Btn(T("Run Backup Now  ▶", "สำรองข้อมูลเดี๋ยวนี้  ▶"), RunBackupNowClick);
            runBtn.Height = 40; runBtn.HorizontalAlignment = HorizontalAlignment.Left;
            pnl.Children.Add(runBtn);

            Content = new Border { Background = B("#111827"), Child = new ScrollViewer { Content = pnl, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } };
        }

        private static TextBlock Heading(string text) => new TextBlock { Text = text, Foreground = B("#94a3b8"), FontSize = 12, Margin = new Thickness(0, 0, 0, 6) };

        private static TextBox Field() => new TextBox { Background = B("#1a2535"), Foreground = B("#e2e8f0"), BorderBrush = B("#263244"), CaretBrush = B("#e2e8f0"), Padding = new Thickness(6, 4, 6, 4) };

        // Check box bound to IsEnabled, the coloured folder glyph and the path
        private static UIElement SourceRow(SourceItem src)
        {
            // icon[0] is the glyph text and icon[1] the colour string passed to B.
            var icon = SrcIconInfo(src.Path);
            var check = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
            // IsChecked binds two-way by default, so ticking writes back to src.IsEnabled.
            // SourceItem raises no change events, so a change made in code does not redraw the
            // box.
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(SourceItem.IsEnabled)) { Source = src });
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            row.Children.Add(check);
            row.Children.Add(new TextBlock { Text = icon[0], FontFamily = new FontFamily("Segoe MDL2 Assets"), Foreground = B(icon[1]), FontSize = 14, Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center });
            row.Children.Add(new TextBlock { Text = src.Path, Foreground = B("#e2e8f0"), FontSize = 12, VerticalAlignment = VerticalAlignment.Center });
            return row;
        }
    }
}
