/*
 * Prepares an upgrade package on disk and drives the program's real entry point on the UI thread.
 * NewPackage clears the log and the package folders under the parent of the test output folder,
 * then writes ManualConfig.xml and the given files. RunProgram invokes Main and feeds it Steps
 * from WinForms timers; each Step waits until its form or message box is visible. Messages gathers
 * the texts of message boxes during a run, and Get, Call, Type and Click reach private fields and
 * methods by reflection. Tests run one at a time because they share these folders, the log file
 * and the static Messages list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpgradeTool.Tests
{
    /// <summary>
    /// Lays out an upgrade package around the test output folder (the tool's folder, as
    /// Application.StartupPath) and drives the program's forms from a timer on the UI thread.
    /// </summary>
    internal static class Harness
    {
        /// <summary>
        /// The test output folder stands as the tool's own folder, which holds ManualConfig.xml and
        /// the day's log.
        /// </summary>
        public static readonly string UpgradeDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Trailing separators are trimmed first, because GetParent of a path that ends in a
        /// separator returns that same folder.
        /// </summary>
        public static readonly string InstallDir = Directory.GetParent(UpgradeDir.TrimEnd('/', '\\')).FullName;
        /// <summary>
        /// Named after the current day as yyyyMMdd followed by .Log.
        /// </summary>
        public static string LogPath => Path.Combine(UpgradeDir, DateTime.Now.ToString("yyyyMMdd") + ".Log");
        /// <summary>
        /// Texts of answered message boxes in order, plus a TIMEOUT entry when a run overruns. The
        /// list is cleared at the start of every RunProgram.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();

        /// <summary>Writes ManualConfig.xml (none when null), Web/web.config and the given files (path, text, ...).</summary>
        public static void NewPackage(string manualConfig, params string[] files)
        {
            // File.Delete does nothing for a missing file, so no existence check is needed.
            File.Delete(LogPath);
            File.Delete(Path.Combine(UpgradeDir, "ManualConfig.xml"));
            // Only these four folders are removed; anything else under InstallDir is kept.
            foreach (string dir in new[] { "Web", "Database", "Config", "Tools" })
            {
                if (Directory.Exists(Path.Combine(InstallDir, dir)))
                    Directory.Delete(Path.Combine(InstallDir, dir), true);
            }
            if (manualConfig != null)
                File.WriteAllText(Path.Combine(UpgradeDir, "ManualConfig.xml"), "<Root>" + manualConfig + "</Root>");
            // Every package gets a minimal web.config, even when a test writes no other file.
            WriteFile("Web/web.config", "<configuration><connectionStrings /></configuration>");
            // files holds pairs, a relative path followed by its text, e.g. "Database/Skip.sql",
            // "CREATE TABLE Skipped (Id INT)\r\n".
            for (int i = 0; i < files.Length; i += 2)
                WriteFile(files[i], files[i + 1]);
        }

        public static string WriteFile(string relativePath, string text, Encoding encoding = null)
        {
            string path = Path.Combine(InstallDir, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Without an encoding the file is UTF-8 with no byte order mark. Tests pass
            // Encoding.Unicode for UTF-16 .sqlx files.
            File.WriteAllText(path, text, encoding ?? new UTF8Encoding(false));
            return path;
        }

        /// <summary>
        /// Returns an empty string when nothing has been logged yet. The file is read with
        /// Encoding.Default.
        /// </summary>
        public static string Log() => File.Exists(LogPath) ? File.ReadAllText(LogPath, Encoding.Default) : string.Empty;

        /// <summary>
        /// Runs the program's entry point. A timer takes the next step once it is ready; each step
        /// starts a fresh timer first, so the steps after it run inside the modal loops it opens.
        /// </summary>
        public static void RunProgram(params Step[] steps)
        {
            Messages.Clear();
            int next = 0;
            // Once 60 seconds have passed, the next tick records TIMEOUT and disposes every open
            // form so that the run can end.
            DateTime deadline = DateTime.Now.AddSeconds(60);
            List<Timer> timers = new List<Timer>();
            Action arm = null;
            // Creates and starts a 100 ms timer. Each tick first checks the deadline, then whether
            // the next step is ready.
            arm = () =>
            {
                Timer timer = new Timer { Interval = 100 };
                timers.Add(timer);
                timer.Tick += (s, e) =>
                {
                    if (DateTime.Now > deadline)
                    {
                        timer.Stop();
                        Messages.Add("TIMEOUT at step " + next);
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                            form.Dispose();
                    }
                    else if (next < steps.Length && steps[next].Ready())
                    {
                        // The ready timer stops and a new one is armed before Act runs. Act may
                        // open a modal dialog or message box whose loop keeps Act from returning,
                        // and the new timer still ticks inside that loop to run the following
                        // steps.
                        timer.Stop();
                        arm();
                        // next is increased before Act runs, so ticks during Act already look at
                        // the following step.
                        steps[next++].Act();
                    }
                };
                timer.Start();
            };
            arm();
            try
            {
                // Calls the program's Main through the assembly entry point and returns when its
                // message loop ends.
                typeof(FormStep1).Assembly.EntryPoint.Invoke(null, null);
            }
            finally
            {
                // Every timer created in the run is disposed, stopped ones included.
                timers.ForEach(timer => timer.Dispose());
            }
            Assert.DoesNotContain(Messages, m => m.StartsWith("TIMEOUT"));
            // All steps must have run; any left over means the program ended sooner than the test
            // expected.
            Assert.Equal(steps.Length, next);
        }

        public class Step
        {
            /// <summary>
            /// Polled on each tick. Act runs once, on the first tick where Ready returns true.
            /// </summary>
            public Func<bool> Ready;
            public Action Act;
        }

        /// <summary>When a form of type T is shown, acts on it.</summary>
        public static Step On<T>(Action<T> act) where T : Form
        {
            // Ready once any visible form of type T is open; Act works on the first visible one.
            return new Step
            {
                Ready = () => Application.OpenForms.OfType<T>().Any(f => f.Visible),
                Act = () => act(Application.OpenForms.OfType<T>().First(f => f.Visible))
            };
        }

        /// <summary>When a message box is shown, records its text and presses the button.</summary>
        public static Step Answer(string button)
        {
            // Takes the text from the box's private msgbox_text field, then clicks the button
            // whose caption matches exactly. First throws if no caption matches.
            return new Step
            {
                Ready = () => MessageBoxForm() != null,
                Act = () =>
                {
                    Form box = MessageBoxForm();
                    Messages.Add(Get<string>(box, "msgbox_text"));
                    box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
                }
            };
        }

        private static Form MessageBoxForm()
        {
            // Found by the type name MessageBoxForm and by being visible.
            return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible);
        }

        public static T Get<T>(object target, string field)
        {
            // Reads a non-public instance field by name. For an unknown name GetField gives null,
            // so GetValue throws.
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Invokes a non-public instance method by name with the given arguments and returns
            // its result.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        /// <summary>Types into FormStep1's connection boxes as a person would, leaving each box.</summary>
        public static void Type(Form form, string server, string database, string user, string password)
        {
            string[] values = { server, database, user, password };
            string[] boxes = { "txtDBServer", "txtDatabase", "txtUser", "txtPassword" };
            for (int i = 0; i < boxes.Length; i++)
            {
                TextBox box = Get<TextBox>(form, boxes[i]);
                box.Focus();
                box.Text = values[i];
            }
            // Focus moves to chkSkipDB at the end, so the last box is left as well, just like the
            // others.
            Get<CheckBox>(form, "chkSkipDB").Focus();
        }

        public static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }
    }
}
