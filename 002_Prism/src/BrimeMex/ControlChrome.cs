/*
 * Registers two attached WPF properties that any DependencyObject can carry: a bool Selected that
 * defaults to false and a string Glyph that defaults to empty. Each has the static Get/Set pair
 * that XAML and code use to read and write it.
 */
using System.Windows; using System.Windows.Media;
namespace BrimeMex;

public static class ControlChrome
{
    public static readonly DependencyProperty SelectedProperty = DependencyProperty.RegisterAttached("Selected", typeof(bool), typeof(ControlChrome), new FrameworkPropertyMetadata(false));
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.RegisterAttached("Glyph", typeof(string), typeof(ControlChrome), new FrameworkPropertyMetadata(""));
    public static bool GetSelected(DependencyObject target) => (bool)target.GetValue(SelectedProperty);
    public static void SetSelected(DependencyObject target, bool value) => target.SetValue(SelectedProperty, value);
    public static string GetGlyph(DependencyObject target) => (string)target.GetValue(GlyphProperty);
    public static void SetGlyph(DependencyObject target, string value) => target.SetValue(GlyphProperty, value);
}
