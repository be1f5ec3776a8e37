/*
 * Tests file jobs inside a temporary folder that each test instance creates and Dispose deletes
 * recursively. It covers copy and move under each conflict policy, the refusal to copy a folder
 * into itself, moving across file systems, and planning and applying batch renames. Write creates
 * any missing parent folders and returns the full path, and Read reads back a root-relative path,
 * so most assertions compare file contents.
 */
using Prism.Core;

namespace Prism.Core.Tests;

public sealed class FileJobTests : IDisposable
{
    readonly string root = Directory.CreateTempSubdirectory("prism-files-").FullName;

    public void Dispose() => Directory.Delete(root, true);

    string Write(string relative, string text)
    {
        var path = Path.Combine(root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    string Read(string relative) => File.ReadAllText(Path.Combine(root, relative));

    [Theory]
    [InlineData(ConflictPolicy.KeepBoth, false)]
    [InlineData(ConflictPolicy.Skip, false)]
    [InlineData(ConflictPolicy.Overwrite, false)]
    [InlineData(ConflictPolicy.KeepBoth, true)]
    [InlineData(ConflictPolicy.Skip, true)]
    [InlineData(ConflictPolicy.Overwrite, true)]
    public void Copy_and_move_follow_the_conflict_policy(ConflictPolicy policy, bool move)
    {
        // The second source is the src/dir folder, taken from the path of the file written into
        // it, so one job carries a file and a folder whose names both already exist in dst.
        string[] sources = [Write("src/a.txt", "new"), Path.GetDirectoryName(Write("src/dir/x.txt", "new"))!];
        Write("dst/a.txt", "old");
        Write("dst/dir/y.txt", "old");
        var destination = Path.Combine(root, "dst");

        // FileMove.Move takes the policy third, while FileOperations.Copy takes it last.
        if (move) FileMove.Move(sources, destination, policy, null, default);
        else FileOperations.Copy(sources, destination, null, default, policy);

        // With KeepBoth the incoming item gets the next free name, with " (2)" before the
        // extension. With Skip nothing in dst changes. With Overwrite a.txt is replaced and dir is
        // merged.
        Assert.Equal(policy == ConflictPolicy.Overwrite ? "new" : "old", Read("dst/a.txt"));
        Assert.Equal(policy == ConflictPolicy.KeepBoth, File.Exists(Path.Combine(root, "dst/a (2).txt")));
        Assert.Equal(policy == ConflictPolicy.KeepBoth, File.Exists(Path.Combine(root, "dst/dir (2)/x.txt")));
        // Overwrite merges the folders: the existing file stays beside the new one.
        Assert.Equal(policy == ConflictPolicy.Overwrite, File.Exists(Path.Combine(root, "dst/dir/x.txt")));
        Assert.True(File.Exists(Path.Combine(root, "dst/dir/y.txt")));
        // Sources survive a copy, and also a move that skipped them; any other move must have
        // removed both the file and the folder.
        Assert.Equal(!move || policy == ConflictPolicy.Skip, File.Exists(sources[0]) && Directory.Exists(sources[1]));
    }

    [Fact]
    public void Copy_onto_itself_keeps_both_and_a_folder_into_itself_is_refused()
    {
        // Copying a file into its own folder acts as keep-both even under Overwrite, so config
        // (2).json appears beside the untouched source.
        var file = Write("config.json", "{}");
        FileOperations.Copy([file], root, null, default, ConflictPolicy.Overwrite);
        Assert.Equal("{}", Read("config (2).json"));

        var folder = Path.GetDirectoryName(Write("tree/inner/f.txt", "x"))!;
        // tree is the parent of the destination tree/inner, so both copy and move must throw
        // IOException. f.txt is checked afterwards to show that the failed move left the tree in
        // place.
        Assert.Throws<IOException>(() => FileOperations.Copy([Path.Combine(root, "tree")], folder, null, default));
        Assert.Throws<IOException>(() => FileMove.Move([Path.Combine(root, "tree")], folder, ConflictPolicy.KeepBoth, null, default));
        Assert.True(File.Exists(Path.Combine(folder, "f.txt")));
    }

    [Fact]
    public void Move_across_volumes_copies_then_deletes()
    {
        // /dev/shm is a separate memory file system on Linux, where Directory.Move can't go.
        var other = "/dev/shm";
        // Without /dev/shm the test returns early and passes without checking anything.
        if (!Directory.Exists(other)) return;
        // A GUID in the name keeps runs apart in the shared memory folder, and the finally block
        // removes the folder if the move left it behind.
        var source = Path.Combine(other, "prism-volume-" + Guid.NewGuid().ToString("N"));
        try
        {
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(source).FullName, "f.txt"), "data");
            FileMove.Move([source], root, ConflictPolicy.KeepBoth, null, default);
            Assert.False(Directory.Exists(source));
            Assert.Equal("data", Read(Path.GetFileName(source) + "/f.txt"));
        }
        finally
        {
            if (Directory.Exists(source)) Directory.Delete(source, true);
        }
    }

