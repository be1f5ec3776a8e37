namespace Prism.Regions;

/// <summary>
/// Describes a navigation; handed unchanged to each <see cref="INavigationAware"/> that is notified.
/// </summary>
public class NavigationContext
{
}
