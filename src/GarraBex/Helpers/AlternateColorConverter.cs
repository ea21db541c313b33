using System.Globalization;

namespace GarraBex.Helpers
{
    /// <summary>
    /// Gives alternating tile colours by an item's index: even indexes light grey, odd white.
    /// </summary>
    public class AlternateColorConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is int index && index % 2 == 0 ? Colors.WhiteSmoke : Colors.White;

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
