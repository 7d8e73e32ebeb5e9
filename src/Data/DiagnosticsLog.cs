using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace InfraServManager.Data;

/// <summary>
/// The connection attempts of this process, in the order recorded; kept in memory only.
/// </summary>
public static class DiagnosticsLog
{
    private static readonly List<DiagnosticsEntry> _entries = new();

    public static IReadOnlyList<DiagnosticsEntry> Entries => _entries;

    public static void Record(DiagnosticsEntry entry) => _entries.Add(entry);

    /// <summary>
    /// Writes the entries as CSV with a header row; throws when the path can't be written.
    /// </summary>
    public static void Export(string path)
    {
        var csv = new StringBuilder("Time,Host,Address,Outcome,Category,Reason\r\n");
        foreach (var entry in _entries)
        {
            var fields = new[]
            {
                entry.Timestamp.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                entry.HostName,
                entry.Address,
                entry.Outcome.ToString(),
                entry.Category?.ToString() ?? string.Empty,
                entry.Reason,
            };
            csv.Append(string.Join(",", fields.Select(Quote))).Append("\r\n");
        }
        File.WriteAllText(path, csv.ToString());
    }

    private static string Quote(string field) =>
        field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? field : "\"" + field.Replace("\"", "\"\"") + "\"";
}
