namespace QuavaNex.VisualStudio.ADELEWSViewUI
{
    using System;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.CATSCMBase;

    /// <summary>
    /// The engine's workspace menu actions.
    /// </summary>
    public class AdlMenus
    {
        private static readonly AdlMenus _instance = new AdlMenus();

        public static AdlMenus Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Promotes the workspace once the user confirms.
        /// </summary>
        public void _OnPromote(object sender, EventArgs e)
        {
            var question = string.Format("Promote the workspace {0}?", CatToolServices.Instance.CurrentWorkspacePath);
            if (MessageBox.Show(question, "ADELE", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                ADLEngineUI.AdlPromoteUi();
        }
    }
}
