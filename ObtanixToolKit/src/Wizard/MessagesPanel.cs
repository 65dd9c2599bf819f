/*
 * Errors and warnings are kept in two lists under one lock, so adding, counting and joining them
 * can run on any thread. Only DisplayMessages touches the ListView, which it clears and refills
 * from both lists. Messages are never removed, so each display shows everything added so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Collects the errors and warnings of a settings conversion (they may come from the
    /// conversion's thread) and lists them, errors first, when DisplayMessages is called.
    /// </summary>
    public class MessagesPanel : UserControl, IUserMessages
    {
        /// <summary>
        /// One lock guards both lists, so ContainsMessages reads the two counts together.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<string> _errors = new List<string>();
        private readonly List<string> _warnings = new List<string>();
        private readonly ListView _listView = new ListView();

        public MessagesPanel()
        {
            _listView.Dock = DockStyle.Fill;
            _listView.View = View.Details;
            _listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            _listView.FullRowSelect = true;
            // Two columns: the kind ("Error" or "Warning") and the text. Each item's two strings
            // fill them in that order.
            _listView.Columns.Add("Type", 70);
            _listView.Columns.Add("Message", 600);
            _listView.Name = "_listView";
            Controls.Add(_listView);
        }

        public void AddError(string message)
        {
            lock (_lock)
            {
                _errors.Add(message);
            }
        }

        public void AddWarning(string message)
        {
            lock (_lock)
            {
                _warnings.Add(message);
            }
        }

        public bool ContainsMessages
        {
            get
            {
                lock (_lock)
                {
                    // False until a message of either kind is added.
                    return _errors.Count + _warnings.Count > 0;
                }
            }
        }

        public int ErrorCount
        {
            get
            {
                lock (_lock)
                {
                    return _errors.Count;
                }
            }
        }

        /// <summary>
        /// The errors, one a line.
        /// </summary>
        public string ErrorsAsString
        {
            get
            {
                lock (_lock)
                {
                    // There is no trailing newline, and with no errors the result is an empty
                    // string.
                    return string.Join(Environment.NewLine, _errors);
                }
            }
        }

        /// <summary>
        /// Shows the messages collected so far.
        /// </summary>
        public void DisplayMessages()
        {
            // BeginUpdate and EndUpdate keep the list from repainting once for each item added.
            _listView.BeginUpdate();
            _listView.Items.Clear();
            // The lock is held while items are added, so a message added meanwhile from another
            // thread waits and shows on the next call.
            lock (_lock)
            {
                foreach (string error in _errors)
                {
                    _listView.Items.Add(new ListViewItem(new[] { "Error", error }));
                }
                foreach (string warning in _warnings)
                {
                    _listView.Items.Add(new ListViewItem(new[] { "Warning", warning }));
                }
            }
            _listView.EndUpdate();
        }
    }
}
