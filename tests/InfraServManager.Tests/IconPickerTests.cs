/*
 * Hosts an IconPicker on a shown form with a solid red 32x32 default image; xUnit builds a new
 * instance per test, and Dispose releases the form and the bitmap. The preview's centre pixel
 * tells the default apart from any other icon. Choose queues a handler for the icon gallery and
 * then clicks the picker's button, so each handler acts on the open gallery.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using InfraServManager.Forms;
using Xunit;

namespace InfraServManager.Tests;

public class IconPickerTests : IDisposable
{
    /// <summary>
    /// A solid colour lets one pixel test show whether the preview is the default image.
    /// </summary>
    private readonly Bitmap _default = new(32, 32);
    private readonly Form _host = new();
    private readonly IconPicker _picker;

    public IconPickerTests()
    {
        using (var g = Graphics.FromImage(_default)) g.Clear(Color.Red);
        _picker = new IconPicker(_default);
        _host.Controls.Add(_picker);
        _host.Show();
    }

    public void Dispose()
    {
        _host.Dispose();
        _default.Dispose();
    }

    // The default is red; the built-in placeholders are blank.
    private Bitmap Preview() => (Bitmap)Ui.All(_picker).OfType<PictureBox>().Single().Image;

    /// <summary>
    /// Compares ARGB values because Color equality also compares whether a colour is named, and
    /// GetPixel returns an unnamed colour.
    /// </summary>
    private bool ShowsDefault() => Preview().GetPixel(16, 16).ToArgb() == Color.Red.ToArgb();

    private void Choose(Action<IconChooserForm> act)
    {
        Ui.Answer(act);
        Ui.Click(_picker, "Choose Icon...");
    }

    [Fact]
    public void BuiltInTileSetsItsKeyAndDefaultOrClearResets()
    {
        Assert.True(ShowsDefault());
        string[]? tiles = null;
        Choose(form =>
        {
            // Records every button in the gallery in control order before clicking one.
            tiles = Ui.All(form).OfType<Button>().Select(b => b.Text).ToArray();
            Ui.Click(form, "Workstation");
        });
        // The tiles run "(Default)", then the built-ins in their listed order, then browse, then
        // Cancel.
        Assert.Equal(new[] { "(Default)", "Server", "Workstation", "Database", "Browse for custom image...", "Cancel" }, tiles);
        // A built-in choice sets only the key and leaves the custom data null.
        Assert.Equal(("workstation", (byte[]?)null), (_picker.BuiltInIconKey, _picker.IconData));
        Assert.False(ShowsDefault());

        Ui.Click(_picker, "Clear");
        Assert.Equal((null, null), (_picker.BuiltInIconKey, _picker.IconData));
        Assert.True(ShowsDefault());

        // SetIconState sets the stored state directly without a dialog, so the following
        // "(Default)" click can be checked for resetting a built-in key.
        _picker.SetIconState(null, "database");
        Choose(form => Ui.Click(form, "(Default)"));
        Assert.Equal((null, null), (_picker.BuiltInIconKey, _picker.IconData));
        Assert.True(ShowsDefault());
    }

    [Fact]
    public void BrowsedImageIsStoredAs32PixelPngAndANonImageIsRefused()
    {
        // The image is 256x64 and saved as GIF, so the stored result shows both resizing to 32x32
        // and conversion to PNG.
        var image = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gif");
        // The text file has a .png extension, so its refusal must come from its content rather
        // than its name.
        var text = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        using (var wide = new Bitmap(256, 64)) wide.Save(image, ImageFormat.Gif);
        File.WriteAllText(text, "not an image");
        // Starting from a built-in key shows that a browsed image clears it.
        _picker.SetIconState(null, "server");

        var shown = new List<string>();
        Choose(form =>
        {
            Ui.AnswerFileDialog(text, "Open");
            Ui.AnswerMessage(DialogResult.OK, shown);
            Ui.Click(form, "Browse for custom image...");
            // The refused file leaves the gallery open for another try.
            Ui.AnswerFileDialog(image, "Open");
            Ui.Click(form, "Browse for custom image...");
        });

        Assert.StartsWith($"Could not load \"{text}\" as an icon:", shown.Single());
        Assert.Null(_picker.BuiltInIconKey);
        // BytesToImage decodes the stored bytes, whose format is then compared by Guid with PNG's.
        using var stored = IconPicker.BytesToImage(_picker.IconData!);
        Assert.Equal((ImageFormat.Png.Guid, new Size(32, 32)), (stored.RawFormat.Guid, stored.Size));
        File.Delete(image);
        File.Delete(text);
    }

    [Fact]
    public void SetIconStatePrefersCustomDataAndFallsBackToDefaultForAnUnknownKey()
    {
        using var blue = new Bitmap(8, 8);
        using (var g = Graphics.FromImage(blue)) g.Clear(Color.Blue);
        using var ms = new MemoryStream();
        blue.Save(ms, ImageFormat.Png);

        // When both custom data and a key are given, the preview shows the custom image.
        _picker.SetIconState(ms.ToArray(), "server");
        Assert.Equal(Color.Blue.ToArgb(), Preview().GetPixel(4, 4).ToArgb());

        // An unknown key leaves the preview on the default image.
        _picker.SetIconState(null, "no-such-icon");
        Assert.True(ShowsDefault());
    }
}
