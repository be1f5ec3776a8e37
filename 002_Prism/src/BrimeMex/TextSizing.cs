using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace BrimeMex;

internal static class TextSizing
{
    internal static double SystemScale
    {
        get
        {
            double raw = Convert.ToDouble(Registry.GetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Accessibility", "TextScaleFactor", 100) ?? 100);
            // The Windows text size is a percentage and is clamped to the range ×1 to ×2. A
            // missing value counts as 100.
            return Math.Clamp(raw / 100, 1, 2);
        }
    }

    internal static void Apply(DependencyObject root, double scale)
    {
        var edits = new List<(DependencyObject Element, DependencyProperty Property, double Value)>();
        void Walk(DependencyObject o)
        {
            // Only TextBlock and Control carry a font size that gets scaled. Other elements are
            // only walked for their children.
            DependencyProperty? property = o is TextBlock ? TextBlock.FontSizeProperty : o is Control ? Control.FontSizeProperty : null;
            if (property is not null)
            {
                var source = DependencyPropertyHelper.GetValueSource(o, property).BaseValueSource;
                var family = o is TextBlock text ? text.FontFamily : (o as Control)?.FontFamily;
                // Inherited and default sizes follow their parent's change automatically, and icon
                // fonts keep their glyph size.
                if (source is not (BaseValueSource.Inherited or BaseValueSource.Default)
                    && family?.Source.Contains("Icons") != true)
                {
                    // The first size seen is stored per element, so repeated calls scale from the
                    // original and do not compound. An element is dropped from the table once it
                    // is collected.
                    var original = originals.GetValue(o, _ => new() { Size = (double)o.GetValue(property) });
                    edits.Add((o, property, original.Size * scale));
                }
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++)
                Walk(VisualTreeHelper.GetChild(o, i));
        }

        Walk(root);
        // Edits are collected first and applied after the walk, so tree changes caused by resizing
        // do not disturb the traversal.
        foreach (var edit in edits)
        {
            // SetCurrentValue 不永久改变标记、样式触发器或绑定行为。
            if (Math.Abs((double)edit.Element.GetValue(edit.Property) - edit.Value) > .01)
                edit.Element.SetCurrentValue(edit.Property, edit.Value);
        }
    }

    private sealed class Original { internal double Size; }
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, Original> originals = new();
}
