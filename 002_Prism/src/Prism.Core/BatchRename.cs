namespace Prism.Core;

/// <summary>The batch-rename dialog's fields: find/replace, prefix, suffix and numbering.</summary>
public sealed record BatchRenameOptions(string Find, string Replace, string Prefix, string Suffix, bool Numbering);

/// <summary>One planned rename: <see cref="Source"/> becomes <see cref="Name"/> in the same folder.</summary>
public sealed record RenameChange(string Source, string Name)
{
    public string Target => Path.Combine(Path.GetDirectoryName(Source) ?? "", Name);
    /// <summary>Case-only changes count: they rename on a case-insensitive file system too.</summary>
    public bool Changed => !string.Equals(Path.GetFileName(Source), Name, StringComparison.Ordinal);
    public string Preview => Path.GetFileName(Source) + " → " + Name;
}

/// <summary>
/// Plans and applies batch renames. The name rule: find/replace works on the name without its
/// extension, then prefix + name + suffix, then " 001", " 002", … when numbering is on, then the
/// extension as it was. Two items that would end with the same name, or a name that an
/// unselected item in the folder already has, get " (2)", " (3)", … like a kept copy.
/// </summary>
public static class BatchRename
{
    static readonly char[] Invalid = ['\\', '/', ':', '*', '?', '"', '<', '>', '|'];

    /// <summary>The dialog's form: (Original, Updated) per name, in order; Updated is null when the name stays.</summary>
    public static (string Original, string? Updated)[] Plan(IEnumerable<string> names, BatchRenameOptions options) =>
        Plan(names.ToArray(), options.Find, options.Replace, options.Prefix, options.Suffix, options.Numbering, 1)
            .Select(change => (Path.GetFileName(change.Source), change.Changed ? change.Name : null)).ToArray();

    public static RenameChange[] Plan(string[] sources, string find, string replace, string prefix, string suffix, bool numbering, int start)
    {
        var digits = Math.Max(3, (start + sources.Length - 1).ToString().Length);
        var changes = new RenameChange[sources.Length];
        var parts = new (string Stem, string Extension)[sources.Length];
        for (var index = 0; index < sources.Length; index++)
        {
            var original = Path.GetFileName(sources[index]);
            // Bare names (the dialog's form) are planned without looking at the disk.
            var directory = Path.IsPathFullyQualified(sources[index]) && Directory.Exists(sources[index]);
            string stem = directory ? original : Path.GetFileNameWithoutExtension(original), extension = directory ? "" : Path.GetExtension(original);
            if (find.Length > 0) stem = stem.Replace(find, replace, StringComparison.OrdinalIgnoreCase);
            stem = prefix + stem + suffix + (numbering ? " " + (start + index).ToString(new string('0', digits)) : "");
            var name = stem + extension;
            if (stem.Trim().Length == 0 || name.IndexOfAny(Invalid) >= 0 || name.Any(char.IsControl) || name.EndsWith('.') || name.EndsWith(' '))
                throw new ArgumentException($"\"{name}\" is not a valid name for {original}.");
            if (name.Length > 255) throw new ArgumentException($"The new name for {original} is too long.");
            changes[index] = new RenameChange(sources[index], name);
            parts[index] = (stem, extension);
        }

        // Names are compared ignoring case: the explorer's file systems are case-insensitive.
        // Items that keep their name hold it; the others take free names in order.
        var taken = new HashSet<string>(changes.Where(change => !change.Changed).Select(change => change.Target), StringComparer.OrdinalIgnoreCase);
        for (var index = 0; index < changes.Length; index++)
        {
            if (!changes[index].Changed) continue;
            var name = changes[index].Name;
            for (var number = 2; Taken(changes[index] with { Name = name }); number++)
                name = parts[index].Stem + $" ({number})" + parts[index].Extension;
            changes[index] = changes[index] with { Name = name };
            taken.Add(changes[index].Target);
        }

        // A name is free when no other planned item takes it and no unselected item in the folder
        // holds it; a selected item's current name is freed by its own rename.
        bool Taken(RenameChange change) => taken.Contains(change.Target) ||
            Path.IsPathFullyQualified(change.Target) && FileOperations.Exists(change.Target) && !sources.Contains(change.Target, StringComparer.OrdinalIgnoreCase);

        return changes;
    }

    /// <summary>
    /// Renames in two passes through unique temporary names in each item's own folder, so swaps
    /// (a→b, b→a) and case-only changes work. On failure every item goes back to its source name.
    /// </summary>
    public static void Apply(IReadOnlyList<RenameChange> changes, CancellationToken cancellation)
    {
        var pending = changes.Where(change => change.Changed).ToArray();
        // Where each item is now: its source, its temporary name or its target.
        var current = pending.Select(change => change.Source).ToArray();
        try
        {
            for (var index = 0; index < pending.Length; index++)
            {
                cancellation.ThrowIfCancellationRequested();
                var temporary = Temporary(pending[index].Source);
                MoveItem(current[index], temporary);
                current[index] = temporary;
            }

            for (var index = 0; index < pending.Length; index++)
            {
                cancellation.ThrowIfCancellationRequested();
                if (FileOperations.Exists(pending[index].Target)) throw new IOException($"{pending[index].Name} already exists.");
                MoveItem(current[index], pending[index].Target);
                current[index] = pending[index].Target;
            }
        }
        catch
        {
            // Back in two passes as well, so a target that is another item's source is free first.
            var back = Enumerable.Range(0, pending.Length).Where(index => current[index] != pending[index].Source).ToArray();
            foreach (var index in back)
                Try(() => { var temporary = Temporary(pending[index].Source); MoveItem(current[index], temporary); current[index] = temporary; });
            foreach (var index in back)
                Try(() => MoveItem(current[index], pending[index].Source));
            throw;
        }
    }

    static string Temporary(string source) => Path.Combine(Path.GetDirectoryName(source) ?? "", Guid.NewGuid().ToString("N") + ".prism-rename");

    static void MoveItem(string source, string target)
    {
        if (Directory.Exists(source)) Directory.Move(source, target);
        else File.Move(source, target);
    }

    static void Try(Action action)
    {
        try { action(); } catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
    }
}
