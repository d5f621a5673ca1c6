/*
 * A Windows Forms control that shows five compare settings as check boxes and the UltraCompare
 * path as a text box, stacked top to bottom. Initialize first loads each stored value from
 * RegistryHelper into its control, then hooks each control's change event so that every later edit
 * is written back through the matching setter at once. Because the values are loaded before the
 * handlers are attached, loading writes nothing back.
 */
namespace UltraCompareVSExtension.Dialogs
{
    using System.Windows.Forms;
    using UltraCompareVSExtension.Utilities;

    /// <summary>
    /// The UltraCompare compare settings shown on the options page.
    /// </summary>
    public class UltraCompareOptionsPage : UserControl
    {
        /// <summary>
        /// The options page that shows this control.
        /// </summary>
        public UCOptionsPage optionsPage;

        /// <summary>
        /// The check box texts are also how CommandTests finds the boxes, so renaming one breaks
        /// those tests.
        /// </summary>
        private readonly CheckBox ignoreBlankLinesCheckBox = new CheckBox { Text = "Ignore blank lines", AutoSize = true };

        private readonly CheckBox ignoreCaseCheckBox = new CheckBox { Text = "Ignore case", AutoSize = true };

        private readonly CheckBox ignoreLineTerminatorCheckBox = new CheckBox { Text = "Ignore line terminator", AutoSize = true };

        private readonly CheckBox ignoreSpacesCheckBox = new CheckBox { Text = "Ignore spaces", AutoSize = true };

        private readonly CheckBox ignoreTabsCheckBox = new CheckBox { Text = "Ignore tabs", AutoSize = true };

        private readonly TextBox ucPathTextBox = new TextBox { Width = 400 };

        /// <summary>
        /// Initializes a new instance of the <see cref="UltraCompareOptionsPage"/> class.
        /// </summary>
        public UltraCompareOptionsPage()
        {
            // Controls stack in the order given to AddRange below, so that order is the order
            // shown on the page.
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.AddRange(new Control[]
            {
                this.ignoreBlankLinesCheckBox,
                this.ignoreCaseCheckBox,
                this.ignoreLineTerminatorCheckBox,
                this.ignoreSpacesCheckBox,
                this.ignoreTabsCheckBox,
                new Label { Text = "UltraCompare path (folder or uc.exe)", AutoSize = true },
                this.ucPathTextBox,
            });
            this.Controls.Add(panel);
        }

        /// <summary>
        /// Loads the stored settings into the controls; each change is stored at once.
        /// </summary>
        public void Initialize()
        {
            // These assignments come before any handler is attached, so they do not store
            // anything; a second call to Initialize would attach every handler again, and each
            // change would then be written once per call.
            this.ignoreBlankLinesCheckBox.Checked = RegistryHelper.get_Ignore_Blank_Lines_Setting();
            this.ignoreCaseCheckBox.Checked = RegistryHelper.get_Ignore_Case_Setting();
            this.ignoreLineTerminatorCheckBox.Checked = RegistryHelper.get_Ignore_Line_Terminator_Setting();
            this.ignoreSpacesCheckBox.Checked = RegistryHelper.get_Ignore_spaces_Setting();
            this.ignoreTabsCheckBox.Checked = RegistryHelper.get_Ignore_Tabs_Setting();
            this.ucPathTextBox.Text = RegistryHelper.get_UC_Installation_Path();

            this.ignoreBlankLinesCheckBox.CheckedChanged += (sender, e) => RegistryHelper.set_Ignore_Blank_Lines_Setting(this.ignoreBlankLinesCheckBox.Checked);
            this.ignoreCaseCheckBox.CheckedChanged += (sender, e) => RegistryHelper.set_Ignore_Case_Setting(this.ignoreCaseCheckBox.Checked);
            this.ignoreLineTerminatorCheckBox.CheckedChanged += (sender, e) => RegistryHelper.set_Ignore_Line_Terminator_Setting(this.ignoreLineTerminatorCheckBox.Checked);
            this.ignoreSpacesCheckBox.CheckedChanged += (sender, e) => RegistryHelper.set_Ignore_spaces_Setting(this.ignoreSpacesCheckBox.Checked);
            this.ignoreTabsCheckBox.CheckedChanged += (sender, e) => RegistryHelper.set_Ignore_Tabs_Setting(this.ignoreTabsCheckBox.Checked);
            // TextChanged fires on every edit, so typing a path stores each partial text in turn,
            // for example "C:\U" before "C:\UC".
            this.ucPathTextBox.TextChanged += (sender, e) => RegistryHelper.set_UC_Installation_Path(this.ucPathTextBox.Text);
        }
    }
}
