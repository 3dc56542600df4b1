namespace QuavaNex.VisualStudio.Scm.Business.Model
{
    /// <summary>
    /// A workspace folder.
    /// </summary>
    public class Workspace
    {
        /// <summary>
        /// Full path of the folder.
        /// </summary>
        public string Path { get; set; }
    }
}
