/*
 * Shows the outcome of a bulk connect as a read-only dialog with one colored list row per
 * HostConnectionResult. While building the rows, the constructor counts the four known outcome
 * kinds and puts the counts into a summary label above the list. DescribeOutcome supplies the text
 * for the Outcome column. The form keeps no state after construction and only displays the list it
 * was given.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using InfraServManager.Services;

namespace InfraServManager.Forms;

public class BulkConnectSummaryForm : Form
{
    public BulkConnectSummaryForm(List<HostConnectionResult> results)
    {
        Text = "Connect All — Results";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(640, 420);
        MinimumSize = new Size(420, 260);

        var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
        list.Columns.Add("Host", 160);
        list.Columns.Add("Address", 150);
        list.Columns.Add("Outcome", 140);
        list.Columns.Add("Detail", 260);

        // These counters feed the summary label. The switch below has no default, so a result
        // whose Kind matches none of its cases still gets a row but is not counted, and the four
        // counts can then add up to less than results.Count.
        int connected = 0, unreachable = 0, failed = 0, skipped = 0;
        foreach (var result in results)
        {
            var item = new ListViewItem(result.Host.Name);
            item.SubItems.Add($"{result.Host.Address}:{result.Host.EffectivePort}");
            item.SubItems.Add(DescribeOutcome(result.Kind));
            // Detail may be null, and an empty string keeps every row at four subitems so the
            // Detail column stays aligned.
            item.SubItems.Add(result.Detail ?? string.Empty);

            switch (result.Kind)
            {
                // Color and counter move together in each case, so a row's color always matches
                // the bucket it is counted in.
                case HostConnectionResultKind.Connected: item.ForeColor = Color.DarkGreen; connected++; break;
                case HostConnectionResultKind.Unreachable: item.ForeColor = Color.DarkOrange; unreachable++; break;
                case HostConnectionResultKind.FailedAfterRetries: item.ForeColor = Color.DarkRed; failed++; break;
                case HostConnectionResultKind.Skipped: item.ForeColor = Color.Gray; skipped++; break;
            }
            list.Items.Add(item);
        }

        var summary = new Label
        {
            Dock = DockStyle.Top,
            Height = 28,
            TextAlign = ContentAlignment.MiddleLeft,
            Padding = new Padding(8, 0, 0, 0),
            Text = $"{results.Count} host(s) — {connected} connected, {unreachable} unreachable, " +
                   $"{failed} failed after retries, {skipped} skipped",
        };

        var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Height = 32 };

        // WinForms docks the last-added control first, so summary takes the top edge and close
        // takes the bottom before the Fill list gets the space that is left.
        Controls.Add(list);
        Controls.Add(close);
        Controls.Add(summary);
        AcceptButton = close;
    }

    /// <summary>
    /// Known kinds get fixed display text, and any other value falls back to the enum's own name
    /// rather than throwing.
    /// </summary>
    private static string DescribeOutcome(HostConnectionResultKind kind) => kind switch
    {
        HostConnectionResultKind.Connected => "Connected",
        HostConnectionResultKind.Unreachable => "Unreachable",
        HostConnectionResultKind.FailedAfterRetries => "Failed after retries",
        HostConnectionResultKind.Skipped => "Skipped",
        _ => kind.ToString(),
    };
}
