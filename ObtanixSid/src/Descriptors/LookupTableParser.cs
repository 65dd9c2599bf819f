/*
 * Builds a lookup table descriptor from one table element. It looks up the output and index arrays
 * in the array dictionary and checks each input against the parameter dictionary. Multiplying the
 * index sizes gives the element count the output must match. Construct it with those dictionaries
 * and call ParseTable; only a table that passes every check is added to the lookup-table
 * dictionary. Passing the checks also marks its index arrays as needing ascending elements.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Parses a LookupTable element: &lt;LookupTable OutputArray="..."&gt; with one
    /// &lt;Index Name="array" Input="parameter"/&gt; per input. The arrays and inputs must be
    /// defined before the table, and the output must have as many elements as the index sizes'
    /// product, or one less. A table that fails a check is traced and left out; its index arrays
    /// must ascend.
    /// </summary>
    internal class LookupTableParser
    {
        private readonly XmlNode _tableNode;
        private readonly IDictionary _lookupTableDescriptors;
        private readonly IDictionary _arrayDescriptors;
        private readonly IDictionary _parameterDescriptors;

        public LookupTableParser(XmlNode tableNode, IDictionary lookupTableDescriptors, IDictionary arrayDescriptors, IDictionary parameterDescriptors)
        {
            _tableNode = tableNode;
            _lookupTableDescriptors = lookupTableDescriptors;
            _arrayDescriptors = arrayDescriptors;
            _parameterDescriptors = parameterDescriptors;
        }

        public void ParseTable()
        {
            string outputName = _tableNode.Attributes["OutputArray"]?.Value;
            // A name with no matching array, or an entry that is not a ParameterDescriptor, leaves
            // the output null. That is reported only after the index loop.
            ParameterDescriptor output = outputName == null ? null : _arrayDescriptors[new ParameterName(outputName)] as ParameterDescriptor;
            List<ParameterDescriptor> indexArrays = new List<ParameterDescriptor>();
            List<ParameterName> inputs = new List<ParameterName>();
            int requiredSize = 1;
            foreach (XmlNode indexNode in _tableNode.ChildNodes)
            {
                // Null-conditional access covers child nodes without attributes, such as text or
                // comments, which then fail the Index check.
                string indexName = indexNode.Attributes?["Name"]?.Value;
                string inputName = indexNode.Attributes?["Input"]?.Value;
                ParameterDescriptor indexArray = indexName == null ? null : _arrayDescriptors[new ParameterName(indexName)] as ParameterDescriptor;
                if (!indexNode.Name.Equals("Index") || indexArray == null || inputName == null ||
                    !_parameterDescriptors.Contains(new ParameterName(inputName)))
                {
                    Fail(string.Format("Invalid Index ({0}, input {1})", indexName, inputName));
                    // One bad index abandons the whole table, so nothing is added and no index
                    // array is marked.
                    return;
                }
                indexArrays.Add(indexArray);
                inputs.Add(new ParameterName(inputName));
                // Index sizes 3 and 4 give a required size of 12.
                requiredSize *= ((IArrayDescriptor)indexArray.DataTypeDescriptor).Size;
            }
            if (output == null || indexArrays.Count < 1)
            {
                Fail("Missing output array or index");
                return;
            }
            int outputSize = ((IArrayDescriptor)output.DataTypeDescriptor).Size;
            // With a required size of 12, an output of 12 or 11 elements is accepted; 11 is the
            // range-indexing case.
            if (outputSize != requiredSize && outputSize != requiredSize - 1)
            {
                Fail("The output array does not fit the index sizes");
                return;
            }
            foreach (ParameterDescriptor indexArray in indexArrays)
            {
                // Only index arrays whose type is ArrayDescriptor get the ascending restriction;
                // other IArrayDescriptor types are left unchanged.
                if (indexArray.DataTypeDescriptor is ArrayDescriptor)
                {
                    ((ArrayDescriptor)indexArray.DataTypeDescriptor).IsMonotonicRestricted = true;
                }
            }
            LookupTableDescriptor descriptor = new LookupTableDescriptor(output, indexArrays.ToArray(), inputs.ToArray());
            // The table is keyed by its output array's name.
            _lookupTableDescriptors.Add(descriptor.Name, descriptor);
        }

        private void Fail(string message)
        {
            // Reads OutputArray again so the message names the table even when the output array
            // was never found.
            Trace.WriteLine(string.Format("{0} in Lookup Table ({1}) in SID file.", message, _tableNode.Attributes["OutputArray"]?.Value), "SID Parser");
        }
    }
}
