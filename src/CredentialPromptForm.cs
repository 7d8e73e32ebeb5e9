/*
 * Asks for a username, an optional domain and a password for one connection target in a modal
 * dialog. The constructor prefills username and domain, and the Connect click copies the trimmed
 * username and domain and the untrimmed password into the Result properties before the dialog
 * closes with OK. If the dialog is closed in any other way, the Result properties stay null.
 */
using System.Windows.Forms;

namespace InfraServManager.Forms;

public class CredentialPromptForm : Form
{
    private readonly TextBox _usernameBox;
    private readonly TextBox _domainBox;
    private readonly TextBox _passwordBox;

    public string? ResultUsername { get; private set; }
    public string? ResultDomain { get; private set; }
    public string? ResultPassword { get; private set; }

    public CredentialPromptForm(string targetName, string? prefillUsername, string? prefillDomain)
    {
        Text = $"Credentials for {targetName}";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new System.Drawing.Size(320, 180);

        var layout = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            ColumnCount = 2,
            AutoSize = true,
            Padding = new Padding(12),
        };

        _usernameBox = new TextBox { Width = 200, Text = prefillUsername ?? string.Empty };
        _domainBox = new TextBox { Width = 200, Text = prefillDomain ?? string.Empty };
        // Only username and domain are prefilled, so the password box starts empty every time.
        _passwordBox = new TextBox { Width = 200, UseSystemPasswordChar = true };

        AddRow(layout, "Username:", _usernameBox);
        AddRow(layout, "Domain (optional):", _domainBox);
        AddRow(layout, "Password:", _passwordBox);

        // DialogResult.OK closes the form only after the Click handler below has run, so the
        // Result properties are filled when ShowDialog returns OK.
        var connectButton = new Button { Text = "Connect", DialogResult = DialogResult.OK, Width = 90 };
        var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 90 };

        connectButton.Click += (s, e) =>
        {
            ResultUsername = _usernameBox.Text.Trim();
            ResultDomain = _domainBox.Text.Trim();
            // The password is not trimmed, so spaces at either end are kept exactly as typed.
            ResultPassword = _passwordBox.Text;
        };

        var buttonPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(12),
            AutoSize = true,
        };
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Controls.Add(connectButton);

        Controls.Add(layout);
        Controls.Add(buttonPanel);
        // Enter presses Connect and so runs the same handler, and Escape maps to Cancel.
        AcceptButton = connectButton;
        CancelButton = cancelButton;
    }

    private static void AddRow(TableLayoutPanel layout, string label, Control control)
    {
        // Each call adds one row, and the label and control fill its two cells left to right
        // because the table has two columns.
        layout.RowCount++;
        layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(0, 6, 8, 0) });
        layout.Controls.Add(control);
    }
}
