// Part of VsHost, which stands in for Visual Studio to host the package on Mono.
namespace QuavaNex.VisualStudio.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Shell.Interop;
    using QuavaNex.VisualStudio.ADLProvider;
    using QuavaNex.VisualStudio.CATSCMBase;
    using QuavaNex.VisualStudio.CATWSInterop;

    /// <summary>
    /// Stands in for Visual Studio's user interface: `VsHost workspace-folder` opens the workspace
    /// and its solution, then reads typed commands, one a line, and prints what Visual Studio
    /// would show.
    /// </summary>
    public static class Program
    {
        private const string Commands = "select [files|*], menu, the menu commands (checkout, priv, uncheckout, checkin, forget, addtosourcecontrol, "
            + "compare, scmcompare, scmhistory, rmv, checkerspy, synchro, solvemerge, promote, move), status [files], edit file, save file [text], "
            + "rename old new, delete files, newfile file [text], options, workspace [build|run architecture|browse], "
            + "event executing|executed|request AdlCommand [files], event CatCommand [text], close, open, quit";

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: VsHost workspace-folder");
                return 2;
            }
            using (var host = new VsHost(args[0], Console.In, Console.Out))
            {
                var user = new ConsoleUser(Console.In, Console.Out);
                host.OpenWorkspace();
                while (true)
                {
                    if (!Console.IsInputRedirected)
                        Console.Write("> ");
                    var line = Console.ReadLine();
                    var words = Regex.Matches(line ?? "quit", "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                        .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
                    if (words.Length == 0)
                        continue;
                    if (words[0] == "quit")
                        break;
                    var before = Application.OpenForms.Cast<Form>().ToList();
                    try
                    {
                        Run(host, words[0], words.Skip(1).ToArray());
                        // Windows that the command left open, such as a comparison or the object browser.
                        foreach (var form in Application.OpenForms.Cast<Form>().Except(before).Where(f => f.Visible).ToList())
                            user.Describe(form);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error: " + (e.InnerException ?? e).Message);
                    }
                    Application.DoEvents();
                }
                GC.KeepAlive(user);
            }
            return 0;
        }

        private static void Run(VsHost host, string command, string[] args)
        {
            GuidList.AdlProviderCmdId menuCommand;
            switch (command)
            {
                case "select":
                    host.Select(args);
                    break;
                case "menu":
                    foreach (GuidList.AdlProviderCmdId id in Enum.GetValues(typeof(GuidList.AdlProviderCmdId)))
                        Console.WriteLine(id.ToString().Substring(4).ToLowerInvariant() + ": " + State(host.QueryStatus(id)));
                    break;
                case "status":
                    foreach (var file in args.Length > 0 ? args.Select(host.FullPath) : SelectedFiles(host))
                        Status(host, file);
                    break;
                case "edit":
                    Edit(host, host.FullPath(args[0]));
                    break;
                case "save":
                    Save(host, host.FullPath(args[0]), args.Length > 1 ? args[1] : null);
                    break;
                case "rename":
                    host.Rename(args[0], args[1]);
                    break;
                case "delete":
                    host.Select(args);
                    host.Dte.ExecuteCommand("Edit.Delete", "");
                    break;
                case "newfile":
                    host.NewFile(args[0], args.Length > 1 ? args[1] + Environment.NewLine : "");
                    break;
                case "options":
                    Options();
                    break;
                case "workspace":
                    Workspace(host, args);
                    break;
                case "event":
                    Event(host, args);
                    break;
                case "close":
                    host.Solution.Close();
                    break;
                case "open":
                    host.OpenWorkspace();
                    break;
                default:
                    if (Enum.TryParse("icmd" + command, true, out menuCommand) && !command.Any(char.IsDigit))
                        host.Exec(menuCommand);
                    else
                        Console.WriteLine("Commands: " + Commands);
                    break;
            }
        }

        private static string State(OLECMDF flags)
        {
            if ((flags & OLECMDF.OLECMDF_SUPPORTED) == 0)
                return "not supported";
            if ((flags & OLECMDF.OLECMDF_ENABLED) != 0)
                return "enabled";
            return (flags & OLECMDF.OLECMDF_DEFHIDEONCTXTMENU) != 0 ? "hidden" : "disabled";
        }

        private static IEnumerable<string> SelectedFiles(VsHost host)
        {
            return host.Selection.Where(item => item.pHier == host.Solution.Project.Proxy && item.itemid != VSConstants.VSITEMID_ROOT)
                .Select(item => host.Solution.Project.File(item.itemid)).ToList();
        }

        /// <summary>
        /// A file's glyph and status as the provider gives them, and its tooltip.
        /// </summary>
        private static void Status(VsHost host, string file)
        {
            var glyph = new VsStateIcon[1];
            var status = new uint[1];
            string tip;
            ((IVsSccManager2)host.Provider).GetSccGlyph(1, new[] { file }, glyph, status);
            ((IVsSccManagerTooltip)host.Provider).GetGlyphTipText(host.Solution.Project.Proxy, host.Solution.Project.ItemId(file), out tip);
            Console.WriteLine(host.Relative(file) + ": " + Project.Describe(glyph[0]) + ", " + ((__SccStatus)status[0]).ToString().Substring(11).ToLowerInvariant() + ", \"" + tip + "\"");
        }

        /// <summary>
        /// The file opened in its editor, then the editor's question before its first change.
        /// </summary>
        private static void Edit(VsHost host, string file)
        {
            host.Dte.Proxy.ItemOperations.OpenFile(file, EnvDTE.Constants.vsViewKindPrimary);
            uint verdict, info;
            ((IVsQueryEditQuerySave2)host.Provider).QueryEditFiles(0, 1, new[] { file }, new uint[1], null, out verdict, out info);
            Console.WriteLine("Edit " + host.Relative(file) + ": " + (verdict == (uint)tagVSQueryEditResult.QER_EditOK ? "allowed" : "refused")
                + (info != 0 ? " (" + (tagVSQueryEditResultFlags)info + ")" : ""));
        }

        /// <summary>
        /// The editor's question before saving an open file, then the save.
        /// </summary>
        private static void Save(VsHost host, string file, string text)
        {
            uint result;
            ((IVsQueryEditQuerySave2)host.Provider).QuerySaveFile(file, 0, null, out result);
            if (result != (uint)tagVSQuerySaveResult.QSR_SaveOK)
            {
                Console.WriteLine("Save " + host.Relative(file) + ": " + ((tagVSQuerySaveResult)result).ToString().Substring(4));
                return;
            }
            // Unlike Visual Studio, which saves the editor's buffer, a save with no text writes
            // the file back with the contents it already has on disk.
            System.IO.File.WriteAllText(file, text == null ? System.IO.File.ReadAllText(file) : text + Environment.NewLine);
            Console.WriteLine("Saved " + host.Relative(file));
        }

        /// <summary>
        /// Tools > Options on the package's page: its window in a dialog with OK. The page
        /// (ADLProviderOptions, a DialogPage) cannot be made here: DialogPage's constructor asks
        /// Visual Studio's thread helper, which goes through COM, which Mono lacks. Its window is
        /// made as the page makes it.
        /// </summary>
        private static void Options()
        {
            // Unlike Visual Studio's Options dialog, this window shows only the package's page,
            // has no tree of other pages and has no Cancel button.
            using (var form = new Form { Text = "Options - QuavaNex - 3DS SCM Page", AutoSize = true })
            {
                var control = new AdlProviderOptionsControl();
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Top = control.Bottom + 8 };
                form.Controls.Add(control);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.ShowDialog();
            }
        }

        /// <summary>
        /// What the workspace viewer does through the workspace UI service.
        /// </summary>
        private static void Workspace(VsHost host, string[] args)
        {
            var ui = host.WorkspaceUI;
            if (args.Length == 2 && args[0] == "build")
                ui.SetBuildTime(args[1]);
            else if (args.Length == 2 && args[0] == "run")
                ui.SetRunTime(args[1]);
            else if (args.Length == 1 && args[0] == "browse")
            {
                ui.ShowObjectBrowser();
                return;
            }
            var workspace = ui.WorkspaceService;
            Console.WriteLine("Workspace " + (workspace.Workspace == null ? "none" : workspace.Workspace.Path)
                + ", build time " + workspace.BuildTimeArchitecture + ", run time " + workspace.RunTimeArchitecture);
        }

        /// <summary>
        /// An engine event as the engine raises it (quoted full paths) or a request as the workspace
        /// viewer raises it (a full path), or an environment command with its text.
        /// </summary>
        private static void Event(VsHost host, string[] args)
        {
            AdlCommands adl;
            CATCommands cat;
            var files = args.Skip(2).Select(host.FullPath).ToArray();
            if (args.Length >= 2 && Enum.TryParse(args[1], out adl))
            {
                var path = args[0] == "request" ? files.FirstOrDefault() : string.Join(" ", files.Select(file => "\"" + file + "\""));
                var e = files.Length == 0 ? new ScmEventArgs(adl) : new ScmActionEventArgs(adl, path);
                if (args[0] == "executing")
                    ScmEventManager.Instance().SendScmCommandExecuting(e);
                else if (args[0] == "executed")
                    ScmEventManager.Instance().SendScmCommandExecuted(e);
                else
                    ScmEventManager.Instance().SendRequestScmCommand(e);
            }
            else if (args.Length >= 1 && Enum.TryParse(args[0], out cat))
                CatEventManager.Instance().SendRequestEvent(new CatEventArgs("", "", cat, args.Length > 1 ? args[1] : ""));
            else
                Console.WriteLine("Events: executing|executed|request " + string.Join("|", Enum.GetNames(typeof(AdlCommands)))
                    + " [files], or " + string.Join("|", Enum.GetNames(typeof(CATCommands))) + " [text]");
        }
    }
}
