/*
 * Lets the user add, edit and remove the credentials held in a shared Inventory, changing its
 * Credentials list and folder tree in place. Each action goes through EditCredentialForm or a
 * confirmation box, changes the inventory, sets Changed and then rebuilds the visible list from
 * _inventory.Credentials with RefreshList. Removing a credential also walks the folder tree from
 * Inventory.Root and clears every folder and host CredentialId that pointed to it. Changed tells
 * the caller whether anything was modified while the dialog was open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using InfraServManager.Models;

namespace InfraServManager.Forms;

public class CredentialManagerForm : Form
{
    private readonly Inventory _inventory;
    private readonly ListBox _list;

    /// <summary>
    /// Set by any completed add, edit or removal and never reset, so a later cancelled action does
    /// not clear it.
    /// </summary>
    public bool Changed { get; private set; }

    public CredentialManagerForm(Inventory inventory)
    {
        _inventory = inventory;

        Text = "Credential Manager";
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(360, 320);
        MinimumSize = new Size(320, 260);

        // Rows are the CredentialEntry objects themselves, so each row shows the entry's ToString
        // and SelectedItem can be cast back to an entry.
        _list = new ListBox { Dock = DockStyle.Fill };
        RefreshList();

        var addButton = new Button { Text = "Add...", Width = 90 };
        var editButton = new Button { Text = "Edit...", Width = 90 };
        var removeButton = new Button { Text = "Remove", Width = 90 };
        var closeButton = new Button { Text = "Close", Width = 90, DialogResult = DialogResult.OK };

        addButton.Click += (s, e) => AddCredential();
        editButton.Click += (s, e) => EditCredential();
        removeButton.Click += (s, e) => RemoveCredential();

        var buttonPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(12),
            AutoSize = true,
        };
        // With right-to-left flow, the first control added sits at the right edge, so Close ends
        // up rightmost and Add leftmost.
        buttonPanel.Controls.Add(closeButton);
        buttonPanel.Controls.Add(removeButton);
        buttonPanel.Controls.Add(editButton);
        buttonPanel.Controls.Add(addButton);

        var listPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12) };
        listPanel.Controls.Add(_list);

        Controls.Add(listPanel);
        Controls.Add(buttonPanel);
        AcceptButton = closeButton;
    }

    private void RefreshList()
    {
        _list.Items.Clear();
        foreach (var entry in _inventory.Credentials)
        {
            _list.Items.Add(entry);
        }
    }

    private void AddCredential()
    {
        using var form = new EditCredentialForm(null);
        if (form.ShowDialog(this) == DialogResult.OK)
        {
            // The edit form fills Result before it returns OK, which is why the null-forgiving
            // operator is used here.
            _inventory.Credentials.Add(form.Result!);
            Changed = true;
            RefreshList();
        }
    }

    private void EditCredential()
    {
        if (_list.SelectedItem is not CredentialEntry entry) return;
        // The edit form writes into this same entry object, so nothing is replaced in the
        // inventory and only the displayed text needs refreshing.
        using var form = new EditCredentialForm(entry);
        if (form.ShowDialog(this) == DialogResult.OK)
        {
            Changed = true;
            RefreshList();
        }
    }

    private void RemoveCredential()
    {
        if (_list.SelectedItem is not CredentialEntry entry) return;

        // Cancelling here, or removing with nothing selected, leaves the inventory and Changed
        // untouched.
        var answer = MessageBox.Show(this,
            $"Remove credential \"{entry.Name}\"? Hosts or folders referencing it will fall back to no credential (prompt on connect).",
            "InfraServ Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (answer != DialogResult.Yes) return;

        // Removing the entry alone would leave its Guid in hosts and folders, so ClearReferences
        // runs from the root and cleans every level of the tree.
        _inventory.Credentials.Remove(entry);
        ClearReferences(_inventory.Root, entry.Id);
        Changed = true;
        RefreshList();
    }

    // Clears references to a removed credential from this folder, its hosts and all
    // subfolders, so they fall back to no credential.
    private void ClearReferences(HostFolder folder, Guid credentialId)
    {
        if (folder.CredentialId == credentialId)
        {
            folder.CredentialId = null;
        }
        foreach (var host in folder.Hosts)
        {
            if (host.CredentialId == credentialId)
            {
                host.CredentialId = null;
            }
        }
        // Recursion depth equals how deeply the folders are nested.
        foreach (var child in folder.Folders)
        {
            ClearReferences(child, credentialId);
        }
    }
}
