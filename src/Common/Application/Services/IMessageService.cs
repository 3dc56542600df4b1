namespace QuavaNex.VisualStudio.Common.Application.Services
{
    /// <summary>
    /// Shows messages to the user; nothing calls a member of it.
    /// </summary>
    public interface IMessageService
    {
    }
}
