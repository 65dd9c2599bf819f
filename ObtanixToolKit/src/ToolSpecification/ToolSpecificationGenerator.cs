/*
 * Turns a stored tool file into an XML specification: Generate loads the tool document, has it and
 * each online and settings view node write itself depth-first through a renderer into one
 * XmlDocument, then rewrites page identifiers. Within each view, Page Index values are renumbered
 * from 0 in document order, and NavigationButton PageIndex values are mapped to those numbers or
 * dropped when their target page is not in the same view. The result is read through
 * ToolSpecification.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Trending.DataLogging;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.ToolSpecification
{
    //------------------------------------------------------------------
    public sealed class ToolSpecificationGenerator
    {
        #region Constructors
        //------------------------------------------------------------------
        public ToolSpecificationGenerator(Stream toolStream, string toolFileName)
        {
            _toolFileName = toolFileName;
            // The stream is read and then closed by LoadToolDocument; the file name supplies the
            // tool name and becomes the loaded document's FileName.
            _toolStream = toolStream;
        }

        #endregion Constructors

        #region Methods - Public

        //------------------------------------------------------------------
        public void Generate()
        {
            // The renderer writes into _toolSpec, which is the document ToolSpecification returns.
            ToolSpecificationRenderer renderer = new ToolSpecificationRenderer(_toolSpec);
            ToolDocument toolDocument = LoadToolDocument();
            toolDocument.Specify(renderer);
            // The root node is specified first; this BeginChildren nests every view under it and
            // is balanced by the EndChildren after both loops.
            renderer.BeginChildren();

            // Specify the online views.
            foreach (OnlineView onlineView in toolDocument.OnlineViews)
            {
                SpecifyNodeAndChildren(onlineView, renderer);
            }

            // Specify the setting views.
            foreach (SettingsView settingsView in toolDocument.SettingsViews)
            {
                // Settings views are specified after all online views.
                SpecifyNodeAndChildren(settingsView, renderer);
            }

            // End the root node.
            renderer.EndChildren();

            // Replace the guids with incremental indexes.
            TransformGuidsToPagePositions(_toolSpec);
        }

        #endregion Methods - Public

        #region Properties - Public

        //------------------------------------------------------------------
        public XmlDocument ToolSpecification
        {
            get
            {
                return _toolSpec;
            }
        }

        #endregion Properties - Public

        #region Methods - Private
        //------------------------------------------------------------------
        private void SpecifyNodeAndChildren(Node node, IGraphRenderer formatter)
        {
            // Pre-order recursion: the node is specified, then its children are wrapped in a
            // Begin/EndChildren pair, so each level stays balanced even when Children is empty.
            node.Specify(formatter);

            formatter.BeginChildren();

            foreach (Node child in node.Children)
            {
                SpecifyNodeAndChildren(child, formatter);
            }

            formatter.EndChildren();
        }

        //------------------------------------------------------------------
        private ToolDocument LoadToolDocument()
        {
            ImageRepository.Singleton.Clear();
            ToolDocument ToolDocument;

            string toolName = Path.GetFileNameWithoutExtension(_toolFileName);

            FormattedStream formattedStream = new FormattedStream(_toolStream);
            // Constructing FormattedStream reads from the stream, so the position is reset to 0
            // before either Open call reads it.
            _toolStream.Position = 0;

            // A matching format code selects the sealed path, opened with the full file name and
            // unwrapped to its ToolDocument; any other format opens as a plain tool document under
            // the name without extension.
            if ((long)formattedStream.FormatType == -4442398799591818727L)
            {
                SealedToolDocument SealedToolDocument = SealedToolDocument.Open(_toolStream, _toolFileName);
                ToolDocument = SealedToolDocument.ToolDocument;
            }
            else
            {
                ToolDocument = ToolDocument.Open(_toolStream, toolName);
            }

            _toolStream.Close();
            ToolDocument.FileName = _toolFileName;
            return ToolDocument;
        }

        //------------------------------------------------------------------
        private void TransformGuidsToPagePositions(XmlDocument spec)
        {
            var guidsToIndexes = new Dictionary<string, int>();

            // The union query returns view nodes from anywhere in the document, in document order.
            XmlNodeList onlineViews = spec.SelectNodes("//OnlineView | //SettingsView");

            foreach (XmlNode node in onlineViews)
            {
                // Numbering is per view, so the map is cleared and page numbers restart at 0 for
                // each view.
                guidsToIndexes.Clear();
                FillMapAndRenameGuids(guidsToIndexes, node);
                // Pages must be renumbered first so the map holds the old identifiers before
                // buttons are translated.
                UpdateNavigationButtons(guidsToIndexes, node);
            }
        }

        //------------------------------------------------------------------
        private void FillMapAndRenameGuids
        (
            Dictionary<string, int> guidsToIndexes,
            XmlNode viewNode
        )
        {
            var pageIndex = 0;

            XmlNodeList pageNodes = viewNode.SelectNodes("descendant-or-self::Page");

            foreach (XmlNode pageNode in pageNodes)
            {
                // A Page without an Index attribute gives null here and the next line throws.
                XmlAttribute guidAttribute = pageNode.Attributes["Index"];

                // Example: pages with Index texts g1, g2, g3 become 0, 1, 2 and the map holds
                // g1→0, g2→1, g3→2; two pages in one view with the same text make Add throw.
                guidsToIndexes.Add(guidAttribute.InnerText, pageIndex);
                guidAttribute.InnerText = pageIndex.ToString();

                ++pageIndex;
            }
        }

        //------------------------------------------------------------------
        private void UpdateNavigationButtons
        (
            Dictionary<string, int> guidsToIndexes,
            XmlNode viewNode
        )
        {
            XmlNodeList buttonNodes = viewNode.SelectNodes
            (
                "descendant-or-self::NavigationButton"
            );

            foreach (XmlNode buttonNode in buttonNodes)
            {
                XmlAttribute indexAttribute = buttonNode.Attributes["PageIndex"];
                string guid = indexAttribute.InnerText;

                // With that map, a button whose PageIndex is g2 becomes 1; a target outside this
                // view's pages has its attribute removed.
                if (guidsToIndexes.ContainsKey(guid))
                {
                    indexAttribute.Value = guidsToIndexes[guid].ToString();
                }
                else
                {
                    buttonNode.Attributes.Remove(indexAttribute);
                }
            }
        }

        #endregion Methods - Private

        #region Member Variables - Private
        private string _toolFileName;
        private Stream _toolStream;
        /// <summary>
        /// Filled by Generate and returned as is by ToolSpecification.
        /// </summary>
        private XmlDocument _toolSpec = new XmlDocument();
        #endregion
    }
}
