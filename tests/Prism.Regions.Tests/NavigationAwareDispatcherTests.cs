/*
 * Checks NavigationAwareDispatcher.Current. It must notify both the view and its DataContext view
 * model, in call order, when both implement INavigationAware. It must also reach the view model of
 * a view that does not implement the interface, and it must reject null when Current is assigned.
 */
using System;
using System.Collections.Generic;
using Prism.Regions;

namespace Prism.Regions.Tests;

public class NavigationAwareDispatcherTests
{
    /// <summary>
    /// Records each call, so one type can serve as both view and view model and the order can be
    /// checked.
    /// </summary>
    class Aware : INavigationAware
    {
        public readonly List<string> Calls = new();
        public object DataContext { get; set; }
        public void OnNavigatedTo(NavigationContext context) => Calls.Add("to");
        public void OnNavigatedFrom(NavigationContext context) => Calls.Add("from");
    }

    /// <summary>
    /// Exposes only DataContext, not the interface, so only its view model can be notified.
    /// </summary>
    class PlainView
    {
        public object DataContext { get; set; }
    }

    [Fact]
    public void NotifiesViewAndViewModelToAndFrom()
    {
        var viewModel = new Aware();
        var view = new Aware { DataContext = viewModel };
        var context = new NavigationContext();

        NavigationAwareDispatcher.Current.NotifyNavigatedTo(view, context);
        NavigationAwareDispatcher.Current.NotifyNavigatedFrom(view, context);

        Assert.Equal(new[] { "to", "from" }, view.Calls);
        Assert.Equal(new[] { "to", "from" }, viewModel.Calls);
    }

    [Fact]
    public void PlainViewStillNotifiesItsViewModel()
    {
        var viewModel = new Aware();

        NavigationAwareDispatcher.Current.NotifyNavigatedTo(new PlainView { DataContext = viewModel }, new NavigationContext());

        Assert.Equal(new[] { "to" }, viewModel.Calls);
    }

    [Fact]
    public void NullCurrentIsRejected()
    {
        // Only null is ever assigned, so the shared Current dispatcher the other tests use is left
        // in place.
        Assert.Throws<ArgumentNullException>(() => NavigationAwareDispatcher.Current = null);
    }
}
