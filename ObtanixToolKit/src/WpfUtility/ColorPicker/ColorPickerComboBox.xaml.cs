/*
 * Drop-down color picker control made of a toggle button and a popup from its XAML. While
 * IsDropDownOpen is true the toggle button ignores mouse input, the popup opens right-aligned
 * under the control, and picking a color closes it and raises ColorSelected with SelectedColor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Obtanix.ToolKit.WpfUtility.ColorPicker
{
	/// <summary>
	/// Interaction logic for ColorPickerComboBox.xaml
	/// </summary>
	public partial class ColorPickerComboBox : UserControl
	{
		public static readonly DependencyProperty SelectedColorProperty =
			DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPickerComboBox), new UIPropertyMetadata(default(Color)));

		public Color SelectedColor
		{
			get { return (Color) GetValue(SelectedColorProperty); }
			set { SetValue(SelectedColorProperty, value); }
		}

		public static DependencyProperty CurrentColorProperty =
			DependencyProperty.Register("CurrentColor", typeof(Color), typeof(ColorPickerComboBox), new PropertyMetadata(Colors.Black));

		public Color CurrentColor
		{
			get { return (Color) GetValue(CurrentColorProperty); }
			set { SetValue(CurrentColorProperty, value); }
		}

		public static readonly DependencyProperty IsDropDownOpenProperty =
			DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ColorPickerComboBox), new UIPropertyMetadata(false, OnIsDropDownOpenChanged));

		public bool IsDropDownOpen
		{
			get { return (bool) GetValue(IsDropDownOpenProperty); }
			set { SetValue(IsDropDownOpenProperty, value); }
		}

		private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var colorComboBox = (ColorPickerComboBox) d;
			var isPopUpOpen = (bool) e.NewValue;

			// The hit-test change is queued on the dispatcher instead of being applied inside the
			// property callback, and is skipped while the toggle button field is still null.
			if (colorComboBox._toggleButton != null)
				colorComboBox.Dispatcher.BeginInvoke(
					(Action) (() => { colorComboBox._toggleButton.IsHitTestVisible = !isPopUpOpen; }), System.Windows.Threading.DispatcherPriority.Normal);
		}

		public event Action<Color> ColorSelected;

		public ColorPickerComboBox()
		{
			InitializeComponent();
			// _popup is only assigned by InitializeComponent, so the placement callback is hooked
			// up after it.
			_popup.CustomPopupPlacementCallback = PlacePopup;
		}

		private void OnColorSelected(Color color)
		{
			// Closing first means the drop-down is already shut before any ColorSelected handler
			// runs.
			IsDropDownOpen = false;

			if (ColorSelected != null)
				ColorSelected(SelectedColor);
		}

		public CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
		{
			CustomPopupPlacement[] aPlace = new CustomPopupPlacement[1];

			// Aligns the popup's right edge with the control's right edge and puts its top at the
			// control's bottom; a 200 by 150 popup on a 120 by 24 control lands at (-80, 24).
			aPlace[0].Point           = new Point(targetSize.Width - popupSize.Width, targetSize.Height);
			aPlace[0].PrimaryAxis     = PopupPrimaryAxis.Horizontal;

			return aPlace;
		}
	}
}
