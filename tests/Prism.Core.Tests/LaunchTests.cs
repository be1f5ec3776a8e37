/*
 * Tests parsing command-line arguments into a LaunchRequest of an action and full paths, and a
 * second SingleInstance forwarding its request to the first over a named pipe.
 */
using Prism.App;

namespace Prism.Core.Tests;

public sealed class LaunchTests
{
    /// <summary>
    /// The temp file name contains a space; the file itself is never created.
    /// </summary>
    static readonly string File = Path.Combine(Path.GetTempPath(), "some text.txt");

    [Theory]
    [InlineData("--shell-open", "open")]
    [InlineData("--shell-compress", "compress")]
    [InlineData("--shell-extract", "extract")]
    public void Shell_verbs_carry_their_action(string verb, string action)
    {
        // The same path given again with a trailing separator collapses into one entry.
        var request = LaunchRequest.Parse([verb, File, File + Path.DirectorySeparatorChar]);
        Assert.Equal(action, request.Action);
        Assert.Equal([File], request.Paths);
    }

    [Fact]
    public void Plain_arguments_open_full_paths_and_bad_ones_are_refused()
    {
        Assert.Equal([Path.GetFullPath("relative")], LaunchRequest.Parse(["relative"]).Paths);
        Assert.Equal(("open", 0), (LaunchRequest.Parse([]).Action, LaunchRequest.Parse([]).Paths.Length));
        Assert.Throws<ArgumentException>(() => LaunchRequest.Parse(["--bogus", File]));
        // Shell verbs need absolute paths, unlike plain arguments, which are resolved against the
        // current folder.
        Assert.Throws<ArgumentException>(() => LaunchRequest.Parse(["--shell-open", "relative"]));
    }

    [Fact]
    public async Task A_second_instance_forwards_its_request_to_the_first()
    {
        // A fresh pipe name per run keeps this pair apart from any other running instance or test.
        var pipe = "Prism-test-" + Guid.NewGuid().ToString("N");
        using var first = new SingleInstance(pipe);
        using var second = new SingleInstance(pipe);
        Assert.True(first.IsFirst);
        Assert.False(second.IsFirst);
        var received = new TaskCompletionSource<LaunchRequest>();
        // The listener starts before the second instance forwards, and the wait gives up after
        // five seconds.
        first.ListenRequests(request => received.TrySetResult(request));
        second.Forward(LaunchRequest.Parse(["--shell-compress", File]));
        var launch = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(("compress", File), (launch.Action, launch.Paths.Single()));
    }
}
