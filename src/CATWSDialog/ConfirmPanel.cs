namespace QuavaNex.VisualStudio.CATWSDialog
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Asks the user to confirm an action on a list of files.
    /// </summary>
    public class ConfirmPanel : Form
    {
        public static DialogResult Show(string title, string question, string details) { throw new NotImplementedException(); }
    }
}
