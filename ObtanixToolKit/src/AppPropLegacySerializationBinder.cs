/*
 * Maps type names recorded in older serialized documents to the types that now hold the same data,
 * so a formatter using this binder can still load those documents. BindToType checks a fixed
 * series of rules in order and returns at the first one that matches. Most rules compare the whole
 * recorded name. The generic list rules compare only a prefix. CAN and TCP rules point at fixed
 * assemblies, while the Servlink serial rules keep the assembly name from the stream. Any name
 * that no rule matches is resolved unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Obtanix.ToolKit
{
    internal class AppPropLegacySerializationBinder : SerializationBinder
    {
        #region Constructors and Destructor
        public AppPropLegacySerializationBinder() { }
        #endregion

        #region Override Members
        /// <summary>
        /// Type.GetType(string) returns null rather than throwing when a name can't be resolved, so
        /// an unloadable target assembly reaches the formatter as a null type.
        /// </summary>
        public override Type BindToType(string assemblyName,
                    string typeName)
        {
            // Deserialize the network type specific to each network type

            if (typeName.Equals("Obtanix.CanOpen.Network+NetworkProperties"))
            {
                // Nested types are written with '+'. This target always lives in assembly Can,
                // whatever assemblyName was recorded.
                return Type.GetType(@"Obtanix.Can.CanNetwork+NetworkProperties,Can");
            }

            // Two former nested names, a mode and a list of supported rates, both collapse onto
            // the single top-level BaudRateMode in Can.
            if (typeName.Equals("Obtanix.CanOpen.Network+BaudRateMode") ||
                (typeName.Equals("Obtanix.CanOpen.Network+SupportedBaudRates")))
            {
                return Type.GetType(@"Obtanix.Can.BaudRateMode,Can");
            }
            if (typeName.Equals("Obtanix.Can.CanNetwork+CanOpenProtocolProperties"))
            {
                return Type.GetType(@"Obtanix.Can.CanOpenProtocolProperties,Can");
            }
            if (typeName.Equals("Obtanix.Can.CanNetwork+XcpProtocolProperties"))
            {
                return Type.GetType(@"Obtanix.Can.XcpProtocolProperties,Can");
            }
            // The next rules support servlink serial networks
            if (typeName.Equals("Obtanix.Servlink.TelephoneNetwork+NetworkProperties"))
            {
                // Serial rules keep the recorded assembly and change only the namespace, e.g.
                // TelephoneNetwork moves under Obtanix.Servlink.Serial.
                return Type.GetType(@"Obtanix.Servlink.Serial.TelephoneNetwork+NetworkProperties," + assemblyName);
            }
            if (typeName.Equals("Obtanix.Servlink.ServlinkSerialNetwork+NetworkProperties"))
            {
                return Type.GetType(@"Obtanix.Servlink.Serial.ServlinkSerialNetwork+NetworkProperties," + assemblyName);
            }
            // Two different old BaudRateMode names, here and below, resolve to the same serial
            // BaudRateMode.
            if (typeName.Equals("Obtanix.Servlink.DataLink.Serial.BaudRateMode"))
            {
                return Type.GetType(@"Obtanix.Servlink.Serial.BaudRateMode," + assemblyName);
            }
            if (typeName.Equals("Obtanix.Servlink.Serial.ServlinkSerialNetwork+BaudRateMode"))
            {
                return Type.GetType(@"Obtanix.Servlink.Serial.BaudRateMode," + assemblyName);
            }
            // The next rules support Servlink TCP networks
            if (typeName.StartsWith(@"System.Collections.Generic.List`1[[Obtanix.Servlink.TcpNetwork+NetworkProperties+DeviceIdentifier, Servlink"))
            {
                // A generic list name embeds its element's assembly-qualified name, so only the
                // start is compared. The list type is rebuilt against the Tcp assembly.
                return Type.GetType(@"System.Collections.Generic.List`1[[Obtanix.Tcp.NetworkProperties+DeviceIdentifier, Tcp]]");
            }
            if (typeName.StartsWith(@"System.Collections.Generic.List`1[[Obtanix.Servlink.Tcp.TcpNetwork+NetworkProperties+DeviceIdentifier, Servlink"))
            {
                return Type.GetType(@"System.Collections.Generic.List`1[[Obtanix.Tcp.NetworkProperties+DeviceIdentifier, Tcp]]");
            }
            // NetworkProperties and DeviceIdentifier were recorded under two older locations,
            // directly in Servlink and in Servlink.Tcp. The four rules from here on send both
            // forms to the Tcp assembly.
            if (typeName.Equals(@"Obtanix.Servlink.TcpNetwork+NetworkProperties"))
            {
                return Type.GetType(@"Obtanix.Tcp.NetworkProperties,Tcp");
            }
            if (typeName.Equals(@"Obtanix.Servlink.TcpNetwork+NetworkProperties+DeviceIdentifier"))
            {
                return Type.GetType(@"Obtanix.Tcp.NetworkProperties+DeviceIdentifier,Tcp");
            }
            if (typeName.Equals(@"Obtanix.Servlink.Tcp.TcpNetwork+NetworkProperties"))
            {
                return Type.GetType(@"Obtanix.Tcp.NetworkProperties,Tcp");
            }
            if (typeName.Equals(@"Obtanix.Servlink.Tcp.TcpNetwork+NetworkProperties+DeviceIdentifier"))
            {
                return Type.GetType(@"Obtanix.Tcp.NetworkProperties+DeviceIdentifier,Tcp");
            }

            // Fallback for every other name: the recorded type is looked up in its recorded
            // assembly.
            return Type.GetType(typeName + "," + assemblyName);
        }
        #endregion
    }
}
