/*
 * Shows and edits two per-user settings and trims a recently-used workspace list. The constructor
 * maps the stored checkout policy to one of four combo-box positions and fills the text box with
 * the stored responsible value. Each change in either control is written to the settings and saved
 * at once, with no separate apply step. The button opens a dialog over the shared recently-used
 * list, removes the entries it returns and saves the list.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

using QuavaNex.VisualStudio.CATSCMBase;

using QuavaNex.VisualStudio.CATWSDialog;

using QuavaNex.VisualStudio.Scm.Business;
using QuavaNex.VisualStudio.Scm.Application.Services;
using QuavaNex.VisualStudio.Scm.Package;

using QuavaNex.VisualStudio.ADELEWSViewUI.Properties;

namespace QuavaNex.VisualStudio.ADLProvider
{
    /// <summary>
    /// Class AdlProviderOptionsControl.
    /// AdlProvider options
    /// </summary>
    public class AdlProviderOptionsControl : UserControl
    {
        private ADLProviderOptions _customPage;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdlProviderOptionsControl"/> class.
        /// </summary>
        public AdlProviderOptionsControl()
        {
            InitializeComponent();

            // The index order here must match the reverse mapping in comboBox1_TextChanged. A
            // stored policy outside these four cases leaves the combo box with no selection.
            switch (Settings1.Default.CheckoutPolicy)
            {
                case (int)AggregateAccessType.Manager:
                    _comboBox1.SelectedIndex = 0;
                    break;
                case (int)AggregateAccessType.ManagerWithModification:
                    _comboBox1.SelectedIndex = 1;
                    break;
                case (int)AggregateAccessType.Reserver:
                    _comboBox1.SelectedIndex = 2;
                    break;
                case (int)AggregateAccessType.ReserverWithModification:
                    _comboBox1.SelectedIndex = 3;
                    break;
            }

            _textBox1.Text = Settings1.Default.Responsible;
        }

        public ADLProviderOptions OptionsPage { set { _customPage = value; } }

        #region InitializeComponent
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdlProviderOptionsControl));
            _resetAdlMruBtn = new System.Windows.Forms.Button();
            _label3 = new System.Windows.Forms.Label();
            _comboBox1 = new System.Windows.Forms.ComboBox();
            _lblUnderln1 = new System.Windows.Forms.Label();
            _label1 = new System.Windows.Forms.Label();
            _label2 = new System.Windows.Forms.Label();
            _label4 = new System.Windows.Forms.Label();
            _label5 = new System.Windows.Forms.Label();
            _textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _resetAdlMruBtn
            // 
            resources.ApplyResources(this._resetAdlMruBtn, "_resetAdlMruBtn");
            this._resetAdlMruBtn.Name = "_resetAdlMruBtn";
            this._resetAdlMruBtn.UseVisualStyleBackColor = true;
            this._resetAdlMruBtn.Click += new System.EventHandler(this.ResetAdlMRUBtn_Click);
            // 
            // _label3
            // 
            resources.ApplyResources(this._label3, "_label3");
            this._label3.Name = "_label3";
            // 
            // _comboBox1
            // 
            this._comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBox1.FormattingEnabled = true;
            this._comboBox1.Items.AddRange(new object[] {
            resources.GetString("_comboBox1.Items"),
            resources.GetString("_comboBox1.Items1"),
            resources.GetString("_comboBox1.Items2"),
            resources.GetString("_comboBox1.Items3")});
            resources.ApplyResources(this._comboBox1, "_comboBox1");
            this._comboBox1.Name = "_comboBox1";
            this._comboBox1.TextChanged += new System.EventHandler(this.comboBox1_TextChanged);
            // 
            // _lblUnderln1
            // 
            this._lblUnderln1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._lblUnderln1, "_lblUnderln1");
            this._lblUnderln1.Name = "_lblUnderln1";
            // 
            // _label1
            // 
            resources.ApplyResources(this._label1, "_label1");
            this._label1.Name = "_label1";
            // 
            // _label2
            // 
            this._label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._label2, "_label2");
            this._label2.Name = "_label2";
            // 
            // _label4
            // 
            this._label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this._label4, "_label4");
            this._label4.Name = "_label4";
            // 
            // _label5
            // 
            resources.ApplyResources(this._label5, "_label5");
            this._label5.Name = "_label5";
            // 
            // _textBox1
            // 
            resources.ApplyResources(this._textBox1, "_textBox1");
            this._textBox1.Name = "_textBox1";
            this._textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // AdlProviderOptionsControl
            // 
            this.AllowDrop = true;
            this.Controls.Add(this._textBox1);
            this.Controls.Add(this._label5);
            this.Controls.Add(this._label4);
            this.Controls.Add(this._label2);
            this.Controls.Add(this._label1);
            this.Controls.Add(this._lblUnderln1);
            this.Controls.Add(this._comboBox1);
            this.Controls.Add(this._resetAdlMruBtn);
            this.Controls.Add(this._label3);
            this.Name = "AdlProviderOptionsControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Entries are removed and the list saved only when the dialog closes with OK. The dialog
        /// is disposed in either case, because a form shown with ShowDialog is not disposed on
        /// close.
        /// </summary>
        private void ResetAdlMRUBtn_Click(object sender, EventArgs e)
        {
            CleanMRUList frm = new CleanMRUList(WsMRU.Instance.ScmWsRU);
			if (frm.ShowDialog() == DialogResult.OK)
			{
                List<WsOpenInfo> objList = frm.ObjectToRemove();

                foreach (WsOpenInfo obj in objList)
                    WsMRU.Instance.ScmWsRU.Remove(obj);

				WsMRU.Instance.Save();
			}
            frm.Dispose();
        }

        private void comboBox1_TextChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.ComboBox checkedComboBox = sender as System.Windows.Forms.ComboBox;
            if (checkedComboBox == null)
                return;

            // Starting from the stored value means index -1 (no selection) keeps the policy. For
            // example, index 2 maps to Reserver; if Reserver is already stored, the method returns
            // without saving.
            int setting = Settings1.Default.CheckoutPolicy;

            switch (checkedComboBox.SelectedIndex)
            {
                case 0:
                    setting = (int)AggregateAccessType.Manager;
                    break;
                case 1:
                    setting = (int)AggregateAccessType.ManagerWithModification;
                    break;
                case 2:
                    setting = (int)AggregateAccessType.Reserver;
                    break;
                case 3:
                    setting = (int)AggregateAccessType.ReserverWithModification;
                    break;
            }

            // Setting SelectedIndex in the constructor also raises TextChanged, and this return
            // stops that from saving an unchanged value.
            if (setting == Settings1.Default.CheckoutPolicy)
                return;

            Settings1.Default.CheckoutPolicy = setting;
            Settings1.Default.Save();
            _textBox1.Text = Settings1.Default.Responsible;
        }

        /// <summary>
        /// Saves on every keystroke, so typing a ten-letter name writes the settings ten times.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            Settings1.Default.Responsible = _textBox1.Text;
            Settings1.Default.Save();
        }


        private Button _resetAdlMruBtn;
        private Label _label3;
        private ComboBox _comboBox1;
        private Label _lblUnderln1;
        private Label _label1;
        private Label _label2;
        private Label _label4;
        private Label _label5;
        private TextBox _textBox1;

        #endregion
    }
}
