/*
 * Describes a remote desktop host by name, address, optional port and optional credential Id;
 * EffectivePort substitutes 3389 when Port is null.
 */
using System;

namespace InfraServManager.Models;

/// <summary>
/// A remote desktop host.
/// </summary>
public class HostEntry
{
    public const int DefaultRdpPort = 3389;

    public string Name { get; set; } = string.Empty;
    public string Address { get; set; } = string.Empty;
    public int? Port { get; set; }
    public Guid? CredentialId { get; set; }

    public int EffectivePort => Port ?? DefaultRdpPort;
}
