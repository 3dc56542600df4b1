/*
 * Starts the host through HostTest and checks the package's side of the IDE contract. This covers
 * the services, menu commands and provider that loading registers, and the solution props written
 * and read on open, save and close. It also covers the glyph, status and tooltip for each kind of
 * file, and the OLECMDF flags QueryStatus returns for each command. Most tests call Open, so the
 * provider is active over the workspace built in HostTest's constructor. The inactive and
 * no-solution cases call Start alone instead.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Linq;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using QuavaNex.VisualStudio.ADELEWSViewUI;
    using QuavaNex.VisualStudio.CATSCMBase;
    using Xunit;
    using CmdId = QuavaNex.VisualStudio.ADLProvider.GuidList.AdlProviderCmdId;

    /// <summary>
    /// Loading the package, opening and closing its solution, file status and command states, as
    /// Visual Studio's stand-in drives them.
    /// </summary>
    public sealed class PackageTests : HostTest
    {
        /// <summary>
        /// These are command names as they are derived below, enabled whatever file is selected;
        /// each row of CommandsAreEnabledForTheSelectedFilesStatus adds its own names to them.
        /// </summary>
        private const string AlwaysEnabled = "checkerspy compare compare2 synchro promote solvemerge";

        [Fact]
        public void InitializeRegistersServicesCommandsAndProvider()
        {
            Start();

            // The package's services are looked up under the ScmPackage GUID as a string key.
            var services = Host.WorkspaceShell.Providers[typeof(Scm.Package.ScmPackage).GUID.ToString()];
            Assert.IsAssignableFrom<Scm.Application.Services.IWorkspaceUIService>(services.GetService(typeof(IDE.Application.Shell.Services.IWorkspaceUIService)));
            Assert.IsAssignableFrom<Scm.Business.Services.IWorkspaceService>(services.GetService(typeof(IDE.Business.Shell.Services.IWorkspaceService)));
            Assert.NotNull(Host.Provider);
            var menus = (OleMenuCommandService)Host.Package.GetService(typeof(IMenuCommandService));
            var registered = Enum.GetValues(typeof(CmdId)).Cast<CmdId>().Where(id => menus.FindCommand(new CommandID(GuidList.GuidAdlProviderCmdSet, (int)id)) != null);
            // Fifteen ids of the enum have a registered menu command, and Compare2 is not one of
            // them.
            Assert.Equal(15, registered.Count());
            Assert.DoesNotContain(CmdId.icmdCompare2, registered);
            Assert.Equal(new[] { GuidList.GuidAdlProvider }, Host.RegisteredProviders);
        }

        [Fact]
        public void OpeningRegistersAndShowsGlyphsClosingClears()
        {
            Open();

            // A null project stands for the solution, which counts as controlled once the
            // workspace is open.
            Assert.True(Host.Provider.IsProjectControlled(null));
            Assert.True(Host.Provider.IsProjectControlled(Host.Solution.Project.Proxy));
            Assert.Equal(VsStateIcon.STATEICON_CHECKEDIN, Glyph("in.cs"));
            Assert.Equal(VsStateIcon.STATEICON_CHECKEDOUT, Glyph("out.cs"));
            Assert.Equal(VsStateIcon.STATEICON_BLANK, Host.Solution.Glyph);

            Host.Solution.Close();
            // Closing the solution turns the engine off.
            Assert.False(Host.Provider.ActiveEngine);
            ((IVsSccProvider)Host.Provider).SetActive();
            // Even after SetActive again, nothing is controlled and the status cache is empty, so
            // closing cleared the state and did not just deactivate it.
            Assert.False(Host.Provider.IsProjectControlled(null));
            Assert.Empty(AdlAdeleServices.Instance.AdlDico);
        }

        [Fact]
        public void SolutionPropsRoundTrip()
        {
            Open();
            // A one-element array receives QuerySaveSolutionProps' answer.
            var save = new VSQUERYSAVESLNPROPS[1];
            Host.Package.QuerySaveSolutionProps(null, save);
            Assert.Equal(VSQUERYSAVESLNPROPS.QSP_HasNoDirtyProps, save[0]);
            // Opening a controlled workspace has already written these two props into the solution
            // file.
            Assert.Contains("\t\tSolutionIsControlled = True\n\t\tSolutionBindings = <Solution Location In Database>\n", File.ReadAllText(Host.Solution.FileName));

            Host.Package.SolutionHasDirtyProps = true;
            Host.Package.QuerySaveSolutionProps(null, save);
            Assert.Equal(VSQUERYSAVESLNPROPS.QSP_HasDirtyProps, save[0]);
            Host.Solution.Close();
            // Closing resets the dirty flag, and with no solution there are no props to save.
            Assert.False(Host.Package.SolutionHasDirtyProps);
            Host.Package.QuerySaveSolutionProps(null, save);
            Assert.Equal(VSQUERYSAVESLNPROPS.QSP_HasNoProps, save[0]);

            // Read back on the next opening, the props register the provider again.
            Host.OpenWorkspace();
            Assert.Equal(2, Host.RegisteredProviders.Count(guid => guid == GuidList.GuidAdlProvider));
        }

        [Theory]
        [InlineData("in.cs", SourceControlStatus.SCS_CHECKEDIN, VsStateIcon.STATEICON_CHECKEDIN, __SccStatus.SCC_STATUS_CONTROLLED, "Checked in")]
        [InlineData("out.cs", SourceControlStatus.SCS_CHECKEDOUT, VsStateIcon.STATEICON_CHECKEDOUT, __SccStatus.SCC_STATUS_CHECKEDOUT, "Checked out")]
        [InlineData("priv.cs", SourceControlStatus.SCS_PRIVATE, VsStateIcon.STATEICON_CHECKEDOUTSHAREDOTHER, __SccStatus.SCC_STATUS_OUTOTHER, "Private check out")]
        [InlineData("free.cs", SourceControlStatus.SCS_UNCONTROLLED, VsStateIcon.STATEICON_BLANK, __SccStatus.SCC_STATUS_NOTCONTROLLED, "Not in SCM")]
        [InlineData("in.cs", SourceControlStatus.SCS_PUBLISHED, VsStateIcon.STATEICON_CHECKEDIN, __SccStatus.SCC_STATUS_CONTROLLED, "Checked in")]
        public void GlyphStatusAndTooltipFollowTheEngine(string file, SourceControlStatus engine, VsStateIcon glyph, __SccStatus status, string tooltip)
        {
            // Undoing both checkouts lets promote run, after which in.cs reports SCS_PUBLISHED but
            // keeps the checked-in glyph, status and tooltip.
            if (engine == SourceControlStatus.SCS_PUBLISHED)
            {
                Workspace.Adl("unco out.cs");
                Workspace.Adl("rm_priv priv.cs");
                Workspace.Adl("promote");
            }
            Open();
            var glyphs = new VsStateIcon[1];
            var statuses = new uint[1];
            var fromStatus = new VsStateIcon[1];
            string text;
            Host.Provider.GetSccGlyph(1, new[] { Full(file) }, glyphs, statuses);
            // Mapping the returned SCC status back must give the same glyph as GetSccGlyph gave
            // directly.
            Host.Provider.GetSccGlyphFromStatus(statuses[0], fromStatus);
            // The tooltip is asked by the project and the file's item id, not by path.
            Host.Provider.GetGlyphTipText(Host.Solution.Project.Proxy, Host.Solution.Project.ItemId(Full(file)), out text);

            Assert.Equal(engine, Host.Provider.GetFileStatus(Full(file)));
            Assert.Equal(glyph, glyphs[0]);
            Assert.Equal((uint)status, statuses[0]);
            Assert.Equal(glyph, fromStatus[0]);
            Assert.Equal(tooltip, text);
        }

        [Theory]
        [InlineData("in.cs", "checkout priv rmv forget move scmcompare scmhistory")]
        [InlineData("out.cs", "checkin uncheckout forget move scmcompare scmhistory")]
        [InlineData("priv.cs", "checkout uncheckout scmcompare scmhistory")]
        [InlineData("free.cs", "addtosourcecontrol")]
        [InlineData("gone", "")]
        public void CommandsAreEnabledForTheSelectedFilesStatus(string file, string enabled)
        {
            Open();
            if (file == "gone")
            {
                file = "in.cs";
                // Checked-in files are read-only on disk, so the attribute is cleared before
                // deleting; refreshing the cache then makes in.cs count as missing.
                File.SetAttributes(Full(file), FileAttributes.Normal);
                File.Delete(Full(file));
                AdlAdeleServices.Instance.RefreshLsOutDictionary();
            }
            Host.Select(file);

            // For "gone" the empty list leaves only the always-enabled commands.
            var expected = (AlwaysEnabled + " " + enabled).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (CmdId id in Enum.GetValues(typeof(CmdId)))
            {
                // Dropping the first four characters and lowering the case turns icmdCheckout into
                // "checkout", the form used in the lists above.
                var name = id.ToString().Substring(4).ToLowerInvariant();
                // A command that is not expected must stay supported but hidden on the context
                // menu, not disappear altogether.
                Assert.Equal(expected.Contains(name) ? OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED : OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_DEFHIDEONCTXTMENU, Host.QueryStatus(id));
            }
        }

        [Fact]
        public void CommandsAreHiddenWhileTheEngineIsInactiveAndWithoutSolution()
        {
            Start();
            // Before any workspace is opened, every command is supported but hidden on the context
            // menu.
            Assert.All(Enum.GetValues(typeof(CmdId)).Cast<CmdId>(), id => Assert.Equal(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_DEFHIDEONCTXTMENU, Host.QueryStatus(id)));

            ((IVsSccProvider)Host.Provider).SetActive();
            // An id outside the enum gets no flags at all, not even SUPPORTED.
            Assert.Equal((OLECMDF)0, Host.QueryStatus((CmdId)0x999));
            var enabled = Enum.GetValues(typeof(CmdId)).Cast<CmdId>().Where(id => (Host.QueryStatus(id) & OLECMDF.OLECMDF_ENABLED) != 0);
            // Once active without a solution, only these three commands are enabled, sorted by
            // name so the order does not depend on the enum.
            Assert.Equal(new[] { CmdId.icmdCheckerSpy, CmdId.icmdCompare, CmdId.icmdCompare2 }, enabled.OrderBy(id => id.ToString()).ToArray());
        }
    }
}
