using System;

namespace Prism.Common;

/// <summary>
/// Helpers for views and the view models they hold in their DataContext.
/// </summary>
public static class MvvmHelpers
{
    /// <summary>
    /// Runs <paramref name="action"/> on the view if it is a <typeparamref name="T"/>, and on the view's
    /// DataContext if that is a <typeparamref name="T"/>.
    /// </summary>
    /// <remarks>
    /// The DataContext is read through the view's public DataContext property, so any UI framework's views work.
    /// </remarks>
    public static void ViewAndViewModelAction<T>(object view, Action<T> action) where T : class
    {
        if (view is T viewAsT)
            action(viewAsT);

        if (view?.GetType().GetProperty("DataContext")?.GetValue(view) is T viewModelAsT)
            action(viewModelAsT);
    }
}
