using System;
using InfraServManager.Services;

namespace InfraServManager.Data;

public enum FailureCategory
{
    Dns,
    Timeout,
    Refused,
    Authentication,
}

/// <summary>
/// One connection attempt as the diagnostics log keeps it; Category is null where there is none.
/// </summary>
public class DiagnosticsEntry
{
    public DateTime Timestamp { get; set; } = DateTime.Now;
    public string HostName { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public HostConnectionResultKind Outcome { get; set; }
    public FailureCategory? Category { get; set; }
    public string Reason { get; set; } = string.Empty;
}
