using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.ComponentModel;


namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// This class is required because it implement the IValueConverter interface.  However, it only does one story
    /// which is to convert the string inputs into the typed input that are used in the different strategies
    /// </summary>
    internal class UniversalValueConverter : IValueConverter
    {
        /// <summary>
        /// This converts a string input which is given from a text box or label so that the underlying type can be translated 
        /// to the concrete underlying type and stored appropriately.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For an int target this is the Int32 converter, so "42" becomes 42.
            TypeConverter converter = TypeDescriptor.GetConverter(targetType);
            Object returnValue = null;

            try
            {
                // The value is passed as it is when the converter accepts its type; otherwise its
                // string form is used.
                if (converter.CanConvertFrom(value.GetType()))
                {
                    returnValue = converter.ConvertFrom(value);
                }
                else
                {
                    returnValue = converter.ConvertFrom(value.ToString());
                }
                
            }
            catch (Exception)
            {
                // Any failure returns the input unchanged: "abc" bound to an int stays "abc". A
                // null value throws on GetType inside the try, so null is returned.
                returnValue = value;
            }

            return returnValue;
        }

        /// <summary>
        /// The converter is one-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
