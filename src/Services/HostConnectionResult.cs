/*
 * Pairs a host with one of four outcome kinds and an optional detail text. The constructor sets
 * all three, and none can change afterwards.
 */
using InfraServManager.Models;

namespace InfraServManager.Services;

public enum HostConnectionResultKind
{
    Connected,
    Unreachable,
    FailedAfterRetries,
    Skipped,
}

/// <summary>
/// The outcome of connecting to one host.
/// </summary>
public class HostConnectionResult
{
    public HostConnectionResult(HostEntry host, HostConnectionResultKind kind, string? detail = null)
    {
        Host = host;
        Kind = kind;
        Detail = detail;
    }

    public HostEntry Host { get; }
    public HostConnectionResultKind Kind { get; }
    public string? Detail { get; }
}
