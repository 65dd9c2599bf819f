/*
 * Resolves type names found in serialized tool data to the types that should be built for them.
 * BindToType compares the incoming name against a fixed chain of names, and the first branch that
 * matches wins. Nearly every test is an exact, case-sensitive Equals. One branch also depends on
 * the document's serialization version, and one uses substring tests to catch a generic list. Any
 * name that matches no branch is resolved normally from the name and assembly passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.ComponentModel.Design;
using System.CodeDom;


namespace Obtanix.ToolKit.Tool.Serialization
{
    internal class LegacySerializationBinder : SerializationBinder
    {
        /// <summary>
        /// Holds the serialization version given when the binder was created. BindToType only
        /// consults it for TrendChartDescriptor.
        /// </summary>
        private readonly int _toolSerializationVersion;

        public LegacySerializationBinder(int toolSerializationVersion)
        {
            _toolSerializationVersion = toolSerializationVersion;
        }

        /// <summary>
        /// Matching uses only typeName. assemblyName matters only in the final fallback, so a
        /// mapped name resolves to the type shown whatever assembly it was recorded with.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            //The old null parameter name was in the Sid namespace. We're gonna change that
            //so we short circuit it here. We're not here to confuse anyone.
            if (typeName.Equals("Obtanix.Sid.Descriptors.NullParameterName"))
            {
                return typeof(Obtanix.Sid.Descriptors.ParameterName);
            }
                //Serialization stuff changed when ToolKit 1.9 hit.  This is here for
                //backwards compatibility's sake.
            else if (typeName.Equals("Obtanix.ToolKit.Tool.CommandButton"))
            {
                return typeof(FunctionButton);
            }
                //Serialization stuff changed when ToolKit 2.2 hit.  This is here for
                //backwards compatibility's sake.
            else if (typeName.Equals("Obtanix.ToolKit.Tool.OrientableLabel") ||
                     typeName.Equals("Obtanix.ToolKit.Tool.ToolLabel"))
            {
                return typeof(ToolLabelDescriptor);
            }
                //Serialization stuff changed when ToolKit 3.10 hit.  This is here for
                //backwards compatibility's sake.
            else if (typeName.Equals("Obtanix.ToolKit.Tool.LogicManager"))
            {
                return typeof(LogicManager.LogicManager);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.Format"))
            {
                // The old Format type name is read into Version13FormatClassConverter, not into a
                // type of the same name.
                return typeof(Version13FormatClassConverter);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.Format+NumberFormatType"))
            {
                // Converted from inner class to NumberFormats
                return typeof(NumberFormat.NumberFormats);
            }
                //Serialization stuff changed when ToolKit 3.15 hit.  This is here for
                //backwards compatibility's sake.
            else if (typeName.Equals("Obtanix.Sid.XmlEventStatusDescriptor"))
            {
                return typeof(Obtanix.Sid.Descriptors.EventStatusDescriptor);
            }
                //Serialization stuff changed when ToolKit 3.16 hit.  This is here for
                //backwards compatibility's sake.
            else if (typeName.Equals("Obtanix.ToolKit.Tool.BooleanFormat") ||
                     typeName.Equals("Obtanix.Sid.Descriptors.BitDescriptor") ||
                     typeName.Equals("Obtanix.ToolKit.Tool.ImageRepository") ||
                     typeName.Equals("Obtanix.ToolKit.Tool.WgTimeRow"))
            {
                // These four names all bind to DeceasedClass rather than to types of their own.
                return typeof(DeceasedClass);
            }
                //The MomentaryFunctionDescriptor.AccessType used to be cool and hang out in the Descriptor
                //namespace. Then ParameterDescriptor.AccessType moved on up a level. We gotta catch up...
            else if (typeName.Equals("Obtanix.Sid.Descriptors.ParameterDescriptor+AccessType"))
            {
                return typeof(Sid.AccessType);
            }
                //The Tool.ToolVersion is the only type in this namespace... we know the correct location so
                //just return it.
            else if (typeName.Equals("Obtanix.ToolKit.Tool.ToolVersion"))
            {
                return typeof(ToolDocument.ToolVersion);
            }
                //Serialization stuff changed when ToolKit 3.6 hit. This is here for
                //backwards compatibility's sake.
            else if (typeName.Equals("Obtanix.ToolKit.Tool.StaticImage"))
            {
                return typeof(StaticImageDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.RoundGaugePanel"))
            {
                // From here on, names of control types are bound to their matching descriptor
                // types, so the data is read as descriptors rather than as controls.
                return typeof(RoundGaugePanelDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.NavigationButton"))
            {
                return typeof(NavigationButtonDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.ParameterGroup"))
            {
                return typeof(ParameterGroupDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.TextRow"))
            {
                return typeof(TextRowDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.LedRow"))
            {
                return typeof(LedRowDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.CheckBoxRow"))
            {
                return typeof(CheckBoxRowDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.EnumerationRow"))
            {
                return typeof(EnumerationRowDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.StringRow"))
            {
                return typeof(StringRowDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.ToolKitImagePanel"))
            {
                return typeof(ToolKitImagePanelDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.LookupTable2D"))
            {
                return typeof(LookupTable2DDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.LookupTable3D"))
            {
                return typeof(LookupTable3DDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.SwitchablePanel.SwitchablePanelView"))
            {
                return typeof(SwitchablePanel.SwitchablePanelViewDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.MomentaryButton"))
            {
                return typeof(MomentaryButtonDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.FunctionButton"))
            {
                return typeof(FunctionButtonDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.ToggleButton"))
            {
                return typeof(ToggleButtonDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.EventStatus"))
            {
                return typeof(EventStatusControl.EventStatusControlDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.SwitchablePanel.SwitchablePanelView"))
            {
                return typeof(SwitchablePanel.SwitchablePanelViewDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.Trending.TrendChart"))
            {
                // The plain TrendChart control name always binds to OldTrendChartDescriptor,
                // whatever the version.
                return typeof(Trending.OldTrendChartDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.LogicManager.LogicManager"))
            {
                return typeof(LogicManager.LogicManagerControlDescriptor);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.BarChart.BarChart"))
            {
                return typeof(BarChart.BarChartDescriptor);
            }
            else if ((typeName.Equals("Obtanix.ToolKit.Tool.Trending.TrendChartDescriptor")) && (_toolSerializationVersion < 30))
            {
                return typeof(Trending.OldTrendChartDescriptor);
            }
                // Changed name in toolkit 39 release
            else if (typeName.Equals("Obtanix.Sid.Descriptors.MomentaryBooleanFunctionDescriptor"))
            {
                return typeof (Obtanix.Sid.Descriptors.MomentaryFunctionDescriptor);
            }
                // Changed name in toolkit 39 release
            else if (typeName.Equals("Obtanix.ToolKit.Tool.EventStatusControlDescriptor"))
            {
                return typeof(EventStatusControl.EventStatusControlDescriptor);
            }

            else if (typeName.Equals("Obtanix.Sid.Descriptors.SidParameterName"))
            {
                return typeof(Sid.Descriptors.ParameterName);
            }
            else if (typeName.Equals("Obtanix.Sid.Descriptors.DeviceParameterName"))
            {
                return typeof(DataAccess.ToolParameterName);
            }
            else if (typeName.Equals("Obtanix.Sid.DesignedDeviceApplication"))
            {
                return typeof(DataAccess.DesignedDeviceApplication);
            }
            else if (typeName.Equals("Obtanix.Sid.DeviceNamesList"))
            {
                return typeof(DataAccess.DeviceNamesList);
            }
            else if (typeName.Equals("Obtanix.DataAccess.DeviceParameterName"))
            {
                return typeof(DataAccess.ToolParameterName);
            }
            else if (typeName.Contains("Obtanix.Sid.DesignedDeviceApplication") && typeName.Contains("System.Collections.Generic.List"))
            {
                return typeof(List<DataAccess.DesignedDeviceApplication>);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.XYChart.LineStyles"))
            {
                // The two XYChart names map crosswise: LineStyles becomes LineStyles.LineStyle,
                // while LineStyle becomes LineStyles.SerializableLineStyle.
                return typeof(LineStyles.LineStyle);
            }
            else if (typeName.Equals("Obtanix.ToolKit.Tool.XYChart.LineStyle"))
            {
                return typeof(LineStyles.SerializableLineStyle);
            }
            //Serialization stuff changed after ToolKit 4.57 hit. This is here for
            //backwards compatibility's sake.
            else if (typeName.Equals("Obtanix.Localize.LocalizedEventStatusCommands"))
            {
                return typeof(Version47FormatClassConverter);
            }
            else
            {
                // Joining with a comma forms an assembly-qualified name. Type.GetType returns null
                // when that type cannot be found.
                return Type.GetType(typeName + "," + assemblyName);
            }
        }
    }
}
