using System.Security.Cryptography;
using System.Text;

namespace InfraServManager.Data;

/// <summary>
/// Encrypts secrets with Windows DPAPI for the current user; only that account on this machine can
/// decrypt them.
/// </summary>
public static class CredentialProtector
{
    public static byte[] Protect(string text) =>
        ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);

    public static string Unprotect(byte[] data) =>
        Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
}
