using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// A row of a grid view.
    /// </summary>
    public interface IRow
    {
        Color Color { get; }
    }

    /// <summary>
    /// What time entries and cost recoveries share: the matter they are recorded on, and their
    /// state against the server. A change made through a property marks the row dirty; setting
    /// WaitingForResponse on a dirty row sends it to the server.
    /// </summary>
    public abstract class RowBase : IRow, INotifyPropertyChanged
    {
        protected readonly Application _application;
        DateTime _date;
        Matter _matter;
        Task _task = Task.Empty;
        string _memo = string.Empty;
        bool _isDirty;
        bool _waitingForResponse;

        public event PropertyChangedEventHandler PropertyChanged;

        protected RowBase(Application application, Staff staff)
        {
            _application = application;
            Staff = staff;
            UUIDString = Guid.NewGuid().ToString();
        }

        public string UUIDString { get; set; }
        public int Id { get; set; }
        public string ExternalId { get; set; }
        public Staff Staff { get; set; }

        /// <summary>
        /// Billed on the server, so it cannot be changed.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public bool IsAddingCompleted { get; set; }

        public DateTime Date
        {
            get { return _date; }
            set { Set(ref _date, value); }
        }

        public Matter Matter
        {
            get { return _matter; }
            set
            {
                Set(ref _matter, value);
                OnPropertyChanged("ClientName");
                _application.OnRowMatterChanged(this);
            }
        }

        public string ClientName
        {
            get { return _matter == null ? string.Empty : _matter.Client; }
        }

        public Task Task
        {
            get { return _task; }
            set { Set(ref _task, value ?? Task.Empty); }
        }

        public string Memo
        {
            get { return _memo; }
            set { Set(ref _memo, value ?? string.Empty); }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                _isDirty = value;
                OnPropertyChanged("IsDirty");
            }
        }

        public bool WaitingForResponse
        {
            get { return _waitingForResponse; }
            set
            {
                bool send = value && !_waitingForResponse && IsDirty;
                _waitingForResponse = value;
                OnPropertyChanged("WaitingForResponse");
                if (send)
                {
                    _application.Save(this);
                }
            }
        }

        /// <summary>
        /// No resolved matter or no task.
        /// </summary>
        public bool IsIncomplete
        {
            get { return _matter == null || _matter.Id == 0 || Task.IsNullOrEmpty(_task); }
        }

        public Color Color
        {
            get
            {
                if (IsReadOnly)
                {
                    return Color.LightGray;
                }
                if (IsDirty || WaitingForResponse)
                {
                    return Color.LightYellow;
                }
                return IsIncomplete ? Color.MistyRose : Color.White;
            }
        }

        /// <summary>
        /// The columns of the grid this row is shown in.
        /// </summary>
        protected abstract ColumnCollection Columns { get; }

        /// <summary>
        /// The index of the first editable column whose value is empty.
        /// </summary>
        public int FirstEmptyColumnIndex
        {
            get
            {
                int index = Columns.FindIndex(c => !c.IsReadOnly && GetValue(c.PropertyName, null).Length == 0);
                return Math.Max(index, 0);
            }
        }

        /// <summary>
        /// The value of a property as text, in the given format where the value takes one.
        /// </summary>
        public string GetValue(string propertyName, string format)
        {
            object value = GetType().GetProperty(propertyName).GetValue(this, null);
            var formattable = value as IFormattable;
            if (formattable != null && !string.IsNullOrEmpty(format))
            {
                return formattable.ToString(format, CultureInfo.CurrentCulture);
            }
            return value == null ? string.Empty : value.ToString();
        }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            _isDirty = true;
            OnPropertyChanged(propertyName);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Stores the server's answer to a save. The row was marked clean when it was sent, so it
        /// is dirty again only when it was changed while the save was under way.
        /// </summary>
        internal void Saved(int id, string externalId)
        {
            Id = id;
            ExternalId = externalId;
            WaitingForResponse = false;
        }

        /// <summary>
        /// The server did not take the row: it stays dirty and goes again next time.
        /// </summary>
        internal void NotSaved()
        {
            _isDirty = true;
            WaitingForResponse = false;
        }
    }

    /// <summary>
    /// Time recorded by a staff member on a matter.
    /// </summary>
    public class TimeEntry : RowBase
    {
        /// <summary>
        /// The names of every rate the server lists.
        /// </summary>
        public static readonly List<string> AllRates = new List<string>();

        TimeSpan _elapsed;
        Rate _rate;
        bool _isFixedFee;

        public TimeEntry(Application application, Staff staff) : base(application, staff)
        {
        }

        protected override ColumnCollection Columns
        {
            get { return _application.Columns; }
        }

        public TimeEntryTimerState TimerState { get; set; }

        public TimeSpan Elapsed
        {
            get { return _elapsed; }
            set { Set(ref _elapsed, value); }
        }

        public Rate Rate
        {
            get { return _rate; }
            set
            {
                Set(ref _rate, value);
                OnPropertyChanged("RateName");
            }
        }

        public string RateName
        {
            get { return _rate == null ? null : _rate.Name; }
            set { Rate = GetRate(value); }
        }

        public bool IsFixedFee
        {
            get { return _isFixedFee; }
            set { Set(ref _isFixedFee, value); }
        }

        /// <summary>
        /// The staff member's rate of that name, or null.
        /// </summary>
        public Rate GetRate(string name)
        {
            return Staff == null ? null : Staff.Rates.FirstOrDefault(r => r.Name == name);
        }
    }

    /// <summary>
    /// A cost recovered from a matter.
    /// </summary>
    public class CostRecovery : RowBase
    {
        int _quantity;
        decimal _amount;
        PaymentMethod _paymentMethod;
        ExpenseType _personalExpense;

        public CostRecovery(Application application, Staff staff) : base(application, staff)
        {
        }

        protected override ColumnCollection Columns
        {
            get { return _application.CostRecoveryColumns; }
        }

        public int Quantity
        {
            get { return _quantity; }
            set { Set(ref _quantity, value); }
        }

        public decimal Amount
        {
            get { return _amount; }
            set { Set(ref _amount, value); }
        }

        public PaymentMethod PaymentMethod
        {
            get { return _paymentMethod; }
            set { Set(ref _paymentMethod, value); }
        }

        public ExpenseType PersonalExpense
        {
            get { return _personalExpense; }
            set
            {
                Set(ref _personalExpense, value);
                OnPropertyChanged("ExpenseTypeName");
            }
        }

        /// <summary>
        /// The expense type as the combo box lists it.
        /// </summary>
        public string ExpenseTypeName
        {
            get { return _personalExpense.ToString(); }
            set { PersonalExpense = ConvertToExpenseType(value); }
        }

        public ExpenseType ConvertToExpenseType(string name)
        {
            return (ExpenseType)Enum.Parse(typeof(ExpenseType), name, true);
        }

        /// <summary>
        /// Holds when the expense is the office's, no task is set, or the task allows personal
        /// expenses.
        /// </summary>
        public bool ValidateTaskAndCRTypeRelation(ExpenseType expenseType)
        {
            return expenseType == ExpenseType.Office || Task.IsNullOrEmpty(Task) || Task.AllowsPersonal;
        }
    }
}
