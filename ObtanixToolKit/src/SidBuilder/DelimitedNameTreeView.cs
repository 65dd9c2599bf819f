/*
 * Shows parameter descriptors as a tree in which each segment of a delimited parameter name except
 * the last becomes a folder node, and the last becomes a leaf tagged with its descriptor. The
 * constructor fills the image list and a map from descriptor type to icon index, which AddNode and
 * UpdateSelectedNode use to pick each leaf's icon. Folder nodes carry an empty List<ParameterName>
 * tag, while leaves carry the descriptor itself. Removal looks descriptors up by reference and
 * also prunes folders left empty. GetLeafFullNames walks the tree depth first to collect each
 * leaf's name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.SidBuilder.Specification.Descriptors;
using LookupTableDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.LookupTableDescriptor;
using FunctionDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.FunctionDescriptor;
using EnumeratedIntegerDescriptor = Obtanix.ToolKit.SidBuilder.Specification.Descriptors.EnumeratedIntegerDescriptor;

namespace Obtanix.ToolKit.SidBuilder
{
    /// <summary>
    /// Custom TreeView for displaying delimited parameter names.
    /// </summary>
    public class DelimitedNameTreeView : MultiSelectTreeView, IDisposable
    {
        /// <summary>
        /// Passed to the TreeNode constructor for folders: the closed folder is the normal image
        /// and the open folder is the selected image.
        /// </summary>
        readonly int _closedFolderImageIndex;
        readonly int _openFolderImageIndex;

        /// <summary>
        /// Keyed by exact runtime type, so a subclass of a mapped descriptor type has no entry of
        /// its own, and looking it up throws KeyNotFoundException.
        /// </summary>
        readonly Dictionary<Type, int> _imageMap = new Dictionary<Type, int>();

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DelimitedNameTreeView()
            : base()
        {
            // Each Images.Add returns the new image's index, so the order of the calls below fixes
            // every index stored in the folder fields and the map.
            ImageList = new ImageList();
            ImageList.ColorDepth = ColorDepth.Depth32Bit;
            ImageList.ImageSize = new System.Drawing.Size(16, 16);
            _closedFolderImageIndex = ImageList.Images.Add(Properties.Resources.ClosedFolder, ImageList.TransparentColor);
            _openFolderImageIndex = ImageList.Images.Add(Properties.Resources.OpenFolder, ImageList.TransparentColor);

            //Populate ImageList and ImageMap
            int index = ImageList.Images.Add(Properties.Resources.Number, ImageList.TransparentColor);
            // Integer, float and fixed-real descriptors share one number icon.
            _imageMap.Add(typeof(IntegerDescriptor), index);
            _imageMap.Add(typeof(FloatDescriptor), index);
            _imageMap.Add(typeof(FixedRealDescriptor), index);

            index = ImageList.Images.Add(Properties.Resources.Boolean, ImageList.TransparentColor);
            _imageMap.Add(typeof(BooleanDescriptor), index);

            index = ImageList.Images.Add(Properties.Resources.String, ImageList.TransparentColor);
            _imageMap.Add(typeof(StringDescriptor), index);

            index = ImageList.Images.Add(Properties.Resources.Table2D, ImageList.TransparentColor);
            _imageMap.Add(typeof(LookupTableDescriptor), index);
            // The 3D table image gets no map entry; it sits at the 2D table index plus one, which
            // AddNode relies on for lookup tables with an IndexCount of 2.
            ImageList.Images.Add(Properties.Resources.Table3D, ImageList.TransparentColor);

            index = ImageList.Images.Add(Properties.Resources.Function, ImageList.TransparentColor);
            _imageMap.Add(typeof(FunctionDescriptor), index);

            index = ImageList.Images.Add(Properties.Resources.Enum, ImageList.TransparentColor);
            _imageMap.Add(typeof(EnumeratedIntegerDescriptor), index);

            index = ImageList.Images.Add(Properties.Resources.BitVector, ImageList.TransparentColor);
            _imageMap.Add(typeof(BitFieldsDescriptor), index);

            index = ImageList.Images.Add(Properties.Resources.Bell, ImageList.TransparentColor);
            _imageMap.Add(typeof(BitFieldBooleanDescriptor), index);
        }

        /// <summary>
        /// Removes the specified IParameterDescriptor from the tree.
        /// </summary>
        /// <param name="descriptor"></param>
        public void RemoveNode(IParameterDescriptor descriptor)
        {
            // Searches the whole tree by tag reference, so only the same descriptor instance that
            // was passed to AddNode is found; a descriptor that is not in the tree is ignored.
            TreeNode removeNode = FindNodeInHierarchy(descriptor, Nodes);
            if (removeNode != null)
            {
                RemoveNode(removeNode);
            }
        }

        /// <summary>
        /// Removes the specified TreeNode and all its empty parent nodes.
        /// </summary>
        /// <param name="node"></param>
        private void RemoveNode(TreeNode node)
        {
            // The parent is read before Remove detaches the node. Example: removing leaf C under A
            // > B, where B has no other child, removes C, then B, then A if B was its only child;
            // recursion stops at a root node or at a parent that still has children.
            TreeNode parentNode = node.Parent;
            node.Remove();
            if (parentNode != null && parentNode.Nodes.Count == 0)
            {
                RemoveNode(parentNode);
            }
        }

        /// <summary>
        /// Finds a TreeNode with the specified name in the nodes collection.
        /// </summary>
        /// <param name="nodeName"></param>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private TreeNode FindNode(string nodeName, TreeNodeCollection nodes)
        {
            // Compares Text with case-sensitive ordinal equality and returns the first match among
            // direct children only, or null when none matches.
            foreach (TreeNode tn in nodes)
            {
                if (tn.Text.Equals(nodeName))
                {
                    return tn;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the node with the specified IParameterDescriptor node from the specified location in the TreeView hierarchy.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private TreeNode FindNodeInHierarchy(object descriptor, TreeNodeCollection nodes)
        {
            // Depth-first pre-order search: a node's own tag is checked before its children, and
            // the first match found is returned.
            foreach (TreeNode tn in nodes)
            {
                if (descriptor == tn.Tag)
                {
                    return tn;
                }
                TreeNode t = FindNodeInHierarchy(descriptor, tn.Nodes);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the node that points to the specified ParameterDescriptor in the nodes collection.
        /// </summary>
        /// <param name="descriptor"></param>
        /// <param name="nodes"></param>
        /// <returns></returns>
        private TreeNode FindNode(object descriptor, TreeNodeCollection nodes)
        {
            // Checks direct children only, comparing tags by reference.
            foreach (TreeNode tn in nodes)
            {
                if (descriptor == tn.Tag)
                {
                    return tn;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a node to the treeview with a name delimited.
        /// </summary>
        public void AddNode(IParameterDescriptor descriptor, ParameterName name)
        {
            TreeNode node = null;
            TreeNodeCollection nodes = Nodes;
            int i;
            // Every segment but the last is a folder: an existing child with the same text is
            // reused, otherwise a folder with an empty list as tag is created. Example: segments
            // A, B, C create or reuse A and B, then add C as a leaf under B. The name needs at
            // least one segment, since the last one is read at index i after the loop.
            for (i = 0; i < name.AsArray.Length - 1; i++)
            {
                node = FindNode(name.AsArray[i], nodes);
                if (node == null)
                {
                    node = new TreeNode(name.AsArray[i], _closedFolderImageIndex, _openFolderImageIndex);
                    node.Tag = new List<ParameterName>();
                    nodes.Add(node);
                }
                nodes = node.Nodes;
            }
            // If the last segment already exists at this level, nothing is added, so a duplicate
            // name leaves the existing leaf and its descriptor unchanged.
            if (FindNode(name.AsArray[i], nodes) != null)
            {
                return;
            }
            // The leaf is added to the collection before the private overload sets its tag and
            // icon.
            node = new TreeNode(name.AsArray[i]);
            nodes.Add(node);
            AddNode(node, descriptor);
        }

        /// <summary>
        /// Adds a node to the underlying treeview and icon.
        /// </summary>
        /// <param name="newNode"></param>
        /// <param name="descriptor"></param>
        private void AddNode(TreeNode newNode, IParameterDescriptor descriptor)
        {
            newNode.Tag = descriptor;
            // For a spec item the icon follows its data type descriptor rather than the item's own
            // type; a data type absent from the map throws KeyNotFoundException.
            if (descriptor is SpecItemDescriptor)
            {
                newNode.ImageIndex = _imageMap[((SpecItemDescriptor)descriptor).DataTypeDescriptor.GetType()];
            }
            else if (descriptor is LookupTableDescriptor)
            {
                // A lookup table with IndexCount 2 takes the image added just after the mapped
                // one; any other count uses the mapped image.
                if (((LookupTableDescriptor)descriptor).IndexCount == 2)
                {
                    newNode.ImageIndex = _imageMap[descriptor.GetType()] + 1;
                }
                else
                {
                    newNode.ImageIndex = _imageMap[descriptor.GetType()];
                }
            }
            else
            {
                newNode.ImageIndex = _imageMap[descriptor.GetType()];
            }
            // Using the same index for the selected image keeps the icon from changing when the
            // leaf is selected.
            newNode.SelectedImageIndex = newNode.ImageIndex;
        }

        /// <summary>
        /// Returns a list of all the leaf node delimited names in the tree.
        /// </summary>
        /// <returns></returns>
        public List<ParameterName> GetLeafFullNames()
        {
            List<ParameterName> parameterNames = new List<ParameterName>();
            AddLeafNames(Nodes, parameterNames);
            return parameterNames;
        }

        /// <summary>
        /// Collects names depth first in tree order. Each childless node is treated as a leaf and
        /// its tag is cast to SpecItemDescriptor, so a childless node with any other tag makes the
        /// cast throw.
        /// </summary>
        private void AddLeafNames(TreeNodeCollection nodes, List<ParameterName> leafNames)
        {
            foreach (TreeNode tn in nodes)
            {
                if (tn.Nodes.Count == 0)
                {
                    leafNames.Add(((SpecItemDescriptor)tn.Tag).Name);
                }
                else
                {
                    AddLeafNames(tn.Nodes, leafNames);
                }
            }
        }

        public void UpdateSelectedNode()
        {
            // Does nothing unless a node is selected and tagged with a SpecItemDescriptor.
            // Otherwise it re-reads the current data type descriptor's type so the icon matches
            // the item's present type, copies it to the selected image, and repaints.
            if (SelectedNode == null || SelectedNode.Tag == null || !(SelectedNode.Tag is SpecItemDescriptor))
            {
                return;
            }
            SelectedNode.ImageIndex = _imageMap[((SpecItemDescriptor)SelectedNode.Tag).DataTypeDescriptor.GetType()];
            SelectedNode.SelectedImageIndex = SelectedNode.ImageIndex;
            Refresh();
        }
    }
}
