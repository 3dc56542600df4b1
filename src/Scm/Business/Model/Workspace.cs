namespace QuavaNex.VisualStudio.Scm.Business.Model
{
    /// <summary>
    /// A workspace folder.
    /// </summary>
    public class Workspace
    {
        public string Path { get; set; }
    }
}
