/*
 * Describes a lookup table parameter built from an output array and a set of index arrays, where
 * each index array is paired by position with an input parameter named in InputParameterNames. The
 * table takes its name and display text from the output array. Validate first reports any unset
 * part and any input name absent from the document's parameters. It stops if a part is unset or
 * the counts differ. Otherwise it checks each input and index pair for presence, numeric types and
 * matching data type through ValidateInputAndIndex and AreSameDataType.
 */
using System;
using Obtanix.Sid.Descriptors;
using Obtanix.Sid;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors {
    class LookupTableDescriptor : IParameterDescriptor {
        /// <summary>
        /// Name and ToString both read from this descriptor.
        /// </summary>
        private readonly SpecItemDescriptor _outputArrayDescriptor;
        private readonly SpecItemDescriptor[] _indexArrayDescriptors;
        private readonly ParameterName[] _inputParameterNames;

        public LookupTableDescriptor(
            SpecItemDescriptor outputArrayDescriptor,
            SpecItemDescriptor[] indexArrayDescriptors,
            ParameterName[] inputParameterNames) {
            _outputArrayDescriptor = outputArrayDescriptor;
            _indexArrayDescriptors = indexArrayDescriptors;
            _inputParameterNames = inputParameterNames;
        }

        public ParameterName Name {
            get {
                return _outputArrayDescriptor.Name;
            }
        }

        /// <summary>
        /// Number of index arrays, which Validate requires to equal the number of input parameter
        /// names.
        /// </summary>
        public int IndexCount {
            get { return _indexArrayDescriptors.Length; ; }
        }

        public SpecItemDescriptor OutputArrayDescriptor {
            get { return _outputArrayDescriptor; }
        }

        public SpecItemDescriptor[] IndexArrayDescriptors {
            get { return _indexArrayDescriptors; }
        }

        public ParameterName[] InputParameterNames {
            get { return _inputParameterNames; }
        }

        public SpecItemDescriptor[] LookupTableArrayDescriptors {
            get {
                // Puts the output array first, then the index arrays in their order. With two
                // index arrays the result has three entries: output, index 0, index 1.
                SpecItemDescriptor[] output = new SpecItemDescriptor[1 + _indexArrayDescriptors.Length];
                output[0] = _outputArrayDescriptor;
                for (int i = 0; i < _indexArrayDescriptors.Length; ++i) {
                    output[i + 1] = _indexArrayDescriptors[i];
                }
                return output;
            }
        }

        #region Overrides

        public override string ToString() {
            return _outputArrayDescriptor.Name.DisplayName;
        }
        #endregion

        #region IParameterDescriptor Members

        public void Validate(IUserMessages messages, SidSpecDocument sidSpecDocument) {
            if (OutputArrayDescriptor == null) {
                messages.AddError("Lookup Table: " + this.Name + " has not had an OutputArrayDescriptor assigned.");
            }
            if (IndexArrayDescriptors == null) {
                messages.AddError("Lookup Table: " + this.Name + " has not had IndexArrayDescriptors assigned.");
            }
            if (InputParameterNames == null) {
                messages.AddError("Lookup Table: " + this.Name + " has not had InputParameterNames assigned.");
            } else {
                foreach (ParameterName pn in InputParameterNames) {
                    // A null lookup result counts as a missing input parameter.
                    if (sidSpecDocument.AllParameterDescriptors[pn] == null) {
                        messages.AddError("Lookup Table: " + Name + " InputParameter: " + pn.EscapedName
                            + " is not included in the Items list.");
                    }
                }
            }

            // The per-pair checks below index all three parts, so they run only when every part is
            // set.
            if (OutputArrayDescriptor == null || IndexArrayDescriptors == null || InputParameterNames == null) return;

            // Pairs are matched by position, so the counts must agree. For example, two input
            // names with three index arrays is reported once, and no pair is checked.
            if (InputParameterNames.Length != IndexArrayDescriptors.Length) {
                messages.AddError("Lookup Table: " + this.Name + " input parameter count and index array count are not equal.");
                return;
            }
            for (int index = 0; index < InputParameterNames.Length; ++index) {
                ValidateInputAndIndex(index, messages, sidSpecDocument);
            }
        }

        private void ValidateInputAndIndex(
            int index,
            IUserMessages messages,
            SidSpecDocument sidSpecDocument) {
            ParameterName inputParameterName = InputParameterNames[index];
            // The element data type of the index array is taken from ArrayItems[0] of this cast.
            MultiParamArrayParameterDescriptor indexArrayDescriptor = IndexArrayDescriptors[index] as MultiParamArrayParameterDescriptor;
            // The uncast item supplies the name used in messages.
            SpecItemDescriptor indexSpecItem = IndexArrayDescriptors[index];

            SpecItemDescriptor inputSpecItem =
                (SpecItemDescriptor)sidSpecDocument.AllParameterDescriptors[inputParameterName];
            // Input parameter must be present.
            if (inputSpecItem == null) {
                messages.AddError("Index array: " + indexSpecItem.Name.DisplayName + " InputParameter: " +
                    inputParameterName.EscapedName + " is not present in the parameters list.");
                return;
            }
            // Both must be numeric
            if (!(indexArrayDescriptor.ArrayItems[0].DataType is INumericDescriptor) ||
                !(inputSpecItem.DataTypeDescriptor is INumericDescriptor)) {
                messages.AddError("Index array: " + indexSpecItem.Name.DisplayName + " InputParameter: " +
                    inputParameterName.EscapedName + " must both be numeric.");
                return;
            }
            // Be of the same data type (just Fixed real vs Float, not scaling for this)
            if (!AreSameDataType(inputSpecItem, indexArrayDescriptor)) {
                messages.AddError("Lookup table " + Name + ": Input parameter " + inputParameterName.EscapedName
                    + " has different data type than index array.");
            }
        }

        private bool AreSameDataType(SpecItemDescriptor input, MultiParamArrayParameterDescriptor indexArray) {
            IDataTypeDescriptor inputDataType = input.DataTypeDescriptor;
            // The input counts as transformed only when it is a ComputedParameterDescriptor whose
            // expression HasAnEffect.
            bool inputDataTypeHasAnEffect =
                input is ComputedParameterDescriptor && (input as ComputedParameterDescriptor).ExpressionDescriptor.HasAnEffect;

            IDataTypeDescriptor indexArrayDataType = indexArray.ArrayItems[0].DataType;
            var expression = ((MultiParameterArrayDescriptor)indexArray.DataTypeDescriptor).Expression;
            // The index array counts as transformed when its MultiParameterArrayDescriptor has a
            // non-null expression with HasAnEffect.
            bool indexArrayHasAnEffectDataType = expression != null && expression.HasAnEffect;

            // Two transformed sides match without comparing types. Two untransformed sides must
            // have Equal data types. A mix never matches: for example, a computed input with an
            // effective expression against an index array with no expression returns false even if
            // both are FloatDescriptor.
            return (inputDataTypeHasAnEffect && indexArrayHasAnEffectDataType) ||
                    (!inputDataTypeHasAnEffect && !indexArrayHasAnEffectDataType &&
                    inputDataType.Equals(indexArrayDataType));
        }

        /// <summary>
        /// Lookup tables are never hidden, whatever the access of their arrays.
        /// </summary>
        public bool IsHidden { get { return false; } }

        /// <summary>
        /// Lookup tables are always left out of text search.
        /// </summary>
        public bool SupportsTextSearch {
            get { return false; }
        }

		#endregion
	}
}
