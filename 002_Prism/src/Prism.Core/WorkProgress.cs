namespace Prism.Core;

/// <summary>
/// Progress of a long operation: a message, a percentage (0-100) and the total amount of work;
/// a total of zero or less means the amount is unknown.
/// </summary>
public sealed record WorkProgress(string Message, double Percent = 0, long Total = 0);
