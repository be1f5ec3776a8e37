/*
 * WPF element that plots a fan duty curve over 20–90 °C and 40–100 % and lets the user edit nodes
 * by mouse drag or keyboard. Update validates a request through FanPolicy and keeps a private
 * copy. Every edit goes through MoveNode, which clamps the node between its neighbours and raises
 * PointsChanged. The line samples FanPolicy.Duty every 0.25 °C. Editing works only when Editable
 * is set and the mode is "curve".
 */
using System.Globalization;
using System.Windows; using System.Windows.Automation; using System.Windows.Input; using System.Windows.Media;

namespace BrimeMex;

public sealed class FanCurve : FrameworkElement
{
    FanRequest? request; int selected = -1;
    public FanCurve() { Focusable = true; Cursor = Cursors.Cross; ToolTip = "拖动节点编辑；左右选择节点，上下调整输出，Shift+左右调整温度。"; AutomationProperties.SetName(this, "风扇曲线，方向键编辑节点"); }
    public bool Editable { get; set; }
    public double? Temperature { get; set; }
    public event Action<IReadOnlyList<FanPoint>>? PointsChanged;
    public string? Error { get; private set; }
    public bool Update(FanRequest draft)
    {
        // When validation fails, the previously accepted request stays drawn and Error holds the
        // message.
        Error = FanPolicy.Validate(draft);
        if (Error is not null) { InvalidateVisual(); return false; }
        request = new() { Id = draft.Id, Role = draft.Role, RoleConfirmed = draft.RoleConfirmed, Mode = draft.Mode, Duty = draft.Duty, Curve = [.. draft.Curve], TemperatureSource = draft.TemperatureSource, Hysteresis = draft.Hysteresis, FallSeconds = draft.FallSeconds };
        InvalidateVisual();
        return true;
    }
    public IReadOnlyList<FanPoint> Points => request?.Curve.ToArray() ?? [];
    /// <summary>
    /// X spans 20–90 °C across the width minus 68 px, starting at 42; Y runs from duty 100 at the
    /// top down to 40 across the height minus 50, starting at 14. For example, at 300 px wide, t=55
    /// gives 42 + 35/70×232 = 158.
    /// </summary>
    Point Map(double t, double d) => new(42 + (t - 20) / 70 * Math.Max(1, ActualWidth - 68), 14 + (100 - d) / 60 * Math.Max(1, ActualHeight - 50));
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        if (!Editable || request?.Mode != "curve") return;
        Focus();
        var p = e.GetPosition(this);
        // The nearest node is always selected, but capture starts only within 24 px. A click
        // farther away still selects that node for keyboard editing without starting a drag.
        selected = request.Curve.Select((v, i) => (i, (Map(v.Temperature, v.Duty) - p).Length)).MinBy(v => v.Length).i;
        if ((Map(request.Curve[selected].Temperature, request.Curve[selected].Duty) - p).Length < 24) { CaptureMouse(); e.Handled = true; }
        InvalidateVisual();
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        if (!IsMouseCaptured || request is null) return;
        // Inverse of Map, turning the pointer position back into temperature and duty.
        var p = e.GetPosition(this); MoveNode(20 + (p.X - 42) / Math.Max(1, ActualWidth - 68) * 70, 100 - (p.Y - 14) / Math.Max(1, ActualHeight - 50) * 60);
    }
    protected override void OnMouseUp(MouseButtonEventArgs e) { base.OnMouseUp(e); if (IsMouseCaptured) { ReleaseMouseCapture(); e.Handled = true; } }
    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (!Editable || request?.Mode != "curve") return;
        // With no selection yet, keys act on the first node.
        selected = Math.Max(0, selected);
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && (e.Key is Key.Left or Key.Right)) MoveNode(request.Curve[selected].Temperature + (e.Key == Key.Left ? -1 : 1), request.Curve[selected].Duty);
        else if (e.Key is Key.Left or Key.Right) selected = Math.Clamp(selected + (e.Key == Key.Left ? -1 : 1), 0, request.Curve.Count - 1);
        else if (e.Key is Key.Up or Key.Down) MoveNode(request.Curve[selected].Temperature, request.Curve[selected].Duty + (e.Key == Key.Up ? 1 : -1));
        else return;
        e.Handled = true; InvalidateVisual();
    }
    void MoveNode(double t, double d)
    {
        if (request is null || selected < 0) return;
        var points = request.Curve;
        // A node stays at least 1 °C from each neighbour, and its duty stays between its
        // neighbours' duties. The first node is floored at 20 °C and 40 %, and the last node is
        // pinned at 80 °C and 100 %. For example, neighbours (40, 50) and (60, 80) confine a node
        // to 41–59 °C and 50–80 %.
        var lo = selected == 0 ? 20 : points[selected - 1].Temperature + 1;
        var hi = selected == points.Count - 1 ? 80 : Math.Min(79, points[selected + 1].Temperature - 1);
        var dLo = selected == 0 ? 40 : points[selected - 1].Duty;
        var dHi = selected == points.Count - 1 ? 100 : points[selected + 1].Duty;
        if (selected == points.Count - 1) { t = 80; d = 100; } else { t = Math.Clamp(Math.Round(t), lo, hi); d = Math.Clamp(Math.Round(d), dLo, dHi); }
        points[selected] = new(t, d);
        // Handlers get an array copy rather than the live list.
        PointsChanged?.Invoke(points.ToArray());
        InvalidateVisual();
    }
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        if (ActualWidth < 120 || ActualHeight < 80) return;
        // The transparent fill makes the whole area hit-testable, so clicks anywhere reach
        // OnMouseDown.
        dc.DrawRectangle(Brushes.Transparent, null, new(RenderSize)); var ink = (Brush)FindResource("Muted");
        void Text(string text, Point p) => dc.DrawText(new(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new("Segoe UI"), 12, ink, VisualTreeHelper.GetDpi(this).PixelsPerDip), p);
        var accent = (Brush)FindResource("Accent"); var line = (Brush)FindResource("Line");
        foreach (var duty in new[] { 40, 70, 100 }) { var p = Map(20, duty); dc.DrawLine(new(line, 1), p, Map(90, duty)); Text($"{duty}%", new(0, p.Y - 8)); }
        // Plots narrower than 400 px get three temperature labels, and the 90 °C label shifts
        // farther left so it stays inside.
        foreach (var temp in ActualWidth < 400 ? new[] { 20, 50, 90 } : new[] { 20, 40, 60, 80, 90 }) { var p = Map(temp, 40); Text($"{temp}°C", new(p.X - (temp == 90 ? 26 : 8), p.Y + 8)); }
        if (request is null) return;
        var geometry = new StreamGeometry();
        using (var c = geometry.Open()) { c.BeginFigure(Map(20, FanPolicy.Duty(request, 20)), false, false); for (var t = 20.25; t <= 90; t += .25) c.LineTo(Map(t, FanPolicy.Duty(request, t)), true, false); }
        dc.DrawGeometry(null, new(accent, 2), geometry);
        if (request.Mode == "curve")
            for (var i = 0; i < request.Curve.Count; i++)
            {
                var point = request.Curve[i]; var at = Map(point.Temperature, point.Duty);
                dc.DrawEllipse(accent, selected == i ? new((Brush)FindResource("Ink"), 2) : null, at, selected == i ? 6 : 4, selected == i ? 6 : 4);
                if (selected == i) Text($"{point.Temperature:0}°C · {point.Duty:0}%", new(Math.Clamp(at.X - 30, 45, Math.Max(45, ActualWidth - 104)), Math.Max(0, at.Y - 29)));
            }
        // The dashed marker is drawn only for readings within 20–90 °C, running from the top down
        // to the 40 % baseline.
        if (Temperature is { } marker && marker is >= 20 and <= 90) { var p = Map(marker, 40); dc.DrawLine(new(ink, 1) { DashStyle = DashStyles.Dash }, new(p.X, 14), p); }
    }
}
