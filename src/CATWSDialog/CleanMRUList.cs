namespace QuavaNex.VisualStudio.CATWSDialog
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.CATSCMBase;

    /// <summary>
    /// Lets the user check the recent workspaces to remove.
    /// </summary>
    public class CleanMRUList : Form
    {
        public CleanMRUList(List<WsOpenInfo> workspaces) { }

        public List<WsOpenInfo> ObjectToRemove() { throw new NotImplementedException(); }
    }
}
