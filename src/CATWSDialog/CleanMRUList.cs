namespace QuavaNex.VisualStudio.CATWSDialog
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.CATSCMBase;

    /// <summary>
    /// Lets the user check the recent workspaces to remove; the caller removes them on OK.
    /// </summary>
    public class CleanMRUList : Form
    {
        private readonly CheckedListBox _workspaceList;

        public CleanMRUList(List<WsOpenInfo> workspaces)
        {
            DialogForms.SetUp(this, "Clean recent workspaces list", 440, 260);

            var label = new Label();
            label.Text = "Check the workspaces to remove from the list:";
            label.Location = new Point(12, 12);
            label.Size = new Size(416, 20);

            // The items are the workspaces themselves; each shows as its path.
            _workspaceList = new CheckedListBox();
            _workspaceList.CheckOnClick = true;
            _workspaceList.HorizontalScrollbar = true;
            _workspaceList.Items.AddRange(workspaces.ToArray());
            _workspaceList.Location = new Point(12, 38);
            _workspaceList.Size = new Size(416, 176);

            var okButton = DialogForms.NewButton("OK", DialogResult.OK, 272, 226);
            var cancelButton = DialogForms.NewButton("Cancel", DialogResult.Cancel, 353, 226);

            Controls.Add(label);
            Controls.Add(_workspaceList);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The checked workspaces.
        /// </summary>
        public List<WsOpenInfo> ObjectToRemove()
        {
            return _workspaceList.CheckedItems.Cast<WsOpenInfo>().ToList();
        }
    }
}
