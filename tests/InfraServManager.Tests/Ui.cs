using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InfraServManager.Tests;

/// <summary>
/// Drives the dialogs as a user would: clicks their buttons and answers the modal dialogs they
/// open from a timer, which the modal loop runs.
/// </summary>
internal static class Ui
{
    public static IEnumerable<Control> All(Control root) =>
        root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    public static T Find<T>(Control root, string text) where T : Control =>
        All(root).OfType<T>().First(c => c.Text == text);

    public static void Click(Control root, string text) => Find<Button>(root, text).PerformClick();

    /// <summary>
    /// Once a visible form that matches opens, runs act on it once; start it before the click that
    /// opens the form.
    /// </summary>
    public static void Answer(Func<Form, bool> match, Action<Form> act)
    {
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && match(f));
            if (form == null) return;
            timer.Dispose();
            act(form);
        };
        timer.Start();
    }

    public static void Answer<T>(Action<T> act) where T : Form => Answer(f => f is T, f => act((T)f));

    /// <summary>
    /// Answers the next message box, adding its text to shown.
    /// </summary>
    public static void AnswerMessage(DialogResult answer, List<string> shown) =>
        Answer(f => f.GetType().Name == "MessageBoxForm", box =>
        {
            // Mono's message box keeps its text in this field.
            shown.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(box));
            box.DialogResult = answer;
        });

    /// <summary>
    /// Types a path into Mono's open or save file dialog and confirms it.
    /// </summary>
    public static void AnswerFileDialog(string path, string confirm) =>
        Answer(f => f.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm", dialog =>
        {
            All(dialog).OfType<ComboBox>().First(c => c.Parent == dialog && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            Click(dialog, confirm);
        });
}
