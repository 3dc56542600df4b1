namespace QuavaNex.VisualStudio.CATSCMBase
{
    using QuavaNex.VisualStudio.ADLProvider;

    /// <summary>
    /// Status of an element in the engine. One state stands under several names.
    /// </summary>
    public enum SourceControlStatus
    {
        SCS_UNCONTROLLED = AdlStatus.AdlStatusNotcontrolled,
        SCC_NotControlled = SCS_UNCONTROLLED,
        Unknown = SCS_UNCONTROLLED,

        SCS_CHECKEDIN = AdlStatus.AdlStatusControlled,
        SCC_ReadOnly = SCS_CHECKEDIN,

        SCS_CHECKEDOUT = AdlStatus.AdlStatusCheckedout,
        SCC_Updated = SCS_CHECKEDOUT,

        SCS_PRIVATE = AdlStatus.AdlStatusCheckedpriv,
        SCC_Private = SCS_PRIVATE,

        SCS_PUBLISHED = 8,

        SCC_NoFile = 16
    }
}
