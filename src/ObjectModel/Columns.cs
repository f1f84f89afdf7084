using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// A column of a grid: Key is the grid column's name and PropertyName the bound property.
    /// </summary>
    public class Column
    {
        public Column(string key, string headerText, string propertyName, ColumnType columnType, int width)
        {
            Key = key;
            HeaderText = headerText;
            PropertyName = propertyName;
            ColumnType = columnType;
            Width = width;
            HighlightWhenEntered = true;
        }

        public string Key { get; private set; }
        public string HeaderText { get; private set; }
        public string PropertyName { get; private set; }
        public ColumnType ColumnType { get; private set; }
        public int Width { get; set; }
        public bool IsReadOnly { get; set; }
        public string Format { get; set; }
        public bool HighlightWhenEntered { get; set; }

        public bool HasFormatting
        {
            get { return !string.IsNullOrEmpty(Format); }
        }
    }

    /// <summary>
    /// A column edited with a combo box over DataSource.
    /// </summary>
    public class ComboBoxColumn : Column
    {
        public ComboBoxColumn(string key, string headerText, string propertyName, IList dataSource, int width)
            : this(key, headerText, propertyName, ColumnType.ComboBox, dataSource, width)
        {
        }

        protected ComboBoxColumn(string key, string headerText, string propertyName, ColumnType columnType, IList dataSource, int width)
            : base(key, headerText, propertyName, columnType, width)
        {
            DataSource = dataSource;
        }

        public IList DataSource { get; private set; }

        /// <summary>
        /// The grids tell the column of the item chosen in its combo box; the choice reaches the
        /// row through the cell's binding.
        /// </summary>
        public void SelectIndex(int index)
        {
        }
    }

    /// <summary>
    /// The cost recovery combo column, over the expense type names.
    /// </summary>
    public class CostRecoveryComboBoxColumn : ComboBoxColumn
    {
        public CostRecoveryComboBoxColumn(string key, string headerText, string propertyName, IList dataSource, int width)
            : base(key, headerText, propertyName, ColumnType.CostRecoveryComboBox, dataSource, width)
        {
        }
    }

    /// <summary>
    /// The rate combo of the time entry grid: the list shown while editing holds the rates of the
    /// active entry's staff member.
    /// </summary>
    public class UserRateComboBoxColumn : ComboBoxColumn
    {
        readonly Func<TimeEntry> _activeEntry;

        public UserRateComboBoxColumn(string key, string headerText, string propertyName, Func<TimeEntry> activeEntry, int width)
            : base(key, headerText, propertyName, TimeEntry.AllRates, width)
        {
            _activeEntry = activeEntry;
        }

        public List<string> FilteredDataSource
        {
            get
            {
                TimeEntry entry = _activeEntry();
                if (entry == null || entry.Staff == null)
                {
                    return new List<string>(TimeEntry.AllRates);
                }
                return entry.Staff.Rates.Select(r => r.Name).ToList();
            }
        }
    }

    /// <summary>
    /// A column typed into with completion from a list, and searched with the find button.
    /// </summary>
    public class FindTextBoxColumn : Column
    {
        readonly Func<IEnumerable<string>> _completions;

        public FindTextBoxColumn(string key, string headerText, string propertyName, ColumnType columnType, Func<IEnumerable<string>> completions, int width)
            : base(key, headerText, propertyName, columnType, width)
        {
            _completions = completions;
        }

        public AutoCompleteStringCollection AutoCompleteStringCollection
        {
            get
            {
                var collection = new AutoCompleteStringCollection();
                collection.AddRange(_completions().ToArray());
                return collection;
            }
        }
    }

    /// <summary>
    /// A find column of the cost recovery grid.
    /// </summary>
    public class CostRecoveryFindTextBoxColumn : FindTextBoxColumn
    {
        public CostRecoveryFindTextBoxColumn(string key, string headerText, string propertyName, ColumnType columnType, Func<IEnumerable<string>> completions, int width)
            : base(key, headerText, propertyName, columnType, completions, width)
        {
        }
    }

    /// <summary>
    /// The columns of a grid.
    /// </summary>
    public class ColumnCollection : List<Column>
    {
        public event EventHandler Loaded;

        public void Load(IEnumerable<Column> columns)
        {
            Clear();
            AddRange(columns);
            if (Loaded != null)
            {
                Loaded(this, EventArgs.Empty);
            }
        }
    }
}
