using System;
using System.Collections;
using System.Linq;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A table that looks its output up in an output array: index array i is searched with the
    /// value of input parameter i. It is named after its output array. With range indexing the
    /// output has one element less than the index sizes' product.
    /// </summary>
    [Serializable]
    public class LookupTableDescriptor : IParameterDescriptor
    {
        private readonly ParameterDescriptor _outputArrayDescriptor;
        private readonly ParameterDescriptor[] _indexArrayDescriptors;
        private readonly ParameterName[] _inputParameterNames;

        public LookupTableDescriptor(ParameterDescriptor outputArrayDescriptor, ParameterDescriptor[] indexArrayDescriptors, ParameterName[] inputParameterNames)
        {
            _outputArrayDescriptor = outputArrayDescriptor;
            _indexArrayDescriptors = indexArrayDescriptors;
            _inputParameterNames = inputParameterNames;
        }

        public ParameterName Name => _outputArrayDescriptor.Name;

        public ParameterDescriptor OutputArrayDescriptor => _outputArrayDescriptor;

        public ParameterDescriptor[] IndexArrayDescriptors => _indexArrayDescriptors;

        public ParameterName[] InputParameterNames => _inputParameterNames;

        public int IndexCount => _indexArrayDescriptors.Length;

        public bool IsRangeIndexing
        {
            get
            {
                int product = _indexArrayDescriptors.Aggregate(1, (size, index) => size * ((IArrayDescriptor)index.DataTypeDescriptor).Size);
                return ((IArrayDescriptor)_outputArrayDescriptor.DataTypeDescriptor).Size == product - 1;
            }
        }

        public bool IsHidden => _outputArrayDescriptor.IsHidden;

        public bool SupportsTextSearch => false;

        public bool AllowSettingsCreationFromDefaultValues
        {
            get { return _outputArrayDescriptor.AllowSettingsCreationFromDefaultValues && _indexArrayDescriptors.All(index => index.AllowSettingsCreationFromDefaultValues); }
        }

        /// <summary>
        /// False when an input parameter is not in the table.
        /// </summary>
        public bool HasValidDependencies(IDictionary parameterDescriptors)
        {
            return _inputParameterNames.All(parameterDescriptors.Contains);
        }

        public override string ToString() => Name.DisplayName;
    }
}
