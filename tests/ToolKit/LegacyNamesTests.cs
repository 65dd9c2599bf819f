using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using NUnit.Framework;
using Obtanix.DataAccess;
using Obtanix.Sid;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// Tool files of older versions name some types as they were then called; the legacy binder
    /// maps them when a tool is opened.
    /// </summary>
    public class LegacyNamesTests
    {
        /// <summary>
        /// Writes the names the types had in older versions (a row was its control's type).
        /// </summary>
        private class OldNames : SerializationBinder
        {
            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType == typeof(TextRowDescriptor) ? "Obtanix.ToolKit.Tool.TextRow"
                    : serializedType == typeof(ToolDocument.ToolVersion) ? "Obtanix.ToolKit.Tool.ToolVersion" : null;
            }

            public override Type BindToType(string assemblyName, string typeName) => null;
        }

        [Test]
        public void AToolWithOldTypeNamesOpensWithTheirCurrentTypes()
        {
            string file = Path.GetTempFileName();
            try
            {
                using (SidDocument sid = RunMode.OpenSid("Run.sid"))
                {
                    var tool = new ToolDocument(sid);
                    Page page = tool.CurrentOnlineView.Pages.GetNextPage(tool.ToolHomePage);
                    page.AddChild(new TextRowDescriptor(new ToolParameterName(tool.CurrentOnlineView.DeviceApplications[0].Name, new Obtanix.Sid.Descriptors.ParameterName("Pump.Speed")), null));
                    var context = new DocumentSerializationContext(ToolDocument.CurrentVersion);
                    var formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.File, context)) { Binder = new OldNames() };
                    using (var stream = File.Create(file))
                    {
                        formatter.Serialize(stream, new ToolDocument.ToolVersion(ToolDocument.CurrentVersion));
                        formatter.Serialize(stream, tool.ToolProperties);
                        formatter.Serialize(stream, tool);
                    }
                    StringAssert.Contains("Obtanix.ToolKit.Tool.TextRow", File.ReadAllText(file));
                }

                ToolDocument opened = ToolDocument.Open(file, "Old");
                Page first = opened.CurrentOnlineView.Pages.GetNextPage(opened.ToolHomePage);
                Assert.AreEqual("Pump.Speed", ((TextRowDescriptor)first.Children.Single()).ParameterName.DisplayName);
                Assert.Throws<TypeLoadException>(() => new LegacySerializationBinder(48).BindToType("ToolKit", "Obtanix.ToolKit.Tool.LogicManager.LogicManager"),
                    "a component that is not built");
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
