namespace Obtanix.ToolKit.SidBuilder.Specification.Legacy
{
    /// <summary>
    /// Legacy, migration support code.  DO NOT USE for new code.
    /// </summary>
    public class EnumerationDataType
    {
        /// <summary>
        /// Legacy member, used only in migration support code.
        /// </summary>
        private string _name;

        /// <summary>
        /// Legacy member, used only in migration support code.
        /// </summary>
        private string _value;

        /// <summary>
        /// Constructor that just initializes an empty <see cref="EnumerationDataType"/>.
        /// </summary>
        public EnumerationDataType()
        {
        }

        /// <summary>
        /// Legacy POROP used only in migration support code.
        /// </summary>
        public string Name
        {
            // Plain storage with no checks. Null and empty names are accepted and returned
            // unchanged, and a new instance holds null in both Name and Value.
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Legacy POROP used only in migration support code.
        /// </summary>
        public string Value
        {
            // Value is kept as text and is never converted or checked against Name.
            get
            {
                return _value;
            }

            set
            {
                _value = value;
            }
        }
    }
}
