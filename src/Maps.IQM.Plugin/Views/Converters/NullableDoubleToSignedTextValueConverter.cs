/*
 * Shows a nullable score as signed text with two decimals and parses edited text back, mapping
 * null and unparsable text to null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Maps.IQM.Plugin.Views.Converters
{
    [ValueConversion(typeof(double?), typeof(string))]
    public class NullableDoubleToSignedTextValueConverter : IValueConverter
    {
        /// <summary>
        /// A boxed double matches the double? test, and the format's first section covers zero and
        /// positives: 0.5 gives +0.50 and -1.234 gives -1.23. The culture argument is not used.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            else if (value is double?)
            {
                //Always show + sign for values greater or equal 0
                return ((double)value).ToString("+0.00;-#0.00");
            }
            throw new InvalidOperationException("Conversion cannot be processed with an unknown source type.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            else if (value is string)
            {
                // Parse uses the current culture, and any exception yields null instead of failing
                // the binding.
                try
                {
                    return double.Parse((string)value);
                }
                catch (Exception)
                { }
                return null;
            }
            throw new InvalidOperationException("Conversion cannot be processed with an unknown source type.");
        }
    }
}
