namespace QuavaNex.VisualStudio.ADLProvider
{
    using System;
    using Microsoft.VisualStudio.Shell;

    /// <summary>
    /// Registers the key under which the package keeps its solution properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideSolutionPropsAttribute : RegistrationAttribute
    {
        public ProvideSolutionPropsAttribute(string propName)
        {
            PropName = propName;
        }

        public string PropName { get; private set; }

        public override void Register(RegistrationContext context)
        {
        }

        public override void Unregister(RegistrationContext context)
        {
        }
    }
}
