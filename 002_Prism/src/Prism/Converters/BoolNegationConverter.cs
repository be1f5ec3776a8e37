using System;
using Microsoft.UI.Xaml.Data;

namespace PRISM.Converters;

/// <summary>
/// Inverts a boolean value for XAML bindings.
/// </summary>
public sealed class BoolNegationConverter : IValueConverter
{
    /// <summary>
    /// Non-bool values, null included, pass through unchanged rather than being negated.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, string language) =>
        value is bool b ? !b : value;

    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        value is bool b ? !b : value;
}
