using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Windows.Data;

namespace Obtanix.ToolKit.Tool.Parameters
{
    /// <summary>
    /// Shows a value as the percentage of its range that it reaches, e.g. 5 in 0..20 as "25%", and
    /// turns such a percentage back into the value.
    /// </summary>
    public class ProportionToPercentConverter : IValueConverter
    {
        private readonly double _minimum;
        private readonly double _maximum;

        public ProportionToPercentConverter(RangeAttribute range)
        {
            _minimum = System.Convert.ToDouble(range.Minimum, CultureInfo.InvariantCulture);
            _maximum = System.Convert.ToDouble(range.Maximum, CultureInfo.InvariantCulture);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double percent = (System.Convert.ToDouble(value, culture) - _minimum) * 100 / (_maximum - _minimum);
            return percent.ToString("0", culture) + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double percent = double.Parse(value.ToString().Trim().TrimEnd('%'), NumberStyles.Float, culture);
            return _minimum + percent * (_maximum - _minimum) / 100;
        }
    }
}
