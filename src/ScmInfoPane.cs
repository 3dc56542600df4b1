namespace QuavaNex.VisualStudio.ADLProvider
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.Shell;
    using QuavaNex.VisualStudio.ADELEWSViewUI;

    /// <summary>
    /// The tool window that shows the SCM log: every engine command and what it answered, as the
    /// engine layer keeps it. The log is read again each time a line is added.
    /// </summary>
    [Guid("b0bac05d-6000-41d1-a6c3-704e6c1a3de2")]
    public class ScmInfoPane : ToolWindowPane
    {
        private readonly TextBox _logBox;

        public ScmInfoPane()
            : base(null)
        {
            Caption = "SCM";
            _logBox = new TextBox();
            _logBox.Multiline = true;
            _logBox.ReadOnly = true;
            _logBox.WordWrap = false;
            _logBox.ScrollBars = ScrollBars.Both;
            ShowLog();
            AdlAdeleServices.Instance.ScmLogChanged += OnScmLogChanged;
        }

        /// <summary>
        /// The Windows Forms control that the shell hosts in the tool window.
        /// </summary>
        public override IWin32Window Window
        {
            get { return _logBox; }
        }

        private void OnScmLogChanged(object sender, EventArgs e)
        {
            ShowLog();
        }

        /// <summary>
        /// Shows the whole log, scrolled to its last line.
        /// </summary>
        private void ShowLog()
        {
            _logBox.Text = AdlAdeleServices.Instance.ScmLog;
            _logBox.SelectionStart = _logBox.TextLength;
            _logBox.ScrollToCaret();
        }

        /// <summary>
        /// Stops following the log, which outlives the window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                AdlAdeleServices.Instance.ScmLogChanged -= OnScmLogChanged;
                _logBox.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
