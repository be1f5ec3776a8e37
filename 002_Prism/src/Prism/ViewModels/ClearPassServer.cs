namespace PRISM.ViewModels
{
	/// <summary>
	/// Represents a server with an IP address, a name and a selection state.
	/// </summary>
	public sealed record ClearPassServer(string IP, string Name) { public bool IsSelected { get; set; } }
}
