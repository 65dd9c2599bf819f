/*
 * Describes a computed, read-only parameter from the specification file whose value comes from an
 * ExpressionDescriptor rather than being stored directly. The constructor always passes a
 * default-precision FloatDescriptor to the base as the data type, so callers cannot choose the
 * type. Range limits, data type, initial value and non-volatile group are re-exposed as hidden,
 * get-only properties, which keeps them out of property grids and stops them being set through
 * this type. Validate reports an error when the access type has been moved away from ReadOnly.
 */
using System.ComponentModel;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    /// <summary>
    /// Represents a single computed read-only parameter as represented in the specification file.
    /// </summary>
    internal class ComputedParameterDescriptor : SpecItemDescriptor
    {
        private ExpressionDescriptor _expressionDescriptor;

        public ComputedParameterDescriptor(
            string name,
            AccessType access,
            int readSecurityLevel,
            int writeSecurityLevel,
            TextValue initialValue,
            RangeLimitDescriptor minimum,
            RangeLimitDescriptor maximum,
            string units,
            string description,
            uint nonVolatileGroupId,
            ExpressionDescriptor expressionDescriptor
            )
            : base(name, access, new FloatDescriptor(FloatDescriptor.PrecisionEnum.DEFAULT), readSecurityLevel, writeSecurityLevel, initialValue,
                   minimum, maximum, units, description, nonVolatileGroupId)
        {
            _expressionDescriptor = expressionDescriptor;
        }

		public ComputedParameterDescriptor( ComputedParameterDescriptor descriptor )
			: base( descriptor )
		{
			// Takes the expression from the source descriptor, after the base constructor has
			// copied the shared fields.
			_expressionDescriptor = descriptor.ExpressionDescriptor;
		}

        public ExpressionDescriptor ExpressionDescriptor
        {
            get { return _expressionDescriptor; }
			set { _expressionDescriptor = value; }
        }

        [Browsable(false)]
        public new RangeLimitDescriptor Maximum
        {
            get
            {
                return base.Maximum;
            }
        }

        [Browsable(false)]
        public new RangeLimitDescriptor Minimum
        {
            get
            {
                return base.Minimum;
            }
        }

        [Browsable(false)]
        public new DataTypeProperty DataType
        {
            get
            {
                return base.DataType;
            }
        }

        [Browsable(false)]
        public new TextValue InitialValue
        {
            get
            {
                return base.InitialValue;
            }
        }

		[Browsable( false )]
		public new uint NonVolatileGroupId
		{
			get
			{
				return base.NonVolatileGroupId;
			}
		}

        /// <summary>
        /// Only the access rule is checked here: if the item started as ReadOnly, any other current
        /// Access is reported as an error through messages.
        /// </summary>
        public override void Validate(IUserMessages messages)
        {
            if (this.InitialAccess == AccessType.ReadOnly && Access != AccessType.ReadOnly)
            {
                messages.AddError("Parameter: " + Name.DisplayName + " must have ReadOnly access because the device only supports ReadOnly access for this parameter.");
            }
        }
    }
}
