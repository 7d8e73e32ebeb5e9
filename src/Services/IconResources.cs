using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace InfraServManager.Services;

/// <summary>
/// The built-in host icons, embedded in this assembly. The art is missing: each is a blank 32x32
/// placeholder.
/// </summary>
public static class IconResources
{
    public static readonly IReadOnlyList<(string Key, string Label, string ResourceName)> BuiltInIcons = new[]
    {
        ("server", "Server", "InfraServManager.Resources.server.png"),
        ("workstation", "Workstation", "InfraServManager.Resources.workstation.png"),
        ("database", "Database", "InfraServManager.Resources.database.png"),
    };

    /// <summary>
    /// A new image that the caller disposes, or null for a key that isn't built in.
    /// </summary>
    public static Image? LoadBuiltIn(string key)
    {
        var icon = BuiltInIcons.FirstOrDefault(i => i.Key == key);
        if (icon.ResourceName == null) return null;

        using var stream = typeof(IconResources).Assembly.GetManifestResourceStream(icon.ResourceName);
        using var image = Image.FromStream(stream);
        // Copied so that the image doesn't depend on the stream, which is closed here.
        return new Bitmap(image);
    }
}
