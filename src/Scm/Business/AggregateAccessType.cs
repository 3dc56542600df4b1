namespace QuavaNex.VisualStudio.Scm.Business
{
    /// <summary>
    /// Checkout policies: how a checked-in file is acquired before it is edited.
    /// </summary>
    public enum AggregateAccessType
    {
        Manager = 0,
        Reserver = 1,
        ManagerWithModification = 4,
        ReserverWithModification = 5
    }
}
