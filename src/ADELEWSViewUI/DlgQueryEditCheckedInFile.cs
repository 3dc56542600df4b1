namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Asks what to do with a checked-in file that is about to be edited.
    /// </summary>
    public class DlgQueryEditCheckedInFile : Form
    {
        public DlgQueryEditCheckedInFile(string fileName)
        {
            Answer = (int)UserQueryAnswers.Checkout;
        }

        public int Answer { get; set; }

        public void ForceCheckChoice() { throw new NotImplementedException(); }
    }
}
