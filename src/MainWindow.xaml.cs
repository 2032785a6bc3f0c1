/*
 * Part of the main window: it builds a theme-coloured ComboBox entirely in code, picks a folder
 * icon colour for a source path, offers small per-job helpers, reports health figures, and drives
 * the confirm-backup dialog. The dialog reads the shared sources collection, destinationRoot,
 * lastBackupAt and the encryption fields, then hands off to ExecuteBackupAsync only after the user
 * confirms. ReportHealthToGuardian also reads sources, but it counts every entry, while the dialog
 * lists only the enabled ones. Brushes are chosen from _isDark at the moment each element is
 * built, so existing controls keep their colours until they are rebuilt.
 */
using System;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Shapes;
using AtlasPlatform;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace AutoBackupProWpf
{
    public partial class MainWindow : AtlasApp
    {
        /// <summary>
        /// Shared source list: the dialog filters it with IsSourceEnabled, and the health report
        /// sends its full count.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<SourceItem> sources;

        // Dark themed combobox
        private static ComboBox ThemedCombo(int width, int height)
        {
            // The static method takes _isDark at call time, so a combo built under one theme keeps
            // those fixed brushes after the theme changes.
            var darkBg = _isDark ? BD("#1a2535") : BD("#f8fafc");
            var darkBorder = _isDark ? BD("#263244") : BD("#e5e7eb");
            var darkFg = Wx(); // white/black primary text
            var accentBg = BD("#0e7490");

            // The template is assembled from factories and only takes effect once VisualTree is
            // assigned further down, after every child has been appended.
            var tpl = new ControlTemplate(typeof(ComboBox));
            // Outer grid — layout only
            var gridF = new FrameworkElementFactory(typeof(Grid));

            // Column definitions: [Border=1*, Toggle=Auto]
            var col0 = new FrameworkElementFactory(typeof(ColumnDefinition));
            // Column 0 takes all remaining width and column 1 sizes to the toggle, which is fixed
            // at 24, so the selected-item text gets everything except the arrow strip.
            col0.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));
            var col1 = new FrameworkElementFactory(typeof(ColumnDefinition));
            col1.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
            gridF.AppendChild(col0);
            gridF.AppendChild(col1);

            // Background border (col 0)
            var bdF = new FrameworkElementFactory(typeof(Border));
            bdF.Name = "Bd";
            bdF.SetValue(Border.BackgroundProperty, darkBg);
            bdF.SetValue(Border.BorderBrushProperty, darkBorder);
            bdF.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            bdF.SetValue(Border.CornerRadiusProperty, new CornerRadius(4));
            // The border spans both columns so its background and rounded outline sit behind the
            // toggle too; it is appended first, so it draws beneath the presenter and the toggle.
            bdF.SetValue(Grid.ColumnSpanProperty, 2);
            gridF.AppendChild(bdF);

            // Content presenter — explicit Foreground so it's always visible on dark bg
            var cpF = new FrameworkElementFactory(typeof(ContentPresenter));
            cpF.Name = "ContentSite";
            cpF.SetValue(ContentPresenter.MarginProperty, new Thickness(8, 0, 4, 0));
            cpF.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            // The presenter takes no hit tests, so clicks over the text reach the elements beneath
            // it rather than the presenter.
            cpF.SetValue(ContentPresenter.IsHitTestVisibleProperty, false);
            cpF.SetValue(System.Windows.Documents.TextElement.ForegroundProperty, darkFg);
            // SelectionBoxItem and SelectionBoxItemTemplate come from the templated ComboBox, so
            // this shows the current selection as the ComboBox itself exposes it.
            cpF.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("SelectionBoxItem") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            cpF.SetBinding(ContentPresenter.ContentTemplateProperty, new System.Windows.Data.Binding("SelectionBoxItemTemplate") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
            gridF.AppendChild(cpF);

            // ToggleButton
            var toggleF = new FrameworkElementFactory(typeof(ToggleButton));
            toggleF.Name = "ToggleButton";
            toggleF.SetValue(Grid.ColumnProperty, 1);
            toggleF.SetValue(FrameworkElement.FocusableProperty, false);
            toggleF.SetValue(Control.BackgroundProperty, new SolidColorBrush(Colors.Transparent));
            toggleF.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            toggleF.SetValue(FrameworkElement.WidthProperty, 24.0);
            // The TwoWay binding lets clicking the toggle open or close the dropdown and keeps the
            // toggle's checked state in step when IsDropDownOpen changes elsewhere.
            toggleF.SetBinding(ToggleButton.IsCheckedProperty,
                new System.Windows.Data.Binding("IsDropDownOpen")
                { Mode = System.Windows.Data.BindingMode.TwoWay, RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });

            // Arrow path
            var arrowF = new FrameworkElementFactory(typeof(System.Windows.Shapes.Path));
            // Three points (0,0), (4,4), (8,0) make a closed downward triangle 8 units wide and 4
            // tall.
            arrowF.SetValue(System.Windows.Shapes.Path.DataProperty,
                System.Windows.Media.Geometry.Parse("M 0 0 L 4 4 L 8 0 Z"));
            arrowF.SetValue(System.Windows.Shapes.Path.FillProperty,
                _isDark ? BD("#64748b") : BD("#6b7280"));
            arrowF.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            arrowF.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            arrowF.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 4, 0));
            toggleF.AppendChild(arrowF);
            gridF.AppendChild(toggleF);

            // Popup
            var popupF = new FrameworkElementFactory(typeof(Popup));
            // WPF's ComboBox looks up its dropdown by the template part name PART_Popup, so this
            // name must stay as it is.
            popupF.Name = "PART_Popup";
            popupF.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            // Transparency lets the rounded bottom corners and the drop shadow of the inner border
            // show instead of being clipped to a solid rectangle.
            popupF.SetValue(Popup.AllowsTransparencyProperty, true);
            popupF.SetValue(FrameworkElement.FocusableProperty, false);
            popupF.SetBinding(Popup.IsOpenProperty,
                new System.Windows.Data.Binding("IsDropDownOpen")
                { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });

            // Popup content border
            var popBorderF = new FrameworkElementFactory(typeof(Border));
            popBorderF.SetValue(Border.BackgroundProperty, darkBg);
            popBorderF.SetValue(Border.BorderBrushProperty, darkBorder);
            popBorderF.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            // Only the bottom corners are rounded because the popup is placed directly below the
            // control.
            popBorderF.SetValue(Border.CornerRadiusProperty, new CornerRadius(0, 0, 6, 6));
            // Direction 270 with depth 2 casts the shadow downward under the dropdown.
            popBorderF.SetValue(FrameworkElement.EffectProperty,
                new System.Windows.Media.Effects.DropShadowEffect
                {
                    BlurRadius = 12, ShadowDepth = 2,
                    Opacity = 0.25, Color = Colors.Black, Direction = 270
                });

            // ScrollViewer wrapping ItemsPresenter — gives reliable scroll + clip
            var svF = new FrameworkElementFactory(typeof(ScrollViewer));
            svF.SetValue(Control.BackgroundProperty, darkBg);
            // Lists taller than 220 stop growing and scroll; Auto shows the scrollbar only when
            // that height is exceeded.
            svF.SetValue(FrameworkElement.MaxHeightProperty, 220.0);
            svF.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);

            // The ItemsPresenter is where the ComboBox generates its item containers, which then
            // take ciStyle.
            var ipF = new FrameworkElementFactory(typeof(ItemsPresenter));
            svF.AppendChild(ipF);
            popBorderF.AppendChild(svF);
            popupF.AppendChild(popBorderF);
            gridF.AppendChild(popupF);

            tpl.VisualTree = gridF;

            // ComboBoxItem style
            var ciStyle = new Style(typeof(ComboBoxItem));
            ciStyle.Setters.Add(new Setter(Control.BackgroundProperty, darkBg));
            ciStyle.Setters.Add(new Setter(Control.ForegroundProperty, darkFg));
            ciStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10, 5, 10, 5)));
            // Highlighted items, under the mouse or keyboard focus, get the same accent colours as
            // selected ones, so both states look alike.
            var hlTrigger = new Trigger { Property = ComboBoxItem.IsHighlightedProperty, Value = true };
            hlTrigger.Setters.Add(new Setter(Control.BackgroundProperty, accentBg));
            hlTrigger.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Colors.White)));
            ciStyle.Triggers.Add(hlTrigger);
            // ComboBoxItem derives from ListBoxItem, so this is the same IsSelected property the
            // item exposes.
            var selTrigger = new Trigger { Property = ListBoxItem.IsSelectedProperty, Value = true };
            selTrigger.Setters.Add(new Setter(Control.BackgroundProperty, accentBg));
            selTrigger.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Colors.White)));
            ciStyle.Triggers.Add(selTrigger);

            // The control's own border thickness is 0 because the template's Bd border draws the
            // visible outline.
            var combo = new ComboBox
            {
                Height = height,
                Foreground = darkFg,
                Background = darkBg,
                BorderBrush = darkBorder,
                BorderThickness = new Thickness(0),
                Template = tpl,
                ItemContainerStyle = ciStyle,
            };
            // A width of 0 or less leaves Width unset so layout sizes the combo, e.g.
            // ThemedCombo(0, 30) stretches or fits to content, while ThemedCombo(200, 30) is fixed
            // at 200.
            if (width > 0) combo.Width = width;
            return combo;
        }

        // Colorful source folder icon — ALL types use folder art
        private static string[] SrcIconInfo(string path)
        {
            // Returns a two-element array of glyph then colour string; every branch uses the same
            // glyph, only the colour differs, and the first matching check wins.
            if (string.IsNullOrEmpty(path)) return new[] { "\uE8B7", "#fbbf24" };
            if (path.StartsWith(@"\\")) return new[] { "\uE8B7", "#a78bfa" }; // UNC = purple
            // Only bare drive roots count, such as "C:" or "D:\" with length 2 or 3; "C:\Data" is
            // longer and falls through to the keyword checks.
            bool isDrive = path.Length <= 3 && path.Length >= 2 && path[1] == ':';
            if (isDrive) { bool isC = char.ToUpper(path[0]) == 'C'; return new[] { "\uE8B7", isC ? "#38bdf8" : "#22c55e" }; }
            // Keywords match anywhere in the lowered path and are tried in order, so
            // "D:\Music\Photos" takes the music colour, and "Photography" still matches "photo";
            // the Thai words are alternatives for each category.
            string lp = path.ToLower();
            if (lp.Contains("music") || lp.Contains("เพลง"))   return new[] { "\uE8B7", "#c084fc" };
            if (lp.Contains("picture") || lp.Contains("photo") || lp.Contains("ภาพ")) return new[] { "\uE8B7", "#f472b6" };
            if (lp.Contains("video") || lp.Contains("วิดีโอ"))  return new[] { "\uE8B7", "#fb923c" };
            if (lp.Contains("document") || lp.Contains("เอกสาร")) return new[] { "\uE8B7", "#60a5fa" };
            if (lp.Contains("desktop") || lp.Contains("เดสก์"))  return new[] { "\uE8B7", "#fbbf24" };
            return new[] { "\uE8B7", "#fbbf24" }; // all others = yellow/amber folder
        }
        private static bool IsSourceEnabled(SourceItem source) => source.IsEnabled;
        /// <summary>
        /// False for a null job as well as for a destination folder that is not on disk.
        /// </summary>
        private static bool JobFolderExists(BackupJob job) => job != null && Directory.Exists(job.DestinationPath);
        private void ReportHealthToGuardian()
        {
            // Any failure while reading or sending is swallowed, so health reporting never
            // interrupts its caller.
            try
            {
                SendHealthToGuardian("lastBackup",
                    AtlasAI.Recall("lastBackup"), "sourceFolders", sources.Count.ToString());
            }
            catch { }
        }
        private static long JobSizeBytes(BackupJob job) => job.SizeBytes;
        private static long JobTotalFiles(BackupJob job) => job.TotalFiles;
        private static long JobLinkedFiles(BackupJob job) => job.LinkedFiles;
        /// <summary>
        /// Estimates saved bytes as the linked share of the job size, e.g. 1000 bytes with 3 of 10
        /// files linked gives 1000*3/10 = 300. Multiplying before dividing keeps integer precision,
        /// and Math.Max(1, …) prevents division by zero when TotalFiles is 0.
        /// </summary>
        private static long JobBytesSaved(BackupJob job) => job.LinkedFiles > 0 ? job.SizeBytes * job.LinkedFiles / Math.Max(1, job.TotalFiles) : 0L;

        // Confirm backup dialog — shows destination, sources, last backup, encryption status
        private async void RunBackupNowClick(object sender, RoutedEventArgs e)
        {
            // Only the OK button's handler sets this, so Cancel or closing the window leaves it
            // false and no backup runs.
            var confirmed = false;
            var dlg = ToolWin(T("Confirm Backup", "ยืนยันการสำรองข้อมูล"), 500, 380);
            var pnl = new StackPanel { Margin = new Thickness(24, 20, 24, 24) };

            // Destination status
            var destGrid = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            destGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            destGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var destLbl = new TextBlock { Text = T("Backup to:","สำรองไปที่:"), Foreground = B("#94a3b8"), FontSize = 12, Margin = new Thickness(0,0,10,0), VerticalAlignment = VerticalAlignment.Center };
            destGrid.Children.Add(destLbl);
            // A blank or whitespace destination shows a warning in amber in place of the path.
            var destPath = string.IsNullOrWhiteSpace(destinationRoot) ? T("⚠ Not set — please configure destination first", "⚠ ยังไม่ได้ตั้ง — กรุณาตั้งค่าปลายทางก่อน") : destinationRoot;
            var destVal = new TextBlock { Text = destPath, Foreground = string.IsNullOrWhiteSpace(destinationRoot) ? B("#f59e0b") : B("#38bdf8"), FontSize = 12, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(destVal, 1);
            destGrid.Children.Add(destVal);
            pnl.Children.Add(destGrid);

            // Source summary
            var enabledSources = sources.Where(IsSourceEnabled).ToList();
            var srcHeader = new TextBlock { Text = $"{T("Sources:","โฟลเดอร์สำรอง:")} {enabledSources.Count} {T("folders","โฟลเดอร์")}", Foreground = B("#94a3b8"), FontSize = 12, Margin = new Thickness(0,0,0,6) };
            pnl.Children.Add(srcHeader);
            foreach (var src in enabledSources.Take(4))
                pnl.Children.Add(new TextBlock { Text = "  · " + src.Path, Foreground = B("#64748b"), FontSize = 11, TextTrimming = TextTrimming.CharacterEllipsis });
            if (enabledSources.Count > 4)
                pnl.Children.Add(new TextBlock { Text = $"  ... {enabledSources.Count - 4} {T("more","อื่นๆ")}", Foreground = B("#475569"), FontSize = 11 });

            // Separator
            pnl.Children.Add(new Border { Height = 1, Background = B("#1e3a5f"), Margin = new Thickness(0,16,0,16) });

            // Last backup
            var lastStr = lastBackupAt.HasValue ? lastBackupAt.Value.ToString("MMM dd yyyy HH:mm") : T("Never","ยังไม่เคยสำรอง");
            var lastLbl = new TextBlock { Text = T("Last backup:","สำรองล่าสุด:") + " " + lastStr, Foreground = B("#64748b"), FontSize = 11, Margin = new Thickness(0,0,0,8) };
            pnl.Children.Add(lastLbl);

            // Encryption status
            bool encReady = _encryptionEnabled && !string.IsNullOrEmpty(_encryptionPassword);
            if (_encryptionEnabled)
            {
                var encBorder = new Border { CornerRadius = new CornerRadius(6), Padding = new Thickness(10, 7, 10, 7), Margin = new Thickness(0,0,0,10),
                    Background = encReady ? BD("#0c2a1a") : BD("#2a1400"),
                    BorderBrush = encReady ? BD("#22c55e") : BD("#f59e0b"), BorderThickness = new Thickness(1) };
                var encTxt = new TextBlock { FontSize = 12, FontWeight = FontWeights.SemiBold };
                if (encReady) { encTxt.Text = T("🔒  AES-256 Encryption: ON — files will be encrypted", "🔒  AES-256 Encryption: เปิด — ไฟล์จะถูกเข้ารหัส"); encTxt.Foreground = BD("#4ade80"); }
                else { encTxt.Text = T("⚠  Encryption ON but no password set — backup will NOT be encrypted","⚠  Encryption เปิดอยู่ แต่ยังไม่มีรหัสผ่าน — ไฟล์จะไม่ถูกเข้ารหัส"); encTxt.Foreground = BD("#fbbf24"); }
                encBorder.Child = encTxt;
                pnl.Children.Add(encBorder);
            }

            // Buttons
            var bp = new StackPanel { Orientation = Orientation.Horizontal };
            var okBtn = Btn(T("Start Backup Now  ▶","สำรองเดี๋ยวนี้  ▶"), (_, __) => { confirmed = true; dlg.Close(); });
            okBtn.MinWidth = 180; okBtn.Height = 40;
            var cancelBtn = new Button { Content = T("Cancel","ยกเลิก"), Height = 40, MinWidth = 100, Margin = new Thickness(10,0,0,0), Background = B("#071527"), Foreground = B("#94a3b8"), BorderBrush = B("#1e3a5f"), BorderThickness = new Thickness(1), Template = BtnTemplate() };
            cancelBtn.Click += (_,__) => dlg.Close();
            bp.Children.Add(okBtn); bp.Children.Add(cancelBtn);
            pnl.Children.Add(bp);

            // The ScrollViewer lets the panel scroll if its content grows beyond the dialog's
            // fixed 380 height.
            dlg.Content = new Border { Background = B("#111827"), Child = new ScrollViewer { Content = pnl, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } };
            // ShowDialog blocks until the window closes, so confirmed already holds its final
            // value on the next line.
            dlg.ShowDialog();
            if (!confirmed) return;

            try
            {
                // Catching here matters because this is an async void handler: an exception
                // escaping it would be rethrown on the UI dispatcher instead of being shown to the
                // user.
                await ExecuteBackupAsync(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Backup error: " + ex.Message + "\n\n" + ex.GetType().Name, "ATLAS Backup™", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Static brand bitmap cache
        private static System.Windows.Media.Imaging.BitmapSource _brandBmp = null;
    }
}
