namespace Prism.Core;

/// <summary>
/// What to do when a file being written already exists. The dialogs cast a choice's index, so
/// the order is fixed: keep both (the new file gets a free name "name (2).ext"), skip, replace.
/// </summary>
public enum ConflictPolicy
{
    KeepBoth = 0,
    Rename = KeepBoth,
    Skip = 1,
    Overwrite = 2
}
