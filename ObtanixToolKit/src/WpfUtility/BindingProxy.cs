using System.Windows;

namespace Obtanix.ToolKit.WpfUtility
{
	// A simple class to allow binding sources as resources in xaml code. The data stored can be bound to with DataSource="{Binding Data}"
	public class BindingProxy : Freezable
	{
		#region Overrides of Freezable

		/// <summary>
		/// Freezable requires this factory. As a Freezable in resources, the proxy inherits the
		/// DataContext, so bindings on Data resolve.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}

		#endregion

		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}
	}
}
