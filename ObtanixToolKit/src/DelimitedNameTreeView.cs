/*
 * Builds a tree from parameter descriptors whose names split into path segments: every segment but
 * the last becomes a folder node, and the last becomes a leaf with an icon picked from the
 * descriptor's kind or data type. AddNode walks or creates the folders one level at a time. It
 * skips leaves whose type IsSupportedDataType rejects, then lets the private AddNode set the tag
 * and icon. Lookups search the whole tree depth first, either by node text or by the Tag object.
 * Every image index used here refers to the ImageList that the constructor fills.
 */
using Obtanix.Sid.Descriptors;
using System.Windows.Forms;
using Obtanix.Sid;

namespace Obtanix.ToolKit
{
    public class DelimitedNameTreeView : MultiSelectTreeView
    {
        /// <summary>
        /// Each constant is a position in the ImageList filled in the constructor, so it must
        /// follow the add order there; for example, Number is the fourth image added, so it sits at
        /// index 3.
        /// </summary>
        private const int NUMBER_IMAGE_INDEX = 3;
        private const int BOOL_IMAGE_INDEX = 4;
        private const int STRING_IMAGE_INDEX = 5;
        private const int OPEN_FOLDER_IMAGE_INDEX = 7;
        private const int CLOSED_FOLDER_IMAGE_INDEX = 8;
        private const int FUNCTION_IMAGE_INDEX = 9;
        private const int ENUM_IMAGE_INDEX = 10;
        private const int BELL_IMAGE_INDEX = 11;
        private const int LOGIC_IMAGE_INDEX = 12;
        private const int ARRAY_IMAGE_INDEX = 13;
        private const int STRUCTURE_IMAGE_INDEX = 14;
        private const int DATE_TIME_IMAGE_INDEX = 15;
        private const int TIME_SPAN_IMAGE_INDEX = 16;

        /// <summary>
        /// Each row pairs a data type descriptor Type in column 0 with an image index in column 1;
        /// both IsSupportedDataType and the private AddNode scan the rows in order.
        /// </summary>
        private readonly object[,] _imageMap;

