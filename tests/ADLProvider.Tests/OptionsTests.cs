/*
 * Builds the options page control in a Form and works its controls as a user would, then reads the
 * settings back with Reload so each assertion sees only what was actually saved. The constructor
 * saves a known check-out policy and points XDG_CONFIG_HOME at a fresh temp folder, so the
 * recent-workspaces file is written there. It also copies the recent-workspaces list. Dispose puts
 * back the environment variable, that list and both settings, and saves them, so later tests see
 * the values from before.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using QuavaNex.VisualStudio.ADELEWSViewUI.Properties;
    using QuavaNex.VisualStudio.CATSCMBase;
    using Xunit;

    /// <summary>
    /// The Tools > Options page worked as a user does. The page's window is built directly:
    /// ADLProviderOptions, a DialogPage, needs Visual Studio's WPF thread helper, which Mono lacks.
    /// </summary>
    public sealed class OptionsTests : IDisposable
    {
        private readonly int _policy = Settings1.Default.CheckoutPolicy;
        private readonly string _responsible = Settings1.Default.Responsible;
        /// <summary>
        /// Kept so Dispose can restore the variable, including when it was unset.
        /// </summary>
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// A new GUID per test gives each instance its own config folder, which Dispose deletes.
        /// </summary>
        private readonly string _tempHome = Path.Combine(Path.GetTempPath(), "adlcfg-" + Guid.NewGuid().ToString("N"));
        private readonly List<WsOpenInfo> _recent;
        private readonly Form _host = new Form();
        private readonly Control _page;

        public OptionsTests()
        {
            // The recent workspaces file is written under the temp folder, not the user's.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _tempHome);
            // Copied before any test clears the shared singleton list, so Dispose can refill it.
            _recent = WsMRU.Instance.ScmWsRU.ToList();
            // A stored policy of no entry leaves the combo without selection.
            Settings1.Default.CheckoutPolicy = 2;
            // Saved so the control, which is built next, reads policy 2 from the stored settings.
            Settings1.Default.Save();
            _page = new AdlProviderOptionsControl();
            _host.Controls.Add(_page);
            _host.ClientSize = _page.Size;
            _host.Show();
        }

        /// <summary>
        /// Each row maps a combo index to its stored policy value, which is not the index: index 1
        /// stores 4, index 2 stores 1 and index 3 stores 5.
        /// </summary>
        [Theory]
        [InlineData(0, "Ask for Check", 0)]
        [InlineData(1, "Private check out before editing", 4)]
        [InlineData(2, "Public check out before editing", 1)]
        [InlineData(3, "Overwrite file", 5)]
        public void EachEntryStoresItsPolicy(int index, string entry, int policy)
        {
            var combo = UiDriver.Find<ComboBox>(_page, c => true);
            combo.SelectedIndex = index;
            // Windows' combo raises TextChanged when the chosen entry changes its text; Mono's does not.
            typeof(Control).GetMethod("OnTextChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(combo, new object[] { EventArgs.Empty });

            Assert.Equal(entry, combo.Text);
            Settings1.Default.Reload();
            Assert.Equal(policy, Settings1.Default.CheckoutPolicy);
            // A newly built control must show the saved policy as the same index, which proves the
            // mapping works back from value to index.
            Assert.Equal(index, UiDriver.Find<ComboBox>(new AdlProviderOptionsControl(), c => true).SelectedIndex);
        }

        [Fact]
        public void TypedResponsibleIsSaved()
        {
            // Only the text is set, with no button pressed, so the control must save on each
            // change of the text.
            UiDriver.Find<TextBox>(_page, t => true).Text = "jdoe";

            Settings1.Default.Reload();
            Assert.Equal("jdoe", Settings1.Default.Responsible);
        }

        [Theory]
        [InlineData("OK", new[] { "ws1", "ws3" })]
        [InlineData("Cancel", new[] { "ws1", "ws2", "ws3" })]
        public void CleanRecentWorkspacesRemovesTheCheckedOnes(string button, string[] left)
        {
            WsMRU.Instance.ScmWsRU.Clear();
            WsMRU.Instance.ScmWsRU.AddRange(new[] { "ws1", "ws2", "ws3" }.Select(path => new WsOpenInfo(path)));
            string[] shown = null;
            UiDriver.Answer(button, form =>
            {
                var list = UiDriver.Find<CheckedListBox>(form, l => true);
                shown = list.Items.Cast<object>().Select(item => list.GetItemText(item)).ToArray();
                // Index 1 is ws2, the only entry checked, so OK leaves ws1 and ws3.
                list.SetItemChecked(1, true);
            });

            UiDriver.Find<Button>(_page, b => b.Text == "Clean recent workspaces list...").PerformClick();

            Assert.Equal(new[] { "ws1", "ws2", "ws3" }, shown);
            Assert.Equal(left, WsMRU.Instance.ScmWsRU.Select(info => info.Path));
            // On OK the file under the temp config folder lists the remaining paths one per line;
            // on Cancel no file is written there at all.
            Assert.Equal(button == "OK" ? left : null, File.Exists(WsMRU.FileName) ? File.ReadAllLines(WsMRU.FileName) : null);
        }

        [Fact]
        public void NoControlOverlapsAnother()
        {
            var bounds = _page.Controls.Cast<Control>().Select(c => c.Bounds).ToList();

            Assert.Equal(9, bounds.Count);
            // Assert.Single passes only when a rectangle meets nothing but itself, so no two of
            // the nine controls overlap.
            Assert.All(bounds, b => Assert.Single(bounds, other => other.IntersectsWith(b)));
            Assert.All(bounds, b => Assert.True(_page.ClientRectangle.Contains(b), b.ToString()));
        }

        public void Dispose()
        {
            _host.Dispose();
            WsMRU.Instance.ScmWsRU.Clear();
            WsMRU.Instance.ScmWsRU.AddRange(_recent);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            if (Directory.Exists(_tempHome))
                Directory.Delete(_tempHome, true);
            Settings1.Default.CheckoutPolicy = _policy;
            Settings1.Default.Responsible = _responsible;
            // The constructor saved policy 2, so the restored values must be saved again to reach
            // the stored settings.
            Settings1.Default.Save();
        }
    }
}
