using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The dongle's stand-in and the settings are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlleNor.Tests
{
    // Plugs in a stand-in dongle, shows a MainWindow on a UI thread of its own, calls its handlers
    // and answers its message boxes.
    static class Ui
    {
        public static string PlugDongle(string serial, string memory)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "serial"), serial);
            File.WriteAllText(Path.Combine(dir, "memory"), memory);
            Environment.SetEnvironmentVariable("DONGLE_DIR", dir);
            return dir;
        }

        public static void Run(Action<MainWindow> steps)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                using (var window = new MainWindow())
                {
                    try
                    {
                        window.Show();
                        steps(window);
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                throw new Exception("in the window", failure);
            }
        }

        public static void Call(MainWindow window, string handler, object sender, EventArgs e)
        {
            try
            {
                typeof(MainWindow).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new[] { sender, e });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static void Click(MainWindow window, string handler)
        {
            Call(window, handler, null, EventArgs.Empty);
        }

        public static T Get<T>(MainWindow window, string field)
        {
            return (T)typeof(MainWindow).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
        }

        public static string[] Rows(MainWindow window)
        {
            return Get<DataGridView>(window, "LicenseTable").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[1].Value).ToArray();
        }

        // Runs act; the first modal form that it shows, a message box or a file dialog, is handed to answer.
        public static void Answer(Action<Form> answer, Action act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog != null)
                {
                    timer.Stop();
                    answer(dialog);
                }
            };
            timer.Start();
            act();
            timer.Stop();
        }

        // Runs act and answers the message box that it shows; returns the box as "caption: text".
        public static string Box(DialogResult result, Action act)
        {
            string shown = null;
            Answer(box =>
            {
                shown = box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
                box.DialogResult = result;
            }, act);
            return shown;
        }
    }
}
