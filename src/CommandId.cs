namespace QuavaNex.VisualStudio.ADLProvider
{
    /// <summary>
    /// Static class containing the command, icon, menu and group ids
    /// </summary>
    public static class CommandId
    {
        /// <summary>
        /// Id of the toolbar menus images
        /// </summary>
        public const int iBmpToolBarMenusImages = 0x01F4;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdAddToSourceControl = 0x100;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdCheckout = 0x101;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdCheckIn = 0x102;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdViewToolWindow = 0x103;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdToolWindowToolBarCommand = 0x104;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdUnCheckout = 0x105;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdPriv = 0x106;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdRmv = 0x107;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdSCMWND = 0x110;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdForget = 0x111;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdCompareWith = 0x112;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdSynchronize = 0x114;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdPromote = 0x115;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdMove = 0x116;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdSCMCompareWith = 0x117;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdSCMHistory = 0x118;

        /// <summary>
        /// commands id
        /// </summary>
        public const int icmdSolveMerge = 0x119;

        /// <summary>
        /// Id of the tool window icon
        /// </summary>
        public const int iconADLProviderToolWindow = 0x0000;

        /// <summary>
        /// Id of the product icon
        /// </summary>
        public const int iiconProductIcon = 0x0190;

        /// <summary>
        /// Id of the toolwindow toolbar menu
        /// </summary>
        public const int imnuToolWindowToolBarMenu = 0x0201;

        /// <summary>
        /// Id of the Group Menu
        /// </summary>
        public const int igrpSourceControlCommands = 0x0202;

        /// <summary>
        /// Id of the Group Menu
        /// </summary>
        public const int igrpWorkspaceCommands = 0x0203;

        /// <summary>
        /// Id of the Group Menu
        /// </summary>
        public const int igrpCompareSCCommands = 0x0204;
    }
}
