namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.CATWSDialog;

    /// <summary>
    /// Asks what to do with a checked-in file: check it out, check it out privately or the third
    /// choice of the question. Answer follows the checked choice.
    /// </summary>
    public class DlgQueryCheckedInFile : Form
    {
        private readonly RadioButton _checkOutChoice;
        private readonly RadioButton _privateCheckOutChoice;
        private readonly RadioButton _otherChoice;
        private readonly Button _cancelButton;
        private int _answer;

        protected DlgQueryCheckedInFile(string title, string questionText, string otherText, UserQueryAnswers otherAnswer)
        {
            DialogForms.SetUp(this, title, 380, 170);

            var question = new Label();
            question.Text = questionText;
            question.AutoEllipsis = true;
            question.Location = new Point(12, 12);
            question.Size = new Size(356, 32);

            _checkOutChoice = NewChoice("Check out", UserQueryAnswers.Checkout, 50);
            _privateCheckOutChoice = NewChoice("Private check out", UserQueryAnswers.PrivateCheckOut, 76);
            _otherChoice = NewChoice(otherText, otherAnswer, 102);

            var okButton = DialogForms.NewButton("OK", DialogResult.OK, 212, 136);
            _cancelButton = DialogForms.NewButton("Cancel", DialogResult.Cancel, 293, 136);

            Controls.Add(question);
            Controls.Add(_checkOutChoice);
            Controls.Add(_privateCheckOutChoice);
            Controls.Add(_otherChoice);
            Controls.Add(okButton);
            Controls.Add(_cancelButton);
            AcceptButton = okButton;
            CancelButton = _cancelButton;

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
                _otherChoice.Checked = value == (int)(UserQueryAnswers)_otherChoice.Tag;
            }
        }

        protected RadioButton OtherChoice
        {
            get { return _otherChoice; }
        }

        protected Button CancelChoice
        {
            get { return _cancelButton; }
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