    [Fact]
    public void Rename_plan_numbers_replaces_and_keeps_extensions()
    {
        // By the expected names, "img_" matches "IMG_" ignoring case and is replaced by nothing,
        // and "Trip-" goes in front. Numbering adds a space and three digits from 001 before the
        // extension, and IMG_c, which has no extension, gets its number at the end.
        var plan = BatchRename.Plan(["IMG_a.JPG", "IMG_b.png", "IMG_c"], new BatchRenameOptions("img_", "", "Trip-", "", true));
        Assert.Equal([("IMG_a.JPG", "Trip-a 001.JPG"), ("IMG_b.png", "Trip-b 002.png"), ("IMG_c", (string?)"Trip-c 003")], plan);
        // A search text found nowhere leaves the name unchanged, which the plan reports as a null
        // Updated name.
        Assert.Null(BatchRename.Plan(["same.txt"], new BatchRenameOptions("zz", "y", "", "", false)).Single().Updated);
        // A replacement containing ':' is refused with ArgumentException while planning.
        Assert.Throws<ArgumentException>(() => BatchRename.Plan(["a.txt"], new BatchRenameOptions("a", "b:c", "", "", false)));
    }

    [Fact]
    public void Rename_plan_resolves_collisions_and_apply_renames()
    {
        string a = Write("a-old.txt", "1"), kept = Write("a.txt", "2"), b = Write("b-old.txt", "3");
        Write("b.txt", "unselected");
        // Removing "-OLD" ignoring case turns a-old.txt into a.txt, which the selected, unchanged
        // a.txt already holds. It turns b-old.txt into b.txt, held by a file outside the
        // selection, so both renamed files get " (2)".
        var plan = BatchRename.Plan([a, kept, b], "-OLD", "", "", "", false, 1);
        // a.txt keeps its own name, and the unselected b.txt keeps its name too.
        Assert.Equal(["a (2).txt", "a.txt", "b (2).txt"], plan.Select(x => x.Name));
        Assert.False(plan[1].Changed);
        BatchRename.Apply(plan, default);
        // Each file's distinct content shows which original ended up under which name.
        Assert.Equal(["1", "2", "3", "unselected"], new[] { "a (2).txt", "a.txt", "b (2).txt", "b.txt" }.Select(Read));
    }

    [Fact]
    public void Rename_swaps_names_and_rolls_back_on_failure()
    {
        string a = Write("a.txt", "A"), b = Write("b.txt", "B"), c = Write("c.txt", "C");
        // The two renames exchange names within one Apply, so neither may overwrite the other.
        BatchRename.Apply([new RenameChange(a, "b.txt"), new RenameChange(b, "a.txt")], default);
        Assert.Equal(("B", "A"), (Read("a.txt"), Read("b.txt")));

        // c.txt appeared after planning: the second rename fails and both go back.
        Assert.Throws<IOException>(() => BatchRename.Apply([new RenameChange(a, "d.txt"), new RenameChange(b, "c.txt")], default));
        Assert.Equal(("B", "A", "C"), (Read("a.txt"), Read("b.txt"), Read("c.txt")));
        // Three files means neither d.txt nor any other leftover name survived the rollback.
        Assert.Equal(3, Directory.GetFiles(root).Length);
    }
}
