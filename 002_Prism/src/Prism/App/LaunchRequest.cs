/*
 * Turns command-line arguments or a JSON payload into a request naming an action and a set of
 * paths. Empty arguments and a JSON null yield an open request with no paths. Other input goes
 * through Validate, which caps the path count at 32, requires fully qualified paths, normalizes
 * them and drops duplicates ignoring case.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Prism.App;

internal sealed record LaunchRequest(string Action, string[] Paths)
{
    public static LaunchRequest Parse(string[] args)
    {
        if (args.Length == 0)
        {
            return new LaunchRequest("open", []);
        }

        var action = args[0] switch
        {
            "--shell-open" => "open",
            "--shell-compress" => "compress",
            "--shell-extract" => "extract",
            _ => "open"
        };
        // Shell switches are dropped from the values, while otherwise every argument, the first
        // included, is a path: ["--shell-extract", "C:\a.zip"] gives extract with ["C:\a.zip"].
        var values = args[0].StartsWith("--shell-", StringComparison.Ordinal) ? args[1..] : args;
        if (args[0].StartsWith("--", StringComparison.Ordinal) && args[0] is not ("--shell-open" or "--shell-compress" or "--shell-extract"))
        {
            throw new ArgumentException("Unknown Prism command.");
        }

        // Only plain arguments get environment expansion and resolution against the current
        // directory, so shell-supplied paths must already be fully qualified or Validate throws.
        if (!args[0].StartsWith("--shell-", StringComparison.Ordinal))
        {
            values = values.Select(path => Path.GetFullPath(Environment.ExpandEnvironmentVariables(path))).ToArray();
        }

        return Validate(new LaunchRequest(action, values));
    }

    public static LaunchRequest Validate(LaunchRequest request)
    {
        if (request.Action is not ("open" or "compress" or "extract") || request.Paths is null || request.Paths.Length > 32)
        {
            throw new ArgumentException("Invalid Explorer request.");
        }

        var paths = request.Paths
            .Select(path =>
            {
                if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path))
                {
                    throw new ArgumentException("Explorer requests need full file paths.");
                }

                // Trimming the trailing separator lets "C:\dir\" and "C:\dir" collapse in the
                // distinct step.
                return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
            })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        return request with { Paths = paths };
    }

    public static LaunchRequest FromJson(string json)
    {
        using var document = JsonDocument.Parse(json);
        if (document.RootElement.ValueKind == JsonValueKind.Null)
        {
            return new LaunchRequest("open", []);
        }

        if (document.RootElement.ValueKind == JsonValueKind.String)
        {
            // A bare JSON string counts as one command-line argument, so a lone shell switch gives
            // an empty path list.
            return Parse([document.RootElement.GetString()!]);
        }

        return Validate(JsonSerializer.Deserialize<LaunchRequest>(json) ?? throw new ArgumentException("Invalid Explorer request."));
    }
}
