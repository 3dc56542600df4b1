namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Asks what to do with a checked-in file that is about to be saved: check it out, check it out
    /// privately or save it as it is. Answer follows the checked choice.
    /// </summary>
    public class DlgQuerySaveCheckedInFile : Form
    {
        private readonly RadioButton _checkOutChoice;
        private readonly RadioButton _privateCheckOutChoice;
        private readonly RadioButton _saveAsChoice;
        private int _answer;

        public DlgQuerySaveCheckedInFile(string fileName)
        {
            Text = "Save a checked-in file";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 170);

            var question = new Label();
            question.Text = string.Format("{0} is checked in. What do you want to do before saving it?", fileName);
            question.AutoEllipsis = true;
            question.Location = new Point(12, 12);
            question.Size = new Size(356, 32);

            _checkOutChoice = NewChoice("Check out", UserQueryAnswers.Checkout, 50);
            _privateCheckOutChoice = NewChoice("Private check out", UserQueryAnswers.PrivateCheckOut, 76);
            _saveAsChoice = NewChoice("Save as is", UserQueryAnswers.SaveAs, 102);

            var okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(212, 136);
            okButton.Size = new Size(75, 23);

            var cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(293, 136);
            cancelButton.Size = new Size(75, 23);

            Controls.Add(question);
            Controls.Add(_checkOutChoice);
            Controls.Add(_privateCheckOutChoice);
            Controls.Add(_saveAsChoice);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            Answer = (int)UserQueryAnswers.Checkout;
        }

        /// <summary>
        /// The chosen answer, an int of UserQueryAnswers; setting it checks the matching choice.
        /// </summary>
        public int Answer
        {
            get { return _answer; }
            set
            {
                _answer = value;
                _checkOutChoice.Checked = value == (int)UserQueryAnswers.Checkout;
                _privateCheckOutChoice.Checked = value == (int)UserQueryAnswers.PrivateCheckOut;
                _saveAsChoice.Checked = value == (int)UserQueryAnswers.SaveAs;
            }
        }

        private RadioButton NewChoice(string text, UserQueryAnswers answer, int top)
        {
            var choice = new RadioButton();
            choice.Text = text;
            choice.Tag = answer;
            choice.Location = new Point(24, top);
            choice.Size = new Size(344, 24);
            choice.CheckedChanged += Choice_CheckedChanged;
            return choice;
        }

        private void Choice_CheckedChanged(object sender, EventArgs e)
        {
            var choice = (RadioButton)sender;
            if (choice.Checked)
                _answer = (int)(UserQueryAnswers)choice.Tag;
        }
    }
}
