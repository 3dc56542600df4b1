namespace QuavaNex.VisualStudio.Common.Package.Services
{
    using QuavaNex.VisualStudio.Common.Application.Services;

    /// <summary>
    /// The package's message service.
    /// </summary>
    public class MessageService : IMessageService
    {
    }
}
