/*
 * Lets a form pick an icon in one of three ways: the default image, a built-in icon chosen by key,
 * or a custom image file scaled to 32x32 PNG bytes. IconPicker is a small panel with a preview and
 * Choose and Clear buttons, and Choose opens IconChooserForm. In the chooser, each tile or the
 * Browse button sets at most one of ResultBuiltInKey and ResultCustomData, clears the other, and
 * closes with OK. The picker copies both values into IconData and BuiltInIconKey and redraws the
 * preview, where custom bytes win over a built-in key and the default image is used when both are
 * null.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using InfraServManager.Services;

namespace InfraServManager.Forms;

public class IconChooserForm : Form
{
    public string? ResultBuiltInKey { get; private set; }
    public byte[]? ResultCustomData { get; private set; }

    public IconChooserForm()
    {
        Text = "Choose Icon";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(300, 320);

        var flow = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(8),
            AutoScroll = true,
        };

        // The default tile returns OK with both results null, which the picker treats like Clear.
        flow.Controls.Add(BuildTile("(Default)", null, (s, e) =>
        {
            ResultBuiltInKey = null;
            ResultCustomData = null;
            DialogResult = DialogResult.OK;
        }));

        foreach (var (key, label, _) in IconResources.BuiltInIcons)
        {
            // The loaded image is disposed at the end of each loop pass, which is why BuildTile
            // clones it. If LoadBuiltIn returns null, the tile shows only its label.
            using var image = IconResources.LoadBuiltIn(key);
            // The deconstructed key is a new variable on each pass, so each tile's lambda returns
            // its own key.
            flow.Controls.Add(BuildTile(label, image, (s, e) =>
            {
                ResultBuiltInKey = key;
                ResultCustomData = null;
                DialogResult = DialogResult.OK;
            }));
        }

        var browseButton = new Button { Text = "Browse for custom image...", Dock = DockStyle.Bottom, Height = 32 };
        browseButton.Click += (s, e) => BrowseForCustomImage();

        var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom, Height = 28 };

        Controls.Add(flow);
        Controls.Add(browseButton);
        // Both buttons dock to the bottom, and the last one added docks first, so Cancel sits at
        // the very bottom with Browse above it.
        Controls.Add(cancelButton);
        CancelButton = cancelButton;
    }

    private Control BuildTile(string label, Image? image, EventHandler onClick)
    {
        var tile = new Button { Size = new Size(84, 84) };
        // The tile owns its clone, and the Disposed handler frees it together with the tile.
        tile.Image = image != null ? (Image)image.Clone() : null;
        tile.ImageAlign = ContentAlignment.TopCenter;
        tile.TextAlign = ContentAlignment.BottomCenter;
        tile.TextImageRelation = TextImageRelation.ImageAboveText;
        tile.Text = label;
        tile.Margin = new Padding(4);
        tile.Click += onClick;
        tile.Disposed += (s, e) => tile.Image?.Dispose();
        return tile;
    }

    private void BrowseForCustomImage()
    {
        using var dialog = new OpenFileDialog
        {
            Title = "Choose Icon Image",
            Filter = "Image files (*.png;*.ico;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.ico;*.jpg;*.jpeg;*.bmp;*.gif|All files (*.*)|*.*",
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;

        try
        {
            // If the file cannot be read as an image, this throws before either result changes,
            // and the catch shows the error while the chooser stays open.
            ResultCustomData = IconPicker.NormalizeToIconBytes(dialog.FileName);
            ResultBuiltInKey = null;
            DialogResult = DialogResult.OK;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, $"Could not load \"{dialog.FileName}\" as an icon:\n{ex.Message}",
                "InfraServ Manager", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}

public class IconPicker : Panel
{
    private readonly PictureBox _preview;
    /// <summary>
    /// Never shown or disposed directly. RefreshPreview shows clones, so disposing the previous
    /// preview never frees the caller's image.
    /// </summary>
    private readonly Image _defaultImage;

    /// <summary>
    /// Changed only by Clear, SetIconState and a completed chooser dialog, and each of those
    /// redraws the preview.
    /// </summary>
    public byte[]? IconData { get; private set; }
    public string? BuiltInIconKey { get; private set; }

    public IconPicker(Image defaultImage)
    {
        _defaultImage = defaultImage;
        Size = new Size(260, 40);

        _preview = new PictureBox
        {
            Size = new Size(36, 36),
            Location = new Point(0, 0),
            SizeMode = PictureBoxSizeMode.Zoom,
            BorderStyle = BorderStyle.FixedSingle,
        };

        var chooseButton = new Button { Text = "Choose Icon...", Location = new Point(46, 6), Width = 120 };
        chooseButton.Click += (s, e) => ChooseFromGallery();

        var clearButton = new Button { Text = "Clear", Location = new Point(172, 6), Width = 70 };
        clearButton.Click += (s, e) =>
        {
            IconData = null;
            BuiltInIconKey = null;
            RefreshPreview();
        };

        Controls.Add(_preview);
        Controls.Add(chooseButton);
        Controls.Add(clearButton);
        RefreshPreview();
    }

    public void SetIconState(byte[]? iconData, string? builtInIconKey)
    {
        IconData = iconData;
        BuiltInIconKey = builtInIconKey;
        RefreshPreview();
    }

    private void ChooseFromGallery()
    {
        using var form = new IconChooserForm();
        // The containing form becomes the chooser's owner, and a cancelled chooser leaves the
        // current choice unchanged.
        if (form.ShowDialog(FindForm()) != DialogResult.OK) return;

        IconData = form.ResultCustomData;
        BuiltInIconKey = form.ResultBuiltInKey;
        RefreshPreview();
    }

    private void RefreshPreview()
    {
        // The old image is disposed only after the PictureBox holds the new one, so it never
        // displays a disposed image.
        var old = _preview.Image;
        // Order of precedence: custom bytes first, then the built-in key, then the default. A key
        // for which LoadBuiltIn returns null also falls back to a clone of the default.
        _preview.Image = IconData != null
            ? BytesToImage(IconData)
            : BuiltInIconKey != null
                ? IconResources.LoadBuiltIn(BuiltInIconKey) ?? (Image)_defaultImage.Clone()
                : (Image)_defaultImage.Clone();
        old?.Dispose();
    }

    /// <summary>
    /// The image is stretched to exactly 32x32 whatever its aspect ratio, so a 64x32 source is
    /// squeezed to half its width. The using on original releases the file as soon as scaling is
    /// done.
    /// </summary>
    public static byte[] NormalizeToIconBytes(string path)
    {
        using var original = Image.FromFile(path);
        using var bitmap = new Bitmap(32, 32);
        using (var g = Graphics.FromImage(bitmap))
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(original, 0, 0, 32, 32);
        }
        using var ms = new MemoryStream();
        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        return ms.ToArray();
    }

    /// <summary>
    /// Each call returns a new Bitmap that the caller owns and must dispose, as RefreshPreview does
    /// through old?.Dispose().
    /// </summary>
    public static Image BytesToImage(byte[] data)
    {
        // Bitmap keeps reading from its stream, so the stream is left open for the image's lifetime.
        return new Bitmap(new MemoryStream(data));
    }
}