        public DelimitedNameTreeView()
        {
            // Row order matters because IsInstanceOfType also matches subclasses and the first
            // matching row wins; the second WgTimeDescriptor row is never reached by that scan,
            // and AddNode chooses WgTime icons separately.
            _imageMap = new object[,] {
                 { typeof(BooleanDescriptor), BOOL_IMAGE_INDEX }
                ,{ typeof(EnumeratedIntegerDescriptor), ENUM_IMAGE_INDEX }
                ,{ typeof(IntegerDescriptor), NUMBER_IMAGE_INDEX }
                ,{ typeof(FloatDescriptor), NUMBER_IMAGE_INDEX }
                ,{ typeof(StringDescriptor), STRING_IMAGE_INDEX }
                ,{ typeof(EventStatusDescriptor),BELL_IMAGE_INDEX}
                ,{ typeof(LogicManagerDescriptor), LOGIC_IMAGE_INDEX }
                ,{ typeof(FixedRealDescriptor), NUMBER_IMAGE_INDEX }
                ,{ typeof(EventStatusDescriptor), BELL_IMAGE_INDEX }
                ,{ typeof(ArrayDescriptor), ARRAY_IMAGE_INDEX }
                ,{ typeof(StructureParameterDescriptor), STRUCTURE_IMAGE_INDEX }
                ,{ typeof(WgTimeDescriptor), DATE_TIME_IMAGE_INDEX }
                ,{ typeof(WgTimeDescriptor), TIME_SPAN_IMAGE_INDEX }
            };

            // Images are added in index order, 0 through 16; inserting or reordering one shifts
            // every constant above and the lookup table indices.
            ImageList = new ImageList();
            ImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            ImageList.ImageSize = new System.Drawing.Size(16, 16);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Blank);
            // Table2D and Table3D at indices 1 and 2 have no constant because the private AddNode
            // uses LookupTableDescriptor.IndexCount directly as the index.
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Table2D);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Table3D);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Number);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Boolean);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.String);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Timer);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.OpenFolder);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.ClosedFolder);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Function);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Enum);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Bell);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.LogicMgr);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Array1D);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.Structure);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.DateTime);
            ImageList.Images.Add(Obtanix.ToolKit.Properties.Resources.TimeSpan);
        }

        /// <summary>
        /// Searches the whole tree for the first node whose text equals the last name segment, so a
        /// same-named leaf under another folder may be removed instead; folders left empty stay in
        /// place.
        /// </summary>
        public void RemoveNode(IParameterDescriptor descriptor)
        {
            string[] s = descriptor.Name.AsArray;
            TreeNode node = this.FindNodeInHierarchy(s[s.Length - 1], Nodes);
            if (node != null)
            {
                node.Remove();
            }
        }

        public void SelectNode(string nodeName)
        {
            TreeNode node = this.FindNodeInHierarchy(nodeName, Nodes);
            if (node != null)
            {
                this.SelectedNode = node;
            }
        }

        /// <summary>
        /// Matches on node Tag, which is the descriptor itself unless a different tag was passed to
        /// AddNode.
        /// </summary>
        public void SelectNode(object descriptor)
        {
            TreeNode node = this.FindNodeInHierarchy(descriptor, Nodes);
            if (node != null)
            {
                this.SelectedNode = node;
            }
        }

        /// <summary>
        /// Pre-order depth-first search: a node is tested before its children, and earlier
        /// siblings' subtrees before later siblings, so the first text match in that order is
        /// returned.
        /// </summary>
        private TreeNode FindNodeInHierarchy(string nodeName, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text.Equals(nodeName))
                {
                    return node;
                }
                TreeNode foundNode = FindNodeInHierarchy(nodeName, node.Nodes);
                if (foundNode != null)
                {
                    return foundNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only at the given level, so AddNode keeps same-named folders at different depths
        /// apart.
        /// </summary>
        private TreeNode FindNode(string nodeName, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text.Equals(nodeName))
                {
                    return node;
                }
            }
            return null;
        }

        private TreeNode FindNodeInHierarchy(object obj, TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                // The reference test comes first, so a null obj matches a null Tag without calling
                // Equals; otherwise Equals lets an equal but distinct tag match.
                if (obj == node.Tag || obj.Equals(node.Tag))
                {
                    return node;
                }
                TreeNode foundNode = FindNodeInHierarchy(obj, node.Nodes);
                if (foundNode != null)
                {
                    return foundNode;
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the descriptor as its own tag, which is what SelectNode(object) then looks for.
        /// </summary>
        public void AddNode(IParameterDescriptor descriptor)
        {
            this.AddNode(descriptor, descriptor);
        }

        /// <summary>
        /// With name segments {"A","B","C"}, the loop finds or creates folder A at the root and
        /// folder B under A, leaving i at 2, and leaf C is added under B.
        /// </summary>
        public void AddNode(IParameterDescriptor descriptor, object tag)
        {
            TreeNode  node = null;

            TreeNodeCollection subNodes = this.Nodes;
            string[] s = descriptor.Name.AsArray;
            int i=0;
            // i is declared outside the loop so it keeps the last segment's index afterwards; an
            // empty segment array makes s[i] out of range.
            for (; i < s.Length - 1; i++)
            {
                node = this.FindNode(s[i], subNodes);
                if (node == null)
                {
                    // Folders show the closed folder image normally and the open folder image when
                    // selected.
                    node = new TreeNode(s[i], CLOSED_FOLDER_IMAGE_INDEX, OPEN_FOLDER_IMAGE_INDEX);
                    // Folder nodes carry an empty ArrayList as Tag instead of a descriptor.
                    node.Tag = new System.Collections.ArrayList();
                    subNodes.Add(node);
                }
                subNodes = node.Nodes;
            }

            // The check runs after the folder walk, so folders created for an unsupported
            // descriptor remain in the tree without a leaf.
            if (!this.IsSupportedDataType(descriptor))
            {
                return;
            }

            node = new TreeNode(s[i]);
            subNodes.Add(node);
            AddNode(node, descriptor, tag);
        }

        /// <summary>
        /// A ParameterDescriptor is accepted only if some _imageMap row matches its
        /// DataTypeDescriptor; any other descriptor is accepted only when it is one of the six
        /// listed kinds.
        /// </summary>
        private bool IsSupportedDataType(IParameterDescriptor descriptor)
        {
            if (descriptor is ParameterDescriptor)
            {
                // Length counts all 26 cells and Rank is 2, giving 13 rows, because each row has
                // exactly two columns.
                for (int i = 0; i < _imageMap.Length / _imageMap.Rank; i++)
                {
                    if (((System.Type)_imageMap[i, 0]).IsInstanceOfType(((ParameterDescriptor)descriptor).DataTypeDescriptor))
                    {
                        return true;
                    }
                }
                return false;
            }
            return descriptor is LookupTableDescriptor
                || descriptor is FunctionDescriptor
                || descriptor is MomentaryFunctionDescriptor
                || descriptor is EventStatusDescriptor
                || descriptor is LogicManagerDescriptor
                || descriptor is StructureParameterDescriptor;
        }

        /// <summary>
        /// Picks the leaf icon in a fixed order of checks; if none applies, ImageIndex keeps its
        /// default.
        /// </summary>
        private void AddNode(TreeNode newNode, IParameterDescriptor descriptor, object tag)
        {
            newNode.Tag = tag;
            if (descriptor is ParameterDescriptor)
            {
                IDataTypeDescriptor dataType = ((ParameterDescriptor)descriptor).DataTypeDescriptor;
                // WgTime is checked before the map because one descriptor type maps to two icons:
                // a TimeOfDay value gets the date time image and any other value gets the time
                // span image.
                if (dataType is WgTimeDescriptor)
                {
                    newNode.ImageIndex = ((WgTimeDescriptor)dataType).Type == WgTimeDescriptor.WgTimeType.TimeOfDay ? DATE_TIME_IMAGE_INDEX : TIME_SPAN_IMAGE_INDEX;
                }
                else
                {
                    for (int i = 0; i < _imageMap.Length / _imageMap.Rank; i++)
                    {
                        if (((System.Type)_imageMap[i, 0]).IsInstanceOfType(dataType))
                        {
                            newNode.ImageIndex = (int)_imageMap[i, 1];
                            break;
                        }
                    }
                }
            }
            else if (descriptor is LookupTableDescriptor)
            {
                // For example, an IndexCount of 1 selects Table2D at index 1 and 2 selects Table3D
                // at index 2.
                newNode.ImageIndex = ((LookupTableDescriptor)descriptor).IndexCount;
            }
            else if (descriptor is FunctionDescriptor
                || descriptor is MomentaryFunctionDescriptor)
            {
                newNode.ImageIndex = FUNCTION_IMAGE_INDEX;
            }
            else if (descriptor is EventStatusDescriptor)
            {
                newNode.ImageIndex = BELL_IMAGE_INDEX;
            }
            else if (descriptor is LogicManagerDescriptor)
            {
                newNode.ImageIndex = LOGIC_IMAGE_INDEX;
            }
            else if (descriptor is StructureParameterDescriptor)
            {
                newNode.ImageIndex = STRUCTURE_IMAGE_INDEX;
            }

            // Copying the index keeps the icon unchanged when the leaf is selected.
            newNode.SelectedImageIndex = newNode.ImageIndex;
        }
    }
}
