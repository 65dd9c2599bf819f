/*
 * Fills a Windows Forms ListView with the toolbox entries a user can place on a tool. Each entry's
 * text names the component, its ImageIndex picks an icon from a ComponentImageList, and its Tag
 * holds the toolbox item that creates the control. The constructor adds a fixed set of entries
 * that need no data type, after a first entry that must already be in the list. Build then appends
 * entries for one parameter, chosen by the descriptor's runtime type and, for plain parameters, by
 * read-only status and data type. Clear trims the list back to the fixed entries, and Dispose
 * drops the references that Build and Clear depend on.
 */
using System;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.DataAccess;
using Obtanix.ToolKit.Images;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BufferedEditingPanel;
using Obtanix.ToolKit.Tool.XYChart;
using ComponentImageList = Obtanix.ToolKit.Images.ComponentImageList;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// This class is used to modify the list of tool components available to the user.
    /// </summary>
    public class ComponentListViewItemBuilder : IDisposable
    {
        /// <summary>
        /// Number of components that aren't associated with a specific data type
        /// </summary>
        private const int NonTypedComponentCount = 8;

        // Image list which contains images of all of our generic components
        private ComponentImageList _componentImageList;

        // ListView on which we'll be displaying the ListViewItems
        private ListView _listView;

        // The current tool document
        private readonly ToolDocument _toolDocument;

        // An service provider that the toolbox items will use to create their controls
        private readonly IServiceProvider _serviceProvider;

        /// <summary>
        /// Constructs a new ComponentListViewBuilder
        /// </summary>
        /// <param name="listView">Listview on which these components will appear</param>
        /// <param name="toolDocument">Tool document whose data types these components will access</param>
        /// <param name="serviceProvider">A service provider that the toolbox items will use to create their controls</param>
        public ComponentListViewItemBuilder(ListView listView, ToolDocument toolDocument, IServiceProvider serviceProvider)
        {
            _listView = listView;
            // Each builder creates its own ComponentImageList and keeps it only until Dispose.
            _componentImageList = new ComponentImageList();
            _toolDocument = toolDocument;
            _serviceProvider = serviceProvider;

            // The image list is assigned first, so every ImageIndex set below resolves against
            // this one ComponentImageList, from 0 for the pointer up to 31 for the read-only time
            // span.
            _listView.SmallImageList = _componentImageList.Images;

            // Pointer
            ListViewItem pointerItem = listView.Items[0];
            // The pointer entry is not created here: the list must already hold it as item 0, or
            // this indexing fails. It gets only an icon and no Tag. With the seven entries added
            // below it makes the eight counted by NonTypedComponentCount, which Clear keeps.
            // Adding or removing a fixed entry here means changing that constant too.
            pointerItem.ImageIndex = 0;

            // Label
            ListViewItem labelItem = new ListViewItem("Label");
            labelItem.ImageIndex = 1;
            // Each fixed entry pairs a descriptor with a cursor and the shared service provider.
            // The variable labelItem is reused for every following entry, and each new
            // ListViewItem is added to the list before the variable is overwritten.
            ToolKitToolboxItem labelToolboxItem = new ToolKitToolboxItem(new ToolLabelDescriptor(),
                ToolKitCursors.OrientableLabelCursor, _serviceProvider);
            labelItem.Tag = labelToolboxItem;
            _listView.Items.Add(labelItem);

            // Navigation button
            labelItem = new ListViewItem("Navigation Button");
            labelItem.ImageIndex = 2;
            ToolKitToolboxItem navigationButtonToolboxItem = new ToolKitToolboxItem(new NavigationButtonDescriptor(),
                ToolKitCursors.NavigationButtonCursor, _serviceProvider);
            labelItem.Tag = navigationButtonToolboxItem;
            _listView.Items.Add(labelItem);

            // Image
            labelItem = new ListViewItem("Static Image");
            labelItem.ImageIndex = 3;
            ToolKitToolboxItem staticImageToolboxItem = new ToolKitToolboxItem(new StaticImageDescriptor(), 
                ToolKitCursors.ImageCursor, _serviceProvider);
            labelItem.Tag = staticImageToolboxItem;
            _listView.Items.Add(labelItem);

            // Offline Editor Button
            labelItem = new ListViewItem("Offline Editor Button");
            labelItem.ImageIndex = 24;
            // Reads the name of the first device application in the tool document, so the document
            // must hold at least one device application when the builder is constructed.
            ToolKitToolboxItem offlineEditorButtonToolboxItem = new ToolKitToolboxItem(
                new OfflineEditorButtonDescriptor(_toolDocument.DeviceApplications[0].Name),
                ToolKitCursors.OfflineEditorButtonCursor, _serviceProvider);
            labelItem.Tag = offlineEditorButtonToolboxItem;
            _listView.Items.Add(labelItem);

            // Run Button
            labelItem = new ListViewItem("Run Button");
            labelItem.ImageIndex = 25;
            ToolKitToolboxItem runButtonToolboxItem = new ToolKitToolboxItem(
                new RunButtonDescriptor(),
                ToolKitCursors.RunButtonCursor, _serviceProvider);
            labelItem.Tag = runButtonToolboxItem;
            _listView.Items.Add(labelItem);

            // X-Y Chart
            labelItem = new ListViewItem("X-Y Chart");
            labelItem.ImageIndex = 26;
            // The chart descriptor receives the constructor's serviceProvider argument, the same
            // object stored in _serviceProvider above.
            ToolKitToolboxItem xyChartToolboxItem = new ToolKitToolboxItem(
                new XYChartViewDescriptor(serviceProvider),
                ToolKitCursors.XYChartCursor, _serviceProvider);
            labelItem.Tag = xyChartToolboxItem;
            _listView.Items.Add(labelItem);

            // Buffered-Editing Panel
            labelItem = new ListViewItem("Buffered Editing Panel");
            labelItem.ImageIndex = 28;
            ToolKitToolboxItem bufferedEditingPanelToolboxItem = new ToolKitToolboxItem(
                new BufferedEditingPanelDescriptor(),
                ToolKitCursors.BufferedEditingPanelCursor, _serviceProvider);
            labelItem.Tag = bufferedEditingPanelToolboxItem;
            // This is the last fixed entry, making eight items including the pointer. Anything
            // Build adds comes after index 7.
            _listView.Items.Add(labelItem);
        }

        /// <summary>
        /// Disposal method
        /// </summary>
        public void Dispose()
        {
            // Throw it all away!
            _componentImageList = null;
            // Only the references are cleared. Build and Clear both dereference _listView, so any
            // call to them after Dispose throws a NullReferenceException.
            _listView = null;
        }

        // This method is called whenever a new TreeNode is added to the Device Tree
        public void Build(ToolParameterName toolParameterName, IParameterDescriptor descriptor, IView view)
        {
            // The Main Data Type Descriptor may be a simple ParameterDescriptor (consists of a primitive data type)
            // or a StructureDescriptor (contains other data types)
            if (descriptor is ParameterDescriptor)
            {
                // Plain parameters take their own path and return here, so none of the descriptor
                // checks below are reached for them. The read-only flag alone decides which of the
                // two builders chooses the entries.
                ParameterDescriptor paramDescriptor = (descriptor as ParameterDescriptor);
                if (paramDescriptor.IsReadOnly)
                    BuildReadOnly(toolParameterName, paramDescriptor);
                else
                    BuildReadWrite(toolParameterName, paramDescriptor);
                return;
            }
            // The remaining checks are separate ifs, not an else chain. Every check that matches
            // adds its own item, so a descriptor matching more than one type yields one item per
            // match, and one matching none leaves the list unchanged.
            if (descriptor is LookupTableDescriptor)
            {
                _listView.Items.Add(CreateLookupTableItem(toolParameterName, (descriptor as LookupTableDescriptor)));
            }
            if (descriptor is EventStatusDescriptor)
            {
                _listView.Items.Add(CreateEventStatusItem(toolParameterName, (descriptor as EventStatusDescriptor)));
            }
            if (descriptor is LogicManagerDescriptor)
            {
                _listView.Items.Add(CreateLogicManagerItem(toolParameterName, (descriptor as LogicManagerDescriptor)));
            }
            if (descriptor is StructureParameterDescriptor)
            {
                // Only the structure entry uses the view argument, which is passed on to the
                // factory together with the descriptor.
                _listView.Items.Add(CreateStructurePresenterItem(toolParameterName,
                    (descriptor as StructureParameterDescriptor), view));
            }
            if (descriptor is FunctionDescriptor)
            {
                _listView.Items.Add(CreateFunctionButtonItem(toolParameterName, (descriptor as FunctionDescriptor)));
            }
            if (descriptor is MomentaryFunctionDescriptor)
            {
                _listView.Items.Add(CreateMomentaryButtonItem(toolParameterName, (descriptor as MomentaryFunctionDescriptor)));
            }
        }

        // This method is called if we're dealing with a class that represents a ReadOnly parameter
        private void BuildReadOnly(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            // An enumerated integer counts as discrete only when its enumeration is not analog. An
            // analog one fails this test and, unless a later type check matches it, falls through
            // to the numeric branch, where it gets a gauge and a bar chart instead of image and
            // switchable panel entries.
            if ((paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor) && 
                (!((paramDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor).Enumeration.IsAnalog)))
            {
                // Items appear in the order they are added, so this sequence is the order in which
                // the user sees the parameter's entries.
                _listView.Items.Add(CreateReadOnlyEnumerationItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateImageItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateSwitchablePanelItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
            }
            else if (paramDescriptor.DataTypeDescriptor is WgTimeDescriptor)
            {
                // Only the DateTime kind of the time type gets a DateTime entry. Every other kind
                // is shown as a read-only time span.
                if ((paramDescriptor.DataTypeDescriptor as WgTimeDescriptor).Type == WgTimeDescriptor.WgTimeType.DateTime)
                {
                    _listView.Items.Add(CreateReadOnlyDateTimeItem(toolParameterName, paramDescriptor));
                }
                else
                {
                    _listView.Items.Add(CreateReadOnlyTimeSpanItem(toolParameterName, paramDescriptor));
                }
            }
            else if (paramDescriptor.DataTypeDescriptor is StringDescriptor)
            {
                // A read-only string gets only the read-only string entry. The writable path adds
                // an editable string entry ahead of it.
                _listView.Items.Add(CreateReadOnlyStringItem(toolParameterName, paramDescriptor));
            }
            else if (paramDescriptor.DataTypeDescriptor is ArrayDescriptor)
            {
                _listView.Items.Add(Create1DArrayItem(toolParameterName, paramDescriptor));
            }
            else if (paramDescriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                // Read-only booleans are offered five display entries: read-only text, LED, image,
                // switchable panel and trend chart.
                _listView.Items.Add(CreateReadOnlyTextFieldItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateLEDItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateImageItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateSwitchablePanelItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
            }
            else // Numeric, Floating Point
            {
                // The final else catches every data type not tested above, so a data type with no
                // branch of its own is offered the numeric entries.
                _listView.Items.Add(CreateReadOnlyTextFieldItem(toolParameterName, paramDescriptor));
                // Read-only numbers get read-only text, round gauge, trend chart and bar chart, in
                // that order.
                _listView.Items.Add(CreateRoundGaugeItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateBarGraphItem(toolParameterName, paramDescriptor));
            }
        }

        // This method is called if we're dealig with a class that represents a Read/Write parameter
        private void BuildReadWrite(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            // The type tests match the read-only path, but editable entries are added alongside
            // the read-only ones, so a writable parameter can still be given a display-only
            // control.
            if ((paramDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor) && 
                (!((paramDescriptor.DataTypeDescriptor as EnumeratedIntegerDescriptor).Enumeration.IsAnalog)))
            {
                _listView.Items.Add(CreateReadOnlyEnumerationItem(toolParameterName, paramDescriptor));
                // The drop-down list is the editable entry for a discrete enumeration. The other
                // four entries match the read-only set.
                _listView.Items.Add(CreateDropDownListItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateImageItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateSwitchablePanelItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
            }
            else if (paramDescriptor.DataTypeDescriptor is WgTimeDescriptor)
            {
                if ((paramDescriptor.DataTypeDescriptor as WgTimeDescriptor).Type == WgTimeDescriptor.WgTimeType.DateTime)
                {
                    // A writable DateTime gets both an editable and a read-only entry. The other
                    // time kinds still get only the read-only time span, as in the read-only path.
                    _listView.Items.Add(CreateDateTimeItem(toolParameterName, paramDescriptor));
                    _listView.Items.Add(CreateReadOnlyDateTimeItem(toolParameterName, paramDescriptor));
                }
                else
                {
                    _listView.Items.Add(CreateReadOnlyTimeSpanItem(toolParameterName, paramDescriptor));
                }
            }
            else if (paramDescriptor.DataTypeDescriptor is StringDescriptor)
            {
                _listView.Items.Add(CreateStringItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateReadOnlyStringItem(toolParameterName, paramDescriptor));
            }
            else if (paramDescriptor.DataTypeDescriptor is ArrayDescriptor)
            {
                _listView.Items.Add(Create1DArrayItem(toolParameterName, paramDescriptor));
            }
            else if (paramDescriptor.DataTypeDescriptor is BooleanDescriptor)
            {
                _listView.Items.Add(CreateReadOnlyTextFieldItem(toolParameterName, paramDescriptor));
                // Booleans gain a check box and a toggle button on top of the five read-only
                // entries, seven entries in all.
                _listView.Items.Add(CreateCheckBoxItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateToggleItemItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateLEDItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateImageItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateSwitchablePanelItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
            }
            else // Numeric, Floating Point
            {
                // Numbers gain a text field and a spin edit ahead of the four read-only numeric
                // entries, six entries in all.
                _listView.Items.Add(CreateTextFieldItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateSpinEditItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateReadOnlyTextFieldItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateRoundGaugeItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateTrendChartItem(toolParameterName, paramDescriptor));
                _listView.Items.Add(CreateBarGraphItem(toolParameterName, paramDescriptor));
            }
        }

        // Clears the ListView
        public void Clear()
        {
            // Removes the last item until only the first NonTypedComponentCount items remain. With
            // 14 items, six are removed from the end, leaving indices 0 to 7. A list of eight or
            // fewer items is left unchanged. This works because Build only ever appends, so the
            // fixed entries stay at the front.
            while (_listView.Items.Count > ComponentListViewItemBuilder.NonTypedComponentCount)
            {
                _listView.Items.Remove(_listView.Items[_listView.Items.Count - 1]);
            }
        }

        #region Read Write

        // Creates the TextField Item
        private ListViewItem CreateTextFieldItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            // The caption passed to the constructor is the text shown in the list. The caption and
            // ImageIndex are all the user sees of the entry, while Tag carries the toolbox item
            // from the factory.
            ListViewItem textFieldItem = new ListViewItem("Text");
            textFieldItem.ImageIndex = 4;
            // The text field, spin edit, read-only text field, round gauge, bar chart and
            // read-only time span factories also receive the document's device applications. Most
            // other factory calls get only the name, the descriptor and the service provider.
            textFieldItem.Tag = ToolKitToolboxItemFactory.CreateTextFieldToolboxItem(toolParameterName, paramDescriptor,
                _toolDocument.DeviceApplications, _serviceProvider);
            return textFieldItem;
        }

        // Creates the ReadOnly (type-safe) Text Field Item
        private ListViewItem CreateReadOnlyTextFieldItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            ListViewItem readOnlyTextFieldItem = new ListViewItem("Text - Read Only");
            readOnlyTextFieldItem.ImageIndex = 5;
            readOnlyTextFieldItem.Tag = ToolKitToolboxItemFactory.CreateReadOnlyTextFieldToolboxItem(toolParameterName,
                paramDescriptor, _toolDocument.DeviceApplications, _serviceProvider);
            return readOnlyTextFieldItem;
        }

        // Creates the SpinEdit Item
        private ListViewItem CreateSpinEditItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            ListViewItem spinEditItem = new ListViewItem("Text with Up/Down Buttons");
            spinEditItem.ImageIndex = 6;
            spinEditItem.Tag = ToolKitToolboxItemFactory.CreateSpinEditToolboxItem(toolParameterName, paramDescriptor,
                _toolDocument.DeviceApplications, _serviceProvider);
            return spinEditItem;
        }

        // Creates the TextFieldControl Item (for strings)
        private ListViewItem CreateStringItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ListViewItem stringItem = new ListViewItem("String");
            stringItem.ImageIndex = 7;
            stringItem.Tag = ToolKitToolboxItemFactory.CreateStringToolboxItem(toolParameterName, paramDescriptor,
                _serviceProvider);
            return stringItem;
        }

        // Creates the ReadOnly (type-safe) String Item
        private ListViewItem CreateReadOnlyStringItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            ListViewItem readOnlyStringItem = new ListViewItem("String - Read Only");
            readOnlyStringItem.ImageIndex = 8;
            readOnlyStringItem.Tag = ToolKitToolboxItemFactory.CreateReadOnlyStringToolboxItem(toolParameterName,
                paramDescriptor, _serviceProvider);
            return readOnlyStringItem;
        }

        // Creates the TextFieldControl Item (for DateTimes)
        private ListViewItem CreateDateTimeItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ListViewItem stringItem = new ListViewItem("DateTime");
            // The DateTime, read-only DateTime and read-only time span entries use icons 29, 30
            // and 31, the highest indexes set in this class.
            stringItem.ImageIndex = 29;
            stringItem.Tag = ToolKitToolboxItemFactory.CreateDateTimeToolboxItem(toolParameterName, paramDescriptor,
                _serviceProvider);
            return stringItem;
        }

        // Creates the ReadOnly (type-safe) Time Field Item
        private ListViewItem CreateReadOnlyDateTimeItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            ListViewItem readOnlyTimeItem = new ListViewItem("DateTime - Read Only");
            readOnlyTimeItem.ImageIndex = 30;
            readOnlyTimeItem.Tag = ToolKitToolboxItemFactory.CreateReadOnlyDateTimeToolboxItem(toolParameterName,
                paramDescriptor, _serviceProvider);
            return readOnlyTimeItem;
        }

        // Creates the ReadOnly (type-safe) Time Field Item
        private ListViewItem CreateReadOnlyTimeSpanItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            ListViewItem readOnlyTimeItem = new ListViewItem("TimeSpan - Read Only");
            readOnlyTimeItem.ImageIndex = 31;
            // Unlike the other creators, this factory call takes the device applications after the
            // service provider.
            readOnlyTimeItem.Tag = ToolKitToolboxItemFactory.CreateReadOnlyTimeSpanToolboxItem(toolParameterName,
                paramDescriptor, _serviceProvider, _toolDocument.DeviceApplications);
            return readOnlyTimeItem;
        }

        // Creates the RoundGauge Item
        private ListViewItem CreateRoundGaugeItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            ListViewItem roundGaugeItem = new ListViewItem("Round Gauge");
            roundGaugeItem.ImageIndex = 9;
            roundGaugeItem.Tag = ToolKitToolboxItemFactory.CreateRoundGaugeToolboxItem(toolParameterName, paramDescriptor,
                _toolDocument.DeviceApplications, _serviceProvider);
            return roundGaugeItem;
        }

        // Creates the Image Item
        private ListViewItem CreateImageItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ListViewItem imagePresenterItem = new ListViewItem("Image");
            imagePresenterItem.ImageIndex = 10;
            imagePresenterItem.Tag = ToolKitToolboxItemFactory.CreateImageToolboxItem(toolParameterName, paramDescriptor,
                _serviceProvider);
            return imagePresenterItem;
        }

        // Creates the SwitchablePanel Item
        private ListViewItem CreateSwitchablePanelItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            ListViewItem switchablePanelItem = new ListViewItem("Switchable Panel");
            switchablePanelItem.ImageIndex = 11;
            switchablePanelItem.Tag = ToolKitToolboxItemFactory.CreateSwitchablePanelToolboxItem(toolParameterName,
                paramDescriptor, _serviceProvider);
            return switchablePanelItem;
        }

        // Creates the ListBox Item
        private ListViewItem CreateDropDownListItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            ListViewItem dropDownListItem = new ListViewItem("Drop-Down List");
            dropDownListItem.ImageIndex = 12;
            dropDownListItem.Tag = ToolKitToolboxItemFactory.CreateDropDownListToolboxItem(toolParameterName,
                paramDescriptor, _serviceProvider);
            return dropDownListItem;
        }

        #endregion

        #region Read Only

        // Creates the ReadOnlyTextFieldControl Item (for enumerations)
        private ListViewItem CreateReadOnlyEnumerationItem(ToolParameterName toolParameterName,
            ParameterDescriptor paramDescriptor)
        {
            // Uses the same caption and icon 5 as the read-only text field, so both look alike in
            // the list. Only the factory call differs, building the enumeration form of the
            // toolbox item.
            ListViewItem readOnlyEnumerationItem = new ListViewItem("Text - Read Only");
            readOnlyEnumerationItem.ImageIndex = 5;
            readOnlyEnumerationItem.Tag = ToolKitToolboxItemFactory.CreateReadOnlyEnumerationToolboxItem(
                toolParameterName, paramDescriptor, _serviceProvider);
            return readOnlyEnumerationItem;
        }

        // Creates the CheckBox Item
        private ListViewItem CreateCheckBoxItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ListViewItem checkBoxItem = new ListViewItem("Check Box");
            checkBoxItem.ImageIndex = 14;
            checkBoxItem.Tag = ToolKitToolboxItemFactory.CreateCheckBoxToolboxItem(toolParameterName, paramDescriptor,
                _serviceProvider);
            return checkBoxItem;
        }

        // Creates the ToggleButton Item
        private ListViewItem CreateToggleItemItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            // Icon 15 is shared by the toggle button, function button and momentary button
            // entries.
            ListViewItem toggleItemItem = new ListViewItem("Toggle Button");
            toggleItemItem.ImageIndex = 15;
            toggleItemItem.Tag = ToolKitToolboxItemFactory.CreateToggleButtonToolboxItem(toolParameterName, paramDescriptor,
                _serviceProvider);
            return toggleItemItem;
        }

        // Creates the LED Item
        private ListViewItem CreateLEDItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ListViewItem ledItem = new ListViewItem("LED");
            ledItem.ImageIndex = 16;
            ledItem.Tag = ToolKitToolboxItemFactory.CreateLEDToolboxItem(toolParameterName, paramDescriptor, _serviceProvider);
            return ledItem;
        }

        // Creates the TrendChart Item
        private ListViewItem CreateTrendChartItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ListViewItem trendChartItem = new ListViewItem("Trend Chart");
            trendChartItem.ImageIndex = 17;
            // The trend chart is the only parameter entry whose factory receives the whole tool
            // document rather than just its device applications.
            trendChartItem.Tag = ToolKitToolboxItemFactory.CreateTrendChartToolboxItem(toolParameterName, paramDescriptor,
                _toolDocument, _serviceProvider);
            return trendChartItem;
        }

        // Creates the BarGraph Item
        private ListViewItem CreateBarGraphItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            ListViewItem barGraphItem = new ListViewItem("Bar Chart");
            barGraphItem.ImageIndex = 18;
            barGraphItem.Tag = ToolKitToolboxItemFactory.CreateBarGraphToolboxItem(toolParameterName, paramDescriptor,
                _toolDocument.DeviceApplications, _serviceProvider);
            return barGraphItem;
        }

        #endregion

        #region Structures

        // Creates the LookupTable Item
        private ListViewItem CreateLookupTableItem(ToolParameterName toolParameterName,
            LookupTableDescriptor lookupTableDescriptor)
        {
            ListViewItem lookupTableItem;
            // A table with exactly one index is listed as "2D Table" with icon 19. Any other count
            // gives "3D Table" with icon 20; for example, IndexCount 2 picks "3D Table".
            if (lookupTableDescriptor.IndexCount == 1)
            {
                lookupTableItem = new ListViewItem("2D Table");
                lookupTableItem.ImageIndex = 19;
            }
            else
            {
                lookupTableItem = new ListViewItem("3D Table");
                lookupTableItem.ImageIndex = 20;
            }
            
            // The factory gets the same descriptor in both cases. Only the caption and icon depend
            // on the index count.
            lookupTableItem.Tag = ToolKitToolboxItemFactory.CreateLookupTableToolboxItem(toolParameterName,
                lookupTableDescriptor, _serviceProvider);
            
            return lookupTableItem;
        }

        // Creates the EventStatus Item
        private ListViewItem CreateEventStatusItem(ToolParameterName toolParameterName,
            EventStatusDescriptor eventStatusDescriptor)
        {
            ListViewItem eventStatusItem = new ListViewItem("Event Status");
            eventStatusItem.ImageIndex = 21;
            eventStatusItem.Tag = ToolKitToolboxItemFactory.CreateEventStatusToolboxItem(toolParameterName,
                eventStatusDescriptor, _serviceProvider);
            return eventStatusItem;
        }

        // Creates the LogicManager Item
        private ListViewItem CreateLogicManagerItem(ToolParameterName toolParameterName,
            LogicManagerDescriptor logicManagerDescriptor)
        {
            ListViewItem logicManagerItem = new ListViewItem("Logic Manager");
            logicManagerItem.ImageIndex = 22;
            logicManagerItem.Tag = ToolKitToolboxItemFactory.CreateLogicManagerToolboxItem(toolParameterName,
                logicManagerDescriptor, _serviceProvider);
            return logicManagerItem;
        }

        // Creates the StructurePresenter Item (for a nested Structure)
        private ListViewItem CreateStructurePresenterItem(ToolParameterName toolParameterName,
            StructureParameterDescriptor structureItemDescriptor, IView view)
        {
            ListViewItem structureItem = new ListViewItem("Structure");
            structureItem.ImageIndex = 27;
            // The view passed to Build reaches only this factory call.
            structureItem.Tag = ToolKitToolboxItemFactory.CreateStructureToolboxItem(toolParameterName,
                structureItemDescriptor, view, _serviceProvider);
            return structureItem;
        }

        // Creates the FunctionButton Item
        private ListViewItem CreateFunctionButtonItem(ToolParameterName toolParameterName,
            FunctionDescriptor functionDescriptor)
        {
            ListViewItem functionButtonItem = new ListViewItem("Function Button");
            functionButtonItem.ImageIndex = 15;
            functionButtonItem.Tag = ToolKitToolboxItemFactory.CreateFunctionButtonToolboxItem(toolParameterName,
                functionDescriptor, _serviceProvider);
            return functionButtonItem;
        }

        // Creates the MomentaryButton Item
        private ListViewItem CreateMomentaryButtonItem(ToolParameterName toolParameterName,
            MomentaryFunctionDescriptor functionDescriptor)
        {
            ListViewItem functionButtonItem = new ListViewItem("Momentary Button");
            // Shares icon 15 with the function and toggle button entries. Only the caption and the
            // factory call set the momentary button apart.
            functionButtonItem.ImageIndex = 15;
            functionButtonItem.Tag = ToolKitToolboxItemFactory.CreateMomentaryButtonToolboxItem(toolParameterName,
                functionDescriptor, _serviceProvider);
            return functionButtonItem;
        }

        // Create the One-Dimensional Array Item
        private ListViewItem Create1DArrayItem(ToolParameterName toolParameterName, ParameterDescriptor paramDescriptor)
        {
            // Arrays get this one entry with icon 23 whether or not the parameter is writable,
            // since both builders call this creator.
            ListViewItem arrayItem = new ListViewItem("Array");
            arrayItem.ImageIndex = 23;
            arrayItem.Tag = ToolKitToolboxItemFactory.Create1DArrayToolboxItem(toolParameterName, paramDescriptor,
                _serviceProvider);
            return arrayItem;
        }

        #endregion
    }
}
