/*
 * Shows the entries of the static DiagnosticsLog as a table and lets the user reload or export
 * them. RefreshList rebuilds every row from DiagnosticsLog.Entries, once at construction and again
 * on each Refresh click, so entries logged while the dialog is open appear only after Refresh.
 * ExportLog asks for a target file, passes the path to DiagnosticsLog.Export, and reports either
 * success or the exception message in a message box.
 */
using System;
using System.Windows.Forms;
using InfraServManager.Data;

namespace InfraServManager.Forms;

public class DiagnosticsForm : Form
{
    private readonly ListView _list;

    public DiagnosticsForm()
    {
        Text = "Diagnostics";
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new System.Drawing.Size(760, 420);
        MinimumSize = new System.Drawing.Size(560, 300);

        _list = new ListView
        {
            Dock = DockStyle.Fill,
            View = View.Details,
            FullRowSelect = true,
            GridLines = true,
        };
        _list.Columns.Add("Time", 140);
        _list.Columns.Add("Host", 140);
        _list.Columns.Add("Address", 120);
        _list.Columns.Add("Outcome", 90);
        _list.Columns.Add("Category", 130);
        _list.Columns.Add("Reason", 260);

        var exportButton = new Button { Text = "Export...", Width = 90 };
        var refreshButton = new Button { Text = "Refresh", Width = 90 };
        var closeButton = new Button { Text = "Close", Width = 90, DialogResult = DialogResult.OK };

        exportButton.Click += (s, e) => ExportLog();
        refreshButton.Click += (s, e) => RefreshList();

        var buttonPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(12),
            AutoSize = true,
        };
        buttonPanel.Controls.Add(closeButton);
        buttonPanel.Controls.Add(exportButton);
        buttonPanel.Controls.Add(refreshButton);

        var listPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12) };
        listPanel.Controls.Add(_list);

        Controls.Add(listPanel);
        Controls.Add(buttonPanel);
        AcceptButton = closeButton;

        // Runs after the list and its columns exist, so the dialog opens already filled.
        RefreshList();
    }

    private void RefreshList()
    {
        // Redrawing is suspended while the list is cleared and refilled, so a long log is
        // repainted once rather than after every added row.
        _list.BeginUpdate();
        _list.Items.Clear();
        foreach (var entry in DiagnosticsLog.Entries)
        {
            // HH is a 24-hour clock, so a quarter past three in the afternoon shows as 15:15:00
            // with no AM/PM marker.
            var item = new ListViewItem(entry.Timestamp.ToString("yyyy-MM-dd HH:mm:ss"));
            item.SubItems.Add(entry.HostName);
            item.SubItems.Add(entry.Address);
            item.SubItems.Add(entry.Outcome.ToString());
            // Category is nullable, and entries without one get an empty cell instead of throwing.
            item.SubItems.Add(entry.Category?.ToString() ?? string.Empty);
            item.SubItems.Add(entry.Reason);
            _list.Items.Add(item);
        }
        _list.EndUpdate();
    }

    private void ExportLog()
    {
        using var dialog = new SaveFileDialog
        {
            Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
            FileName = "diagnostics.csv",
        };
        // Cancelling the file dialog exports nothing and shows no message.
        if (dialog.ShowDialog(this) != DialogResult.OK) return;

        // Any exception thrown by Export is caught here and shown as an error box, so a failed
        // export leaves the dialog open.
        try
        {
            DiagnosticsLog.Export(dialog.FileName);
            MessageBox.Show(this, "Diagnostics log exported.", "InfraServ Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, $"Export failed: {ex.Message}", "InfraServ Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
