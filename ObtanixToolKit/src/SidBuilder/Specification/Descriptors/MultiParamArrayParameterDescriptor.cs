/*
 * Describes an array parameter in a specification. Its data type descriptor is cast to
 * MultiParameterArrayDescriptor, and that object holds the element list and the expression this
 * class exposes. Expressions are checked before they are stored, and any that name a parameter are
 * rejected. Validation runs the base checks, then the array descriptor's own checks, then a range
 * check on each initial element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Editors;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
    class MultiParamArrayParameterDescriptor : SpecItemDescriptor
    {
        /// <summary>
        /// The base constructor stores the data type descriptor first, so ArrayDescriptor can reach
        /// it here. If the expression check throws, construction stops.
        /// </summary>
        public MultiParamArrayParameterDescriptor( string name, AccessType access, IDataTypeDescriptor dataTypeDescriptor, int readSecurityLevel, int writeSecurityLevel, TextValue initialValue, 
            RangeLimitDescriptor minimum, RangeLimitDescriptor maximum, string units, string description, uint nonVolatileGroupId, ExpressionDescriptor expressionDescriptor ) 
            : base( name, access, dataTypeDescriptor, readSecurityLevel, writeSecurityLevel, initialValue, minimum, maximum, units, description, nonVolatileGroupId )
        {
            AssertValidExpression( expressionDescriptor );
            ArrayDescriptor.Expression = expressionDescriptor;
        }

        /// <summary>
        /// Copies the expression reference from the source's array descriptor onto the array
        /// descriptor that base(descriptor) set up for this instance.
        /// </summary>
        public MultiParamArrayParameterDescriptor( MultiParamArrayParameterDescriptor descriptor ) : base( descriptor )
        {
            ArrayDescriptor.Expression = descriptor.ArrayDescriptor.Expression;
        }

        /// <summary>
        /// ArrayEditor edits the list in a property grid. Get and set pass straight through to the
        /// array descriptor's element list.
        /// </summary>
        [Editor( typeof( ArrayEditor ), typeof( UITypeEditor ) )]
        public List<MultiParamArrayElementDescriptor> ArrayItems
        {
            get { return ArrayDescriptor.ElementDescriptors; }
            set { ArrayDescriptor.ElementDescriptors = value;}
        }

        /// <summary>
        /// The setter throws NullReferenceException on null and throws Exception if the expression
        /// names a parameter. Only an expression that passes both checks replaces the stored one.
        /// </summary>
        public ExpressionDescriptor ExpressionDescriptor
        {
            get { return ArrayDescriptor.Expression; }
            set
            {
                if(value == null)
                    throw new NullReferenceException();
                var expressionDescriptor = value;
                AssertValidExpression( expressionDescriptor );
                ArrayDescriptor.Expression = expressionDescriptor;
            }
        }

        /// <summary>
        /// Hides the base property only to mark it ReadOnly for property editors. Reads and writes
        /// still go to the base value.
        /// </summary>
        [ReadOnly(true)]
        public new uint NonVolatileGroupId
        {
            get{ return base.NonVolatileGroupId; }
            set{ base.NonVolatileGroupId = value;}
        }

        /// <summary>
        /// Every message is prefixed "Array &lt;display name&gt;: " so errors from the array
        /// descriptor and from the initial-value check can be traced to this array.
        /// </summary>
        public override void Validate( IUserMessages messages )
        {
            base.Validate( messages );
            string messagePrefix = "Array " + Name.DisplayName + ": ";
            var parameterArrayDescriptor = (MultiParameterArrayDescriptor)DataTypeDescriptor;
            parameterArrayDescriptor.Validate( messagePrefix, messages );
            ValidateInitialValue( messagePrefix, messages );
        }

        /// <summary>
        /// Returns without a message unless the element type is numeric and the initial value,
        /// minimum and maximum all parse. An inclusive bound allows equality. With minimum 0
        /// inclusive and maximum 10 exclusive, elements 0 and 5 pass and 10 fails. hasError
        /// accumulates, so the loop breaks at the first bad element and reports just one error.
        /// </summary>
        void ValidateInitialValue( string messagePrefix, IUserMessages messages )
        {
            var parameterArrayDescriptor = (MultiParameterArrayDescriptor) DataTypeDescriptor;
            if(!(parameterArrayDescriptor.DataTypeDescriptor is INumericDescriptor) || !DataTypeDescriptor.CanParse(InitialValue)
                || Minimum == null || !DataTypeDescriptor.CanParse(Minimum.ConstantValue)
                || Maximum == null || !DataTypeDescriptor.CanParse(Maximum.ConstantValue) )
                return;
            bool hasError = false;
            foreach(var value in InitialValue.Elements)
            {
                double initialValue = value.AsDouble();
                double minValue     = Minimum.ConstantValue.AsDouble();
                double maxValue     = Maximum.ConstantValue.AsDouble();
                hasError |= (Minimum.Inclusive ? (initialValue < minValue) : (initialValue <= minValue));
                hasError |= (Maximum.Inclusive ? (initialValue > maxValue) : (initialValue >= maxValue));
                if(hasError)
                {
                    messages.AddError( messagePrefix + "the initial value is outside of the valid range.");
                    break;
                }

            }
        }

        /// <summary>
        /// A non-empty parameter name marks an array derived from another array, which is refused
        /// with a thrown Exception.
        /// </summary>
        void AssertValidExpression(ExpressionDescriptor expression )
        {
            if(!String.IsNullOrEmpty( expression.ParameterName.DisplayName ))
                throw new Exception("Expression Parameter Name must be empty.  Arrays can't be derived from other arrays.");
        }

        /// <summary>
        /// The cast throws InvalidCastException if the data type descriptor is some other kind.
        /// </summary>
        MultiParameterArrayDescriptor ArrayDescriptor
        {
            get{ return (MultiParameterArrayDescriptor) DataTypeDescriptor; }
        }
    }
}
