/*
 * Backs an options panel that reads and writes the shared Settings1.Default store. It covers a
 * checkout policy picked from a four-item combo box, the Responsible text, which is saved on every
 * edit, and a dialog for pruning the workspace MRU list. The combo box loader fills the items and
 * selects the index that matches the stored policy. The selection handler maps the index back to a
 * policy and saves only when the policy changed.
 */
using System.Windows;
using System;
using System.Collections.Generic;
using QuavaNex.VisualStudio.Scm.Business;

namespace QuavaNex.VisualStudio.ADLProvider
{
    /// <summary>
    /// Interaction logic for AdlProviderOptionControl.xaml
    /// </summary>
    public partial class AdlProviderOptionControl
    {
        private ADLProviderOptions _customPage;

        public AdlProviderOptionControl()
        {
            InitializeComponent();
            _textBox1.Text = ADELEWSViewUI.Properties.Settings1.Default.Responsible;
        }

        public ADLProviderOptions OptionsPage
        {
            set { _customPage = value; }
        }

        /// <summary>
        /// Call when an item is selected in the combo box
        /// </summary>
        private void _comboBox1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox combo = sender as System.Windows.Controls.ComboBox;
            if (combo == null)
                return;
            int currentPolicy = ADELEWSViewUI.Properties.Settings1.Default.CheckoutPolicy;
            // Starts from the stored policy, so an index outside 0–3 (such as -1 when nothing is
            // selected) keeps it unchanged and returns at the check below without saving.
            int policy = currentPolicy;
            switch (combo.SelectedIndex)
            {
                case 0:
                    policy = (int)AggregateAccessType.Manager;
                    break;
                case 1:
                    policy = (int)AggregateAccessType.ManagerWithModification;
                    break;
                case 2:
                    policy = (int)AggregateAccessType.Reserver;
                    break;
                case 3:
                    policy = (int)AggregateAccessType.ReserverWithModification;
                    break;
            }
            // Setting SelectedIndex in the Loaded handler re-enters this method with the policy
            // already stored, so this check avoids a redundant save.
            if (policy == currentPolicy)
                return;
            ADELEWSViewUI.Properties.Settings1.Default.CheckoutPolicy = policy;
            ADELEWSViewUI.Properties.Settings1.Default.Save();
            _textBox1.Text = ADELEWSViewUI.Properties.Settings1.Default.Responsible;
        }

        /// <summary>
        /// Click on remove button
        /// </summary>
        private void _resetAdlMruBtn_Click(object sender, RoutedEventArgs e)
        {
            CATWSDialog.XamlCleanMRUListDlg cleanListWindows = new CATWSDialog.XamlCleanMRUListDlg(CATSCMBase.WsMRU.Instance.ScmWsRU);
            var shouldRefresh = cleanListWindows.ShowDialog();
            // ShowDialog returns a nullable bool; both null and false count as cancelled, so the
            // MRU list is neither modified nor saved.
            if (shouldRefresh.GetValueOrDefault(false))
            {
                foreach (CATSCMBase.WsOpenInfo info in cleanListWindows.ObjectToRemove)
                {
                    CATSCMBase.WsMRU.Instance.ScmWsRU.Remove(info);
                }
                // Persists the list once, after all the chosen entries have been removed.
                CATSCMBase.WsMRU.Instance.Save();
            }
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // Writes and saves the setting on every text change, with no batching.
            ADELEWSViewUI.Properties.Settings1.Default.Responsible = _textBox1.Text;
            ADELEWSViewUI.Properties.Settings1.Default.Save();
        }

        private void _comboBox1_Loaded(object sender, RoutedEventArgs e)
        {
            List<string> elements = new List<string>();
            elements.Add("Ask for Check");
            elements.Add("Private check out before editing");
            elements.Add("Public check out before editing");
            elements.Add("Overwrite file");
            // The item order must match both switches: index 0 is Manager, 1 is
            // ManagerWithModification, 2 is Reserver and 3 is ReserverWithModification.
            _comboBox1.ItemsSource = elements;
            // A stored value matching none of the four cases leaves SelectedIndex unset, so no
            // item is shown as selected.
            switch (ADELEWSViewUI.Properties.Settings1.Default.CheckoutPolicy)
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
        }
    }
}
