namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// How a bar item shows itself.
    /// </summary>
    public enum DisplayStyle
    {
        None,
        Text,
        Image,
        ImageAndText
    }

    /// <summary>
    /// The kinds of rows a worksheet shows, one view each.
    /// </summary>
    public enum Types
    {
        TimeEntry,
        CostRecovery
    }

    /// <summary>
    /// The images a bar item can show; each name is the name of a bitmap in the resources.
    /// </summary>
    public enum ImageKey
    {
        None,
        NewDocumentHS,
        DeleteHS,
        ExpirationHS,
        PrintHS,
        help_16,
        Day1,
        Day5,
        Day7,
        Day31,
        InternetConnected,
        InternetDisconnected,
        timer_active,
        timer_inactive
    }

    /// <summary>
    /// The kind of value a column holds, which decides its editor.
    /// </summary>
    public enum ColumnType
    {
        Text,
        Memo,
        Client,
        Matter,
        Task,
        ComboBox,
        CostRecoveryComboBox,
        Boolean,
        Time,
        Duration,
        Currency,
        Date
    }

    /// <summary>
    /// The state of a time entry's timer.
    /// </summary>
    public enum TimeEntryTimerState
    {
        Stop,
        Play,
        Pause
    }

    /// <summary>
    /// Whether the server answers.
    /// </summary>
    public enum ServerStatus
    {
        Offline,
        Online
    }

    /// <summary>
    /// Who bears a cost recovery; the values are the positions in the expense type list.
    /// </summary>
    public enum ExpenseType
    {
        Office = 0,
        Personal = 1
    }
}
