namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    using System.Windows.Forms;

    /// <summary>
    /// Asks what to do with a checked-in file that is about to be saved.
    /// </summary>
    public class DlgQuerySaveCheckedInFile : Form
    {
        public DlgQuerySaveCheckedInFile(string fileName)
        {
            Answer = (int)UserQueryAnswers.Checkout;
        }

        public int Answer { get; set; }
    }
}
