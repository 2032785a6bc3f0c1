// Stand-in for the AtlasPlatform library's AtlasApp base window: only the members that the app
// calls, with plain WPF behind them. The Guardian monitor is a separate program; its health
// report is appended to a file here instead.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AtlasPlatform
{
    public class AtlasApp : Window
    {
        protected static bool _isDark = true;

        protected static SolidColorBrush BD(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

        protected static SolidColorBrush B(string hex) => BD(hex);

        // Primary text brush: white in the dark theme, black in the light one.
        protected static SolidColorBrush Wx() => BD(_isDark ? "#ffffff" : "#000000");

        protected static string T(string english, string thai) =>
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "th" ? thai : english;

        protected Window ToolWin(string title, double width, double height) => new Window
        {
            Title = title, Width = width, Height = height, Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false,
        };

        protected static Button Btn(string text, RoutedEventHandler click)
        {
            var btn = new Button { Content = text, Padding = new Thickness(14, 6, 14, 6), Background = BD("#0e7490"), Foreground = BD("#ffffff"), BorderBrush = BD("#0e7490"), BorderThickness = new Thickness(1), Template = BtnTemplate() };
            btn.Click += click;
            return btn;
        }

        // Rounded border showing the button's Background, BorderBrush and BorderThickness, content centred.
        protected static ControlTemplate BtnTemplate()
        {
            var bdF = new FrameworkElementFactory(typeof(Border));
            bdF.SetValue(Border.CornerRadiusProperty, new CornerRadius(6));
            bdF.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            bdF.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            bdF.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            bdF.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
            var cpF = new FrameworkElementFactory(typeof(ContentPresenter));
            cpF.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            cpF.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            bdF.AppendChild(cpF);
            return new ControlTemplate(typeof(Button)) { VisualTree = bdF };
        }

        // Appends one timestamped line of the key=value pairs to the health file.
        protected static void SendHealthToGuardian(params string[] keyValues)
        {
            var pairs = Enumerable.Range(0, keyValues.Length / 2).Select(i => keyValues[2 * i] + "=" + keyValues[2 * i + 1]);
            File.AppendAllText(DataFile("guardian-health.log"), DateTime.Now.ToString("o") + " " + string.Join(" ", pairs) + Environment.NewLine);
        }

        internal static string DataFile(string name)
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AtlasPlatform");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }
    }
}
