using System.Collections.Generic;
using System.Windows.Forms;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// Edits the messages a function shows for the error codes the device answers with: one row
    /// per code.
    /// </summary>
    public class FunctionErrorMessagesEditorPanel : UserControl
    {
        private readonly DataGridView _grid = new DataGridView();

        public FunctionErrorMessagesEditorPanel()
        {
            _grid.Dock = DockStyle.Fill;
            _grid.RowHeadersVisible = false;
            _grid.Columns.Add("Code", "Error Code");
            _grid.Columns.Add("Message", "Message");
            _grid.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            Controls.Add(_grid);
        }

        /// <summary>
        /// The rows as a new dictionary; rows whose code is not a number are left out (see
        /// ValidateMessages).
        /// </summary>
        public Dictionary<int, string> ErrorMessages
        {
            get
            {
                var messages = new Dictionary<int, string>();
                foreach (DataGridViewRow row in Rows())
                {
                    int code;
                    if (int.TryParse(Text(row, 0), out code))
                        messages[code] = Text(row, 1);
                }
                return messages;
            }
            set
            {
                _grid.Rows.Clear();
                if (value == null)
                    return;
                foreach (KeyValuePair<int, string> pair in value)
                    _grid.Rows.Add(pair.Key.ToString(), pair.Value);
            }
        }

        /// <summary>
        /// Every row needs a numeric code of its own and a message; the first fault found is shown
        /// to the user.
        /// </summary>
        public bool ValidateMessages(IWin32Window owner)
        {
            var codes = new HashSet<int>();
            foreach (DataGridViewRow row in Rows())
            {
                int code;
                string fault = null;
                if (!int.TryParse(Text(row, 0), out code))
                    fault = "The error code \"" + Text(row, 0) + "\" is not a number.";
                else if (!codes.Add(code))
                    fault = "The error code " + code + " is given more than once.";
                else if (Text(row, 1).Length == 0)
                    fault = "The error code " + code + " has no message.";
                if (fault != null)
                {
                    MessageBox.Show(owner, fault, "Error Messages", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

        private IEnumerable<DataGridViewRow> Rows()
        {
            _grid.EndEdit();
            foreach (DataGridViewRow row in _grid.Rows)
            {
                if (!row.IsNewRow)
                    yield return row;
            }
        }

        private static string Text(DataGridViewRow row, int column)
        {
            return (System.Convert.ToString(row.Cells[column].Value) ?? string.Empty).Trim();
        }
    }
}
