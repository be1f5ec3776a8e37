/*
 * Two XAML value converters between booleans and Visibility, one direct and one inverted.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace PRISM.Converters;

/// <summary>Converts true → Visible, false → Collapsed (and back).</summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    /// <summary>
    /// Only a boxed true gives Visible; false, null or non-bool values all collapse.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, string language)
        => value is true ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Collapsed, or any value that is not a Visibility, converts back to false.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, string language)
        => value is Visibility.Visible;
}

/// <summary>Converts true → Collapsed, false → Visible (negation inverter).</summary>
public sealed class NegBoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
        => value is true ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>
    /// Returns true for Collapsed and for any non-Visibility value.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, string language)
        => value is not Visibility.Visible;
}
