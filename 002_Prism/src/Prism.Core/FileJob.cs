using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Prism.Core;

/// <summary>
/// One entry of the explorer's file-operation queue. State runs Queued, Running, then Completed,
/// Failed or Stopped; Completion gives true when the work finished and false otherwise.
/// </summary>
public sealed class FileJob(string title) : INotifyPropertyChanged
{
    private string state = "Queued", message = "Waiting";
    private double percent;

    public string Title { get; } = title;
    public Func<CancellationToken, IProgress<WorkProgress>, Task> Work { get; set; } = (_, _) => Task.CompletedTask;
    public CancellationTokenSource Cancellation { get; } = new();
    public TaskCompletionSource<bool> Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public string State => state;
    public string Message => message;
    public double Percent => percent;
    public bool IsPending => state is "Queued" or "Running";

    public void Update(string state, string message, double percent)
    {
        this.state = state;
        this.message = message;
        this.percent = percent;
        Changed(nameof(State));
        Changed(nameof(Message));
        Changed(nameof(Percent));
        Changed(nameof(IsPending));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void Changed([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new(name));
}
