using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BrimeMex;

/// <summary>
/// Saturation/brightness square for one hue: the hue comes from the slider beside it, a click or
/// drag picks a colour and raises ColorPicked.
/// </summary>
public sealed class ColorWheel : FrameworkElement
{
    private Color selected = Colors.White;
    public event Action<Color>? ColorPicked;
    public double Hue { get; private set; }

    public ColorWheel()
    {
        Focusable = true; Cursor = Cursors.Cross;
        System.Windows.Automation.AutomationProperties.SetName(this, "颜色选择区");
    }

    /// <summary>The colour shown by the marker; setting it also moves the hue to that colour's hue.</summary>
    public Color Selected
    {
        get => selected;
        set { selected = value; var (h, s, _) = ToHsv(value); if (s > 0) Hue = h; InvalidateVisual(); }
    }

    public void SetHue(double hue) { Hue = ((hue % 360) + 360) % 360; InvalidateVisual(); }

    protected override void OnRender(DrawingContext dc)
    {
        var area = new Rect(0, 0, ActualWidth, ActualHeight);
        if (area.Width <= 0 || area.Height <= 0) return;
        dc.DrawRoundedRectangle(new LinearGradientBrush(Colors.White, FromHsv(Hue, 1, 1), 0), null, area, 8, 8);
        dc.DrawRoundedRectangle(new LinearGradientBrush(Colors.Transparent, Colors.Black, 90), null, area, 8, 8);
        var (_, s, v) = ToHsv(selected);
        var marker = new Point(s * area.Width, (1 - v) * area.Height);
        dc.DrawEllipse(null, new Pen(Brushes.White, 2), marker, 6, 6);
        dc.DrawEllipse(null, new Pen(Brushes.Black, 1), marker, 7.5, 7.5);
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        Focus(); CaptureMouse(); Pick(e.GetPosition(this)); e.Handled = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (IsMouseCaptured) Pick(e.GetPosition(this));
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        base.OnMouseUp(e);
        ReleaseMouseCapture();
    }

    private void Pick(Point p)
    {
        double s = Math.Clamp(p.X / Math.Max(1, ActualWidth), 0, 1), v = Math.Clamp(1 - p.Y / Math.Max(1, ActualHeight), 0, 1);
        selected = FromHsv(Hue, s, v);
        InvalidateVisual();
        ColorPicked?.Invoke(selected);
    }

    internal static Color FromHsv(double h, double s, double v)
    {
        double c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
        var (r, g, b) = (h % 360) switch { < 60 => (c, x, 0d), < 120 => (x, c, 0d), < 180 => (0d, c, x), < 240 => (0d, x, c), < 300 => (x, 0d, c), _ => (c, 0d, x) };
        return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
    }

    internal static (double H, double S, double V) ToHsv(Color color)
    {
        double r = color.R / 255d, g = color.G / 255d, b = color.B / 255d;
        double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min;
        double h = d == 0 ? 0 : max == r ? 60 * ((g - b) / d % 6) : max == g ? 60 * ((b - r) / d + 2) : 60 * ((r - g) / d + 4);
        return ((h + 360) % 360, max == 0 ? 0 : d / max, max);
    }
}
