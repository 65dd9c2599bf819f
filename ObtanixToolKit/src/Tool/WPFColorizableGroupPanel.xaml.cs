/*
 * A WPF group panel whose XAML is colored through brush dependency properties: an outer border and
 * fill, a header background and border, and header text with its own brush. Each CLR property only
 * wraps GetValue and SetValue, so styles, bindings and animations work on these properties as on
 * any dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obtanix.ToolKit.Tool {
	/// <summary>
	/// Interaction logic for WPFColorizableGroupPanel.xaml
	/// </summary>
	public partial class WPFColorizableGroupPanel : UserControl {
		/// <summary>
		/// Each default brush is one instance held by the metadata and shared by every panel that
		/// does not set its own.
		/// </summary>
		public static readonly DependencyProperty BorderColorProperty = DependencyProperty.Register(
			"BorderColor",
			typeof(Brush),
			typeof(WPFColorizableGroupPanel),
			new UIPropertyMetadata(SystemColors.ActiveCaptionBrush)
		);

		public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register(
			"FillColor",
			typeof(Brush),
			typeof(WPFColorizableGroupPanel),
			new UIPropertyMetadata(SystemColors.WindowBrush)
		);
		
		public static readonly DependencyProperty HeaderBorderColorProperty = DependencyProperty.Register(
			"HeaderBorderColor",
			typeof(Brush),
			typeof(WPFColorizableGroupPanel),
			new UIPropertyMetadata(Brushes.Transparent)
		);

		public static readonly DependencyProperty HeaderColorProperty = DependencyProperty.Register(
			"HeaderColor",
			typeof(Brush),
			typeof(WPFColorizableGroupPanel),
			new UIPropertyMetadata(
				new LinearGradientBrush(
					Colors.WhiteSmoke,
					SystemColors.ActiveCaptionColor,
					new Point(0, -0.4),
					new Point(0, 1.4)
				)
			)
		);

		public static readonly DependencyProperty HeaderTextColorProperty = DependencyProperty.Register(
			"HeaderTextColor",
			typeof(Brush),
			typeof(WPFColorizableGroupPanel),
			new UIPropertyMetadata(SystemColors.ActiveCaptionTextBrush)
		);

		/// <summary>
		/// Falls back to "Title" until a caller sets a header.
		/// </summary>
		public static readonly DependencyProperty HeaderTextProperty = DependencyProperty.Register(
			"HeaderText",
			typeof(string),
			typeof(WPFColorizableGroupPanel),
			new UIPropertyMetadata("Title")
		);

		public WPFColorizableGroupPanel() {
			InitializeComponent();
		}

		public Brush BorderColor {
			get {
				return (Brush)GetValue(BorderColorProperty);
			}
			set {
				SetValue(BorderColorProperty, value);
			}
		}

		public Brush FillColor {
			get {
				return (Brush)GetValue(FillColorProperty);
			}
			set {
				SetValue(FillColorProperty, value);
			}
		}

		public Brush HeaderBorderColor {
			get {
				return (Brush)GetValue(HeaderBorderColorProperty);
			}
			set {
				SetValue(HeaderBorderColorProperty, value);
			}
		}

		public Brush HeaderColor {
			get {
				return (Brush)GetValue(HeaderColorProperty);
			}
			set {
				SetValue(HeaderColorProperty, value);
			}
		}

		public Brush HeaderTextColor {
			get {
				return (Brush)GetValue(HeaderTextColorProperty);
			}
			set {
				SetValue(HeaderTextColorProperty, value);
			}
		}

		public string HeaderText {
			get {
				return (string)GetValue(HeaderTextProperty);
			}
			set {
				SetValue(HeaderTextProperty, value);
			}
		}
	}
}
