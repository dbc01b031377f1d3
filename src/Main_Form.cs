/*
 * Sets up the main window for configuring the chip: the constructor builds the designer controls,
 * puts every drop-down menu into a starting state, opens the event log and subscribes to USB
 * attach and remove events and to the form closing. The fields hold the connection objects, the
 * frequency-plan values, the ramp figures and the register arrays that the rest of the partial
 * class shares. InitializeMenus depends on InitializeComponent having created the controls, and
 * its own steps run in a set order so that later assignments override the blanket reset. On
 * closing, the SDP controller is unlocked and the USB device is reset and disposed, each attempt
 * failing silently. Limit_Check compares the stored output and reference frequencies with the
 * limit fields and reports the result through box colours and the status bar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using sdpApi1;      // the sdp wrapper classes
using sdpApi1.Generic;
using System.Threading;  // code delay
using CyUSB;        // the Cypress USB wrapper class

namespace ADF5902
{
    public partial class Main_Form : Form
    {
        #region Variable Declarations

        /// <summary>
        /// Created in the constructor with CyConst.DEVICES_CYUSB and kept in a field, so the list
        /// that raises the attach and remove events stays referenced for as long as the form lives.
        /// </summary>
        USBDeviceList usbDevices;
        /// <summary>
        /// These fields are static, so they belong to the type rather than to this form instance;
        /// exitEventHandler reads connectedDevice and sdp from here when the window closes.
        /// </summary>
        static CyFX2Device connectedDevice;  // USB device pointer
        static bool FirmwareLoaded;
        static bool XferSuccess;
        static SdpBase sdp;
        Spi session;
        Gpio g_session;
        bool protocol;

        //ADF5902 USB variables
        uint
            MOD5902,
            FRAC5902,
            INT5902,
            FRAC_MSB5902,
            FRAC_LSB5902,
            MOD,
            FRAC,
            INT,
            FRAC_MSB,
            FRAC_LSB;

        /// <summary>
        /// Most quantities appear in pairs, one with the 5902 suffix and one without; in the code
        /// shown, only the suffixed RFout5902 and REFin5902 are read, by Limit_Check.
        /// </summary>
        int R5902;
        int R;
        /// <summary>
        /// Limits in MHz, the unit used in the Limit_Check messages; RFoutMin5902 and RFoutMax5902
        /// bound twice the stored RFout5902, and REFinMax5902 bounds REFin5902 with 260 itself
        /// still accepted.
        /// </summary>
        double RFoutMax5902 = 50000;
        double RFoutMin5902 = 500;
        double REFinMax5902 = 260;
        double RFoutMax = 13000;
        double RFoutMin = 500;
        double REFinMax = 260;
        double RFout5902;
        double REFin5902;
        double PFDFreq5902;
        double N5902;
        double temp5902;
        double RFout;
        double REFin;
        double PFDFreq;
        double N;
        double temp;

        //Ramping variables
        double
            Fdev0,
            TotalDev0,
            TimePerStep0,
            TimePerRamp0,

            Fdev1,
            TotalDev1,
            TimePerStep1,
            TimePerRamp1,

            Fdev2,
            TotalDev2,
            TimePerStep2,
            TimePerRamp2,

            Fdev3,
            TotalDev3,
            TimePerStep3,
            TimePerRamp3;

        /// <summary>
        /// Both counters start at zero before any change has been counted.
        /// </summary>
        int ChannelUpDownCount5902 = 0;
        int ChannelUpDownCount = 0;
        bool messageShownToUser;

        /// <summary>
        /// The runtime zero-fills new arrays, so every suffixed array starts as 18 zero words
        /// (indexes 0 to 17) and Reg and RegA as 8 zero words until code fills them.
        /// </summary>
        uint[] Reg5902 = new uint[18];
        uint[] Reg5902A = new uint[18];
        uint[] Reg5902B = new uint[18];
        uint[] Reg5902C = new uint[18];
        uint[] init5902 = new uint[18];
        uint[] Reg = new uint[8];
        uint[] RegA = new uint[8];
        int LoadIndex = -1;
        string version = "0.1.9";
        string version_date = "NDecember 2018";
        #endregion

        #region Form Controls

        private IContainer components;
        private StatusStrip MainFormStatusBar;
        private MenuStrip MainFormMenu;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripStatusLabel DeviceConnectionStatus;
        private TextBox EventLog;
        private PictureBox ADILogo;
        private Label PartInUseLabel;
        private ToolStripStatusLabel StatusBarLabel;
        private GroupBox RegisterGroup;
        private Label _0xLabel1;
        private TextBox R05902Box;
        private Button R05902Button;
        private ToolStripMenuItem toolsToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem websiteStripMenuItem;
        private ToolStripMenuItem ADIsimPLLLink;
        private ToolStripMenuItem EngineerZoneLink;
        private ToolStripMenuItem productPagesToolStripMenuItem;
        private ToolStripMenuItem aDF4159ToolStripMenuItem;
        private ToolStripMenuItem SaveConfigurationStripMenuItem;
        private ToolStripMenuItem LoadConfigurationStripMenuItem;
        private SaveFileDialog SaveConfigurationDialog;
        private OpenFileDialog LoadConfigurationDialog;
        private Label label12;
        private Label label11;
        private Label label1;
        private TextBox R35902Box;
        private Button R35902Button;
        private TextBox R25902Box;
        private Button R25902Button;
        private TextBox R15902Box;
        private Button R15902Button;
        private Label label16;
        private Label label15;
        private Label label14;
        private Label label13;
        private TextBox R75902Box;
        private Button R75902Button;
        private TextBox R65902Box;
        private Button R65902Button;
        private TextBox R55902Box;
        private Button R55902Button;
        private TextBox R45902Box;
        private Button R45902Button;
        private ToolStripMenuItem AutoWriteToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private Label label69;
        private TextBox R85902Box;
        private Button R85902Button;
        private Label label76;
        private Label label70;
        private TextBox R105902Box;
        private TextBox R95902Box;
        private Button R105902Button;
        private Button R95902Button;
        private Label label77;
        private TextBox R115902Box;
        private Button R115902Button;
        private Label label123;
        private Label label124;
        private TabPage OtherFunctionsTab;
        private GroupBox DirectWriteGroup;
        private Label label8;
        private Label label7;
        private Button DirectWriteButton;
        private TextBox DirectWriteBox;
        private TabPage ADF5902ControlsTab;
        private GroupBox Register4Group;
        private Label label122;
        private Label label121;
        private ComboBox Readback5902Box;
        private ComboBox IOLevelBox;
        private GroupBox Register2Group;
        private Label label115;
        private ComboBox VCOAmpCalBox;
        private ComboBox TX2AmpCalBox;
        private ComboBox TX1AmpCalBox;
        private Label label119;
        private Label label117;
        private Label label106;
        private Label label108;
        private ComboBox PUPVCOBox;
        private NumericUpDown CalFreqDividerBox;
        private Label label99;
        private Label label98;
        private Label label101;
        private ComboBox ADCStartBox;
        private ComboBox PUPADCBox;
        private NumericUpDown ADCCLKDivBox;
        private Label label97;
        private ComboBox ADCaveragesBox;
        private GroupBox Register1Group;
        private Label label86;
        private Label label84;
        private ComboBox PUPTX1Box;
        private ComboBox PUPTX2Box;
        private GroupBox Register3Group;
        private ComboBox Muxout5902Box;
        private Label MuxoutLabel;
        private GroupBox Register0Group;
        private GroupBox RFSettingsGroup;
        private CheckBox RefD25902Box;
        private CheckBox RefDoubler5902Box;
        private NumericUpDown ChannelUpDown5902Button;
        private Label Nvalue5902Label;
        private Label N5901Label;
        private Label RFoutLabel;
        private Label PFDLabel;
        private Label RcounterLabel;
        private Label ReferenceFrequencyLabel;
        private TextBox RefFreq5902Box;
        private ComboBox Rcounter5902Box;
        private Label MHzLabel2;
        private Label BLabel;
        private TextBox RFout5902Box;
        private TextBox PFD5902Box;
        private TextBox MOD5902Box;
        private TextBox FRAC5902Box;
        private TextBox INT5902Box;
        private Label kHzLabel;
        private Label MHzLabel;
        private TextBox RFOutFreq5902Box;
        private Label label20;
        private Label ChannelSpacing5902Label;
        private Label Label2000;
        private Label PFDFrequency5902Label;
        private Label PFDFrequencyLabel2;
        private Label RFVCOOutputFrequencyLabel;
        private Label EqualLabel;
        private Label BracketMultiplyLabel;
        private Label MultiplyLabel;
        private Label BracketLabel;
        private Label label3;
        private Label PLabel;
        private Label ALabel;
        private TabPage DeviceSelectionTab;
        private GroupBox DeviceSelectorGroup;
        private RadioButton ADF5902;
        private GroupBox ConnectionSelectorGroup;
        private ProgressBar USBDelayBar;
        private PictureBox SDPsPicture;
        private PictureBox USBadapterPicture;
        private RadioButton USBselector;
        private Button ConnectDeviceButton;
        private RadioButton SDPSelector;
        private Label ConnectingLabel;
        private TabControl TabControl;
        private TextBox ReadbackValue5902Box;
        private Button Readback5901RunButton;
        private Label label125;
        private ComboBox Ramp_Status_box;
        private Label label114;
        private NumericUpDown TxAmpCalCodeBox;
        private Label label89;
        private ComboBox PUPLOBox;
        private ComboBox CLKDivModeBox;
        private Label Label2001;
        private Label SDResetLabel;
        private ComboBox ChargePump3StateBox;
        private ComboBox SDResetBox;
        private Label ChargePump3StateLabel;
        private ComboBox LESELBox;
        private Label label45;
        private Button ADF5901SendChipEnableButton;
        private Label label162;
        private ComboBox ADF5902ChipEnableBox;
        private RadioButton DirectWriteADF5902Box;
        private Button InitializeADF5902Button;
        private Panel PasswordPanel;
        private Button OKButton;
        private MaskedTextBox PasswordBox;
        private Label label4;
        private Panel TestmodesPanel;
        private GroupBox Register7Group;
        private Label label21;
        private ComboBox MasterResetBox;
        private GroupBox Register8Group;
        private GroupBox CustomInitGroup;
        private Label label54;
        private Button ChooseInputButton;
        private TextBox ValuesToWriteBox;
        private Button CustomInitWriteButton;
        private Label SoftwareVersionLabel;
        private Label label79;
        private Panel panel1;
        private GroupBox groupBox11;
        private Label label82;
        private ComboBox R11CountersBox;
        private Button ReCalibrateADF5902Button;
        private TabControl tabControl1;
        private TabPage PLL_Setup;
        private TabPage Ramp_Generation;
        private GroupBox RampingGroup;
        private GroupBox groupBox1;
        private ComboBox RampOnOffBox;
        private Label label148;
        private ComboBox RampModeBox;
        private Label label149;
        private NumericUpDown CLK1Box;
        private Label label140;
        private GroupBox groupBox7;
        private Button StartStopRampButton;
        private Label label75;
        private Label label74;
        private ComboBox ChargePumpSettingCopyBox;
        private ComboBox InterruptBox;
        private Label label44;
        private GroupBox groupBox9;
        private ComboBox TXRampCLKBox;
        private Button TXDATAButton;
        private Label label51;
        private TextBox DelayLabel;
        private Label label56;
        private Label label53;
        private NumericUpDown Delay0Box;
        private Label label67;
        private Label Fdev1Label;
        private Label label72;
        private Label TotalDev1Label;
        private Label label80;
        private Label TimePerRamp1Label;
        private Label label128;
        private Label Fdev0Label;
        private Label TotalDev0Label;
        private Label label129;
        private Label label130;
        private Label TimePerRamp0Label;
        private GroupBox Slope0Group;
        private NumericUpDown Step0Box;
        private Label label132;
        private Label label133;
        private Label label134;
        private NumericUpDown DEVOff0Box;
        private Label label135;
        private NumericUpDown DEV0Box;
        private NumericUpDown CLKDividerBox2_0;
        private Label label136;
        private Label label137;
        private NumericUpDown Step1Box;
        private Label label138;
        private NumericUpDown DEVOff1Box;
        private Label label139;
        private NumericUpDown DEV1Box;
        private NumericUpDown CLKDividerBox2_1;
        private GroupBox TimingParametersGroup;
        private GroupBox Slope0OutputGroup;
        private GroupBox Slope0InputGroup;
        private GroupBox TimingParametersOutputGroup;
        private GroupBox TimingParametersInputGroup;
        private GroupBox Slope1Group;
        private GroupBox Slope1OutputGroup;
        private GroupBox Slope1InputGroup;
        private GroupBox Slope2Group;
        private GroupBox Slope2OutputGroup;
        private Label Fdev2Label;
        private Label TotalDev2Label;
        private Label label48;
        private Label label49;
        private GroupBox Slope2InputGroup;
        private NumericUpDown Step2Box;
        private Label label50;
        private Label label71;
        private NumericUpDown DEVOff2Box;
        private Label label83;
        private NumericUpDown DEV2Box;
        private GroupBox Slope3Group;
        private GroupBox Slope3OutputGroup;
        private Label Fdev3Label;
        private Label TotalDev3Label;
        private Label label88;
        private Label label90;
        private GroupBox Slope3InputGroup;
        private NumericUpDown Step3Box;
        private Label label91;
        private Label label92;
        private NumericUpDown DEVOff3Box;
        private Label label93;
        private NumericUpDown DEV3Box;
        private Label label96;
        private Label TimePerRamp3Label;
        private Label label94;
        private Label TimePerRamp2Label;
        private NumericUpDown CLKDividerBox2_3;
        private Label label47;
        private NumericUpDown CLKDividerBox2_2;
        private Label label46;
        private GroupBox DelayGroup;
        private Label label87;
        private NumericUpDown Delay1Box;
        private Label label85;
        private NumericUpDown Delay3Box;
        private Label label58;
        private NumericUpDown Delay2Box;
        private Label label105;
        private Button R165902Button;
        private TextBox R165902Box;
        private Label label103;
        private Label label104;
        private Button R155902Button;
        private Button R145902Button;
        private TextBox R155902Box;
        private TextBox R145902Box;
        private Label label95;
        private Label label102;
        private Button R135902Button;
        private Button R125902Button;
        private TextBox R135902Box;
        private TextBox R125902Box;
        private GroupBox groupBox5;
        private Label mALabel;
        private ComboBox ChargePumpSettingBox;
        private Label ChargePumpSettingLabel;
        private Label label2;
        private ComboBox TXRBBox;
        private Label label9;
        private PictureBox pictureBox1;
        private GroupBox ClkDivModeGroup;
        private GroupBox ChipEnableGroup;
        private Label label17;
        private TextBox ROBox;
        private Button button26;
        private Button button8;
        private Label label18;
        private Label label19;
        private TextBox textBox3;
        private TextBox textBox2;
        private ComboBox TXDATAInvertBox;
        private Label label68;
        private Button RunFreqCheckButton;
        private Label label5;
        private TextBox LockStatusBox;
        private Label label22;
        private ComboBox PreSelBox;
        private Label label23;
        private Panel panel2;
        private ComboBox DelayCLKSelectBox;
        private Label label61;
        private ComboBox SingFullTriBox;
        private Label label10;
        private PictureBox pictureBox2;
        private ComboBox RampDelayBox;
        private Label label57;
        #endregion

        #region Initialize the GUI

        // This is the constructor for Main_Form.
        // It is only called once, when the app is started.
        public Main_Form()
        {

            // call the windows-forms code generated by 
            // convention in an empty app
            InitializeComponent();
            // Must follow InitializeComponent, because InitializeMenus sets properties on controls
            // that only exist once the designer code has created them; the other order would throw
            // NullReferenceException.
            InitializeMenus();

            // start logging..
            log("Application started.");

            // add some expressions for event-handling using the .Net Framework
            usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
            // The two handlers are attached after the list is built, so events can only arrive
            // once the list exists.
            usbDevices.DeviceAttached += new EventHandler(usbDevices_DeviceAttached);
            usbDevices.DeviceRemoved += new EventHandler(usbDevices_DeviceRemoved);
            // exitEventHandler takes plain EventArgs, but C# method-group contravariance lets it
            // bind to FormClosing, whose FormClosingEventArgs derives from EventArgs; the handler
            // never cancels the close.
            FormClosing += exitEventHandler;
        }
        //Exit
        private void exitEventHandler(Object sender, EventArgs e)
        {
            // If sdp is null, the cast succeeds and Unlock throws NullReferenceException; if it
            // holds some other SdpBase type, the cast throws InvalidCastException. Either way the
            // empty catch swallows it, so closing with no SDP connection goes ahead.
            try
            {
                ((CsaController)sdp).Unlock();
            }
            catch
            {
            }

            // A separate try block, so a failure while unlocking the SDP never skips the USB
            // cleanup, and the reverse.
            try
            {
                // Reset runs before Dispose, because after Dispose the device object should not be
                // used; when no USB device was ever connected, connectedDevice is null and the
                // catch absorbs the exception.
                connectedDevice.Reset();
                connectedDevice.Dispose();
            }
            catch { }
        }
        //Recalculate
        private void CallBuildRegisters(Object sender, EventArgs e)
        {
            // Has the EventHandler shape (sender, e) so it can be attached to control events; it
            // ignores both arguments and always rebuilds everything.
            BuildRegisters();
        }
        //Menus
        private void InitializeMenus()
        {
            // every menu starts at its first item, R counter first so the PFD is never divided by 0
            Rcounter5902Box.SelectedIndex = 0;
            // Each ComboBox that AllControls(this) yields is set to index 0. Setting SelectedIndex
            // to 0 on a ComboBox with no items throws ArgumentOutOfRangeException, so every such
            // menu must already hold at least one item when the form is built.
            foreach (ComboBox menu in AllControls(this).OfType<ComboBox>()) { menu.SelectedIndex = 0; }
            // the chip's blocks start powered up
            PUPLOBox.SelectedIndex = 1;
            // These five assignments come after the loop on purpose: placed before it, the loop
            // would put them back to index 0.
            PUPTX1Box.SelectedIndex = 1;
            PUPTX2Box.SelectedIndex = 1;
            PUPADCBox.SelectedIndex = 1;
            PUPVCOBox.SelectedIndex = 1;
            // once more with every setting in place, so no register box starts green
            BuildRegisters();
        }
        //Log
        private void log(string message)
        {
            // The timestamp uses the 24-hour HH:mm:ss format, so the constructor's first call
            // writes a line such as 14:05:09, two spaces and then Application started.
            EventLog.AppendText(DateTime.Now.ToString("HH:mm:ss") + "  " + message + Environment.NewLine);
            // Moving the caret to the end and scrolling to it keeps the newest entry in view
            // however long the log grows.
            EventLog.SelectionStart = EventLog.TextLength;
            EventLog.ScrollToCaret();
        }
        /// <summary>
        /// Only RampDelayBox index 1 shows the delay group; index 0, any other index or no
        /// selection (-1) hides it.
        /// </summary>
        private void ShowHideStuff()
        {
            // the delays only matter while the ramp delay is enabled
            DelayGroup.Visible = RampDelayBox.SelectedIndex == 1;
        }
        /// <summary>
        /// Each check sets its own box's colour on every call, so a value that has been corrected
        /// loses its Tomato background the next time this runs.
        /// </summary>
        private void Limit_Check()
        {
            // flags the typed RF output outside its range and the reference above its maximum
            string message = "";
            // The test uses twice the stored RFout5902: 12000 becomes 24000 and passes, 200
            // becomes 400 and fails the 500 minimum, 250 becomes exactly 500 and passes, and 25001
            // becomes 50002 and fails the 50000 maximum.
            if (RFout5902 * 2 < RFoutMin5902 || RFout5902 * 2 > RFoutMax5902)
            {
                RFOutFreq5902Box.BackColor = Color.Tomato;
                message = "RF output must be " + RFoutMin5902 + " to " + RFoutMax5902 + " MHz. ";
            }
            else { RFOutFreq5902Box.BackColor = SystemColors.Window; }
            // The test is strict, so a reference of exactly 260 MHz passes and 260.1 is flagged.
            if (REFin5902 > REFinMax5902)
            {
                RefFreq5902Box.BackColor = Color.Tomato;
                message += "Reference must be at most " + REFinMax5902 + " MHz.";
            }
            else { RefFreq5902Box.BackColor = SystemColors.Window; }
            // When both checks pass, message is still the empty string, so this clears any earlier
            // warning from the status bar; when both fail, the two sentences appear together.
            StatusBarLabel.Text = message;
        }
        #endregion
    }
}
