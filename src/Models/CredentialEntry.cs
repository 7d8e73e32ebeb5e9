using System;

namespace InfraServManager.Models;

/// <summary>
/// A named logon; the secret is kept only in its protected form.
/// </summary>
public class CredentialEntry
{
    public Guid Id { get; } = Guid.NewGuid();
    public string Name { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string Domain { get; set; } = string.Empty;
    public byte[]? EncryptedSecret { get; set; }

    // Lists show an entry by its name.
    public override string ToString() => Name;
}
