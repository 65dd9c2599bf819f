/*
 * Checks that a tool file written with the type names of older versions still opens with the
 * current descriptor types. The test builds a tool whose first page holds a text row and five
 * components built apart from the rows. It serialises that tool with a binder that writes the old
 * names, reopens the file through ToolDocument.Open, and compares each child's type in order. A
 * last assertion asks LegacySerializationBinder directly for one trend chart name. The temporary
 * file is removed in the finally block.
 */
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
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.EventStatusControl;
using Obtanix.ToolKit.Tool.LogicManager;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;

namespace Obtanix.Tests.ToolKit
{
    /// <summary>
    /// Tool files of older versions name some types as they were then called; the legacy binder
    /// maps them when a tool is opened (a row and each page component built apart from the rows).
    /// </summary>
    public class LegacyNamesTests
    {
        /// <summary>
        /// Writes the names the types had in older versions (a row was its control's type).
        /// </summary>
        private class OldNames : SerializationBinder
        {
            /// <summary>
            /// Maps each of the seven current types to the full name it had before; every other
            /// type gets null. A null assembly name or type name leaves the formatter's default in
            /// place for that part.
            /// </summary>
            public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType == typeof(TextRowDescriptor) ? "Obtanix.ToolKit.Tool.TextRow"
                    : serializedType == typeof(ToolDocument.ToolVersion) ? "Obtanix.ToolKit.Tool.ToolVersion"
                    : serializedType == typeof(BarChartDescriptor) ? "Obtanix.ToolKit.Tool.BarChart.BarChart"
                    : serializedType == typeof(SwitchablePanelViewDescriptor) ? "Obtanix.ToolKit.Tool.SwitchablePanel.SwitchablePanelView"
                    : serializedType == typeof(EventStatusControlDescriptor) ? "Obtanix.ToolKit.Tool.EventStatusControlDescriptor"
                    : serializedType == typeof(LogicManagerControlDescriptor) ? "Obtanix.ToolKit.Tool.LogicManager.LogicManager"
                    : serializedType == typeof(OldTrendChartDescriptor) ? "Obtanix.ToolKit.Tool.Trending.TrendChart" : null;
            }

            /// <summary>
            /// Returning null keeps the formatter's default type lookup, since this binder only
            /// shapes what is written.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName) => null;
        }

        [Test]
        public void AToolWithOldTypeNamesOpensWithTheirCurrentTypes()
        {
            // GetTempFileName creates an empty file, and File.Create below truncates it before the
            // three objects are written.
            string file = Path.GetTempFileName();
            try
            {
                using (SidDocument sid = RunMode.OpenSid("Run.sid"))
                {
                    var tool = new ToolDocument(sid);
                    // The components go on the first page after the home page, which is where the
                    // reopened tool is read from.
                    Page page = tool.CurrentOnlineView.Pages.GetNextPage(tool.ToolHomePage);
                    page.AddChild(new TextRowDescriptor(new ToolParameterName(tool.CurrentOnlineView.DeviceApplications[0].Name, new Obtanix.Sid.Descriptors.ParameterName("Pump.Speed")), null));
                    // The components built apart from the rows, each under an old name.
                    ToolParameterName Name(string name) => new ToolParameterName(tool.CurrentOnlineView.DeviceApplications[0].Name, new Obtanix.Sid.Descriptors.ParameterName(name));
                    // The bar chart is the one component built without a parameter name or
                    // descriptor.
                    page.AddChild(new BarChartDescriptor());
                    page.AddChild(new SwitchablePanelViewDescriptor(Name("Pump.Mode"), (ParameterDescriptor)sid.ParameterDescriptors[new Obtanix.Sid.Descriptors.ParameterName("Pump.Mode")]));
                    page.AddChild(new OldTrendChartDescriptor(Name("Pump.Speed"), (ParameterDescriptor)sid.ParameterDescriptors[new Obtanix.Sid.Descriptors.ParameterName("Pump.Speed")]));
                    // The event status and logic manager descriptors are taken from the SID that
                    // SidDocumentTests.Open returns, not from Run.sid. That document is closed
                    // again once the two are added.
                    using (SidDocument other = Obtanix.Tests.Sid.SidDocumentTests.Open())
                    {
                        page.AddChild(new EventStatusControlDescriptor(Name("Pump.Alarms"), (EventStatusDescriptor)other.EventStatusDescriptors[new Obtanix.Sid.Descriptors.ParameterName("Pump.Alarms")]));
                        page.AddChild(new LogicManagerControlDescriptor(Name("Pump.Interlock"), (LogicManagerDescriptor)other.LogicManagerDescriptors[new Obtanix.Sid.Descriptors.ParameterName("Pump.Interlock")]));
                    }
                    // The current version travels as the streaming context's additional state,
                    // which the serialised objects can read while they are written.
                    var context = new DocumentSerializationContext(ToolDocument.CurrentVersion);
                    var formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.File, context)) { Binder = new OldNames() };
                    using (var stream = File.Create(file))
                    {
                        // Three objects are written in this order: a version record, the tool
                        // properties, then the tool itself.
                        formatter.Serialize(stream, new ToolDocument.ToolVersion(ToolDocument.CurrentVersion));
                        formatter.Serialize(stream, tool.ToolProperties);
                        formatter.Serialize(stream, tool);
                    }
                    // Reading the binary file as text still finds the old row name, which shows
                    // the binder was applied when the file was written.
                    StringAssert.Contains("Obtanix.ToolKit.Tool.TextRow", File.ReadAllText(file));
                }

                ToolDocument opened = ToolDocument.Open(file, "Old");
                Page first = opened.CurrentOnlineView.Pages.GetNextPage(opened.ToolHomePage);
                // The row kept its parameter name through the round trip.
                Assert.AreEqual("Pump.Speed", ((TextRowDescriptor)first.Children.First()).ParameterName.DisplayName);
                // The comparison is ordered, so the children must come back in the order they were
                // added as well as with their current types.
                Assert.AreEqual(new[] { typeof(TextRowDescriptor), typeof(BarChartDescriptor), typeof(SwitchablePanelViewDescriptor), typeof(OldTrendChartDescriptor),
                    typeof(EventStatusControlDescriptor), typeof(LogicManagerControlDescriptor) }, first.Children.Select(child => child.GetType()));
                // The binder is asked for a name that none of the components above was written
                // with: the Trending namespace's TrendChartDescriptor resolves to
                // OldTrendChartDescriptor.
                Assert.AreEqual(typeof(OldTrendChartDescriptor), new LegacySerializationBinder(29).BindToType("ToolKit", "Obtanix.ToolKit.Tool.Trending.TrendChartDescriptor"),
                    "the strip chart's name of an older tool is the oscilloscope's");
            }
            finally
            {
                // Runs whether or not an assertion failed, so no temporary file is left behind.
                File.Delete(file);
            }
        }
    }
}
