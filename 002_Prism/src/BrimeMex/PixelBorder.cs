/*
 * Draws a Border with its size, corner radius and thickness snapped to whole device pixels so
 * edges stay sharp at any DPI. When thickness or radii differ between sides, rendering falls back
 * to the base Border. Otherwise it fills the background and paints the border as an even-odd ring
 * between an outer and an inset rounded rectangle, with guidelines on the ring's edges.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace BrimeMex;

/// <summary>Pixel-aligned sharp borders and clipped backgrounds for PRISM UI surfaces.</summary>
public sealed class PixelBorder : System.Windows.Controls.Border
{
    public PixelBorder()
    {
        UseLayoutRounding = true;
        SnapsToDevicePixels = true;
    }

    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // Snapped sizes depend on the DPI scale, so a scale change needs a fresh render.
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        var border = BorderThickness;
        var corners = CornerRadius;
        // Snapping assumes one thickness and one radius for all sides.
        if (border.Left != border.Top || border.Left != border.Right || border.Left != border.Bottom ||
            corners.TopLeft != corners.TopRight || corners.TopLeft != corners.BottomLeft || corners.TopLeft != corners.BottomRight)
        {
            base.OnRender(dc);
            return;
        }

        DpiScale dpi = VisualTreeHelper.GetDpi(this);
        double sx = dpi.DpiScaleX, sy = dpi.DpiScaleY;
        // Sizes are rounded in device pixels then converted back; 100.3 wide at scale 1.5 becomes
        // 150.45, rounds to 150, and is drawn 100 units wide.
        double width = Math.Round(ActualWidth * sx) / sx, height = Math.Round(ActualHeight * sy) / sy;
        if (width <= 0 || height <= 0) return;
        double radiusX = Math.Min(Math.Round(corners.TopLeft * sx) / sx, width / 2);
        double radiusY = Math.Min(Math.Round(corners.TopLeft * sy) / sy, height / 2);
        var outer = new Rect(0, 0, width, height);
        // Any nonzero border is at least one device pixel; 0.5 at scale 1.25 is 0.625 pixels,
        // rounds to 1, and gives 0.8 units.
        double bx = border.Left > 0 ? Math.Max(1, Math.Round(border.Left * sx)) / sx : 0;
        double by = border.Top > 0 ? Math.Max(1, Math.Round(border.Top * sy)) / sy : 0;
        if (bx <= 0 || by <= 0 || BorderBrush is null)
        {
            dc.DrawRoundedRectangle(Background, null, outer, radiusX, radiusY);
            return;
        }
        // When two border widths cover the whole width or height, no inner area remains, so the
        // shape is filled with the border brush alone.
        if (bx * 2 >= width || by * 2 >= height)
        {
            dc.DrawRoundedRectangle(BorderBrush, null, outer, radiusX, radiusY);
            return;
        }

        var inner = new Rect(bx, by, width - bx * 2, height - by * 2);
        var outerGeometry = new RectangleGeometry(outer, radiusX, radiusY);
        // The inner corners shrink by the border width so the ring keeps an even thickness around
        // curves.
        var innerGeometry = new RectangleGeometry(inner, Math.Max(0, radiusX - bx), Math.Max(0, radiusY - by));
        var ring = new GeometryGroup { FillRule = FillRule.EvenOdd };
        ring.Children.Add(outerGeometry);
        ring.Children.Add(innerGeometry);
        ring.Freeze();
        var guidelines = new GuidelineSet(new[] { 0, bx, width - bx, width }, new[] { 0, by, height - by, height });
        dc.PushGuidelineSet(guidelines);
        // The background covers the full outer shape and the ring is drawn over it.
        dc.DrawGeometry(Background, null, outerGeometry);
        dc.DrawGeometry(BorderBrush, null, ring);
        dc.Pop();
    }
}
