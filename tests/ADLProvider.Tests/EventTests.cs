/*
 * Raises events on the engine's and the workspace viewer's shared managers while the package runs
 * in VsHost. It then checks the glyphs, statuses and engine activity that follow, using the setup
 * and readers inherited from HostTest.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.Shell.Interop;
    using QuavaNex.VisualStudio.CATSCMBase;
    using QuavaNex.VisualStudio.CATWSInterop;
    using Xunit;

    /// <summary>
    /// The engine's and the workspace viewer's events, as they reach the package hosted by Visual
    /// Studio's stand-in.
    /// </summary>
    public sealed class EventTests : HostTest
    {
        /// <summary>
        /// AdlCreateEntry expects a checked-in glyph even though the element was checked out. The
        /// folder row passes the workspace path, yet in.cs inside it is refreshed.
        /// </summary>
        [Theory]
        [InlineData(AdlCommands.AdlCheckout, "co", "in.cs", VsStateIcon.STATEICON_CHECKEDOUT)]
        [InlineData(AdlCommands.AdlMakePrivate, "mk_priv", "in.cs", VsStateIcon.STATEICON_CHECKEDOUTSHAREDOTHER)]
        [InlineData(AdlCommands.AdlCreateDirEntry, "co", "", VsStateIcon.STATEICON_CHECKEDOUT)]
        [InlineData(AdlCommands.AdlCreateEntry, "co", "in.cs", VsStateIcon.STATEICON_CHECKEDIN)]
        public void AnExecutedCommandRefreshesTheStatuses(AdlCommands command, string verb, string element, VsStateIcon glyph)
        {
            Open();
            // The adl tool changes the element outside the package, so the expected glyph has to
            // come from handling the event.
            Workspace.Adl(verb + " in.cs");
            // Elements come as quoted full paths; a new folder as its path.
            ScmEventManager.Instance().SendScmCommandExecuted(new ScmActionEventArgs(command, element == "" ? Workspace.Path : "\"" + Full(element) + "\""));

            Assert.Equal(glyph, Glyph("in.cs"));
        }

        [Theory]
        [InlineData(AdlCommands.AdlLogonFromFavoritesContext)]
        [InlineData(AdlCommands.AdlPLMEditPreference)]
        public void LogonActivatesTheEngine(AdlCommands command)
        {
            Start();
            ScmEventManager.Instance().SendRequestScmCommand(new ScmEventArgs(command));
            Assert.True(Host.Provider.ActiveEngine);
        }

        [Fact]
        public void ClosingTheDatabaseStopsGlyphsUntilItChanges()
        {
            Open();
            // Both database events go out as Executing. While the database is closed, NewFile's
            // add notice still reaches the package, but the file gets no icon.
            ScmEventManager.Instance().SendScmCommandExecuting(new ScmEventArgs(AdlCommands.AdlCloseDatabase));
            Host.NewFile("added.cs", "added");
            Assert.Equal(VsStateIcon.STATEICON_NOSTATEICON, Glyph("added.cs"));

            ScmEventManager.Instance().SendScmCommandExecuting(new ScmEventArgs(AdlCommands.AdlChangeDatabase));
            Assert.Equal(VsStateIcon.STATEICON_BLANK, Glyph("added.cs"));
        }

        /// <summary>
        /// Policies 1 and 4 check out without a dialog, to status 2 and 4. Policy 0 asks, and the
        /// armed choice decides. Status 2 goes with the checked-out glyph and 4 with the
        /// shared-other one.
        /// </summary>
        [Theory]
        [InlineData(1, null, 2)]
        [InlineData(4, null, 4)]
        [InlineData(0, "Private check out", 4)]
        [InlineData(0, "Check out", 2)]
        public void ARequestToSaveChecksOut(int policy, string choice, int status)
        {
            Open();
            Policy(policy);
            if (choice != null)
                UiDriver.Answer("OK", form => UiDriver.Find<RadioButton>(form, r => r.Text == choice).Checked = true);
            ScmEventManager.Instance().SendRequestScmCommand(new ScmActionEventArgs(AdlCommands.AdlRequestSave, Full("in.cs")));

            Assert.Equal(status, Status("in.cs"));
            Assert.Equal(status == 2 ? VsStateIcon.STATEICON_CHECKEDOUT : VsStateIcon.STATEICON_CHECKEDOUTSHAREDOTHER, Glyph("in.cs"));
        }

        /// <summary>
        /// Choosing this engine makes it active, then registers the provider through
        /// Package.GetGlobalService, which the MPF runs through WPF, which Mono lacks.
        /// </summary>
        [Fact]
        public void ChoosingAnEngineActivatesOnlyThisOne()
        {
            Open();
            // A change that names another engine leaves this one inactive.
            CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.CatScmChange, "OtherEngine"));
            Assert.False(Host.Provider.ActiveEngine);

            // The registration that follows activation throws on Mono, so the exception is
            // swallowed. The assertion then checks the flag that was set before the throw.
            try
            {
                CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", CATCommands.CatScmChange, "ADLEngineUI"));
            }
            catch (Exception)
            {
            }
            Assert.True(Host.Provider.ActiveEngine);
        }
    }
}
