namespace QuavaNex.VisualStudio.ADLProvider
{
    using System;
    using System.Globalization;
    using Microsoft.VisualStudio.Shell;

    /// <summary>
    /// Registers the key under which the package keeps its solution properties, so that the
    /// solution hands that section back to the package when it opens.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class ProvideSolutionPropsAttribute : RegistrationAttribute
    {
        public ProvideSolutionPropsAttribute(string propName)
        {
            PropName = propName;
        }

        public string PropName { get; private set; }

        private string SolutionPersistenceRegKey
        {
            get { return string.Format(CultureInfo.InvariantCulture, @"SolutionPersistence\{0}", PropName); }
        }

        /// <summary>
        /// The key's default value names the package that reads and writes the section.
        /// </summary>
        public override void Register(RegistrationContext context)
        {
            Key persistenceKey = context.CreateKey(SolutionPersistenceRegKey);
            persistenceKey.SetValue(string.Empty, context.ComponentType.GUID.ToString("B"));
            persistenceKey.Close();
        }

        public override void Unregister(RegistrationContext context)
        {
            context.RemoveKey(SolutionPersistenceRegKey);
        }
    }
}
