/*
 * Drives the credential manager and edit dialogs as a user would, covering add, edit in place,
 * required-field validation, and removal with confirmation. Each modal dialog is answered by a Ui
 * handler queued before the click that opens it, because that click blocks inside the modal loop
 * until the handler runs. The helpers build a credential with a protected password and locate the
 * list box and text boxes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using InfraServManager.Data;
using InfraServManager.Forms;
using InfraServManager.Models;
using Xunit;

namespace InfraServManager.Tests;

public class CredentialTests
{
    /// <summary>
    /// The username is the lowercased name and the domain is fixed, so tests only need to supply a
    /// name and a password.
    /// </summary>
    private static CredentialEntry Credential(string name, string password) =>
        new() { Name = name, Username = name.ToLowerInvariant(), Domain = "LAB", EncryptedSecret = CredentialProtector.Protect(password) };

    private static ListBox List(Form manager) => Ui.All(manager).OfType<ListBox>().Single();

    /// <summary>
    /// Text boxes come back in control-tree order, and these tests treat indexes 0 to 3 as name,
    /// username, domain and password.
    /// </summary>
    private static List<TextBox> Boxes(Form form) => Ui.All(form).OfType<TextBox>().ToList();

    [Fact]
    public void AddAppendsTheEnteredCredentialWithItsSecretProtected()
    {
        var inventory = new Inventory();
        inventory.Credentials.Add(Credential("Admin", "x"));
        using var manager = new CredentialManagerForm(inventory);
        manager.Show();

        Ui.Answer<EditCredentialForm>(form =>
        {
            var boxes = Boxes(form);
            // The surrounding spaces test trimming: name, username and domain come back trimmed,
            // while the password keeps its spaces.
            boxes[0].Text = "  Backup ";
            boxes[1].Text = " svc-backup ";
            boxes[2].Text = " LAB ";
            boxes[3].Text = " p w ";
            Ui.Click(form, "OK");
        });
        Ui.Click(manager, "Add...");

        var added = inventory.Credentials[1];
        Assert.Equal(("Backup", "svc-backup", "LAB"), (added.Name, added.Username, added.Domain));
        // The stored bytes must differ from the plain UTF-8 bytes, yet decrypt back to the exact
        // typed text, inner and outer spaces included.
        Assert.NotEqual(Encoding.UTF8.GetBytes(" p w "), added.EncryptedSecret);
        Assert.Equal(" p w ", CredentialProtector.Unprotect(added.EncryptedSecret!));
        // The new entry is appended after the existing one, and the list shows each entry through
        // ToString, which returns its Name.
        Assert.Equal(new[] { "Admin", "Backup" }, List(manager).Items.Cast<object>().Select(i => i.ToString()));
        Assert.True(manager.Changed);
    }

    [Fact]
    public void EditChangesTheSelectedEntryInPlace()
    {
        var inventory = new Inventory();
        var entry = Credential("Admin", "secret");
        inventory.Credentials.Add(entry);
        using var manager = new CredentialManagerForm(inventory);
        manager.Show();
        var list = List(manager);
        // Edit acts on the selected entry, so one is selected before the click.
        list.SelectedIndex = 0;

        string? shownPassword = null;
        Ui.Answer<EditCredentialForm>(form =>
        {
            var boxes = Boxes(form);
            // Captures the password box as the dialog opened, which should hold the decrypted
            // current password.
            shownPassword = boxes[3].Text;
            boxes[0].Text = "Renamed";
            boxes[3].Text = string.Empty;
            Ui.Click(form, "OK");
        });
        Ui.Click(manager, "Edit...");

        Assert.Equal("secret", shownPassword);
        // Edit changes the existing object rather than swapping in a new one, so other references
        // to it stay valid.
        Assert.Same(entry, inventory.Credentials.Single());
        Assert.Equal("Renamed", entry.Name);
        Assert.Equal("Renamed", list.Items[0].ToString());
        // An emptied password box replaces the stored secret.
        Assert.Equal(string.Empty, CredentialProtector.Unprotect(entry.EncryptedSecret!));
        Assert.True(manager.Changed);
    }

    [Fact]
    public void MissingNameOrUsernameWarnsAndKeepsTheDialogOpen()
    {
        // A null argument opens the dialog for a new credential; here the test itself calls
        // ShowDialog, so the answer is queued first.
        using var form = new EditCredentialForm(null);
        var shown = new List<string>();
        bool openAfterWarning = false;
        Ui.Answer<EditCredentialForm>(f =>
        {
            var boxes = Boxes(f);
            boxes[0].Text = "Name only";
            // A username of only spaces counts as missing.
            boxes[1].Text = "   ";
            Ui.AnswerMessage(DialogResult.OK, shown);
            Ui.Click(f, "OK");
            // Queued from inside the first handler, this one runs only once the dialog is visible
            // again after the warning, which proves OK did not close it.
            Ui.Answer<EditCredentialForm>(again =>
            {
                openAfterWarning = true;
                boxes[1].Text = "user";
                Ui.Click(again, "OK");
            });
        });

        // ShowDialog returns OK only after the second, valid attempt.
        Assert.Equal(DialogResult.OK, form.ShowDialog());
        Assert.Equal(new[] { "Name and username are required." }, shown);
        Assert.True(openAfterWarning);
        Assert.Equal("user", form.Result!.Username);
    }

    [Fact]
    public void RemoveOnYesClearsOnlyThatCredentialFromTheWholeTree()
    {
        var inventory = new Inventory();
        var removed = Credential("Old", "a");
        var kept = Credential("Kept", "b");
        inventory.Credentials.AddRange(new[] { removed, kept });
        // The removed credential is referenced at every level: the root folder, a root host, the
        // subfolder and one of its hosts. The kept credential is referenced by one subfolder host.
        var sub = new HostFolder { CredentialId = removed.Id };
        sub.Hosts.Add(new HostEntry { Name = "h1", CredentialId = removed.Id });
        sub.Hosts.Add(new HostEntry { Name = "h2", CredentialId = kept.Id });
        inventory.Root.CredentialId = removed.Id;
        inventory.Root.Hosts.Add(new HostEntry { Name = "h0", CredentialId = removed.Id });
        inventory.Root.Folders.Add(sub);
        using var manager = new CredentialManagerForm(inventory);
        manager.Show();
        List(manager).SelectedItem = removed;

        var shown = new List<string>();
        // Yes confirms the removal prompt that the Remove click opens.
        Ui.AnswerMessage(DialogResult.Yes, shown);
        Ui.Click(manager, "Remove");

        Assert.StartsWith("Remove credential \"Old\"?", shown.Single());
        Assert.Equal(new[] { kept }, inventory.Credentials);
        // Every reference to the removed Id is cleared, whatever its depth in the tree, while the
        // reference to the kept credential is left as it was.
        Assert.Null(inventory.Root.CredentialId);
        Assert.Null(inventory.Root.Hosts[0].CredentialId);
        Assert.Null(sub.CredentialId);
        Assert.Null(sub.Hosts[0].CredentialId);
        Assert.Equal(kept.Id, sub.Hosts[1].CredentialId);
        Assert.True(manager.Changed);
    }

    [Fact]
    public void RemoveOnNoAndActionsWithoutSelectionChangeNothing()
    {
        var inventory = new Inventory();
        var entry = Credential("Admin", "a");
        inventory.Credentials.Add(entry);
        inventory.Root.CredentialId = entry.Id;
        using var manager = new CredentialManagerForm(inventory);
        manager.Show();

        // Nothing selected: neither opens a dialog.
        Ui.Click(manager, "Edit...");
        Ui.Click(manager, "Remove");

        List(manager).SelectedIndex = 0;
        var shown = new List<string>();
        Ui.AnswerMessage(DialogResult.No, shown);
        Ui.Click(manager, "Remove");

        // Only one message box appears, and it comes from the third click; the first two clicks,
        // with nothing selected, open nothing.
        Assert.Single(shown);
        Assert.Equal(new[] { entry }, inventory.Credentials);
        Assert.Equal(entry.Id, inventory.Root.CredentialId);
        // Changed stays false when the user declines, so the caller sees nothing to save.
        Assert.False(manager.Changed);
    }
}
