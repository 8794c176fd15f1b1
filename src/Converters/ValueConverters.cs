using System;
using System.Globalization;
using System.Linq;
using ByteSizeLib;
using Xamarin.Forms;
using ZalriTix.CustomControls;
using ZalriTix.Helpers;

namespace ZalriTix.Converters
{
    /// <summary>A bool to its opposite, both ways (e.g. a field's HasError to IsEnabled).</summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>A text to display, "" for null.</summary>
    public class CheckNullValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString() ?? "";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>True (visible) when the text is neither null nor empty.</summary>
    public class CheckStringIsEmpty : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value?.ToString());
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>
    /// "Row n" for a row of a RepeaterView: either the row's item with its repeater as parameter
    /// (n is the item's place in ItemsSource), or the repeater itself while the row is being made
    /// (n follows the rows it already has).
    /// </summary>
    public class CreateRowTitle : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var rpt = parameter as RepeaterView ?? value as RepeaterView;
            int index = parameter is RepeaterView ? rpt.ItemsSource?.Cast<object>().ToList().IndexOf(value) ?? -1 : -1;
            return "Row " + ((index < 0 ? rpt?.Children.Count ?? 0 : index) + 1);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>A colour from the app's palette for a tile, whatever its text.</summary>
    public class CreateRandomColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => RandomColors.RandomColor;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>True when an entry's Text.Length is above zero (a null text gives false).</summary>
    public class LoginMultiTriggerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is int length && length > 0;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>A report's description, or "No Description" when it has none.</summary>
    public class ReportsNoDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.IsNullOrWhiteSpace(value?.ToString()) ? "No Description" : value.ToString();
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>A size in bytes (number or numeric text) as readable text, e.g. "1.5 MB".</summary>
    public class BiteSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            double.TryParse(value?.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var bytes) ? ByteSize.FromBytes(bytes).ToString() : "";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>A role can be deleted (its delete icon shown) unless it is the built-in Admin role.</summary>
    public class RoleDeleteVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            !string.Equals(value?.ToString()?.Trim(), "admin", StringComparison.OrdinalIgnoreCase);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }

    /// <summary>The first letter of a name, upper-cased ("?" for an empty name).</summary>
    public class FirstCharConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.IsNullOrWhiteSpace(value?.ToString()) ? "?" : value.ToString().Trim().Substring(0, 1).ToUpper();
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
