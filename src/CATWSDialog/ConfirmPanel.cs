namespace QuavaNex.VisualStudio.CATWSDialog
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Asks the user to confirm an action on a list of files: the question, the files in a
    /// read-only box, Yes and No.
    /// </summary>
    public class ConfirmPanel : Form
    {
        private ConfirmPanel(string title, string question, string details)
        {
            DialogForms.SetUp(this, title, 440, 260);

            var questionLabel = new Label();
            questionLabel.Text = question;
            questionLabel.Location = new Point(12, 12);
            questionLabel.Size = new Size(416, 36);

            var detailsBox = new TextBox();
            detailsBox.Multiline = true;
            detailsBox.ReadOnly = true;
            detailsBox.ScrollBars = ScrollBars.Both;
            detailsBox.WordWrap = false;
            detailsBox.Text = details;
            detailsBox.Location = new Point(12, 54);
            detailsBox.Size = new Size(416, 160);

            var yesButton = DialogForms.NewButton("Yes", DialogResult.Yes, 272, 226);
            var noButton = DialogForms.NewButton("No", DialogResult.No, 353, 226);

            Controls.Add(questionLabel);
            Controls.Add(detailsBox);
            Controls.Add(yesButton);
            Controls.Add(noButton);
            CancelButton = noButton;
        }

        /// <summary>
        /// Shows the panel modally and returns Yes or No (closing it counts as No).
        /// </summary>
        public static DialogResult Show(string title, string question, string details)
        {
            using (var panel = new ConfirmPanel(title, question, details))
            {
                return panel.ShowDialog() == DialogResult.Yes ? DialogResult.Yes : DialogResult.No;
            }
        }
    }
}
