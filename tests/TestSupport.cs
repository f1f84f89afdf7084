using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.Interface;
using Leap.Timesheet.Shell;
using Xunit;
using Application = Leap.Timesheet.ObjectModel.Application;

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
        /// Presses Tab in the grid.
        /// </summary>
        public void Tab()
        {
            SendKeys.SendWait("{TAB}");
            Pump();
        }

        public void Dispose()
        {
            MainForm.Dispose();
        }
    }

    internal static class Ui
    {
        /// <summary>
        /// Runs a test on a thread of its own, as the program runs on its UI thread.
        /// </summary>
        public static void Run(Action test)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    test();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                throw new Exception(failure.Message, failure);
            }
        }
    }
}
