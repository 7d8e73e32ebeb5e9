/*
 * Adds a new credential or edits an existing one and hands it back through Result. For an existing
 * entry, the constructor fills the fields and decrypts the stored secret into the password box
 * with CredentialProtector. On OK, the handler checks that name and username are filled, writes
 * the trimmed fields and a newly protected password into the entry, and only then sets
 * DialogResult. Editing changes the passed entry in place, while adding creates a new
 * CredentialEntry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using InfraServManager.Data;
using InfraServManager.Models;

namespace InfraServManager.Forms;

public class EditCredentialForm : Form
{
    private TextBox _nameBox;
    private TextBox _usernameBox;
    private TextBox _domainBox;
    private TextBox _passwordBox;

    public CredentialEntry? Result { get; private set; }

    public EditCredentialForm(CredentialEntry? existing)
    {
        // Seeding Result with the existing entry makes OK update that same object. For a new
        // credential Result stays null until OK, and after Cancel it still refers to the existing
        // entry, so the DialogResult, not Result, tells whether anything was saved.
        Result = existing;

        Text = existing == null ? "Add Credential" : "Edit Credential";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(360, 220);

        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            ColumnCount = 2,
            AutoSize = true,
            Padding = new Padding(12),
        };

        _nameBox = new TextBox { Width = 220 };
        _usernameBox = new TextBox { Width = 220 };
        _domainBox = new TextBox { Width = 220 };
        _passwordBox = new TextBox { Width = 220, UseSystemPasswordChar = true };

        AddRow(layout, "Name:", _nameBox);
        AddRow(layout, "Username:", _usernameBox);
        AddRow(layout, "Domain (optional):", _domainBox);
        AddRow(layout, "Password:", _passwordBox);

        var note = new Label
        {
            Text = "Stored encrypted with Windows DPAPI, tied to your Windows account on this machine.",
            AutoSize = false,
            Width = 320,
            Height = 40,
            ForeColor = SystemColors.GrayText,
            Padding = new Padding(12, 0, 12, 0),
        };

        // The OK button carries no DialogResult: Mono closes a modal form as soon as one is set, even
        // if the click handler resets it, so OkButton_Click sets it once the fields are valid.
        var okButton = new Button { Text = "OK", Width = 90 };
        var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 90 };

        okButton.Click += OkButton_Click;

        var buttonPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(12),
            AutoSize = true,
        };
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Controls.Add(okButton);

        Controls.Add(layout);
        Controls.Add(note);
        Controls.Add(buttonPanel);
        AcceptButton = okButton;
        CancelButton = cancelButton;

        if (existing != null)
        {
            _nameBox.Text = existing.Name;
            _usernameBox.Text = existing.Username;
            _domainBox.Text = existing.Domain;
            // Only a non-empty secret is decrypted, so a null or empty one leaves the password box
            // blank.
            if (existing.EncryptedSecret != null && existing.EncryptedSecret.Length > 0)
            {
                _passwordBox.Text = CredentialProtector.Unprotect(existing.EncryptedSecret);
            }
        }
    }

    private static void AddRow(TableLayoutPanel layout, string label, Control control)
    {
        layout.RowCount++;
        layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(0, 6, 8, 0) });
        layout.Controls.Add(control);
    }

    private void OkButton_Click(object? sender, EventArgs e)
    {
        // On a failed check the handler returns without setting DialogResult, so the form stays
        // open and keeps what the user typed.
        if (string.IsNullOrWhiteSpace(_nameBox.Text) || string.IsNullOrWhiteSpace(_usernameBox.Text))
        {
            MessageBox.Show(this, "Name and username are required.", "InfraServ Manager", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }

        // The entry is changed only after validation passes, so a rejected attempt leaves the
        // caller's existing entry untouched.
        var entry = Result ?? new CredentialEntry();
        entry.Name = _nameBox.Text.Trim();
        entry.Username = _usernameBox.Text.Trim();
        // A blank domain box is stored as an empty string, not null.
        entry.Domain = _domainBox.Text.Trim();
        // The password is encrypted again on every OK, even when unchanged, and an empty box is
        // also passed to Protect.
        entry.EncryptedSecret = CredentialProtector.Protect(_passwordBox.Text);
        Result = entry;
        // Setting DialogResult last closes the form only once the entry is fully written.
        DialogResult = DialogResult.OK;
    }
}
