/*
 * Verifies that the bulk-connect summary form shows one list row per result, with cells for name,
 * address with effective port, outcome label and detail. It also checks the colour of each known
 * kind and a count line in a label.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using InfraServManager.Forms;
using InfraServManager.Models;
using InfraServManager.Services;
using Xunit;

namespace InfraServManager.Tests;

public class BulkConnectSummaryTests
{
    [Fact]
    public void ShowsARowPerResultAndCountsEachKnownKind()
    {
        // No port is given for most hosts, so their address cell should carry the default 3389.
        HostEntry Host(string name, int? port = null) => new() { Name = name, Address = name + ".lab", Port = port };
        var results = new List<HostConnectionResult>
        {
            new(Host("a"), HostConnectionResultKind.Connected),
            new(Host("b", 3390), HostConnectionResultKind.Unreachable, "No such host"),
            new(Host("c"), HostConnectionResultKind.FailedAfterRetries, "Timed out"),
            new(Host("d"), HostConnectionResultKind.Skipped),
            new(Host("e"), (HostConnectionResultKind)42),
        };

        using var form = new BulkConnectSummaryForm(results);

        var rows = Ui.All(form).OfType<ListView>().Single().Items.Cast<ListViewItem>().ToList();
        string[] Cells(int row) => rows[row].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        Assert.Equal(5, rows.Count);
        Assert.Equal(new[] { "a", "a.lab:3389", "Connected", "" }, Cells(0));
        Assert.Equal(new[] { "b", "b.lab:3390", "Unreachable", "No such host" }, Cells(1));
        Assert.Equal(new[] { "c", "c.lab:3389", "Failed after retries", "Timed out" }, Cells(2));
        // An undefined kind value falls back to showing its number as the outcome label.
        Assert.Equal("42", Cells(4)[2]);
        // Only the first four rows are checked, so no colour is required for the undefined kind.
        Assert.Equal(new[] { Color.DarkGreen, Color.DarkOrange, Color.DarkRed, Color.Gray }, rows.Take(4).Select(r => r.ForeColor));
        // The total counts all five results, but the undefined one adds to none of the four named
        // counts.
        Assert.Contains(Ui.All(form).OfType<Label>(), l => l.Text ==
            "5 host(s) — 1 connected, 1 unreachable, 1 failed after retries, 1 skipped");
    }
}
