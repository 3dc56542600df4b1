namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    /// <summary>
    /// Asks what to do with a checked-in file that is about to be saved: check it out, check it out
    /// privately or save it as it is. Answer follows the checked choice.
    /// </summary>
    public class DlgQuerySaveCheckedInFile : DlgQueryCheckedInFile
    {
        public DlgQuerySaveCheckedInFile(string fileName)
            : base("Save a checked-in file", string.Format("{0} is checked in. What do you want to do before saving it?", fileName), "Save as is", UserQueryAnswers.SaveAs)
        {
        }
    }
}
