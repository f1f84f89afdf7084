using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.Shell;
using Xunit;
using Application = Leap.Timesheet.ObjectModel.Application;
using Control = System.Windows.Forms.Control;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Leap.Timesheet.Tests
{
    /// <summary>
    /// The stand-in server, run with mono on a free port of this machine over a copy of its sample
    /// data.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        Process _process;

        public TestServer()
        {
            DataFile = Path.Combine(Path.GetTempPath(), "lac-" + Guid.NewGuid() + ".xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-data.xml"), DataFile);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Start();
        }

        public int Port { get; private set; }
        public string DataFile { get; private set; }

        public IEnumerable<XElement> Elements(string name)
        {
            return XDocument.Load(DataFile).Root.Elements(name);
        }

        public void Start()
        {
            string server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LacServer.exe");
            _process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", server, Port, DataFile)) { UseShellExecute = false, RedirectStandardOutput = true });
            var client = new LacClient(new ServerSettings(new LaLocalSettings { ServerAddress = "127.0.0.1", ServerPort = Port }));
            for (int i = 0; i < 100 && !client.Ping(); i++)
            {
                Thread.Sleep(100);
            }
        }

        public void Stop()
        {
            _process.Kill();
            _process.WaitForExit();
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                Stop();
            }
            File.Delete(DataFile);
        }
    }

    /// <summary>
    /// The program started as Program.Main starts it, with local settings in a folder of its own
    /// and the main window shown. The start-up's dialogs are answered from Answers as they open.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        readonly System.Windows.Forms.Timer _answering = new System.Windows.Forms.Timer { Interval = 50 };
        readonly List<Form> _seen = new List<Form>();
        readonly List<Form> _busy = new List<Form>();

        public Session(TestServer server, string settingsFolder = null)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", settingsFolder ?? NewFolder());
            Server = server;
            MainForm = new MainForm();
            _answering.Tick += AnswerDialog;
        }

        public TestServer Server { get; private set; }
        public MainForm MainForm { get; private set; }
        public Application Application { get; private set; }

        /// <summary>
        /// The answers to the dialogs, one a dialog as it opens, or again when it stays open; none
        /// left is Cancel.
        /// </summary>
        public readonly Queue<Action<Form>> Answers = new Queue<Action<Form>>();

        /// <summary>
        /// The type names of the dialogs in the order they opened.
        /// </summary>
        public readonly List<string> Shown = new List<string>();

        /// <summary>
        /// Fills a dialog's text boxes in order and presses OK.
        /// </summary>
        public static Action<Form> Answer(params string[] texts)
        {
            return form =>
            {
                TextBox[] boxes = Controls(form).OfType<TextBox>().ToArray();
                for (int i = 0; i < texts.Length; i++)
                {
                    boxes[i].Text = texts[i];
                }
                Press(form, "OK");
            };
        }

        public static void Press(Form form, string button)
        {
            Controls(form).OfType<System.Windows.Forms.Button>().First(b => b.Text == button).PerformClick();
        }

        void AnswerDialog(object sender, EventArgs e)
        {
            Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !_busy.Contains(f));
            if (dialog == null)
            {
                return;
            }
            if (!_seen.Contains(dialog))
            {
                _seen.Add(dialog);
                Shown.Add(dialog.GetType().Name);
            }
            // The answer runs after the tick: Mono ticks no timer again while its tick runs, and
            // an answer can open a dialog of its own.
            _busy.Add(dialog);
            Action<Form> answer = Answers.Count > 0 ? Answers.Dequeue() : form => Press(form, "Cancel");
            dialog.BeginInvoke(new Action(() =>
            {
                answer(dialog);
                _busy.Remove(dialog);
            }));
        }

        /// <summary>
        /// Starts up as Program.Main does; null when the start-up was cancelled.
        /// </summary>
        public Application Start()
        {
            _answering.Start();
            try
            {
                return Application = Program.Start(MainForm);
            }
            finally
            {
                _answering.Stop();
            }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "timesheet-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Starts up, as a first start that downloads 30 days unless other answers are given, opens the main window with the
        /// worksheets, and gives focus to the grid.
        /// </summary>
        public Session Open()
        {
            if (Answers.Count == 0)
            {
                Answers.Enqueue(Answer("127.0.0.1", Server.Port.ToString()));
                Answers.Enqueue(Answer("asmith", "alice"));
                Answers.Enqueue(form =>
                {
                    Controls(form).OfType<NumericUpDown>().Single().Value = 30;
                    Press(form, "OK");
                });
            }
            Assert.NotNull(Start());
            MainForm.Show();
            Pump();
            Grid.Focus();
            Pump();
            return this;
        }

        public Worksheet Sheet
        {
            get { return Application.Worksheets.ActiveWorksheet; }
        }

        /// <summary>
        /// The grid on show.
        /// </summary>
        public DataGridView Grid
        {
            get { return Leap.Timesheet.Grid.TimesheetDataGridView.CurrentGridView; }
        }

        public static void Pump(int milliseconds = 300)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            do
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            while (DateTime.Now < until);
        }

        public static bool PumpUntil(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Pump(50);
            }
            return condition();
        }

        /// <summary>
        /// Moves to a cell as a click does, and types text into its editor.
        /// </summary>
        public void Type(int column, int row, string text)
        {
            Grid.CurrentCell = Grid[column, row];
            Pump(100);
            Grid.BeginEdit(true);
            Grid.EditingControl.Text = text;
            Pump(100);
        }

        /// <summary>
        /// Presses a key in the grid's editor, or in the grid when nothing is edited: the dialog
        /// keys, such as Tab, go up to the grid.
        /// </summary>
        public void Press(Keys key)
        {
            Control target = (Control)Grid.EditingControl ?? Grid;
            var message = new Message();
            if (!(bool)typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { message, key }))
            {
                typeof(Control).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { key });
            }
            Pump();
        }

        public void Tab()
        {
            Press(Keys.Tab);
        }

        /// <summary>
        /// Raises one of the grid's mouse events as a click at that place does.
        /// </summary>
        public void Mouse(string onEvent, EventArgs e)
        {
            Grid.GetType().GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(Grid, new object[] { e });
            Pump();
        }

        public void DoubleClickRowHeader(int row)
        {
            Mouse("OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 5, Grid.GetRowDisplayRectangle(row, false).Top + 5, 0));
        }

        public void ClickHeader(int column)
        {
            Mouse("OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(column, -1, 5, 5, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
        }

        /// <summary>
        /// The menu, tool bar, worksheet bar or view bar item with that text.
        /// </summary>
        public ToolStripItem Item<TStrip>(string text) where TStrip : ToolStrip
        {
            return Strips(MainForm).OfType<TStrip>().SelectMany(strip => Items(strip.Items)).First(item => item.Text == text);
        }

        public ToolStripItem Item(string text)
        {
            return Item<ToolStrip>(text);
        }

        public void Click(ToolStripItem item)
        {
            var splitButton = item as ToolStripSplitButton;
            if (splitButton != null)
            {
                splitButton.PerformButtonClick();
            }
            else
            {
                item.PerformClick();
            }
            Pump();
        }

        public void Click(string text)
        {
            Click(Item(text));
        }

        static IEnumerable<Control> Controls(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        static IEnumerable<ToolStrip> Strips(Control control)
        {
            var strip = control as ToolStrip;
            return control.Controls.Cast<Control>().SelectMany(Strips).Concat(strip == null ? new ToolStrip[0] : new[] { strip });
        }

        static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
        {
            return items.Cast<ToolStripItem>().SelectMany(item =>
            {
                var dropDown = item as ToolStripDropDownItem;
                return new[] { item }.Concat(dropDown == null ? new ToolStripItem[0] : Items(dropDown.DropDownItems));
            });
        }

        /// <summary>
        /// The text of the labels in a panel of the main window.
        /// </summary>
        public static string Text(Control panel)
        {
            return string.Join("|", panel.Controls.Cast<Control>().SelectMany(c => new[] { c.Text, Text(c) }).Where(t => t.Length > 0));
        }

        public void Dispose()
        {
            _answering.Dispose();
            MainForm.Dispose();
        }
    }

    internal static class Ui
    {
        static readonly BlockingCollection<Action> Tests = new BlockingCollection<Action>();

        /// <summary>
        /// All tests run on one thread, as the program runs on its UI thread: Mono's WinForms
        /// context posts to the thread that first used it.
        /// </summary>
        static Ui()
        {
            var thread = new Thread(() =>
            {
                foreach (Action test in Tests.GetConsumingEnumerable())
                {
                    test();
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs a test on the program, started against a server of its own.
        /// </summary>
        public static void Open(Action<TestServer, Session> test)
        {
            Run(() =>
            {
                using (var server = new TestServer())
                using (var session = new Session(server).Open())
                {
                    test(server, session);
                }
            });
        }

        public static void Run(Action test)
        {
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                Tests.Add(() =>
                {
                    try
                    {
                        test();
                    }
                    catch (Exception ex)
                    {
                        failure = ex;
                    }
                    done.Set();
                });
                done.Wait();
            }
            if (failure != null)
            {
                throw new Exception(failure.Message, failure);
            }
        }
    }
}
