using System;
using System.Collections.Generic;
using System.Linq;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Finds matters and tasks from part of their text.
    /// </summary>
    public class FindProvider
    {
        readonly ServerSettings _serverSettings;

        public FindProvider(ServerSettings serverSettings)
        {
            _serverSettings = serverSettings;
        }

        /// <summary>
        /// The first matter whose number, description or client holds the text, or null.
        /// </summary>
        public Matter FindMatter(string text)
        {
            return Matter.All.FirstOrDefault(m => Holds(m.Number, text) || Holds(m.Description, text) || Holds(m.Client, text));
        }

        /// <summary>
        /// The first task whose code or description holds the text. Empty text keeps the given
        /// task, or gives the default task when that is empty too.
        /// </summary>
        public Task FindTask(Matter matter, Task task, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Task.IsNullOrEmpty(task) ? Task.Parse(_serverSettings.DefaultTaskCode) : task;
            }
            return Find(Task.All, text) ?? task;
        }

        public Task Find(IEnumerable<Task> tasks, string text)
        {
            return tasks.FirstOrDefault(t => Holds(t.Code, text) || Holds(t.Description, text));
        }

        static bool Holds(string value, string text)
        {
            return !string.IsNullOrEmpty(text) && value != null && value.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
