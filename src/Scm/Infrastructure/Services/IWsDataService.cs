namespace QuavaNex.VisualStudio.Scm.Infrastructure.Services
{
    /// <summary>
    /// The workspace data client; nothing calls a member of it.
    /// </summary>
    public interface IWsDataService
    {
    }
}
