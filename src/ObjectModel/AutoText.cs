using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// The auto text entries: a shortcut and the text it stands for.
    /// </summary>
    public class AutoTextCollection : Dictionary<string, string>
    {
        public AutoTextCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    /// <summary>
    /// Expands auto text shortcuts in the text box being edited: a shortcut followed by a space or
    /// punctuation, or left at the end when the text box is left, is replaced with its text.
    /// </summary>
    public class AutoTextComponent
    {
        readonly AutoTextCollection _autoTexts;
        TextBox _textComponent;

        public AutoTextComponent(AutoTextCollection autoTexts)
        {
            _autoTexts = autoTexts;
        }

        public TextBox TextComponent
        {
            get { return _textComponent; }
            set
            {
                if (_textComponent != null)
                {
                    _textComponent.KeyPress -= TextComponent_KeyPress;
                    _textComponent.Leave -= TextComponent_Leave;
                }
                _textComponent = value;
                if (_textComponent != null)
                {
                    _textComponent.KeyPress += TextComponent_KeyPress;
                    _textComponent.Leave += TextComponent_Leave;
                }
            }
        }

        public void ProcessAutoTextLeave()
        {
            if (_textComponent != null)
            {
                Expand(_textComponent.Text.Length);
            }
        }

        void TextComponent_Leave(object sender, EventArgs e)
        {
            ProcessAutoTextLeave();
        }

        void TextComponent_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsWhiteSpace(e.KeyChar) || char.IsPunctuation(e.KeyChar))
            {
                Expand(_textComponent.SelectionStart);
            }
        }

        /// <summary>
        /// Replaces the word that ends at the given position when it is a shortcut.
        /// </summary>
        void Expand(int end)
        {
            string text = _textComponent.Text;
            int start = end;
            while (start > 0 && char.IsLetterOrDigit(text[start - 1]))
            {
                start--;
            }
            string expansion;
            if (start == end || !_autoTexts.TryGetValue(text.Substring(start, end - start), out expansion))
            {
                return;
            }
            _textComponent.Text = text.Substring(0, start) + expansion + text.Substring(end);
            _textComponent.SelectionStart = start + expansion.Length;
        }
    }
}
