/*
 * Reads the security section of a SID file, where the element name of the given node selects the
 * protocol. A SecurityProtocols container has its Authorization, Servlink and XCP children parsed
 * in document order, while single protocol elements are handled directly in the constructor. The
 * results are the Servlink authentication type (None until a protocol sets it), an optional
 * data-access descriptor and the list of security levels; seed-key details are passed to the
 * supplied XCP configuration object instead of being kept here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
	public class SecurityDescriptor
	{
        public enum ServlinkAuthenticationTypes
        {
            Password,
            DataAccess,
            Accounts,
            None,
        }

		/// <summary>
		/// An unrecognized node name leaves the type None with nothing parsed. The
		/// "SecurityProtocol" and "SecurityProtocol-ServlinkMsg" elements hold their levels
		/// directly and mean Password, AccountBased only sets Accounts, and Seed-Key leaves the
		/// type None.
		/// </summary>
		public SecurityDescriptor(string schemaVersion, XmlNode securityNode, string sidDirectory, XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
		{
            ServlinkAuthenticationType = ServlinkAuthenticationTypes.None;

            if (securityNode.Name.Equals("SecurityProtocols"))
            {
                ParseSecurityProtocolNode(schemaVersion, securityNode, sidDirectory, xcpApplicationProtocolConfiguration);
            }
            else if (securityNode.Name.Equals("SecurityProtocol") ||
                     securityNode.Name.Equals("SecurityProtocol-ServlinkMsg"))
            {
                ParseLevels(securityNode);
                ServlinkAuthenticationType = ServlinkAuthenticationTypes.Password;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-ServlinkDA"))
            {
                ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, securityNode);
                ServlinkAuthenticationType = ServlinkAuthenticationTypes.DataAccess;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-AccountBased"))
            {
                ServlinkAuthenticationType = ServlinkAuthenticationTypes.Accounts;
            }
            else if (securityNode.Name.Equals("SecurityProtocol-Seed-Key"))
            {
                xcpApplicationProtocolConfiguration.ParseSeedKeyDll(securityNode, sidDirectory);
            }
		}

        /// <summary>
        /// Children are handled in document order; because the Servlink Password branch checks
        /// SecurityLevels, an Authorization child must come before the Servlink child.
        /// </summary>
        private void ParseSecurityProtocolNode(
            string schemaVersion,
            XmlNode securityProtocolsNode,
            string sidDirectory,
            XcpApplicationProtocolConfiguration xcpApplicationProtocolConfiguration)
        {
            foreach (XmlNode childNode in securityProtocolsNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Authorization":
                        ParseAuthorization(childNode);
                        break;
                    case "Servlink":
                        ParseServlinkSecurity(childNode, schemaVersion);
                        break;
                    case "XCP":
                        xcpApplicationProtocolConfiguration.ParseSeedKeyDll(childNode, sidDirectory);
                        break;
                    default:
                        Trace.WriteLine(string.Format("Unexpected node ({0}) in Security Protocol definition in SID file.", childNode.Name), "SID Parser");
                        break;
                }
            }

            // Fails unless Servlink set a type or XCP supplied a seed-key path; for example, a
            // container with only an Authorization child stays None with no path and throws.
            if (ServlinkAuthenticationType == ServlinkAuthenticationTypes.None && string.IsNullOrEmpty(xcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath))
            {
                throw new FormatException("Invalid SecurityProtocols definition.");
            }
        }

		public ServlinkAuthenticationTypes ServlinkAuthenticationType { get; private set; }

		public ServlinkDASecurityDescriptor ServlinkDASecurityDescriptor { get; private set; }

		public SecurityLevelDescriptor[] SecurityLevels { get; private set; }

		/// <summary>
		/// Stops at the first Levels child; nodes before it are traced, and no Levels child at all
		/// throws FormatException.
		/// </summary>
		private void ParseAuthorization(XmlNode authorizationNode)
		{
			foreach (XmlNode childNode in authorizationNode.ChildNodes)
			{
				switch (childNode.Name)
				{
					case "Levels":
						ParseLevels(childNode);
						return;
				}
				Trace.WriteLine(string.Format("Unexpected node ({0}) in Security Protocol definition in SID file.", childNode.Name), "SID Parser");
			}
			throw new FormatException("Invalid SecurityProtocols Authorization definition.");
		}

        /// <summary>
        /// Collects Level children in order, tracing others, and replaces any earlier list; with no
        /// Level children the result is an empty array, which ValidateSecurityLevels rejects.
        /// </summary>
        private void ParseLevels(XmlNode multiLevelNode)
        {
            var levelDescriptors = new List<SecurityLevelDescriptor>();
            foreach (XmlNode childNode in multiLevelNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Level":
                        levelDescriptors.Add(ParseLevelDescriptor(childNode));
                        break;
                    default:
                        Trace.WriteLine(string.Format("Unexpected node ({0}) in Security Protocol definition in SID file.", childNode.Name), "SID Parser");
                        break;
                }
            }
            SecurityLevels = levelDescriptors.ToArray();
        }

		/// <summary>
		/// Missing attributes are only traced, giving a null name or number 0; a Number that is not
		/// a valid Int32 makes XmlConvert.ToInt32 throw, and repeated attributes keep the last
		/// value.
		/// </summary>
		private SecurityLevelDescriptor ParseLevelDescriptor(XmlNode levelNode)
		{
			string name = null;
			var number = 0;
			bool gotNumber = false;

			foreach (XmlNode attrNode in levelNode.Attributes)
			{
				switch (attrNode.Name)
				{
					case "Name":
						name = attrNode.Value;
						break;
					case "Number":
						number = XmlConvert.ToInt32(attrNode.Value);
						gotNumber = true;
						break;
					default:
						Trace.WriteLine(string.Format("Unexpected attribute ({0}) in Security Protocol Level definition in SID file.", attrNode.Name), "SID Parser");
						break;
				}
			}

			if (name == null || !gotNumber)
			{
				Trace.WriteLine("Missing Security Protocol Level attribute(s) in Security Protocol element in SID file.", "SID Parser");
			}

			return new SecurityLevelDescriptor(number, name);
		}

		/// <summary>
		/// The first recognized child decides the type and ends the scan; unrecognized children
		/// before it are traced, and none at all throws FormatException.
		/// </summary>
		private void ParseServlinkSecurity(XmlNode servlinkSecurityNode, string schemaVersion)
		{
			foreach (XmlNode childNode in servlinkSecurityNode.ChildNodes)
			{
				switch (childNode.Name)
				{
					case "Accounts":
						ServlinkAuthenticationType = ServlinkAuthenticationTypes.Accounts;
						return;
					case "DataAccess":
						ServlinkDASecurityDescriptor = new ServlinkDASecurityDescriptor(schemaVersion, childNode);
                        ServlinkAuthenticationType = ServlinkAuthenticationTypes.DataAccess;
						return;
					case "Password":
                        ValidateSecurityLevels();
						ServlinkAuthenticationType = ServlinkAuthenticationTypes.Password;
						return;
				}
				Trace.WriteLine(string.Format("Unexpected node ({0}) in Servlink Security Protocol definition in SID file.", childNode.Name), "SID Parser");
			}
			throw new FormatException("Invalid Servlink Security Protocol definition.");
		}

        /// <summary>
        /// Throws when no levels were parsed or the list is empty.
        /// </summary>
        private void ValidateSecurityLevels()
        {
            if (SecurityLevels == null || SecurityLevels.Length < 1)
            {
                throw new FormatException("Missing or invalid security 'Levels' definition.");
            }
        }
	}
}
