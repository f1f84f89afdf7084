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
using Leap.Timesheet.ObjectModel.Interface;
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
    /// Answers the start-up's dialogs from a script and records what was shown.
    /// </summary>
    internal sealed class ScriptedStartupUI : IStartupUIService
    {
        readonly Application _application;

        public ScriptedStartupUI(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// The answers to the server settings dialog, one a time; none left is Cancel.
        /// </summary>
        public readonly Queue<int> Ports = new Queue<int>();

        /// <summary>
        /// The passwords typed into the login dialog, one a time; none left is Cancel.
        /// </summary>
        public readonly Queue<string> Passwords = new Queue<string>();

        public readonly List<string> Shown = new List<string>();
        public string UserName = "asmith";

        public bool ShowLacServerSettingPanel()
        {
            Shown.Add("settings");
            if (Ports.Count == 0)
            {
                return false;
            }
            _application.ServerSettings.Address = "127.0.0.1";
            _application.ServerSettings.Port = Ports.Dequeue();
            return true;
        }

        public LoginResult ShowLogInPanel()
        {
            Shown.Add("login");
            return Passwords.Count == 0 ? null : new LoginResult { UserName = UserName, Password = Passwords.Dequeue() };
        }

        public int ShowDownloadSettingPanel()
        {
            Shown.Add("days");
            return 30;
        }

        public void ShowMessagePanel(string heading, string message)
        {
            Shown.Add("message:" + heading);
        }

        public void ShowProgressWindow()
        {
        }

        public void CloseProgressWindow()
        {
        }

        public void UpdateProgressBar(int progress, string message)
        {
        }

        public void SetProgressWindowVisible(bool visible)
        {
        }
    }

    /// <summary>
    /// The program put together as Program.Main does, with scripted start-up dialogs, local
    /// settings in a folder of its own, and the main window shown.
    /// </summary>
    internal sealed class Session : IDisposable
    {
        public Session(TestServer server, string settingsFolder = null)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", settingsFolder ?? NewFolder());
            MainForm = new MainForm();
            Application = new Application();
            StartupUI = new ScriptedStartupUI(Application);
            Application.StartupUI = StartupUI;
            Controller = new UIController(MainForm, Application);
            StartupUI.Ports.Enqueue(server.Port);
            StartupUI.Passwords.Enqueue("alice");
        }

        public MainForm MainForm { get; private set; }
        public Application Application { get; private set; }
        public ScriptedStartupUI StartupUI { get; private set; }
        public UIController Controller { get; private set; }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "timesheet-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Starts up, opens the main window with the worksheets, and gives focus to the grid.
        /// </summary>
        public Session Open()
        {
            Assert.True(Application.Startup());
            Controller.Initialise();
            Application.OpenWorksheets();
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
