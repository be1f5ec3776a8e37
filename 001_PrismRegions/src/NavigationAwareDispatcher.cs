using System;
using Prism.Common;

namespace Prism.Regions;

/// <summary>
/// Processes <see cref="INavigationAware"/> events and notifies implementers.
/// </summary>
/// <remarks>
/// Set <see cref="Current"/> to provide your own implementation of <see cref="INavigationAwareDispatcher"/>.
/// </remarks>
public sealed class NavigationAwareDispatcher : INavigationAwareDispatcher
{
    /// <summary>
    /// Provides the Current instance of <see cref="INavigationAwareDispatcher"/>.
    /// </summary>
    /// <remarks>
    /// Set this property to provide your own implementation of <see cref="INavigationAwareDispatcher"/>.
    /// </remarks>
    public static INavigationAwareDispatcher Current
    {
        get => current;
        // Null is rejected so the getter never hands callers a null dispatcher; a custom
        // dispatcher replaces the default for every caller until set again.
        set => current = value ?? throw new ArgumentNullException(nameof(value));
    }
    /// <summary>
    /// Initialized eagerly so Current is usable before any custom dispatcher is assigned.
    /// </summary>
    private static INavigationAwareDispatcher current = new NavigationAwareDispatcher();

    /// <inheritdoc />
    public void NotifyNavigatedTo(object item, NavigationContext navigationContext)
    {
        // The helper resolves both the item and its view model, so each INavigationAware among
        // them is notified.
        MvvmHelpers.ViewAndViewModelAction<INavigationAware>(item, n => n.OnNavigatedTo(navigationContext));
    }

    /// <inheritdoc />
    public void NotifyNavigatedFrom(object item, NavigationContext navigationContext)
    {
        MvvmHelpers.ViewAndViewModelAction<INavigationAware>(item, n => n.OnNavigatedFrom(navigationContext));
    }
}
