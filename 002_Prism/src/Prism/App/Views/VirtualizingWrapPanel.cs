using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Prism.App.Views;

/// <summary>
/// Lays items out in rows of equal cells (ItemWidth × ItemHeight), wrapping at the viewport's width,
/// and creates containers only for the rows in view, so the Icons and Tiles views stay fast with
/// tens of thousands of items. It scrolls itself vertically for its ScrollViewer.
/// </summary>
public class VirtualizingWrapPanel : VirtualizingPanel, IScrollInfo
{
    public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register(nameof(ItemWidth), typeof(double),
        typeof(VirtualizingWrapPanel), new FrameworkPropertyMetadata(120d, FrameworkPropertyMetadataOptions.AffectsMeasure));
    public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register(nameof(ItemHeight), typeof(double),
        typeof(VirtualizingWrapPanel), new FrameworkPropertyMetadata(110d, FrameworkPropertyMetadataOptions.AffectsMeasure));

    public double ItemWidth { get => (double)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }
    public double ItemHeight { get => (double)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }

    private Size extent, viewport;
    private Point offset;
    private int columns = 1;

    protected override Size MeasureOverride(Size available)
    {
        var children = InternalChildren; // makes sure the generator exists
        var generator = ItemContainerGenerator;
        var count = ItemsControl.GetItemsOwner(this)?.Items.Count ?? 0;
        var width = double.IsInfinity(available.Width) ? ItemWidth * Math.Max(1, count) : available.Width;
        var height = double.IsInfinity(available.Height) ? ItemHeight * Math.Max(1, count) : available.Height;
        columns = Math.Max(1, (int)(width / ItemWidth));
        var rows = (count + columns - 1) / columns;
        extent = new Size(columns * ItemWidth, rows * ItemHeight);
        viewport = new Size(width, height);
        offset.Y = Math.Max(0, Math.Min(offset.Y, extent.Height - viewport.Height));
        ScrollOwner?.InvalidateScrollInfo();

        var first = Math.Min(count, (int)(offset.Y / ItemHeight) * columns);
        var last = Math.Min(count - 1, (int)Math.Ceiling((offset.Y + viewport.Height) / ItemHeight) * columns - 1);
        if (count > 0 && first <= last)
        {
            var start = generator.GeneratorPositionFromIndex(first);
            var childIndex = start.Offset == 0 ? start.Index : start.Index + 1;
            using (generator.StartAt(start, GeneratorDirection.Forward, true))
                for (var index = first; index <= last; index++, childIndex++)
                {
                    var child = (UIElement)generator.GenerateNext(out var isNew);
                    if (isNew)
                    {
                        if (childIndex >= children.Count) AddInternalChild(child);
                        else InsertInternalChild(childIndex, child);
                        generator.PrepareItemContainer(child);
                    }
                    child.Measure(new Size(ItemWidth, ItemHeight));
                }
        }
        // Containers that scrolled out of view are given back.
        for (var i = children.Count - 1; i >= 0; i--)
        {
            var position = new GeneratorPosition(i, 0);
            var index = generator.IndexFromGeneratorPosition(position);
            if (index >= first && index <= last) continue;
            generator.Remove(position, 1);
            RemoveInternalChildRange(i, 1);
        }
        return new Size(double.IsInfinity(available.Width) ? extent.Width : available.Width,
            double.IsInfinity(available.Height) ? extent.Height : available.Height);
    }

    protected override Size ArrangeOverride(Size final)
    {
        var generator = ItemContainerGenerator;
        for (var i = 0; i < InternalChildren.Count; i++)
        {
            var index = generator.IndexFromGeneratorPosition(new GeneratorPosition(i, 0));
            InternalChildren[i].Arrange(new Rect(index % columns * ItemWidth - offset.X, index / columns * ItemHeight - offset.Y, ItemWidth, ItemHeight));
        }
        return final;
    }

    protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
    {
        if (args.Action is NotifyCollectionChangedAction.Remove or NotifyCollectionChangedAction.Replace or NotifyCollectionChangedAction.Move)
            RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
    }

    protected override void BringIndexIntoView(int index)
    {
        var top = index / columns * ItemHeight;
        if (top < offset.Y) SetVerticalOffset(top);
        else if (top + ItemHeight > offset.Y + viewport.Height) SetVerticalOffset(top + ItemHeight - viewport.Height);
    }

    public ScrollViewer? ScrollOwner { get; set; }
    public bool CanHorizontallyScroll { get; set; }
    public bool CanVerticallyScroll { get; set; }
    public double ExtentWidth => extent.Width;
    public double ExtentHeight => extent.Height;
    public double ViewportWidth => viewport.Width;
    public double ViewportHeight => viewport.Height;
    public double HorizontalOffset => offset.X;
    public double VerticalOffset => offset.Y;

    public void LineUp() => SetVerticalOffset(offset.Y - ItemHeight / 3);
    public void LineDown() => SetVerticalOffset(offset.Y + ItemHeight / 3);
    public void PageUp() => SetVerticalOffset(offset.Y - viewport.Height);
    public void PageDown() => SetVerticalOffset(offset.Y + viewport.Height);
    public void MouseWheelUp() => SetVerticalOffset(offset.Y - ItemHeight / 2);
    public void MouseWheelDown() => SetVerticalOffset(offset.Y + ItemHeight / 2);
    public void LineLeft() { }
    public void LineRight() { }
    public void PageLeft() { }
    public void PageRight() { }
    public void MouseWheelLeft() { }
    public void MouseWheelRight() { }
    public void SetHorizontalOffset(double value) { }

    public void SetVerticalOffset(double value)
    {
        value = Math.Max(0, Math.Min(value, extent.Height - viewport.Height));
        if (value == offset.Y) return;
        offset.Y = value;
        ScrollOwner?.InvalidateScrollInfo();
        InvalidateMeasure();
    }

    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        var position = InternalChildren.IndexOf((UIElement)visual);
        if (position >= 0) BringIndexIntoView(ItemContainerGenerator.IndexFromGeneratorPosition(new GeneratorPosition(position, 0)));
        return rectangle;
    }
}
