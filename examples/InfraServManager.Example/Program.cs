/*
 * Runs a console entry point that opens one dialog, chosen by the first argument, over a small
 * sample inventory, then writes to the console what the dialog left behind. BuildInventory creates
 * three credentials, each with its password protected for the current user. It places two hosts in
 * the root folder and two in one subfolder, and sets credential Ids on the folders and on some
 * hosts. The credentials case reads the same inventory after the form closes, so its output shows
 * any edits made in the dialog. The summary case indexes the hosts by position, so it depends on
 * the order BuildInventory adds them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using InfraServManager.Data;
using InfraServManager.Forms;
using InfraServManager.Models;
using InfraServManager.Services;

namespace InfraServManager.Example;

/// <summary>
/// Opens one of the dialogs over a small sample inventory and prints what it returned.
/// </summary>
public static class Program
{
    /// <summary>
    /// The accepted dialog names; Main rejects any other argument and lists these in its usage
    /// line, so a new switch case also needs its name here.
    /// </summary>
    private static readonly string[] Dialogs = { "credentials", "prompt", "diagnostics", "summary", "icon" };

    [STAThread]
    public static void Main(string[] args)
    {
        // A missing argument becomes an empty string, which is not in Dialogs, so running with no
        // arguments prints the usage line.
        var dialog = args.Length > 0 ? args[0] : string.Empty;
        // Array.IndexOf matches exactly and case-sensitively, so "Summary" is refused while
        // "summary" is accepted.
        if (Array.IndexOf(Dialogs, dialog) < 0)
        {
            Console.WriteLine($"Usage: InfraServManager.Example.exe {string.Join("|", Dialogs)}");
            return;
        }

        Application.EnableVisualStyles();
        var inventory = BuildInventory();
        switch (dialog)
        {
            case "credentials":
                // The form is given the inventory itself, and the loops after it read that
                // inventory once ShowDialog returns, so they show credentials and references as
                // the dialog left them.
                using (var form = new CredentialManagerForm(inventory))
                {
                    form.ShowDialog();
                    Console.WriteLine($"Changed: {form.Changed}");
                }
                foreach (var entry in inventory.Credentials)
                {
                    Console.WriteLine($"Credential: {entry.Name} ({entry.Domain}\\{entry.Username})");
                }
                // Walks the whole folder tree; a host or folder whose Id is no longer in the list
                // prints "(missing)".
                PrintReferences(inventory, inventory.Root, "Root");
                break;

            case "prompt":
                using (var form = new CredentialPromptForm("sql01", "sqladmin", "LAB"))
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        // ResultPassword is read only when the result is OK, and only its length
                        // is printed, so the typed password never reaches the console.
                        Console.WriteLine($"Username: {form.ResultUsername}; domain: {form.ResultDomain}; password length: {form.ResultPassword!.Length}");
                    }
                    else
                    {
                        Console.WriteLine("Cancelled");
                    }
                }
                break;

            case "diagnostics":
                // Stands in for the connection code, which records each attempt.
                DiagnosticsLog.Record(new DiagnosticsEntry { HostName = "dc01", Address = "dc01.lab.example", Outcome = HostConnectionResultKind.Connected, Reason = "Connected" });
                DiagnosticsLog.Record(new DiagnosticsEntry { HostName = "web01", Address = "web01.lab.example", Outcome = HostConnectionResultKind.Unreachable, Category = FailureCategory.Dns, Reason = "No such host is known" });
                DiagnosticsLog.Record(new DiagnosticsEntry { HostName = "sql01", Address = "sql01.lab.example", Outcome = HostConnectionResultKind.FailedAfterRetries, Category = FailureCategory.Timeout, Reason = "Timed out after 3 attempts, 15 s each" });
                DiagnosticsLog.Record(new DiagnosticsEntry { HostName = "sql02", Address = "sql02.lab.example", Outcome = HostConnectionResultKind.FailedAfterRetries, Category = FailureCategory.Authentication, Reason = "Logon failure: \"sqladmin\" was refused" });
                // DiagnosticsLog is static, so the form lists the four entries recorded just
                // above, along with any recorded earlier in the process.
                using (var form = new DiagnosticsForm()) form.ShowDialog();
                break;

            case "summary":
                // Hosts are gathered as the root's two followed by the subfolder's two, so indexes
                // 0 to 3 pair each host with a different one of the four result kinds.
                var hosts = new List<HostEntry>(inventory.Root.Hosts);
                // Folders[0] is the only subfolder BuildInventory adds.
                hosts.AddRange(inventory.Root.Folders[0].Hosts);
                var results = new List<HostConnectionResult>
                {
                    new(hosts[0], HostConnectionResultKind.Connected),
                    new(hosts[1], HostConnectionResultKind.Unreachable, "No such host is known"),
                    new(hosts[2], HostConnectionResultKind.FailedAfterRetries, "Timed out after 3 attempts"),
                    new(hosts[3], HostConnectionResultKind.Skipped, "Credential prompt cancelled"),
                };
                using (var form = new BulkConnectSummaryForm(results)) form.ShowDialog();
                break;

            case "icon":
                // The default image is declared in the outer using, so it is disposed only after
                // the form that shows it has been disposed.
                using (var defaultImage = new Bitmap(32, 32))
                using (var form = new Form { Text = "Host Icon", ClientSize = new Size(280, 60) })
                {
                    // Filling the blank bitmap makes the default distinguishable in the picker's
                    // preview.
                    using (var g = Graphics.FromImage(defaultImage)) g.Clear(Color.SteelBlue);
                    var picker = new IconPicker(defaultImage) { Location = new Point(10, 10) };
                    form.Controls.Add(picker);
                    form.ShowDialog();
                    // Either value may be null: a built-in choice sets only the key, while a
                    // browsed image sets only the bytes.
                    Console.WriteLine($"BuiltInIconKey: {picker.BuiltInIconKey ?? "(none)"}; IconData length: {picker.IconData?.Length ?? 0}");
                }
                break;
        }
    }

    /// <summary>
    /// The root folder uses the domain admin credential and the subfolder uses the SQL admin. Two
    /// hosts override their folder with the local admin, and the other two name no credential of
    /// their own.
    /// </summary>
    private static Inventory BuildInventory()
    {
        var inventory = new Inventory();
        var domainAdmin = AddCredential(inventory, "Domain admin", "administrator", "LAB", "d0main pass");
        var localAdmin = AddCredential(inventory, "Local admin", "admin", "", "l0cal");
        var sqlAdmin = AddCredential(inventory, "SQL admin", "sqladmin", "LAB", "sq1 pass");

        inventory.Root.CredentialId = domainAdmin.Id;
        inventory.Root.Hosts.Add(new HostEntry { Name = "dc01", Address = "dc01.lab.example" });
        inventory.Root.Hosts.Add(new HostEntry { Name = "web01", Address = "web01.lab.example", Port = 3390, CredentialId = localAdmin.Id });

        var databases = new HostFolder { CredentialId = sqlAdmin.Id };
        databases.Hosts.Add(new HostEntry { Name = "sql01", Address = "sql01.lab.example" });
        databases.Hosts.Add(new HostEntry { Name = "sql02", Address = "sql02.lab.example", CredentialId = localAdmin.Id });
        inventory.Root.Folders.Add(databases);
        return inventory;
    }

    /// <summary>
    /// The password is stored only in its DPAPI-protected form, and the entry gets a fresh Guid Id
    /// that folders and hosts use to refer to it.
    /// </summary>
    private static CredentialEntry AddCredential(Inventory inventory, string name, string username, string domain, string password)
    {
        var entry = new CredentialEntry { Name = name, Username = username, Domain = domain, EncryptedSecret = CredentialProtector.Protect(password) };
        inventory.Credentials.Add(entry);
        return entry;
    }

    /// <summary>
    /// Prints depth-first; each subfolder's path appends its 1-based index, so the root's first
    /// subfolder prints as "Root/1".
    /// </summary>
    private static void PrintReferences(Inventory inventory, HostFolder folder, string path)
    {
        Console.WriteLine($"Folder {path}: {CredentialName(inventory, folder.CredentialId)}");
        foreach (var host in folder.Hosts)
        {
            Console.WriteLine($"  Host {host.Name}: {CredentialName(inventory, host.CredentialId)}");
        }
        for (var i = 0; i < folder.Folders.Count; i++)
        {
            PrintReferences(inventory, folder.Folders[i], $"{path}/{i + 1}");
        }
    }

    /// <summary>
    /// A null Id gives "(none)". An Id with no matching credential gives "(missing)". Otherwise the
    /// credential's Name is shown.
    /// </summary>
    private static string CredentialName(Inventory inventory, Guid? id) =>
        id == null ? "(none)" : inventory.Credentials.Find(c => c.Id == id)?.Name ?? "(missing)";
}
