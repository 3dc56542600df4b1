/*
 * Declares a type usable as an IWsDataService, adding no members of its own.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Services
{
    using Scm.Infrastructure.Services;

    public class ScmClientLegacyService : IWsDataService
    {
    }
}
