using System;
using System.Collections.Generic;

namespace InfraServManager.Models;

/// <summary>
/// A folder of the host tree; its credential applies to the hosts that name none of their own.
/// </summary>
public class HostFolder
{
    public Guid? CredentialId { get; set; }
    public List<HostEntry> Hosts { get; } = new();
    public List<HostFolder> Folders { get; } = new();
}
