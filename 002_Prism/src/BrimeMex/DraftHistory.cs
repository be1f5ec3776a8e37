/*
 * Keeps undo/redo history for draft snapshots, each pairing scene colours with a selection map.
 * DraftHistory holds a current snapshot and two stacks, copying snapshots both on the way in and
 * on the way out, so later edits by callers never change stored history. Undo and Redo return null
 * until Record or Reset has set a current snapshot.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrimeMex;

public sealed record DraftSnapshot(SceneState Colors, Dictionary<string, bool> Selection)
{
    public DraftSnapshot Copy() => new(Colors.Copy(), new(Selection));
    public bool Matches(DraftSnapshot other) =>
        Colors.Scene == other.Colors.Scene &&
        Colors.Brightness == other.Colors.Brightness &&
        Colors.Primary == other.Colors.Primary &&
        Colors.Secondary == other.Colors.Secondary &&
        Colors.Colors.Count == other.Colors.Colors.Count &&
        Colors.Colors.All(p => other.Colors.Colors.GetValueOrDefault(p.Key) == p.Value) &&
        Selection.Count == other.Selection.Count &&
        Selection.All(p => other.Selection.TryGetValue(p.Key, out var value) && value == p.Value);
}

public sealed class DraftHistory
{
    private readonly List<DraftSnapshot> undo = [], redo = [];
    private DraftSnapshot? current;
    public bool CanUndo => undo.Count > 0;
    public bool CanRedo => redo.Count > 0;

    public void Reset(DraftSnapshot value)
    {
        current = value.Copy(); undo.Clear(); redo.Clear();
    }

    public void Record(DraftSnapshot value, bool merge = false)
    {
        if (current is null) { Reset(value); return; }
        if (current.Matches(value)) return;
        // With merge set, a change replaces current without pushing a new undo entry, so a run of
        // merged edits undoes in one step. A merge onto an empty undo stack still pushes.
        if (!merge || undo.Count == 0) undo.Add(current.Copy());
        // The Add above leaves at most 81 entries, so one removal from the front keeps the oldest
        // 80-entry cap.
        if (undo.Count > 80) undo.RemoveAt(0);
        redo.Clear();
        current = value.Copy();
    }

    public DraftSnapshot? Undo()
    {
        if (!CanUndo || current is null) return null;
        redo.Add(current.Copy());
        current = undo[^1]; undo.RemoveAt(undo.Count - 1);
        return current.Copy();
    }

    public DraftSnapshot? Redo()
    {
        if (!CanRedo || current is null) return null;
        undo.Add(current.Copy());
        current = redo[^1]; redo.RemoveAt(redo.Count - 1);
        return current.Copy();
    }
}
