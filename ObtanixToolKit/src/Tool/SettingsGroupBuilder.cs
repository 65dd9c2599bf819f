/*
 * Collects the parameter names used under a tool tree, from every page in a collection or from one
 * node's descendants, and wraps them in a single regular group descriptor. Both builders walk the
 * nodes recursively and resolve each associated name through the parameter document. A name is
 * recorded only if it resolves, followed by any names a basic parameter depends on. The list keeps
 * first-seen order without duplicates and is passed whole to the group.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Obtanix.Sid.Descriptors;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    internal class SettingsGroupBuilder
    {
        public static GroupDescriptor Build(PageCollection pages, IParameterDocument parameterDocument)
        {
            List<ParameterName> parameterNames = new List<ParameterName>();

            // All pages share one list, so a name used on several pages appears only once.
            foreach (Page page in pages)
            {
                AddParameters(page, parameterNames, parameterDocument);
            }

            return GetGroup(parameterNames);
        }

        public static GroupDescriptor Build(ToolGraph.Node parent, IParameterDocument parameterDocument)
        {
            List<ParameterName> parameterNames = new List<ParameterName>();

            AddParameters(parent, parameterNames, parameterDocument);

            return GetGroup(parameterNames); 
        }
        /// <summary>
        /// Recurses before inspecting a child, so descendant names land ahead of the child's own
        /// name. The node passed in is never checked itself, only its descendants. Names that
        /// resolve to no parameter are dropped silently.
        /// </summary>
        private static void AddParameters(ToolGraph.Node parent, List<ParameterName> parameterNames, IParameterDocument parameterDocument)
        {
            ParameterName parameterName;
            IParameter parameter;
            foreach (ToolGraph.Node child in parent.Children)
            {
                // note that children of logic manager do not have IParameterAssociate interfaces,
                // instead they have parent logic manager has a IParameterAssociate interface for the array
                AddParameters(child, parameterNames, parameterDocument);

                if (child is IParameterAssociate)
                {
                    parameterName = ((IParameterAssociate)child).ParameterName;
                    parameter = GetParameter(parameterName, parameterDocument);

                    if (parameter != null)
                    {
                        if (!parameterNames.Contains(parameterName))
                        {
                            parameterNames.Add(parameterName);
                        }

                        if (parameter is IBasicParameter)
                        {
                            AddBaseIfDerived((IBasicParameter)parameter, parameterNames);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tries the plain, array, table, logic manager and structure lookups in that order and
        /// returns the first non-null result. A name found by an earlier lookup therefore hides any
        /// later kind, and null comes back when none match.
        /// </summary>
        private static IParameter GetParameter(ParameterName parameterName, IParameterDocument parameterDocument)
        {
            IParameter parameter = parameterDocument.Parameter(parameterName);
            if (parameter != null)
            {
                return parameter;
            }

            parameter = parameterDocument.GetArrayParameter(parameterName);
            if (parameter != null)
            {
                return parameter;
            }

            parameter = parameterDocument.GetTableParameter(parameterName);
            if (parameter != null)
            {
                return parameter;
            }

            parameter = parameterDocument.GetLogicManagerParameter(parameterName);
            if (parameter != null)
            {
                return parameter;
            }

            return parameterDocument.GetStructureParameter(parameterName);
        }
        /// <summary>
        /// Dependency names are added without being resolved against the document and are not
        /// expanded further, so a base's own base is not added.
        /// </summary>
        private static void AddBaseIfDerived(IBasicParameter parameter, List<ParameterName> parameterNames)
        {
            if ((parameter.Descriptor.ExpressionDescriptor != null) && (parameter.Descriptor.ExpressionDescriptor.ParameterName != null) && !parameterNames.Contains(parameter.Descriptor.ExpressionDescriptor.ParameterName))
            {
                parameterNames.Add(parameter.Descriptor.ExpressionDescriptor.ParameterName);
            }

            if (parameter.Descriptor.DataTypeDescriptor is IBitFieldDataTypeDescriptor)
            {
                ParameterName parameterName = ((IBitFieldDataTypeDescriptor)parameter.Descriptor.DataTypeDescriptor).BaseParameterName;
                if (!parameterNames.Contains(parameterName))
                {
                    parameterNames.Add(parameterName);
                }
            }
        }
        /// <summary>
        /// The group name is fixed, so every group built here carries the same name.
        /// </summary>
        private static GroupDescriptor GetGroup(List<ParameterName> parameterNames)
        {
            return new GroupDescriptor("Group", GroupDescriptor.GroupType.Regular, parameterNames);
        }
    }
}
