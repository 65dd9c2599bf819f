namespace Obtanix.ToolKit.WpfUtility.GradientSelector
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    using Obtanix.ToolKit.Gradients;

    /// <summary>
    /// Converts between Brushes and SerializableGradients.
    /// </summary>
    [ValueConversion(typeof(Color), typeof(SerializableLinearGradient))]
    public class BrushToSerializableGradientConverter : IValueConverter
    {
        /// <summary>
        /// Converts a SerializableGradient (value) to a Brush.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted Brush value.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a SerializableGradient makes this cast throw; null passes the
            // cast and then throws when WpfBrush is read.
            var sg = (SerializableGradient)value;

            return sg.WpfBrush;
        }

        /// <summary>
        /// Converts a Brush (value) to a SerializableGradient.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted SerializableGradient value.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only linear and radial gradient brushes map back. The runtime brush type decides
            // which serializable subtype is built.
            if (value is LinearGradientBrush)
            {
                return new SerializableLinearGradient((LinearGradientBrush)value);
            }

            if (value is RadialGradientBrush)
            {
                return new SerializableRadialGradient((RadialGradientBrush)value);
            }

            // Any other brush, including a solid colour brush or null, throws here.
            throw new ArgumentException("Unsupported brush", "value");
        }
    }
}
