using Prism.Common;

namespace Prism.Regions;

/// <summary>
/// A class that can dispatch calls on <see cref="INavigationAware"/> implementations.
/// </summary>
public interface INavigationAwareDispatcher
{
    /// <summary>
    /// Notifies the supplied item that it has been navigated to.
    /// </summary>
    /// <param name="item">A potential instance of <see cref="INavigationAware"/>.</param>
    /// <param name="navigationContext">The associated <see cref="NavigationContext"/>.</param>
    /// <remarks>
    /// This implementation performs an MVVM dispatch.
    /// Both the instance (if is <see cref="INavigationAware"/>) and the Instance.DataContext (if it implements INavigationAware)
    /// will be notified.
    /// </remarks>
    void NotifyNavigatedTo(object item, NavigationContext navigationContext);

    /// <summary>
    /// Notifies the supplied item that it is being navigated from.
    /// </summary>
    /// <param name="item">A potential instance of <see cref="INavigationAware"/>.</param>
    /// <param name="navigationContext">The associated <see cref="NavigationContext"/>.</param>
    /// <remarks>
    /// <see cref="INavigationAwareDispatcher"/> implementations should, at minimum, notify both the view instance (if it is an
    /// <see cref="INavigationAware"/>).
    /// They can also choose to notify the associated ViewModel (Instance.DataContext), if it is an <see cref="INavigationAware"/>.
    /// </remarks>
    void NotifyNavigatedFrom(object item, NavigationContext navigationContext);
}
