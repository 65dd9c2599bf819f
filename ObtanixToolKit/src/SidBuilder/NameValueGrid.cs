using System.Windows.Forms;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// A two-column grid of fixed rows: a read-only key (a bit, an attribute) and the value typed
    /// for it.
    /// </summary>
    internal class NameValueGrid : DataGridView
    {
        public NameValueGrid(string keyHeader, string valueHeader)
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            Columns.Add("Key", keyHeader);
            Columns.Add("Value", valueHeader);
            Columns[0].ReadOnly = true;
            Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        /// <summary>
        /// The trimmed text of a row's value.
        /// </summary>
        public string ValueText(int row)
        {
            EndEdit();
            return (System.Convert.ToString(Rows[row].Cells[1].Value) ?? string.Empty).Trim();
        }
    }
}
