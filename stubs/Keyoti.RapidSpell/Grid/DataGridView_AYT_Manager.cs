// Stand-in for the third-party spell checker's grid manager; own code, not the real library.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Keyoti.RapidSpell.Grid
{
    /// <summary>
    /// Checks the text of the grid's cell editors as the user types, once both the grid and the
    /// checker are set.
    /// </summary>
    public class DataGridView_AYT_Manager
    {
        DataGridView _dataGridView;

        public RapidSpellAsYouType RapidSpellAsYouType { get; set; }

        public DataGridView DataGridView
        {
            get { return _dataGridView; }
            set
            {
                if (_dataGridView != null)
                {
                    _dataGridView.EditingControlShowing -= DataGridView_EditingControlShowing;
                }
                _dataGridView = value;
                if (_dataGridView != null)
                {
                    _dataGridView.EditingControlShowing += DataGridView_EditingControlShowing;
                }
            }
        }

        void DataGridView_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            var textBox = e.Control as TextBox;
            if (textBox != null)
            {
                textBox.TextChanged -= TextBox_TextChanged;
                textBox.TextChanged += TextBox_TextChanged;
                Check(textBox);
            }
        }

        void TextBox_TextChanged(object sender, EventArgs e)
        {
            Check((TextBox)sender);
        }

        void Check(TextBox textBox)
        {
            if (RapidSpellAsYouType != null)
            {
                textBox.ForeColor = RapidSpellAsYouType.IsSpeltRight(textBox.Text) ? SystemColors.WindowText : Color.Red;
            }
        }
    }
}
