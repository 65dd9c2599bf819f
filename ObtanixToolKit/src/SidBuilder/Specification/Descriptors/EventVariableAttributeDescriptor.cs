namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    using System;
    using System.ComponentModel;
    using Obtanix.Sid.Descriptors;

    /// <summary>
    /// Represents an event variable attribute descriptor.
    /// </summary>
    public sealed class EventVariableAttributeDescriptor : EventAttributeDescriptor
    {
        #region Public Methods and Operators

        /// <summary>
        /// Constructs the EventVariableAttributeDescriptor.
        /// </summary>
        /// <param name="dataTypeDescriptor">
        /// <see cref="Obtanix.Sid.Descriptors.IDataTypeDescriptor"/> object that represents the data type of the ToolParameterType.
        /// </param>
        /// <param name="name">Name of the event variable attribute.</param>
        public EventVariableAttributeDescriptor(IDataTypeDescriptor dataTypeDescriptor, string name) :
            base(dataTypeDescriptor, name, false)
        {
            // Checked after the base constructor has already run, so the base receives the null
            // first; this rejects it all the same.
            if (dataTypeDescriptor == null)
            {
                throw new ArgumentNullException("dataTypeDescriptor", "Value can not be null.");
            }
        }

        /// <summary>
        /// Gets the data type of the variable attribute.
        /// </summary>
        [ReadOnly(true)]
        [Description("The data type of the variable attribute.")]
        [DisplayName("Data Type Descriptor")]
        public override object DataTypeDescriptorObject
        {
            get
            {
                return DataTypeDescriptor;
            }

            // The setter does nothing so the property grid cannot change the type; it stays read
            // only.
            set
            {
            }
        }

        /// <summary>
        /// Clones the EventVariableAttributeDescriptor object.
        /// </summary>
        /// <returns>Returns the cloned EventVariableAttributeDescriptor object.</returns>
        public override object Clone()
        {
            // Description is copied too, since the constructor takes only the type and name.
            return new EventVariableAttributeDescriptor(DataTypeDescriptor, Name) { Description = Description };
        }
        #endregion
    }
}
