/*
 * Plain mutable record for one data item of a legacy interface specification. SidSpecReader fills
 * it one element at a time, then stores it in a lookup keyed by Name.
 */
namespace Obtanix.ToolKit.SidBuilder.Specification.Legacy
{
    public class DataItem
    {
        /********************************Public Methods*************************************/
        public DataItem()
        {
        }

        /********************************Private Members************************************/
        private string _programDefinedName;
        /// <summary>
        /// SidSpecReader uses this as its lookup key, so it must be non-null and unique within one
        /// file.
        /// </summary>
        private string _name;
        /// <summary>
        /// Holds default(Access) until an Access element is read.
        /// </summary>
        private Access _access;
        /// <summary>
        /// Created up front so the reader can set type details, enumeration entries and bit values
        /// without a null check.
        /// </summary>
        private DataType _dataType = new DataType();
        /// <summary>
        /// These limits and values stay as the file's raw text, unconverted, and are null when the
        /// element was absent or empty.
        /// </summary>
        private string _initialValue;
        private string _inputMinimum;
        private string _inputMaximum;
        private string _units;

        /***************************Public Properties***************************************/
        public DataType DataType
        {
            get { return this._dataType; }
            set { this._dataType = value; }
        }
        public string ProgramDefinedName
        {
            get { return this._programDefinedName; }
            set { this._programDefinedName = value; }
        }
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }
        public Access Access
        {
            get { return this._access; }
            set { this._access = value; }
        }
        public string InitialValue
        {
            get { return this._initialValue; }
            set { this._initialValue = value; }
        }
        public string InputMinimum
        {
            get { return this._inputMinimum; }
            set { this._inputMinimum = value; }
        }
        public string InputMaximum
        {
            get { return this._inputMaximum; }
            set { this._inputMaximum = value; }
        }
        public string Units
        {
            get { return this._units; }
            set { this._units = value; }
        }
    }
}
