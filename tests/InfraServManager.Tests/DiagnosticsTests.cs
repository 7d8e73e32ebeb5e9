/*
 * Tests the diagnostics form against the static DiagnosticsLog: the row contents and timestamp
 * format, the Refresh behaviour, CSV export, and the report shown when export fails. The log is
 * shared by every test in the process, so checks count rows relative to the current total. Test
 * parallelization is turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using InfraServManager.Data;
using InfraServManager.Forms;
using InfraServManager.Services;
using Xunit;

namespace InfraServManager.Tests;

public class DiagnosticsTests
{
    /// <summary>
    /// A fixed timestamp makes the formatted time cell and CSV field predictable.
    /// </summary>
    private static readonly DateTime Time = new(2026, 3, 4, 5, 6, 7);

    private static ListView List(Form form) => Ui.All(form).OfType<ListView>().Single();

    [Fact]
    public void ListsTheLogAndShowsNewEntriesOnlyAfterRefresh()
    {
        DiagnosticsLog.Record(new DiagnosticsEntry { Timestamp = Time, HostName = "dc01", Address = "dc01.lab", Outcome = HostConnectionResultKind.Connected, Reason = "ok" });
        using var form = new DiagnosticsForm();
        form.Show();
        // The count is measured rather than assumed, since earlier tests may already have recorded
        // entries.
        var count = List(form).Items.Count;
        var last = List(form).Items[count - 1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text);
        // A null Category shows as an empty cell.
        Assert.Equal(new[] { "2026-03-04 05:06:07", "dc01", "dc01.lab", "Connected", "", "ok" }, last);

        DiagnosticsLog.Record(new DiagnosticsEntry { HostName = "sql01", Outcome = HostConnectionResultKind.Unreachable, Category = FailureCategory.Dns });
        // The list is a snapshot taken when the form loads, so an entry recorded later appears
        // only after Refresh.
        Assert.Equal(count, List(form).Items.Count);
        Ui.Click(form, "Refresh");
        Assert.Equal(count + 1, List(form).Items.Count);
        Assert.Equal("Dns", List(form).Items[count].SubItems[4].Text);
    }

    [Fact]
    public void ExportWritesCsvToTheChosenFileAndReportsFailures()
    {
        // The comma in the host name and the quotes and newline in the reason exercise CSV
        // quoting.
        DiagnosticsLog.Record(new DiagnosticsEntry
        {
            Timestamp = Time, HostName = "web, 01", Address = "web01.lab", Outcome = HostConnectionResultKind.FailedAfterRetries,
            Category = FailureCategory.Authentication, Reason = "user \"bob\" refused\nlogon",
        });
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        using var form = new DiagnosticsForm();
        form.Show();
        var shown = new List<string>();

        Ui.AnswerFileDialog(path, "Save");
        Ui.AnswerMessage(DialogResult.OK, shown);
        Ui.Click(form, "Export...");

        var csv = File.ReadAllText(path);
        Assert.StartsWith("Time,Host,Address,Outcome,Category,Reason\r\n", csv);
        // A field containing a comma is wrapped in quotes. Quotes inside a field are doubled, and
        // the newline stays inside the quoted field.
        Assert.EndsWith("\r\n2026-03-04 05:06:07,\"web, 01\",web01.lab,FailedAfterRetries,Authentication,\"user \"\"bob\"\" refused\nlogon\"\r\n", csv);
        Assert.Equal("Diagnostics log exported.", shown.Single());

        // A file held open without sharing can't be written; the overwrite prompt comes first.
        using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            Ui.AnswerFileDialog(path, "Save");
            // The overwrite prompt is answered with the generic handler so that its text is not
            // added to shown; only the export failure message is recorded.
            Ui.Answer(f => f.GetType().Name == "MessageBoxForm", prompt =>
            {
                prompt.DialogResult = DialogResult.Yes;
                Ui.AnswerMessage(DialogResult.OK, shown);
            });
            Ui.Click(form, "Export...");
        }
        // The write failure is reported in a message instead of escaping, and the form stays open.
        Assert.StartsWith("Export failed: ", shown.Last());
        Assert.True(form.Visible);
        File.Delete(path);
    }
}
