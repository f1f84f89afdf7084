using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The settings kept on this machine, in one file in the user's folder.
    /// </summary>
    public class LaLocalSettings
    {
        public LaLocalSettings()
        {
            DownloadDays = 7;
            Users = new List<string>();
        }

        public string ServerAddress { get; set; }
        public int ServerPort { get; set; }
        public string CurrentUser { get; set; }
        public int DownloadDays { get; set; }

        /// <summary>
        /// The users who have logged in on this machine.
        /// </summary>
        public List<string> Users { get; set; }

        [XmlIgnore]
        public string FilePath { get; set; }

        public static LaLocalSettings Load(string filePath)
        {
            LaLocalSettings settings = null;
            try
            {
                if (File.Exists(filePath))
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        settings = (LaLocalSettings)new XmlSerializer(typeof(LaLocalSettings)).Deserialize(stream);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                LogHelper.LogError("LaLocalSettings:Load - The settings file cannot be read.", ex);
            }
            settings = settings ?? new LaLocalSettings();
            settings.FilePath = filePath;
            return settings;
        }

        public void Save()
        {
            using (var stream = File.Create(FilePath))
            {
                new XmlSerializer(typeof(LaLocalSettings)).Serialize(stream, this);
            }
        }
    }

    /// <summary>
    /// Where the server is, kept in the local settings, and the settings the server gives at login.
    /// </summary>
    public class ServerSettings
    {
        readonly LaLocalSettings _localSettings;

        public ServerSettings(LaLocalSettings localSettings)
        {
            _localSettings = localSettings;
        }

        public string Address
        {
            get { return _localSettings.ServerAddress; }
            set { _localSettings.ServerAddress = value; }
        }

        public int Port
        {
            get { return _localSettings.ServerPort; }
            set { _localSettings.ServerPort = value; }
        }

        public bool IsSet
        {
            get { return !string.IsNullOrEmpty(Address) && Port > 0; }
        }

        public bool CostRecoveryEnabled { get; set; }

        /// <summary>
        /// The code of the task an entry takes when none is given.
        /// </summary>
        public string DefaultTaskCode { get; set; }
    }

    /// <summary>
    /// Tells whether the server answers, and checks again on a timer.
    /// </summary>
    public class ServerDetector
    {
        readonly LacClient _client;
        Timer _timer;

        public event EventHandler StatusChanged;

        public ServerDetector(LacClient client)
        {
            _client = client;
        }

        public ServerStatus ServerStatus { get; private set; }

        public ServerStatus Check()
        {
            ServerStatus status = _client.Ping() ? ServerStatus.Online : ServerStatus.Offline;
            if (status != ServerStatus)
            {
                ServerStatus = status;
                if (StatusChanged != null)
                {
                    StatusChanged(this, EventArgs.Empty);
                }
            }
            return status;
        }

        public void Start(TimeSpan interval)
        {
            _timer = new Timer(state => Check(), null, interval, interval);
        }
    }
}
