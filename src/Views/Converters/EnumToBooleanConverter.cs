using System;
using System.Globalization;
using System.Windows.Data;

namespace DAction360D.Views.Converters
{
    /// <summary>
    /// Checks a radio button when the bound enum value is the one named by ConverterParameter, and
    /// sets that value when the button is checked.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == parameter as string;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}
