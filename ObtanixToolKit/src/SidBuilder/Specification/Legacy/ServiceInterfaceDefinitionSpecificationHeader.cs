namespace Obtanix.ToolKit.SidBuilder.Specification.Legacy
{
    /// <summary>
    /// A mutable settings header from a SID spec.
    /// </summary>
    public class ServiceInterfaceDefinitionSpecificationHeader
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceInterfaceDefinitionSpecificationHeader"/> class.
        /// </summary>
        public ServiceInterfaceDefinitionSpecificationHeader()
        {
        }

        /// <summary>
        /// SID name variable.
        /// </summary>
        public string SIDNameVariable
        {
            get { return _sidNameVariable; }
            set { _sidNameVariable = value; }
        }

        /// <summary>
        /// Word size.
        /// </summary>
        public string WordSize
        {
            get { return _wordSize; }
            set { _wordSize = value; }
        }

        #region Private Fields
        /// <summary>
        /// Both values are kept as the raw strings given. Nothing is parsed or checked here, and
        /// both start as null.
        /// </summary>
        string _sidNameVariable;
        string _wordSize;
        #endregion
    }
}
