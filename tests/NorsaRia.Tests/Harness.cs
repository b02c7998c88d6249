using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NorsaRia.GUI;
using NorsaRia.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorsaRia.Tests
{
    /// <summary>
    /// Sets what Program.Main sets before the licence check, and hosts forms on the UI thread,
    /// their own, so that tests begin behind the licence check.
    /// </summary>
    internal static class Harness
    {
        public static string Folder;
        public static string Journal;

        /// <summary>
        /// A temp folder as the program's folder, the log, settings written to NorsaRia.config.xml
        /// and loaded again, the printer, and its serial read as Main reads it.
        /// </summary>
        public static void Start(Action<Settings> configure = null, bool openPrinter = true)
        {
            Folder = Path.Combine(Path.GetTempPath(), "norsaria-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Journal = Path.Combine(Folder, "dude.txt");
            Environment.SetEnvironmentVariable("DUDE_JOURNAL", Journal);
            SetProgram("applicationPath", Folder);
            SetProgram("formText", "NorsaRia - 1.0");
            SetProgram("fiscalPrinter", null);
            Program.FiscalSerial = null;
            Program.Logger = new Logger();
            SetProgram("settings", new Settings());
            Program.LoadSettings();
            var settings = Program.Settings;
            settings.FiscalPrinter.ComPort = "COM1";
            settings.GeneralSettings.DirectorCreareBonuri = Path.Combine(Folder, "in");
            settings.GeneralSettings.DirectorMutareBonuri = Path.Combine(Folder, "out");
            Directory.CreateDirectory(settings.GeneralSettings.DirectorCreareBonuri);
            Directory.CreateDirectory(settings.GeneralSettings.DirectorMutareBonuri);
            configure?.Invoke(settings);
            Assert.True(Program.SaveSettings().IsValid);
            Assert.True(Program.LoadSettings());
            if (openPrinter)
            {
                SetProgram("fiscalPrinter", GenericFiscalPrinter.GetFiscalPrinterInstance("DATECS", Program.Settings.FiscalPrinter.ComPort, 115200));
                Assert.False(Program.FiscalPrinter.GetDeviceInfo(false).HasError);
            }
        }

        public static void SetProgram(string field, object value)
        {
            typeof(Program).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        public static string[] Paper()
        {
            return File.Exists(Journal) ? File.ReadAllLines(Journal) : new string[0];
        }

        public static void PaperOut(bool outOfPaper)
        {
            var flag = Path.Combine(Folder, "dude.paperout");
            if (outOfPaper)
            {
                File.WriteAllText(flag, string.Empty);
            }
            else
            {
                File.Delete(flag);
            }
        }

        private static Control uiThread;

        /// <summary>
        /// Runs create on the UI thread, one for all tests with its message loop, as
        /// Application.Run gives the program (Mono's X11 driver takes one UI thread). The loop
        /// starts again after Application.Exit. behindLicence marks a form as already created and
        /// loaded (Mono's Control.is_created and Form.is_loaded, with its controls created), so
        /// that showing it does not run OnLoad's start-up again, as after the real start.
        /// </summary>
        public static T OnUiThread<T>(Func<T> create, bool behindLicence = true) where T : Form
        {
            if (uiThread == null)
            {
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    uiThread = new Control();
                    var created = uiThread.Handle;
                    ready.Set();
                    while (true)
                    {
                        Application.Run();
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.WaitOne();
            }
            return Ui(uiThread, () =>
            {
                var form = create();
                var handle = form.Handle;
                if (behindLicence)
                {
                    typeof(Control).GetField("is_created", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);
                    typeof(Form).GetField("is_loaded", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, true);
                    foreach (Control control in form.Controls)
                    {
                        control.CreateControl();
                    }
                }
                return form;
            });
        }

        public static MainForm MainForm(bool settingsLoaded = true, bool behindLicence = true)
        {
            return OnUiThread(() => new MainForm(settingsLoaded), behindLicence);
        }

        public static void Ui(Control control, Action action)
        {
            control.Invoke(new MethodInvoker(action));
        }

        public static T Ui<T>(Control control, Func<T> func)
        {
            return (T)control.Invoke(func);
        }

        /// <summary>
        /// Calls a private handler of the form on its UI thread without waiting, as a click does;
        /// a modal dialog it opens is then found with Dialog.
        /// </summary>
        public static void Click(Form form, string handler)
        {
            var method = form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
            form.BeginInvoke(new MethodInvoker(() => method.Invoke(form, new object[] { null, EventArgs.Empty })));
        }

        /// <summary>
        /// Clicks a button without waiting, since the click may open a modal dialog.
        /// </summary>
        public static void Press(Button button)
        {
            button.BeginInvoke(new MethodInvoker(button.PerformClick));
        }

        /// <summary>
        /// Shows a dialog made on the host's UI thread with ShowDialog and waits until it shows.
        /// </summary>
        public static Task<DialogResult> Modal<T>(Form host, Func<T> create, out T dialog) where T : Form
        {
            var made = Ui(host, create);
            var result = new TaskCompletionSource<DialogResult>();
            host.BeginInvoke(new MethodInvoker(() => result.SetResult(made.ShowDialog())));
            Wait(() => Ui(host, () => made.Visible && made.IsHandleCreated));
            dialog = made;
            return result.Task;
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        public static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(target);
        }

        /// <summary>
        /// Waits for an open modal form of type T; Harness.Answer finds message boxes.
        /// </summary>
        public static T Dialog<T>(Control ui, int seconds = 20) where T : Form
        {
            T found = null;
            Wait(() => (found = Ui(ui, () => Application.OpenForms.Cast<Form>().OfType<T>().FirstOrDefault(f => f.Modal && f.Visible && !f.IsDisposed))) != null, seconds);
            return found;
        }

        /// <summary>
        /// Waits for a MessageBox, returns its text and closes it with the given answer.
        /// </summary>
        public static string Answer(Control ui, DialogResult answer = DialogResult.OK)
        {
            Form box = null;
            Wait(() => (box = Ui(ui, () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible && !f.IsDisposed))) != null);
            var text = Field<string>(box, "msgbox_text");
            Ui(ui, () => box.DialogResult = answer);
            Wait(() => box.IsDisposed || !box.Visible);
            return text;
        }

        /// <summary>
        /// Writes a ticket file into DirectorCreareBonuri and hands it to MainForm's watcher handler
        /// on the UI thread, as the watcher does. Returns where the file is moved once printed.
        /// </summary>
        public static string Drop(MainForm main, string name, params string[] lines)
        {
            var folder = Program.Settings.GeneralSettings.DirectorCreareBonuri;
            File.WriteAllLines(Path.Combine(folder, name), lines);
            Ui(main, () => Call(main, "fileSystemWatcher_Created", main, new FileSystemEventArgs(WatcherChangeTypes.Created, folder, name)));
            return Path.Combine(Program.Settings.GeneralSettings.DirectorMutareBonuri, name);
        }

        /// <summary>
        /// The main window's error text once the window shows.
        /// </summary>
        public static string ShownErrors(MainForm main)
        {
            Wait(() => Ui(main, () => main.Visible && Field<Label>(main, "errorTextBox").Text != ""));
            return Ui(main, () => Field<Label>(main, "errorTextBox").Text);
        }

        public static void Wait(Func<bool> condition, int seconds = 20, [CallerLineNumber] int line = 0)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out waiting at line " + line);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Lets a worker that still waits for the user go on as Renunta does, then closes the form,
        /// so that no test leaves a thread behind.
        /// </summary>
        public static void Close(Form form)
        {
            var main = form as MainForm;
            var end = DateTime.UtcNow.AddSeconds(20);
            while (main != null && !main.IsDisposed && Field<bool>(main, "workerStarted") && DateTime.UtcNow < end)
            {
                if (Program.FiscalPrinter?.AsyncStatus != null)
                {
                    Program.FiscalPrinter.AsyncStatus.AsyncNextAction = CommunicationNextAction.Abort;
                }
                ThreadingHelper.WorkerThread.Set();
                Thread.Sleep(50);
            }
            if (!form.IsDisposed)
            {
                Ui(form, form.Dispose);
            }
        }
    }
}
