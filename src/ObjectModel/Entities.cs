using System;
using System.Collections.Generic;
using System.Linq;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// A matter of the practice. A matter typed but not found in the downloaded list has Id 0 and
    /// shows the typed text.
    /// </summary>
    public class Matter
    {
        public static List<Matter> All = new List<Matter>();

        public int Id { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public string Client { get; set; }

        /// <summary>
        /// Resolves a typed matter number against the downloaded matters.
        /// </summary>
        public static Matter Parse(string text)
        {
            text = (text ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return null;
            }
            return All.FirstOrDefault(m => string.Equals(m.Number, text, StringComparison.OrdinalIgnoreCase))
                   ?? new Matter { Number = text };
        }

        public override string ToString()
        {
            return Number;
        }
    }

    /// <summary>
    /// A time entry task, or a cost recovery type.
    /// </summary>
    public class Task
    {
        public static readonly Task Empty = new Task { Code = string.Empty };
        public static List<Task> All = new List<Task>();
        public static List<Task> CostRecoveryTypes = new List<Task>();

        public string Code { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// A cost recovery type that may be borne personally.
        /// </summary>
        public bool AllowsPersonal { get; set; }

        public static bool IsNullOrEmpty(Task task)
        {
            return task == null || string.IsNullOrEmpty(task.Code);
        }

        /// <summary>
        /// Resolves a typed code against the tasks and cost recovery types; empty text gives Empty.
        /// </summary>
        public static Task Parse(string text)
        {
            text = (text ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return Empty;
            }
            return All.Concat(CostRecoveryTypes).FirstOrDefault(t => string.Equals(t.Code, text, StringComparison.OrdinalIgnoreCase))
                   ?? new Task { Code = text };
        }

        public override string ToString()
        {
            return Code;
        }
    }

    /// <summary>
    /// How a cost recovery was paid.
    /// </summary>
    public class PaymentMethod
    {
        public static List<PaymentMethod> All = new List<PaymentMethod>();

        public string Name { get; set; }

        /// <summary>
        /// Resolves a typed name in any case against the downloaded payment methods.
        /// </summary>
        public static PaymentMethod Parse(string text)
        {
            text = (text ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                return null;
            }
            return All.FirstOrDefault(p => string.Equals(p.Name, text, StringComparison.OrdinalIgnoreCase))
                   ?? new PaymentMethod { Name = text };
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class Rate
    {
        public string Name { get; set; }
    }

    public class Staff
    {
        public Staff()
        {
            Rates = new List<Rate>();
        }

        public int Id { get; set; }
        public string Login { get; set; }
        public string Name { get; set; }
        public List<Rate> Rates { get; private set; }
    }
}
