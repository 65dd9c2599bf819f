using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// The property grid of the Properties tab shows the components selected on the design
    /// surface; its link selects the next component beside the one selected.
    /// </summary>
    public class ComponentPropertiesGridController : IDisposable
    {
        private readonly PropertyGrid _propertyGrid;
        private readonly ImageLinkLabel _selectNextComponentLinkLabel;
        private ISelectionService _selectionService;

        public ComponentPropertiesGridController(PropertyGrid propertyGrid, ImageLinkLabel selectNextComponentLinkLabel)
        {
            _propertyGrid = propertyGrid;
            _selectNextComponentLinkLabel = selectNextComponentLinkLabel;
            _selectNextComponentLinkLabel.LinkClicked += SelectNextComponent;
        }

        /// <summary>
        /// The selection of a (new) design surface; the one before is left.
        /// </summary>
        public void AddSelectionService(ISelectionService selectionService)
        {
            if (_selectionService != null)
            {
                _selectionService.SelectionChanged -= SelectionChanged;
            }
            _selectionService = selectionService;
            if (_selectionService != null)
            {
                _selectionService.SelectionChanged += SelectionChanged;
            }
            SelectionChanged(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _selectNextComponentLinkLabel.LinkClicked -= SelectNextComponent;
            AddSelectionService(null);
        }

        private void SelectionChanged(object sender, EventArgs e)
        {
            if (_selectionService == null)
            {
                _propertyGrid.SelectedObject = null;
                _selectNextComponentLinkLabel.Enabled = false;
                return;
            }
            ICollection selected = _selectionService.GetSelectedComponents();
            object[] components = new object[selected.Count];
            selected.CopyTo(components, 0);
            _propertyGrid.SelectedObjects = components;
            _selectNextComponentLinkLabel.Enabled = NextComponents() != null;
        }

        /// <summary>
        /// The controls beside the one selected, where they can be gone through.
        /// </summary>
        private IControlCollectionService NextComponents()
        {
            Control control = _selectionService.PrimarySelection as Control;
            return control == null ? null : control.Parent as IControlCollectionService;
        }

        private void SelectNextComponent(object sender, LinkLabelLinkClickedEventArgs e)
        {
            IControlCollectionService controls = _selectionService == null ? null : NextComponents();
            if (controls != null)
            {
                controls.SelectNextControl(_selectionService);
            }
        }
    }
}
