namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    /// <summary>
    /// What the user chose for a checked-in file that is edited or saved.
    /// </summary>
    public enum UserQueryAnswers
    {
        Cancel,
        Checkout,
        PrivateCheckOut,
        AllowInMemoryEdit,
        SaveAs
    }
}
