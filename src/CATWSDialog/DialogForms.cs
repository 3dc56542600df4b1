namespace QuavaNex.VisualStudio.CATWSDialog
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// What the dialogs share: a fixed modal window and the buttons that close it.
    /// </summary>
    internal static class DialogForms
    {
        /// <summary>
        /// Makes the form a fixed dialog with the title and the client size.
        /// </summary>
        public static void SetUp(Form dialog, string title, int width, int height)
        {
            dialog.Text = title;
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.MaximizeBox = false;
            dialog.MinimizeBox = false;
            dialog.ShowInTaskbar = false;
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.ClientSize = new Size(width, height);
        }

        /// <summary>
        /// A button at the place that closes the dialog with the result.
        /// </summary>
        public static Button NewButton(string text, DialogResult result, int left, int top)
        {
            var button = new Button();
            button.Text = text;
            button.DialogResult = result;
            button.Location = new Point(left, top);
            button.Size = new Size(75, 23);
            return button;
        }
    }
}
