/*
 * Starts the application in one of three modes chosen by command-line flags: a diagnostic run, a
 * UI self-check, or the normal interactive window. The self-check points an environment variable
 * at a fresh temporary directory and loads the configuration. It then builds the main window
 * without showing it and runs named checks against its controls. It can also render screenshots,
 * prints a report to the console and returns the process exit code. Normal startup installs a
 * dispatcher exception handler, loads the configuration, sets the language from it and shows the
 * window.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Threading;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ImageDiagnostics;
using StringTables;
using ImageTrim.Core;
using ImageTrim.Localization;
using ImageTrim.UI;

namespace ImageTrim
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Flags are matched by exact, case-sensitive comparison anywhere in the argument list.
            // The diagnostic flag is tested first, so it wins when both flags are given.
            if (e.Args != null && Array.IndexOf(e.Args, StringPool.Text0()) >= 0)
            {
                // Explicit shutdown mode keeps window opening or closing from ending the app, so
                // the application exits only through Shutdown with the computed exit code.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                int exitCode = ImageProbe.RunDiagnostics(e.Args);
                Shutdown(exitCode);
                return;
            }
            if (e.Args != null && Array.IndexOf(e.Args, StringPool.Text1()) >= 0)
            {
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Shutdown(RunUiCheck(e.Args));
                return;
            }
            // The handler is attached only in interactive mode; the check modes handle or report
            // their own failures.
            DispatcherUnhandledException += OnUnhandledException;
            // The configuration must be loaded first because it supplies both the language and the
            // window's settings.
            AppConfig config = ConfigStorage.Load();
            Lang.Initialize(config.Language);
            MainWindow window = new MainWindow(config);
            MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// Each check appends one report line and counts its failures; the result is 0 when nothing
        /// failed and 1 otherwise.
        /// </summary>
        private static int RunUiCheck(string[] args)
        {
            var lines = new List<string>();
            int failureCount = 0;
            // The prefix depends on pass or fail, and the separator and detail are added only when
            // detail is non-empty. The counter is captured by the closure, so failures recorded
            // here reach the final exit code.
            var addResult = new Action<string, bool, string>((name, passed, detail) => { lines.Add((passed ? StringPool.Text238() : StringPool.Text237()) + name + (string.IsNullOrEmpty(detail) ? string.Empty : StringPool.Text239() + detail)); if (!passed) failureCount++; });
            // The first 8 characters of a new GUID give each run its own directory name.
            string tempDir = Path.Combine(Path.GetTempPath(), StringPool.Text2() + Guid.NewGuid().ToString(StringPool.Text3()).Substring(0, 8));
            Environment.SetEnvironmentVariable(StringPool.Text4(), tempDir);
            try
            {
                AppConfig config = ConfigStorage.Load();
                string langArg = ArgValue(args, StringPool.Text5());
                // A language given on the command line overrides the configured one.
                Lang.Initialize(string.IsNullOrEmpty(langArg) ? config.Language : langArg);
                MainWindow window = new MainWindow(config);
                addResult(StringPool.Text6(), window != null, string.Empty);
                if (!string.IsNullOrEmpty(langArg)) addResult(StringPool.Text7() + Lang.Current, string.Equals(Lang.Current, Lang.Normalize(langArg), StringComparison.OrdinalIgnoreCase), Lang.Current);
                // The expected item counts are fixed: 7 recipes here, 6 crop entries and 5 corner
                // entries below.
                addResult(StringPool.Text8(), window.RecipeList.Items.Count == 7, window.RecipeList.Items.Count.ToString());
                int recipeLeak = 0;
                foreach (object item in window.RecipeList.Items)
                {
                    MainWindow.RecipeItem recipe = item as MainWindow.RecipeItem;
                    // Items that are not RecipeItem are skipped; a recipe counts once if either
                    // its Name or its Sub starts with the prefix.
                    if (recipe != null && (recipe.Name.StartsWith(StringPool.Text9(), StringComparison.Ordinal) || recipe.Sub.StartsWith(StringPool.Text9(), StringComparison.Ordinal))) recipeLeak++;
                }
                addResult(StringPool.Text10(), recipeLeak == 0, recipeLeak == 0 ? string.Empty : recipeLeak.ToString() + StringPool.Text11());
                addResult(StringPool.Text12(), window.CropCombo.Items.Count == 6, window.CropCombo.Items.Count.ToString());
                addResult(StringPool.Text13(), window.CornerCombo.Items.Count == 5, window.CornerCombo.Items.Count.ToString());
                // 300L * 1024 = 307200 bytes.
                addResult(StringPool.Text14(), HasTarget(window, 300L * 1024), string.Empty);
                addResult(StringPool.Text15(), HasEdge(window, 512) && HasEdge(window, 800) && HasEdge(window, 1024), string.Empty);
                addResult(StringPool.Text16(), window.RecipeList.SelectedItem != null, string.Empty);
                // Clearing the selection first makes the later assignment of index 0 a real
                // change, since setting the same index again raises no selection change.
                window.RecipeList.SelectedIndex = -1;
                // Recipe index i must match AllPresets[i]. After each selection the combos are
                // read back and compared with the preset's options. For example, MaxWidth 1024 and
                // MaxHeight 768 expect an edge of 1024, and the crop compares within 0.001.
                for (int i = 0; i < ImagePresets.AllPresets.Length; i++)
                {
                    ExportOptions options = ImagePresets.CreatePresetOptions(ImagePresets.AllPresets[i]);
                    window.RecipeList.SelectedIndex = i;
                    int edge = Convert.ToInt32(ComboField(window.EdgeCombo, StringPool.Text17()));
                    long target = Convert.ToInt64(ComboField(window.TargetCombo, StringPool.Text18()));
                    double crop = Convert.ToDouble(ComboField(window.CropCombo, StringPool.Text19()));
                    int corner = Convert.ToInt32(ComboField(window.CornerCombo, StringPool.Text20()));
                    bool ok = edge == Math.Max(options.MaxWidth, options.MaxHeight) && target == options.TargetBytes && Math.Abs(crop - options.CropAspect) < .001 && corner == options.CornerPercent;
                    // The target is shown in KiB by integer division, so 307200 bytes shows as
                    // 300.
                    addResult(StringPool.Text21() + (i + 1) + StringPool.Text22(), ok, StringPool.Text23() + edge + StringPool.Text24() + (target / 1024) + StringPool.Text25() + crop.ToString(StringPool.Text26()) + StringPool.Text27() + corner);
                }
                // The window is never shown, so layout is forced at 960x580; only then are text
                // and scroll extents computed.
                FrameworkElement root = (FrameworkElement)window.Content;
                root.Measure(new Size(960, 580));
                root.Arrange(new Rect(0, 0, 960, 580));
                root.UpdateLayout();
                addResult(StringPool.Text28(), window.VersionText.Text.StartsWith(StringPool.Text29(), StringComparison.Ordinal), window.VersionText.Text);
                addResult(StringPool.Text30(), !string.IsNullOrEmpty(window.LicenseText.Text), window.LicenseText.Text);

                double before = window.ParamScroll.VerticalOffset;
                bool scrollable = window.ParamScroll.ScrollableHeight > 0;
                // One wheel notch down (delta -120) is raised as a preview event on the recipe
                // list. The check passes only if the parameter scroller's offset grows, and the
                // router's trace goes into the detail.
                window.RecipeList.RaiseEvent(new MouseWheelEventArgs(Mouse.PrimaryDevice, Environment.TickCount, -120) { RoutedEvent = Mouse.PreviewMouseWheelEvent });
                root.UpdateLayout();
                double afterDown = window.ParamScroll.VerticalOffset;
                addResult(StringPool.Text31(), scrollable, StringPool.Text32() + window.ParamScroll.ScrollableHeight.ToString(StringPool.Text33()));
                addResult(StringPool.Text34(), afterDown > before, before.ToString(StringPool.Text33()) + StringPool.Text35() + afterDown.ToString(StringPool.Text33()) + StringPool.Text36() + WheelRouter.LastTrace + StringPool.Text37());

                int pathIndex = args == null ? -1 : Array.IndexOf(args, StringPool.Text38());
                // The argument after the flag is the output folder. It is created if missing and
                // receives three shots at 1366x768.
                if (pathIndex >= 0 && pathIndex + 1 < args.Length)
                {
                    string dir = Path.GetFullPath(args[pathIndex + 1]);
                    Directory.CreateDirectory(dir);
                    for (int shot = 1; shot <= 3; shot++)
                    {
                        window.PrepareDemoShot(shot);
                        RenderShot(window, Path.Combine(dir, StringPool.Text39() + shot + StringPool.Text40()), 1366, 768);
                    }

                    lines.Add(StringPool.Text41() + dir);
                }

                window.Close();
            }
            catch (Exception failure)
            {
                // Any exception ends the remaining checks and counts as a single failure, with
                // both the message and the full trace reported.
                lines.Add(StringPool.Text42() + failure.Message);
                lines.Add(failure.ToString());
                failureCount++;
            }
            lines.Add(string.Empty);
            lines.Add(failureCount == 0 ? StringPool.Text44() : failureCount + StringPool.Text43());
            Console.WriteLine();
            Console.WriteLine(StringPool.Text45());
            Console.WriteLine(StringPool.Text46());
            Console.WriteLine(String.Join(Environment.NewLine, lines));
            // Cleanup errors are ignored, so a locked temp file cannot change the exit code.
            try { Directory.Delete(tempDir, true); } catch { }
            return failureCount == 0 ? 0 : 1;
        }

        /// <summary>
        /// Returns the argument following the flag, or null when the flag is absent or is the last
        /// argument.
        /// </summary>
        private static string ArgValue(string[] args, string name)
        {
            int index = args == null ? -1 : Array.IndexOf(args, name);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
        /// <summary>
        /// Reads a public field by name from the selected item through reflection. With no
        /// selection or no such field it returns a boxed int 0, which the callers' Convert calls
        /// turn into 0 of the needed type.
        /// </summary>
        private static object ComboField(System.Windows.Controls.ComboBox combo, string field)
        {
            object item = combo.SelectedItem;
            if (item == null) return 0;
            System.Reflection.FieldInfo f = item.GetType().GetField(field);
            return f == null ? 0 : f.GetValue(item);
        }
        private static bool HasTarget(MainWindow window, long bytes)
        {
            foreach (object item in window.TargetCombo.Items)
            {
                System.Reflection.FieldInfo field = item.GetType().GetField(StringPool.Text18());
                // The value is unboxed as long, so the field must be declared long; HasEdge
                // likewise requires an int field.
                if (field != null && (long)field.GetValue(item) == bytes) return true;
            }
            return false;
        }
        private static bool HasEdge(MainWindow window, int edge)
        {
            foreach (object item in window.EdgeCombo.Items)
            {
                System.Reflection.FieldInfo field = item.GetType().GetField(StringPool.Text17());
                if (field != null && (int)field.GetValue(item) == edge) return true;
            }
            return false;
        }

        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ErrorLog.Write(StringPool.Text47(), e.Exception);
            MessageBox.Show(e.Exception.Message, Lang.Get(StringPool.Text48()), MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the application running after the error is
            // logged and shown.
            e.Handled = true;
        }

        /// <summary>
        /// Lays out the content at the requested size and paints the window background, then the
        /// content, through a VisualBrush. At 96 DPI one unit is one pixel, so the PNG is exactly
        /// width by height. File.Create overwrites an existing file.
        /// </summary>
        private static void RenderShot(Window window, string path, int width, int height)
        {
            FrameworkElement content = (FrameworkElement)window.Content;
            content.Measure(new Size(width, height));
            content.Arrange(new Rect(0, 0, width, height));
            content.UpdateLayout();

            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext drawing = visual.RenderOpen())
            {
                if (window.Background != null) drawing.DrawRectangle(window.Background, null, new Rect(0, 0, width, height));
                drawing.DrawRectangle(new VisualBrush(content), null, new Rect(0, 0, width, height));
            }
            bitmap.Render(visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(path))
            {
                encoder.Save(stream);
            }
        }
    }
}
