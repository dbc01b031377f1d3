using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ADF5902
{
    public partial class Main_Form
    {
        // Builds the window: the settings on the tabs, the register words and their Write buttons
        // beside them, the event log below.
        private void InitializeComponent()
        {
            Text = "ADF5902";
            ClientSize = new Size(1130, 815);

            MainFormMenu = new MenuStrip();
            AutoWriteToolStripMenuItem = new ToolStripMenuItem("Auto write") { CheckOnClick = true };
            MainFormMenu.Items.Add(new ToolStripMenuItem("Tools", null, AutoWriteToolStripMenuItem));
            MainFormStatusBar = new StatusStrip();
            DeviceConnectionStatus = new ToolStripStatusLabel("No device connected.");
            StatusBarLabel = new ToolStripStatusLabel();
            MainFormStatusBar.Items.AddRange(new ToolStripItem[] { DeviceConnectionStatus, StatusBarLabel });
            EventLog = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            EventLog.SetBounds(5, 685, 1120, 100);

            RegisterGroup = new GroupBox { Text = "Registers" };
            RegisterGroup.SetBounds(880, 30, 245, 650);
            RegisterRow(0, R05902Box = new TextBox(), R05902Button = new Button());
            RegisterRow(1, R15902Box = new TextBox(), R15902Button = new Button());
            RegisterRow(2, R25902Box = new TextBox(), R25902Button = new Button());
            RegisterRow(3, R35902Box = new TextBox(), R35902Button = new Button());
            RegisterRow(4, R45902Box = new TextBox(), R45902Button = new Button());
            RegisterRow(5, R55902Box = new TextBox(), R55902Button = new Button());
            RegisterRow(6, R65902Box = new TextBox(), R65902Button = new Button());
            RegisterRow(7, R75902Box = new TextBox(), R75902Button = new Button());
            RegisterRow(8, R85902Box = new TextBox(), R85902Button = new Button());
            RegisterRow(9, R95902Box = new TextBox(), R95902Button = new Button());
            RegisterRow(10, R105902Box = new TextBox(), R105902Button = new Button());
            RegisterRow(11, R115902Box = new TextBox(), R115902Button = new Button());
            RegisterRow(12, R125902Box = new TextBox(), R125902Button = new Button());
            RegisterRow(13, R135902Box = new TextBox(), R135902Button = new Button());
            RegisterRow(14, R145902Box = new TextBox(), R145902Button = new Button());
            RegisterRow(15, R155902Box = new TextBox(), R155902Button = new Button());
            RegisterRow(16, R165902Box = new TextBox(), R165902Button = new Button());

            TabControl = new TabControl();
            TabControl.SetBounds(5, 30, 870, 650);
            TabControl.TabPages.Add(DeviceSelectionTab = new TabPage("Connection"));
            TabControl.TabPages.Add(ADF5902ControlsTab = new TabPage("ADF5902"));
            ADF5902ControlsTab.Controls.Add(tabControl1 = new TabControl { Dock = DockStyle.Fill });
            tabControl1.TabPages.Add(PLL_Setup = new TabPage("PLL setup"));
            tabControl1.TabPages.Add(Ramp_Generation = new TabPage("Ramp generation"));

            Group(ConnectionSelectorGroup = new GroupBox(), DeviceSelectionTab, "Connection", 5, 5, 5);
            Put(ConnectionSelectorGroup, "", USBselector = new RadioButton { Text = "USB adapter board", Checked = true, AutoSize = true });
            Put(ConnectionSelectorGroup, "", SDPSelector = new RadioButton { Text = "SDP controller", AutoSize = true });
            Put(ConnectionSelectorGroup, "", ConnectDeviceButton = new Button { Text = "Connect" });
            ConnectDeviceButton.Click += ConnectDeviceButton_Click;
            Put(ConnectionSelectorGroup, "", ConnectingLabel = new Label { Text = "Connecting...", Visible = false });
            Put(ConnectionSelectorGroup, "", USBDelayBar = new ProgressBar { Maximum = 100, Visible = false });

            Group(RFSettingsGroup = new GroupBox(), PLL_Setup, "RF settings", 5, 5, 13);
            Put(RFSettingsGroup, "RF output (MHz)", RFOutFreq5902Box = new TextBox { Text = "24150" });
            Put(RFSettingsGroup, "Reference (MHz)", RefFreq5902Box = new TextBox { Text = "100" });
            Put(RFSettingsGroup, "R counter", Rcounter5902Box = Choices(Codes(1, 32)));
            Put(RFSettingsGroup, "Reference doubler", RefDoubler5902Box = new CheckBox());
            Put(RFSettingsGroup, "Reference divide by 2", RefD25902Box = new CheckBox());
            Put(RFSettingsGroup, "PFD frequency (MHz)", PFDFrequency5902Label = new Label());
            Put(RFSettingsGroup, "PFD (MHz)", PFD5902Box = Output());
            Put(RFSettingsGroup, "INT", INT5902Box = Output());
            Put(RFSettingsGroup, "FRAC", FRAC5902Box = Output());
            Put(RFSettingsGroup, "MOD", MOD5902Box = Output());
            Put(RFSettingsGroup, "N", Nvalue5902Label = new Label());
            Put(RFSettingsGroup, "Resolution (Hz)", ChannelSpacing5902Label = new Label());
            Put(RFSettingsGroup, "Actual RF output (MHz)", RFout5902Box = Output());
            Group(Register7Group = new GroupBox(), PLL_Setup, "Register 7", 5, 375, 2);
            Put(Register7Group, "Master reset", MasterResetBox = Choices(Codes(0, 1)));
            Put(Register7Group, "Prescaler", PreSelBox = Choices(Codes(0, 1)));
            Group(Register8Group = new GroupBox(), PLL_Setup, "Register 8", 5, 459, 1);
            Put(Register8Group, "Cal. frequency divider", CalFreqDividerBox = Number(0, 33554431, 0));

            Group(Register0Group = new GroupBox(), PLL_Setup, "Power up and calibration", 290, 5, 9);
            Put(Register0Group, "LO", PUPLOBox = Choices("Power down", "Power up"));
            Put(Register0Group, "TX1", PUPTX1Box = Choices("Power down", "Power up"));
            Put(Register0Group, "TX2", PUPTX2Box = Choices("Power down", "Power up"));
            Put(Register0Group, "ADC", PUPADCBox = Choices("Power down", "Power up"));
            Put(Register0Group, "VCO", PUPVCOBox = Choices("Power down", "Power up"));
            Put(Register0Group, "VCO amplitude cal.", VCOAmpCalBox = Choices("Normal", "Calibrate"));
            Put(Register0Group, "TX1 amplitude cal.", TX1AmpCalBox = Choices("Normal", "Calibrate"));
            Put(Register0Group, "TX2 amplitude cal.", TX2AmpCalBox = Choices("Normal", "Calibrate"));
            Put(Register0Group, "TX amplitude cal. code", TxAmpCalCodeBox = Number(0, 255, 0));
            Group(Register2Group = new GroupBox(), PLL_Setup, "ADC", 290, 271, 3);
            Put(Register2Group, "ADC clock divider", ADCCLKDivBox = Number(0, 255, 10));
            Put(Register2Group, "ADC averages", ADCaveragesBox = Choices(Codes(1, 4)));
            Put(Register2Group, "ADC start", ADCStartBox = Choices("Normal", "Start conversion"));
            Group(Register3Group = new GroupBox(), PLL_Setup, "Register 3", 290, 381, 3);
            Put(Register3Group, "MUXOUT", Muxout5902Box = Choices(Codes(0, 15)));
            Put(Register3Group, "I/O level", IOLevelBox = Choices("1.8 V", "3.3 V"));
            Put(Register3Group, "Readback", Readback5902Box = Choices(Codes(0, 63)));

            Group(Register4Group = new GroupBox(), PLL_Setup, "Register 4", 575, 5, 1);
            Put(Register4Group, "Ramp status", Ramp_Status_box = Choices("0", "192", "256", "1283", "2307"));
            Group(groupBox5 = new GroupBox(), PLL_Setup, "Charge pump", 575, 63, 2);
            Put(groupBox5, "Charge pump current", ChargePumpSettingBox = Choices(Codes(0, 15)));
            Put(groupBox5, "Charge pump 3-state", ChargePump3StateBox = Choices(Codes(0, 1)));

            Group(RampingGroup = new GroupBox(), Ramp_Generation, "Ramping", 5, 5, 13);
            Put(RampingGroup, "Ramp", RampOnOffBox = Choices("Off", "On"));
            Put(RampingGroup, "Ramp mode", RampModeBox = Choices(Codes(0, 3)));
            Put(RampingGroup, "Single full triangle", SingFullTriBox = Choices(Codes(0, 1)));
            Put(RampingGroup, "Sigma-delta reset", SDResetBox = Choices(Codes(0, 1)));
            Put(RampingGroup, "Register 11 counters", R11CountersBox = Choices(Codes(0, 1)));
            Put(RampingGroup, "CLK1 divider", CLK1Box = Number(0, 4095, 10));
            Put(RampingGroup, "CLK divider mode", CLKDivModeBox = Choices(Codes(0, 3)));
            Put(RampingGroup, "LE select", LESELBox = Choices(Codes(0, 1)));
            Put(RampingGroup, "TX ramp clock", TXRampCLKBox = Choices(Codes(0, 1)));
            Put(RampingGroup, "TX data invert", TXDATAInvertBox = Choices(Codes(0, 1)));
            Put(RampingGroup, "TX ramp bit", TXRBBox = Choices(Codes(0, 1)));
            Put(RampingGroup, "Interrupt", InterruptBox = Choices(Codes(0, 3)));
            Put(RampingGroup, "Ramp delay", RampDelayBox = Choices("Disabled", "Enabled"));
            Group(DelayGroup = new GroupBox(), Ramp_Generation, "Delay", 5, 375, 6);
            Put(DelayGroup, "Delay clock", DelayCLKSelectBox = Choices("PFD clock", "PFD clock x CLK1"));
            Put(DelayGroup, "Delay ramp 0", Delay0Box = Number(0, 4095, 0));
            Put(DelayGroup, "Delay curve set A", Delay1Box = Number(0, 4095, 0));
            Put(DelayGroup, "Delay curve set B", Delay2Box = Number(0, 4095, 0));
            Put(DelayGroup, "Delay curve set C", Delay3Box = Number(0, 4095, 0));
            Put(DelayGroup, "Delay (us)", DelayLabel = Output());

            Slope(Slope0Group = new GroupBox(), "Ramp 0", 290, 5, DEV0Box = Number(-32768, 32767, 0), DEVOff0Box = Number(0, 15, 0), Step0Box = Number(0, 1048575, 0),
                CLKDividerBox2_0 = Number(0, 4095, 100), Fdev0Label = new Label(), TotalDev0Label = new Label(), TimePerRamp0Label = new Label());
            Slope(Slope1Group = new GroupBox(), "Curve set A", 290, 219, DEV1Box = Number(-32768, 32767, 0), DEVOff1Box = Number(0, 15, 0), Step1Box = Number(0, 1048575, 0),
                CLKDividerBox2_1 = Number(0, 4095, 100), Fdev1Label = new Label(), TotalDev1Label = new Label(), TimePerRamp1Label = new Label());
            Slope(Slope2Group = new GroupBox(), "Curve set B", 575, 5, DEV2Box = Number(-32768, 32767, 0), DEVOff2Box = Number(0, 15, 0), Step2Box = Number(0, 1048575, 0),
                CLKDividerBox2_2 = Number(0, 4095, 100), Fdev2Label = new Label(), TotalDev2Label = new Label(), TimePerRamp2Label = new Label());
            Slope(Slope3Group = new GroupBox(), "Curve set C", 575, 219, DEV3Box = Number(-32768, 32767, 0), DEVOff3Box = Number(0, 15, 0), Step3Box = Number(0, 1048575, 0),
                CLKDividerBox2_3 = Number(0, 4095, 100), Fdev3Label = new Label(), TotalDev3Label = new Label(), TimePerRamp3Label = new Label());

            Controls.AddRange(new Control[] { TabControl, RegisterGroup, EventLog, MainFormStatusBar, MainFormMenu });
            MainMenuStrip = MainFormMenu;

            // every input recomputes the registers, hooked once all controls exist
            foreach (Control input in AllControls(this))
            {
                if (input is ComboBox) { ((ComboBox)input).SelectedIndexChanged += CallBuildRegisters; }
                else if (input is NumericUpDown) { ((NumericUpDown)input).ValueChanged += CallBuildRegisters; }
                else if (input is CheckBox) { ((CheckBox)input).CheckedChanged += CallBuildRegisters; }
                else if (input is TextBox && !((TextBox)input).ReadOnly) { input.TextChanged += CallBuildRegisters; }
            }
        }

        static IEnumerable<Control> AllControls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(AllControls(child)));
        }

        static void Group(GroupBox group, Control parent, string text, int x, int y, int rows)
        {
            group.Text = text;
            group.SetBounds(x, y, 280, 26 + rows * 26);
            parent.Controls.Add(group);
        }

        // a caption and its control on the group's next row
        static void Put(Control parent, string caption, Control control)
        {
            int y = 20 + parent.Controls.Count / 2 * 26;
            parent.Controls.Add(new Label { Text = caption, Location = new Point(8, y + 3), AutoSize = true });
            control.SetBounds(145, y, 125, 22);
            parent.Controls.Add(control);
        }

        void RegisterRow(int n, TextBox box, Button button)
        {
            int y = 20 + n * 37;
            RegisterGroup.Controls.Add(new Label { Text = "R" + n, Location = new Point(8, y + 3), AutoSize = true });
            box.ReadOnly = true;
            box.SetBounds(45, y, 105, 22);
            button.Text = "Write R" + n;
            button.SetBounds(155, y - 1, 80, 24);
            button.Click += delegate { WriteRegister(n, box); };
            RegisterGroup.Controls.AddRange(new Control[] { box, button });
        }

        void Slope(GroupBox group, string text, int x, int y, NumericUpDown deviation, NumericUpDown offset, NumericUpDown steps, NumericUpDown clk2,
            Label stepDeviation, Label totalDeviation, Label timePerRamp)
        {
            Group(group, Ramp_Generation, text, x, y, 7);
            Put(group, "Deviation word", deviation);
            Put(group, "Deviation offset", offset);
            Put(group, "Steps", steps);
            Put(group, "CLK2 divider", clk2);
            Put(group, "Step deviation (kHz)", stepDeviation);
            Put(group, "Total deviation (kHz)", totalDeviation);
            Put(group, "Time per ramp (us)", timePerRamp);
        }

        static ComboBox Choices(params string[] items)
        {
            ComboBox menu = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            menu.Items.AddRange(items);
            return menu;
        }

        static string[] Codes(int first, int last)
        {
            return Enumerable.Range(first, last - first + 1).Select(code => code.ToString()).ToArray();
        }

        static NumericUpDown Number(decimal minimum, decimal maximum, decimal value)
        {
            return new NumericUpDown { Minimum = minimum, Maximum = maximum, Value = value };
        }

        static TextBox Output()
        {
            return new TextBox { ReadOnly = true };
        }
    }
}
