namespace QuavaNex.VisualStudio.ADLProvider
{
    using System;

    /// <summary>
    /// GUIDs of the provider and of its command set, and the ids of its commands
    /// </summary>
    public static class GuidList
    {
        /// <summary>
        /// The provider, and the context that loads the package
        /// </summary>
        public const string StrGuidAdlProvider = "b0bac05d-0000-41d1-a6c3-704e6c1a3de2";

        /// <summary>
        /// The command set
        /// </summary>
        public const string StrGuidAdlProviderCmdSet = "b0bac05d-3000-41d1-a6c3-704e6c1a3de2";

        public static readonly Guid GuidAdlProvider = new Guid(StrGuidAdlProvider);

        public static readonly Guid GuidAdlProviderCmdSet = new Guid(StrGuidAdlProviderCmdSet);

        /// <summary>
        /// Command ids of the command set
        /// </summary>
        public enum AdlProviderCmdId
        {
            icmdAddToSourceControl = CommandId.icmdAddToSourceControl,
            icmdCheckout = CommandId.icmdCheckout,
            icmdCheckin = CommandId.icmdCheckIn,
            icmdUnCheckout = CommandId.icmdUnCheckout,
            icmdPriv = CommandId.icmdPriv,
            icmdRmv = CommandId.icmdRmv,
            icmdCheckerSpy = CommandId.icmdSCMWND,
            icmdForget = CommandId.icmdForget,
            icmdCompare = CommandId.icmdCompareWith,
            icmdCompare2 = 0x113,
            icmdSynchro = CommandId.icmdSynchronize,
            icmdPromote = CommandId.icmdPromote,
            icmdMove = CommandId.icmdMove,
            icmdSCMCompare = CommandId.icmdSCMCompareWith,
            icmdSCMHistory = CommandId.icmdSCMHistory,
            icmdSolveMerge = CommandId.icmdSolveMerge
        }
    }
}
