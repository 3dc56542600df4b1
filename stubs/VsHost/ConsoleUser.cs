// Part of VsHost, which stands in for Visual Studio to host the package on Mono.
namespace QuavaNex.VisualStudio.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Stands in for the user in front of Visual Studio's windows: while a modal window is open,
    /// its timer prints the window's texts and controls and reads from the console what to do. A
    /// line naming a button presses it, a check box or radio button checks it, a list or combo
    /// entry picks it; any other line is typed into the first text box.
    /// </summary>
    public sealed class ConsoleUser
    {
        private readonly TextReader _input;
        private readonly TextWriter _output;
        private readonly Timer _timer = new Timer { Interval = 50 };
        private Form _answering;

        public ConsoleUser(TextReader input, TextWriter output)
        {
            _input = input;
            _output = output;
            _timer.Tick += OnTick;
            _timer.Start();
        }

        private void OnTick(object sender, EventArgs e)
        {
            var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (form == null || form == _answering)
                return;
            var outer = _answering;
            _answering = form;
            // Mono's timer does not tick again while its Tick runs: a window opened from this one needs a timer of its own.
            var inner = new Timer { Interval = 50 };
            inner.Tick += OnTick;
            inner.Start();
            try
            {
                Answer(form);
            }
            finally
            {
                inner.Dispose();
                _answering = outer;
            }
        }

        private void Answer(Form form)
        {
            while (form.Visible && form.DialogResult == DialogResult.None)
            {
                Describe(form);
                var line = _input.ReadLine();
                if (line == null)
                {
                    form.Close();
                    return;
                }
                line = line.Trim();
                var button = Find<ButtonBase>(form, b => Text(b) == line);
                var list = Find<ListControl>(form, l => Items(l).Any(item => item.ToString() == line));
                if (button is Button)
                    ((Button)button).PerformClick();
                else if (button is RadioButton)
                    ((RadioButton)button).Checked = true;
                else if (button is CheckBox)
                    ((CheckBox)button).Checked = !((CheckBox)button).Checked;
                else if (list != null)
                {
                    var index = Items(list).FindIndex(item => item.ToString() == line);
                    var checkedList = list as CheckedListBox;
                    if (checkedList != null)
                        checkedList.SetItemChecked(index, !checkedList.GetItemChecked(index));
                    else
                        list.SelectedIndex = index;
                    // Windows' combo raises TextChanged when the picked entry changes its text; Mono's does not.
                    if (list is ComboBox)
                        typeof(Control).GetMethod("OnTextChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                }
                else
                {
                    var box = Find<TextBoxBase>(form, b => !b.ReadOnly && b.Enabled);
                    if (box != null)
                        box.Text = line;
                }
            }
        }

        /// <summary>
        /// Prints the window: its title, texts, fields, choices and buttons.
        /// </summary>
        public void Describe(Form form)
        {
            _output.WriteLine("== " + form.Text + " ==");
            // Mono draws a message box's text itself, without a label.
            var message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (message != null)
                _output.WriteLine(message.GetValue(form));
            Describe((Control)form);
            _output.WriteLine(string.Join(" ", All<Button>(form).Select(b => "[" + Text(b) + "]")));
        }

        private void Describe(Control parent)
        {
            foreach (Control control in parent.Controls.Cast<Control>().Where(c => c.Visible).OrderBy(c => c.Top).ThenBy(c => c.Left))
            {
                if (control is Label && control.Text.Length > 0)
                    _output.WriteLine(control.Text);
                else if (control is TextBoxBase)
                    _output.WriteLine("{" + control.Text + "}");
                else if (control is RadioButton)
                    _output.WriteLine((((RadioButton)control).Checked ? "(o) " : "( ) ") + Text(control));
                else if (control is CheckBox)
                    _output.WriteLine((((CheckBox)control).Checked ? "[x] " : "[ ] ") + Text(control));
                else if (control is CheckedListBox)
                    _output.WriteLine(string.Join(Environment.NewLine, Items((ListControl)control).Select((item, i) => (((CheckedListBox)control).GetItemChecked(i) ? "[x] " : "[ ] ") + item)));
                else if (control is ListControl)
                    _output.WriteLine(string.Join(" | ", Items((ListControl)control).Select(item => (item.ToString() == control.Text ? "*" : "") + item)));
                else if (control is TreeView)
                    _output.WriteLine(string.Join(Environment.NewLine, ((TreeView)control).Nodes.Cast<TreeNode>().Select(node => node.Text)));
                else if (!(control is ButtonBase))
                    Describe(control);
            }
        }

        private static string Text(Control control)
        {
            return control.Text.Replace("&", "");
        }

        private static List<object> Items(ListControl list)
        {
            var box = list as ListBox;
            return (box != null ? box.Items.Cast<object>() : ((ComboBox)list).Items.Cast<object>()).ToList();
        }

        private static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            return All<T>(parent).FirstOrDefault(match);
        }

        private static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T && child.Visible)
                    yield return (T)child;
                foreach (var found in All<T>(child))
                    yield return found;
            }
        }
    }
}
