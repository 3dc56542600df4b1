namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    /// <summary>
    /// Asks what to do with a checked-in file that is about to be edited: check it out, check it out
    /// privately or edit it in memory only. Answer follows the checked choice.
    /// </summary>
    public class DlgQueryEditCheckedInFile : DlgQueryCheckedInFile
    {
        public DlgQueryEditCheckedInFile(string fileName)
            : base("Edit a checked-in file", string.Format("{0} is checked in. What do you want to do before editing it?", fileName), "Edit in memory", UserQueryAnswers.AllowInMemoryEdit)
        {
        }

        /// <summary>
        /// Leaves only the two check-outs: no in-memory edit and no way to cancel.
        /// </summary>
        public void ForceCheckChoice()
        {
            if (Answer == (int)UserQueryAnswers.AllowInMemoryEdit)
                Answer = (int)UserQueryAnswers.Checkout;
            OtherChoice.Visible = false;
            CancelChoice.Visible = false;
            CancelButton = null;
            ControlBox = false;
        }
    }
}
