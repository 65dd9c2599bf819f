/*
 * Builds the description of a function item from a SID XML node and registers it by name. The
 * static Parse wraps the XML constructor and adds the result to a shared table, so a
 * FormatException from the constructor leaves only a trace line and no entry. The XML constructor
 * reads the Name attribute and sends InvokeDataItem, ResultDataItem and ParameterDataItem children
 * through DataItemParser into three tables. It then keeps one invoke and one result descriptor.
 * The other constructor takes all parts ready-made.
 */
using System.Collections;
using System.Xml;
using System.Diagnostics;

namespace Obtanix.Sid.Descriptors
{
    [System.Serializable]
	public class LegacyFunction1Descriptor : IFunctionDescriptor, IParameterDescriptor
	{
        /// <param name="schemaVersion">
        /// The schema version number of the SID file.
        /// </param>
        /// <param name="functionNode">
        /// The XmlNode containing the LegacyFunction1Descriptor definition.
        /// </param>
        public static void Parse(string schemaVersion, XmlNode functionNode, Hashtable functionDescriptors)
        {
            // Only FormatException is caught here: a second descriptor with the same Name makes
            // Hashtable.Add throw ArgumentException, which reaches the caller.
            try
            {
                LegacyFunction1Descriptor descriptor = new LegacyFunction1Descriptor(schemaVersion, functionNode);

                // Add the function descriptor to the table of functions up the function tree.
                functionDescriptors.Add(descriptor.Name, descriptor);
            }
            catch (System.FormatException e)
            {
                Trace.WriteLine("FormatException in LegacyFunction1Descriptor: " + e.Message);
            }
        }
        public LegacyFunction1Descriptor(string schemaVersion, XmlNode functionNode)
        {
            // The invoke and result tables are local and only one entry of each survives, while
            // the parameter table is kept whole in _parameterDescriptors.
            Hashtable invokeDescriptors = new Hashtable();
            Hashtable resultsDescriptors = new Hashtable();
            _parameterDescriptors = new Hashtable();

            foreach (XmlNode node in functionNode.Attributes)
            {
                if (node.Name.Equals("Name"))
                {
                    _name = new ParameterName(node.Value);
                }
                else
                {
                    // _name is still null in this message when the unexpected attribute comes
                    // before Name.
                    Trace.WriteLine(string.Format("Unexpected attribute ({0}) in LegacyFunction1 ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }
            foreach (XmlNode node in functionNode.ChildNodes)
            {
                if (node.Name.Equals("InvokeDataItem"))
                {
                    // Each DataItemParser gets the table that matches the element kind, so the
                    // element name alone decides whether an item becomes the invoke, result or
                    // extra parameter descriptor.
                    new DataItemParser(schemaVersion, node, null, invokeDescriptors, null).ParseDataItem();
                }
                else if (node.Name.Equals("ResultDataItem"))
                {
                    new DataItemParser(schemaVersion, node, null, resultsDescriptors, null).ParseDataItem();
                }
                else if (node.Name.Equals("ParameterDataItem"))
                {
                    new DataItemParser(schemaVersion, node, null, _parameterDescriptors, null).ParseDataItem();
                }
                else
                {
                    Trace.WriteLine(string.Format("Unexpected child node ({0}) in LegacyFunction1 ({1}) in SID file.", node.Name, _name), "SID Parser");
                }
            }
            // A function needs a name plus at least one invoke and one result item. Without them
            // the constructor throws FormatException, which Parse turns into a trace line.
            if (_name == null || invokeDescriptors.Count < 1 || resultsDescriptors.Count < 1)
            {
                Trace.WriteLine(string.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name), "SID Parser");
                throw new System.FormatException(string.Format("Missing attribute(s) in LegacyFunction1 definition for {0} in SID file.", _name));
            }
            else
            {
                // The first value from a Hashtable enumerator is taken. Hashtable order follows
                // hashing, not document order, so with several InvokeDataItem or ResultDataItem
                // elements the file does not decide which one is kept. A value that is not a
                // ParameterDescriptor throws InvalidCastException.
                IEnumerator enumerator = invokeDescriptors.Values.GetEnumerator();
                enumerator.MoveNext();
                _invokeParameterDescriptor = (ParameterDescriptor)enumerator.Current;
                enumerator = resultsDescriptors.Values.GetEnumerator();
                enumerator.MoveNext();
                _resultParameterDescriptor = (ParameterDescriptor)enumerator.Current;
            }
        }
        /// <summary>
        /// Nothing is checked here, and the dictionary reference is stored as given, so later
        /// changes to that dictionary show through ParameterDescriptors.
        /// </summary>
        public LegacyFunction1Descriptor(string name, ParameterDescriptor invokeParameterDescriptor,
                                  ParameterDescriptor resultParameterDescriptor, IDictionary parameterDescriptors)
        {
            _name = new ParameterName(name);
            _invokeParameterDescriptor = invokeParameterDescriptor;
            _resultParameterDescriptor = resultParameterDescriptor;
            _parameterDescriptors = parameterDescriptors;
        }

        public ParameterName Name
        {
            get { return _name; }
        }

        public bool SupportsTextSearch
        {
            get { return false; }
        }

        public bool IsHidden
        {
            get { return false; }
        }

        public ParameterDescriptor InvokeParameterDescriptor
        {
            get { return _invokeParameterDescriptor; }
        }
        public ParameterDescriptor ResultParameterDescriptor
        {
            get { return _resultParameterDescriptor; }
        }

        public IDictionary ParameterDescriptors
        {
            get { return _parameterDescriptors; }
        }

        public static string InvokeValue = "1";
        public static uint InvokeReadyValue = 0;
        public static uint InProgressValue = 0;
        public static uint ReadyValue = 1;
        public static uint ErrorValue = 2;

        private ParameterName _name;
        private ParameterDescriptor _invokeParameterDescriptor;
        private ParameterDescriptor _resultParameterDescriptor;
        private IDictionary _parameterDescriptors;
	}
}
