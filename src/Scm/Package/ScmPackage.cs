namespace QuavaNex.VisualStudio.Scm.Package
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The SCM package; its GUID keys the services handed to the workspace shell.
    /// </summary>
    [Guid("e3a41c07-5b92-4d6f-a8e1-0c9d2b7f3a64")]
    public sealed class ScmPackage
    {
    }
}
