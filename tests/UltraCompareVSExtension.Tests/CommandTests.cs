namespace UltraCompareVSExtension.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>
    /// Starts the Visual Studio stand-in on a folder under git as the README does, with the UltraCompare
    /// stand-in registered, clicks the package's commands and reads what uc.exe received.
    /// </summary>
    public class CommandTests : IDisposable
    {
        private const string SettingsKey = @"HKEY_CURRENT_USER\SOFTWARE\JALNETIX Computer Solutions\UltraCompare Pro\Visual Studio Extension";

        /// <summary>
        /// These are the flags for the settings as installed: -B for blank lines, -bs for spaces,
        /// -bt for tabs and -lt for line terminators, with -isi present in every case and -i
        /// appended when case is ignored, as EachSettingAddsOrDropsItsFlag shows.
        /// </summary>
        private const string Options = "-isi -B -bs -bt -lt";

        private static readonly string UCFolder = AppDomain.CurrentDomain.BaseDirectory;

        private readonly string repo = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandTests"/> class: the stored settings as
        /// installed, UltraCompare registered, and a repository with a sub-folder and four files.
        /// </summary>
        public CommandTests()
        {
            // The hive prefix is cut off because Registry.CurrentUser already is that hive; false
            // means a missing key is not an error, as on the first run.
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey.Substring(@"HKEY_CURRENT_USER\".Length), false);
            UltraCompare.Program.Main(new[] { "--install" });
            // Received requires exactly one line, so any log left by an earlier test must go
            // first.
            File.Delete(Path.Combine(UCFolder, "uc.log"));
            // An empty .git folder is all that marks this folder as under git; a folder without
            // one above it is treated as not under git.
            Directory.CreateDirectory(Path.Combine(this.repo, ".git"));
            Directory.CreateDirectory(Path.Combine(this.repo, "src"));
            foreach (var name in new[] { "a.txt", "b.txt", "c.txt", "d.txt" })
            {
                // Each file holds its own name, so no two files have the same content.
                File.WriteAllText(this.InRepo(name), name);
            }
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Directory.Delete(this.repo, true);
        }

        [Fact]
        public void Load_RegistersTheTenCommands()
        {
            // Keys are compared in order, so this also checks the order in which the command table
            // lists its buttons.
            var states = Start(this.repo, "--open", this.InRepo("a.txt"), "--select", this.InRepo("a.txt"), "--select", this.InRepo("b.txt"));

            Assert.Equal(new[] { "0x0100", "0x0200", "0x0300", "0x0400", "0x0500", "0x0600", "0x0700", "0x0800", "0x0900", "0x1000" }, states.Keys);
            Assert.DoesNotContain("not registered", states.Values);
        }

        [Fact]
        public void LaunchUltraCompare_StartsItWithoutArguments()
        {
            Start(this.repo, "--click", "0x0100");

            // Without arguments uc.exe still logs an empty line, which Received returns as an
            // empty string.
            Assert.Equal(string.Empty, Received(UCFolder));
        }

        [Fact]
        public void CompareSettings_ShowsTheStoredSettingsAndTheNextCompareUsesItsChanges()
        {
            // A second uc.exe in its own folder: once the dialog stores this path, only that
            // copy's uc.log should receive the next compare.
            string otherUC = Path.Combine(this.repo, "other", "uc.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(otherUC));
            File.Copy(Path.Combine(UCFolder, "uc.exe"), otherUC);
            var shown = new List<string>();
            EventHandler onIdle = null;
            // This runs when the modal options form first goes idle. It unsubscribes first so it
            // runs only once, and it closes the form in finally so that ShowDialog returns and
            // Start does not hang even if a Single call throws.
            onIdle = (sender, e) =>
            {
                Application.Idle -= onIdle;
                var form = Application.OpenForms[0];
                try
                {
                    var controls = AllControls(form).ToList();
                    var checkBoxes = controls.OfType<CheckBox>().ToList();
                    shown.AddRange(checkBoxes.Select(box => box.Text + "=" + box.Checked));
                    shown.Add(controls.OfType<TextBox>().Single().Text);
                    // The page stores each change as it is made, so these edits persist without
                    // any save step.
                    checkBoxes.Single(box => box.Text == "Ignore blank lines").Checked = false;
                    checkBoxes.Single(box => box.Text == "Ignore case").Checked = true;
                    controls.OfType<TextBox>().Single().Text = otherUC;
                }
                finally
                {
                    form.Close();
                }
            };
            Application.Idle += onIdle;

            Start(this.repo, "--click", "0x0200");
            // This is a new Main run that reads the settings again, so it sees the edits made in
            // the dialog.
            Start(this.repo, "--open", this.InRepo("a.txt"), "--click", "0x0400");

            Assert.Equal(new[] { "Ignore blank lines=True", "Ignore case=False", "Ignore line terminator=True", "Ignore spaces=True", "Ignore tabs=True", UCFolder.TrimEnd('/') + "/" }, shown);
            // Turning blank lines off drops -B and turning case on appends -i, which gives "-isi
            // -bs -bt -lt -i"; the line is read from the copy's folder, not from UCFolder.
            Assert.Equal("-isi -bs -bt -lt -i -gitcp " + this.InRepo("a.txt"), Received(Path.GetDirectoryName(otherUC)));
        }

        [Fact]
        public void ExploreBranch_OpensTheRepositoryOfTheSolution()
        {
            // The solution folder is src, yet -gitor receives the folder above it that holds .git.
            Start(this.InRepo("src"), "--click", "0x0300");

            Assert.Equal(Options + " -gitor " + this.repo, Received(UCFolder));
        }

        [Fact]
        public void CompareToPrevious_ComparesTheOpenDocument()
        {
            Start(this.repo, "--open", this.InRepo("a.txt"), "--click", "0x0400");

            Assert.Equal(Options + " -gitcp " + this.InRepo("a.txt"), Received(UCFolder));
        }

        [Fact]
        public void CompareWithUnModified_ComparesTheOpenDocument()
        {
            Start(this.repo, "--open", this.InRepo("a.txt"), "--click", "0x0500");

            Assert.Equal(Options + " -gitcu " + this.InRepo("a.txt"), Received(UCFolder));
        }

        [Fact]
        public void SolExCompareSelectedFiles_ComparesTwoFiles()
        {
            Start(this.repo, "--select", this.InRepo("a.txt"), "--select", this.InRepo("b.txt"), "--click", "0x0800");

            // With two files selected, -t precedes them; with three, -3 does, as in the three-file
            // test below.
            Assert.Equal(Options + " -t " + this.InRepo("a.txt") + " " + this.InRepo("b.txt"), Received(UCFolder));
        }

        [Fact]
        public void SolExCompareToPrevious_ComparesTheSelectedFile()
        {
            Start(this.repo, "--select", this.InRepo("b.txt"), "--click", "0x0900");

            Assert.Equal(Options + " -gitcp " + this.InRepo("b.txt"), Received(UCFolder));
        }

        [Fact]
        public void SolExCompareToUnmodified_ComparesTheSelectedFile()
        {
            Start(this.repo, "--select", this.InRepo("b.txt"), "--click", "0x1000");

            Assert.Equal(Options + " -gitcu " + this.InRepo("b.txt"), Received(UCFolder));
        }

        [Fact]
        public void SolExCompareSelectedFiles_ComparesThreeFilesWithThreeWayCompare()
        {
            Start(this.repo, "--select", this.InRepo("a.txt"), "--select", this.InRepo("b.txt"), "--select", this.InRepo("c.txt"), "--click", "0x0800");

            Assert.Equal(Options + " -3 " + this.InRepo("a.txt") + " " + this.InRepo("b.txt") + " " + this.InRepo("c.txt"), Received(UCFolder));
        }

        [Theory]
        [InlineData("Ignore_Blank_Lines", "False", "-isi -bs -bt -lt")]
        [InlineData("Ignore_Spaces", "False", "-isi -B -bt -lt")]
        [InlineData("Ignore_Tabs", "False", "-isi -B -bs -lt")]
        [InlineData("Ignore_Line_Terminator", "False", "-isi -B -bs -bt")]
        [InlineData("Ignore_Case", "True", "-isi -B -bs -bt -lt -i")]
        public void EachSettingAddsOrDropsItsFlag(string setting, string value, string options)
        {
            // SetValue creates the settings key, which the constructor deleted, and stores the
            // value as the string given.
            Registry.SetValue(SettingsKey, setting, value);

            Start(this.repo, "--open", this.InRepo("a.txt"), "--click", "0x0400");

            Assert.Equal(options + " -gitcp " + this.InRepo("a.txt"), Received(UCFolder));
        }

        [Fact]
        public void CommandsAreEnabledOnlyWhenTheyCanRun()
        {
            // This is a sibling of the repository, so the repository's .git is not above it.
            string outsideGit = Path.Combine(this.repo, "..", Path.GetRandomFileName());
            Directory.CreateDirectory(outsideGit);
            var notUnderGit = Start(outsideGit, "--open", this.InRepo("a.txt"), "--select", this.InRepo("a.txt"));
            var noOpenDocument = Start(this.repo, "--select", this.InRepo("a.txt"));
            var fourSelected = Start(this.repo, "--open", this.InRepo("a.txt"), "--select", this.InRepo("a.txt"), "--select", this.InRepo("b.txt"), "--select", this.InRepo("c.txt"), "--select", this.InRepo("d.txt"));
            // This undoes the constructor's --install, so it must follow the three runs that need
            // UltraCompare registered; the next test's constructor registers it again.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\uc.exe");
            var notInstalled = Start(this.repo, "--open", this.InRepo("a.txt"), "--select", this.InRepo("a.txt"), "--select", this.InRepo("b.txt"));
            // The folder is removed before the asserts, so a failing assert does not leave it
            // behind.
            Directory.Delete(outsideGit);

            Assert.Equal(new[] { "0x0100", "0x0200" }, Enabled(notUnderGit));
            Assert.Equal(new[] { "0x0100", "0x0200", "0x0300", "0x0900", "0x1000" }, Enabled(noOpenDocument));
            // With four files selected, the three Solution Explorer commands are disabled, though
            // with one file 0x0900 and 0x1000 are enabled.
            Assert.Equal(new[] { "0x0100", "0x0200", "0x0300", "0x0400", "0x0500" }, Enabled(fourSelected));
            Assert.Empty(Enabled(notInstalled));
        }

        /// <summary>
        /// Starts the Visual Studio stand-in with the given arguments.
        /// </summary>
        /// <param name="args">The solution folder, the open document, the selected files and the command to click.</param>
        /// <returns>The state of each command it lists, by id.</returns>
        private static Dictionary<string, string> Start(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Main writes its listing to Console.Out, which is captured here and restored in
            // finally even if Main throws.
            Console.SetOut(output);
            try
            {
                // The exit code is ignored: a click on a command that is not enabled logs nothing,
                // so the Received call after it fails instead.
                DevEnv.Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
            }

            // This matches listing lines such as "0x0400 Some text: enabled", taking the text
            // after the last ": ". TrimEnd removes the '\r' that $ leaves behind with Windows line
            // ends, and lines starting "Clicking" never match.
            return Regex.Matches(output.ToString(), @"^(0x\w+) .*: (.*)$", RegexOptions.Multiline).Cast<Match>().ToDictionary(match => match.Groups[1].Value, match => match.Groups[2].Value.TrimEnd('\r'));
        }

        /// <summary>
        /// Waits for the uc.exe in the given folder to log the arguments it received.
        /// </summary>
        /// <param name="folder">The folder of uc.exe.</param>
        /// <returns>The arguments, as uc.exe logged them.</returns>
        private static string Received(string folder)
        {
            string log = Path.Combine(folder, "uc.log");
            // The log may not exist yet when Start returns, so this polls for up to 300 × 100 ms =
            // 30 s until the file ends with a newline, the mark of a complete line.
            for (int i = 0; i < 300 && !(File.Exists(log) && File.ReadAllText(log).EndsWith(Environment.NewLine)); i++)
            {
                Thread.Sleep(100);
            }

            // Single throws on none or several lines, and a log that never appeared makes
            // ReadAllLines throw.
            return File.ReadAllLines(log).Single();
        }

        private static IEnumerable<string> Enabled(Dictionary<string, string> states)
        {
            return states.Where(state => state.Value == "enabled").Select(state => state.Key);
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            // This visits each child first and then its descendants, so nested controls are listed
            // in layout order.
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(AllControls(child)));
        }

        private string InRepo(string name)
        {
            return Path.Combine(this.repo, name);
        }
    }
}
