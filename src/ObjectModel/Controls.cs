/*
 * Models the application's bars and their items without tying them to any Windows Forms control.
 * Each observable setter of an item goes through Change, which stores the value and raises that
 * property's event only when the new value differs by Equals. A visitor for one kind of bar walks
 * the items through Accept, and each item's override calls the visitor overload for its own type;
 * an item placed in a bar it has no override for throws NotSupportedException. ControlCollection
 * announces additions and clearing, and ViewBar keeps the buttons whose Tag equals CurrentView
 * highlighted.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Every item type except Label and ProgressBar has its own overload here. Because SplitButton,
    /// DropDownButton and ToolTipButton override Accept again, they reach their own overload rather
    /// than Visit(Button).
    /// </summary>
    public interface IToolBarVisitor
    {
        void Visit(ToolBar bar);
        void Visit(Button button);
        void Visit(SplitButton button);
        void Visit(DropDownButton button);
        void Visit(ToolTipButton button);
        void Visit(Separator separator);
    }

    /// <summary>
    /// Button does not override the status bar Accept, so accepting a Button in a status bar
    /// throws.
    /// </summary>
    public interface IStatusBarVisitor
    {
        void Visit(StatusBar bar);
        void Visit(Label label);
        void Visit(ProgressBar progressBar);
        void Visit(Separator separator);
    }

    /// <summary>
    /// Only Button overrides this Accept, and its subclasses inherit that override, so every kind
    /// of button arrives here as Visit(Button).
    /// </summary>
    public interface IWorksheetBarVisitor
    {
        void Visit(WorksheetBar bar);
        void Visit(Button button);
    }

    public interface IWorksheetViewBarVisitor
    {
        void Visit(ViewBar bar);
        void Visit(Button button);
    }

    /// <summary>
    /// DropDownButton overrides this Accept and arrives as a menu; SplitButton and ToolTipButton
    /// inherit Button's override and arrive as plain buttons.
    /// </summary>
    public interface IMenuBarVisitor
    {
        void Visit(MenuBar bar);
        void Visit(DropDownButton menu);
        void Visit(Button button);
        void Visit(Separator separator);
    }

    /// <summary>
    /// An item of a bar. Each change of a property raises its event, so the visitors keep the
    /// items they built in step. A control only accepts the visitors of the bars it can stand in.
    /// </summary>
    public abstract class Control
    {
        /// <summary>
        /// Starting empty rather than null means Text is never null until a caller sets it to null.
        /// </summary>
        string _text = string.Empty;
        bool _enabled = true;
        bool _visible = true;
        /// <summary>
        /// Left at the enum default, which is None because None is the first member with value 0.
        /// </summary>
        ImageKey _image;

        public event EventHandler TextChanged;
        public event EventHandler EnableChanged;
        public event EventHandler VisibleChanged;
        public event EventHandler ImageChanged;

        /// <summary>
        /// Unlike the properties below, this setter raises no event, so later changes are not
        /// announced.
        /// </summary>
        public DisplayStyle DisplayStyle { get; set; }

        public string Text
        {
            get { return _text; }
            set { Change(ref _text, value, TextChanged); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { Change(ref _enabled, value, EnableChanged); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { Change(ref _visible, value, VisibleChanged); }
        }

        public ImageKey Image
        {
            get { return _image; }
            set { Change(ref _image, value, ImageChanged); }
        }

        /// <summary>
        /// The field is assigned before the handler runs, so a handler that reads the property sees
        /// the new value. Setting a value equal to the current one is a no-op and raises nothing.
        /// </summary>
        protected void Change<T>(ref T field, T value, EventHandler changed)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            if (changed != null)
            {
                changed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each bar kind has a virtual Accept that throws by default; a subclass overrides only
        /// those for the bars it can appear in.
        /// </summary>
        public virtual void Accept(IToolBarVisitor visitor) { throw Unsupported(visitor); }
        public virtual void Accept(IStatusBarVisitor visitor) { throw Unsupported(visitor); }
        public virtual void Accept(IWorksheetBarVisitor visitor) { throw Unsupported(visitor); }
        public virtual void Accept(IWorksheetViewBarVisitor visitor) { throw Unsupported(visitor); }
        public virtual void Accept(IMenuBarVisitor visitor) { throw Unsupported(visitor); }

        Exception Unsupported(object visitor)
        {
            // The message uses runtime type names, for example "Label cannot be shown by" followed
            // by the visitor's class name.
            return new NotSupportedException(GetType().Name + " cannot be shown by " + visitor.GetType().Name);
        }
    }

    /// <summary>
    /// A clickable item; Execute runs its command.
    /// </summary>
    public class Button : Control
    {
        readonly Action _command;
        bool _highlighted;

        public event EventHandler HighlightChanged;

        /// <summary>
        /// The setters run before anyone can subscribe, so these assignments raise no events.
        /// </summary>
        public Button(string text, ImageKey image, Action command)
        {
            Text = text;
            Image = image;
            // With ImageKey.None the button shows text only; any other image gives ImageAndText.
            DisplayStyle = image == ImageKey.None ? DisplayStyle.Text : DisplayStyle.ImageAndText;
            IsTextShown = true;
            _command = command;
        }

        public bool Highlighted
        {
            get { return _highlighted; }
            set { Change(ref _highlighted, value, HighlightChanged); }
        }

        public Keys Keys { get; set; }
        public object Tag { get; set; }
        public bool IsTextShown { get; set; }
        public bool IsToolTipShown { get; set; }
        public string ToolTipText { get; set; }

        /// <summary>
        /// Execute does nothing while the button is disabled or has no command; DropDownButton
        /// passes a null command, so executing it never runs anything.
        /// </summary>
        public void Execute()
        {
            if (Enabled && _command != null)
            {
                _command();
            }
        }

        public override void Accept(IToolBarVisitor visitor) { visitor.Visit(this); }
        public override void Accept(IWorksheetBarVisitor visitor) { visitor.Visit(this); }
        public override void Accept(IWorksheetViewBarVisitor visitor) { visitor.Visit(this); }
        public override void Accept(IMenuBarVisitor visitor) { visitor.Visit(this); }
    }

    /// <summary>
    /// A button with a drop-down of further items.
    /// </summary>
    public class SplitButton : Button
    {
        public SplitButton(string text, ImageKey image, Action command) : base(text, image, command)
        {
            Items = new ControlCollection();
        }

        public ControlCollection Items { get; private set; }

        /// <summary>
        /// This override is needed so a tool bar visitor gets Visit(SplitButton) instead of the
        /// inherited Visit(Button).
        /// </summary>
        public override void Accept(IToolBarVisitor visitor) { visitor.Visit(this); }
    }

    /// <summary>
    /// An item that only opens its drop-down; in the menu bar it is a menu.
    /// </summary>
    public class DropDownButton : Button
    {
        public DropDownButton(string text, ImageKey image) : base(text, image, null)
        {
            Items = new ControlCollection();
        }

        public ControlCollection Items { get; private set; }

        public override void Accept(IToolBarVisitor visitor) { visitor.Visit(this); }
        public override void Accept(IMenuBarVisitor visitor) { visitor.Visit(this); }
    }

    /// <summary>
    /// A button whose tool tip is shown.
    /// </summary>
    public class ToolTipButton : Button
    {
        public ToolTipButton(string text, ImageKey image, Action command) : base(text, image, command)
        {
            // Set after the base constructor, which leaves IsToolTipShown false for plain buttons.
            IsToolTipShown = true;
        }

        public override void Accept(IToolBarVisitor visitor) { visitor.Visit(this); }
    }

    public class Separator : Control
    {
        /// <summary>
        /// A separator is accepted only by tool, status and menu bars; worksheet and view bars
        /// throw.
        /// </summary>
        public override void Accept(IToolBarVisitor visitor) { visitor.Visit(this); }
        public override void Accept(IStatusBarVisitor visitor) { visitor.Visit(this); }
        public override void Accept(IMenuBarVisitor visitor) { visitor.Visit(this); }
    }

    public class Label : Control
    {
        public bool Spring { get; set; }

        public override void Accept(IStatusBarVisitor visitor) { visitor.Visit(this); }
    }

    /// <summary>
    /// A progress bar whose value stays within 0 to 100.
    /// </summary>
    public class ProgressBar : Control
    {
        int _value;

        public event EventHandler ValueChanged;

        public int Value
        {
            get { return _value; }
            // The value is clamped before the comparison, for example 150 becomes 100 and -5
            // becomes 0. Setting 150 while the value is already 100 therefore raises nothing.
            set { Change(ref _value, Math.Max(0, Math.Min(100, value)), ValueChanged); }
        }

        public override void Accept(IStatusBarVisitor visitor) { visitor.Visit(this); }
    }

    /// <summary>
    /// The items of a bar; adding raises ControlAdded and clearing raises Cleared.
    /// </summary>
    public class ControlCollection : Collection<Control>
    {
        public event EventHandler<DataEventArgs<Control>> ControlAdded;
        public event EventHandler Cleared;

        /// <summary>
        /// Add and Insert both route through InsertItem. The event is raised after insertion, so
        /// handlers already find the item in the collection. Replacing an item through the indexer,
        /// or removing one, raises neither event.
        /// </summary>
        protected override void InsertItem(int index, Control item)
        {
            base.InsertItem(index, item);
            if (ControlAdded != null)
            {
                ControlAdded(this, new DataEventArgs<Control>(item));
            }
        }

        protected override void ClearItems()
        {
            // Cleared is raised after the list is emptied and does not carry the removed items.
            base.ClearItems();
            if (Cleared != null)
            {
                Cleared(this, EventArgs.Empty);
            }
        }
    }

    public class ToolBar
    {
        public ToolBar()
        {
            Items = new ControlCollection();
        }

        public ControlCollection Items { get; private set; }
    }

    public class StatusBar
    {
        public StatusBar()
        {
            Items = new ControlCollection();
        }

        public ControlCollection Items { get; private set; }
    }

    /// <summary>
    /// The menus of the main window, each a drop-down of buttons.
    /// </summary>
    public class MenuBar
    {
        public MenuBar()
        {
            Items = new ControlCollection();
        }

        public ControlCollection Items { get; private set; }
    }

    /// <summary>
    /// One button per open worksheet; ButtonsChanged is raised after the buttons were rebuilt.
    /// </summary>
    public class WorksheetBar
    {
        public WorksheetBar()
        {
            Buttons = new ControlCollection();
        }

        public event EventHandler ButtonsChanged;

        public ControlCollection Buttons { get; private set; }

        /// <summary>
        /// Adding each button raises ControlAdded separately; this gives a single signal once the
        /// whole set has been rebuilt.
        /// </summary>
        public void OnButtonsChanged()
        {
            if (ButtonsChanged != null)
            {
                ButtonsChanged(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The buttons that switch between the views; the current one is highlighted.
    /// </summary>
    public class ViewBar
    {
        public ViewBar()
        {
            Buttons = new ControlCollection();
        }

        public event EventHandler<DataEventArgs<Types>> ViewChanged;

        public ControlCollection Buttons { get; private set; }

        /// <summary>
        /// Until SelectView is called this is the default, TimeEntry, the first member of Types.
        /// </summary>
        public Types CurrentView { get; private set; }

        public void Add(string text, Types view)
        {
            // Tag stores the view so SelectView can match buttons to it, and the lambda captures
            // view so executing the button selects it. For example, with CurrentView TimeEntry,
            // Add("Cost", Types.CostRecovery) adds an unhighlighted button.
            Buttons.Add(new Button(text, ImageKey.None, () => SelectView(view)) { Highlighted = view == CurrentView, Tag = view });
        }

        /// <summary>
        /// The view is stored before highlighting and before ViewChanged, so handlers see the new
        /// CurrentView. The event fires even when the same view is selected again. The foreach
        /// casts each item to Button, so Buttons must hold only buttons.
        /// </summary>
        public void SelectView(Types view)
        {
            CurrentView = view;
            foreach (Button button in Buttons)
            {
                button.Highlighted = Equals(button.Tag, view);
            }
            if (ViewChanged != null)
            {
                ViewChanged(this, new DataEventArgs<Types>(view));
            }
        }
    }
}
