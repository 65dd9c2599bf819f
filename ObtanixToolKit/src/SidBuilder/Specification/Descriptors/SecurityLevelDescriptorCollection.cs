/*
 * Holds security level descriptors in a list and keeps each descriptor's number equal to its
 * 1-based position. Add passes Count + 1 to the descriptor's SetNumber, and Remove and Move
 * renumber the whole list afterwards. Parse builds a collection from the "Level" children of an
 * XML node, reading each level's Name and Number and adding it through Add. IsValid and Write
 * simply hand each descriptor, in list order, the messages sink or the XML writer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace Obtanix.ToolKit.SidBuilder.Specification.Descriptors
{
	public class SecurityLevelDescriptorCollection : ICollection<SecurityLevelDescriptor>
	{
		#region Variables and Properties

		List<SecurityLevelDescriptor> _securityLevelDescriptors = new List<SecurityLevelDescriptor>();

		#endregion Variables and Properties

		#region Methods

		/// <summary>
		/// Only children whose name equals "Level" exactly (case-sensitive) are parsed; any other
		/// child is skipped without a trace message, and a node with no such children yields an
		/// empty collection.
		/// </summary>
		public static SecurityLevelDescriptorCollection Parse(XmlNode securityNode)
		{
			SecurityLevelDescriptorCollection securityLevelDescriptors = new SecurityLevelDescriptorCollection();

			// parse any levels
			foreach (XmlNode node in securityNode.ChildNodes)
			{
				if (node.Name.Equals("Level"))
				{
					ParseLevel(node, securityLevelDescriptors);
				}
			}

			return securityLevelDescriptors;
		}

		#region ICollection<SecurityLevelDescriptor> Members

		public void Clear()
		{
			_securityLevelDescriptors.Clear();
		}

		public bool Contains(SecurityLevelDescriptor descriptor)
		{
			return _securityLevelDescriptors.Contains(descriptor);
		}

		public void CopyTo(SecurityLevelDescriptor[] array, int arrayIndex)
		{
			_securityLevelDescriptors.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return _securityLevelDescriptors.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public bool Remove(SecurityLevelDescriptor descriptor)
		{
			bool result = _securityLevelDescriptors.Remove(descriptor);
			// Renumber runs even when nothing was removed, and it closes gaps: removing the second
			// of three descriptors leaves the remaining two numbered 1 and 2.
			Renumber();
			return result;
		}

		#endregion

		#region IEnumerable<SecurityLevelDescriptor> Members

		public IEnumerator<SecurityLevelDescriptor> GetEnumerator()
		{
			return _securityLevelDescriptors.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _securityLevelDescriptors.GetEnumerator();
		}

		#endregion

		#region Our Methods

		public void Add(SecurityLevelDescriptor descriptor)
		{
			// The number is taken before the add, so the first descriptor gets 1, the second 2,
			// and so on.
			descriptor.SetNumber(_securityLevelDescriptors.Count + 1);
			_securityLevelDescriptors.Add(descriptor);
		}

		public void Move(SecurityLevelDescriptor descriptor, int index)
		{
			_securityLevelDescriptors.Remove(descriptor);
			// The index is applied to the list after the removal, so it must be at most the
			// reduced Count or Insert throws; a descriptor not yet in the list is simply inserted.
			_securityLevelDescriptors.Insert(index, descriptor);
			Renumber();
		}

		public void IsValid(Obtanix.Sid.IUserMessages messages)
		{
			foreach (SecurityLevelDescriptor securityLevelDescriptor in _securityLevelDescriptors)
			{
				securityLevelDescriptor.IsValid(messages);
			}
		}

		void Renumber()
		{
			int nextNumber = 1;
			foreach (SecurityLevelDescriptor descriptor in _securityLevelDescriptors)
			{
				descriptor.SetNumber(nextNumber);
				nextNumber++;
			}
		}

		public void Write(XmlTextWriter fileWriter)
		{
			foreach (SecurityLevelDescriptor securityLevelDescriptor in _securityLevelDescriptors)
			{
				securityLevelDescriptor.Write(fileWriter);
			}
		}

		#endregion Our Methods

		#endregion Methods

		#region Helper methods

		/// <summary>
		/// Missing attributes are only traced, not rejected: the descriptor is still added, with a
		/// null name or number 0.
		/// </summary>
		private static void ParseLevel(XmlNode levelNode, SecurityLevelDescriptorCollection securityLevelDescriptors)
		{
			// parse attributes of level descriptor
			string name = null;
			int number = 0;
			bool foundNumber = false;
			foreach (XmlAttribute attribute in levelNode.Attributes)
			{
				if (attribute.Name.Equals("Name"))
				{
					name = attribute.Value;
				}
				else if (attribute.Name.Equals("Number"))
				{
					// Int32.Parse throws on a value that is not an integer, which aborts the whole
					// Parse call.
					number = Int32.Parse(attribute.Value);
					foundNumber = true;
				}
				else
				{
					Trace.WriteLine(String.Format("Unexpected attribute ({0}) in Security Protocol Level definition in SID file.",attribute.Name), "SID Parser");
				}
			}

			// check for missing attributes
			if ((name == null) || (!foundNumber))
			{
				Trace.WriteLine("Missing Security Protocol Level attribute(s) in Security Protocol element in SID file.", "SID Parser");
			}

			// create the level descriptor
			securityLevelDescriptors.Add(new SecurityLevelDescriptor(number, name));
		}

		#endregion Helper methods
	}
}
