using System.Collections.Generic;

namespace InfraServManager.Models;

/// <summary>
/// The stored credentials and the folder tree of hosts that may refer to them by Id.
/// </summary>
public class Inventory
{
    public List<CredentialEntry> Credentials { get; } = new();
    public HostFolder Root { get; } = new();
}
