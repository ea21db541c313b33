using System.Globalization;

namespace GarraBex.Helpers
{
    /// <summary>
    /// Turns an image path into an image source; an image source passes through.
    /// </summary>
    public class ToggleImageConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
        {
            ImageSource source => source,
            string path when path.Length > 0 => ImageSource.FromFile(path),
            _ => null
        };

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
