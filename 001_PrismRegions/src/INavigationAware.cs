namespace Prism.Regions;

/// <summary>
/// Implemented by views and view models that want to know when they are navigated to or from.
/// </summary>
public interface INavigationAware
{
    /// <summary>
    /// Called when the implementer has been navigated to.
    /// </summary>
    void OnNavigatedTo(NavigationContext navigationContext);

    /// <summary>
    /// Called when the implementer is being navigated from.
    /// </summary>
    void OnNavigatedFrom(NavigationContext navigationContext);
}
