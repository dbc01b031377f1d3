/*
 * Drives the real Main_Form through its private controls with xUnit, with the file-backed CyUSB
 * and sdpApi1 classes acting as the boards. Each test builds a Window, changes inputs or clicks
 * buttons, then checks the shown numbers, register words, colours, status text and event log.
 * Window points USB_BUS at a new temp folder, creates one empty file per attached board, and
 * clears Main_Form's static fields so every test starts unconnected. Board traffic is checked by
 * reading and emptying those files through Received. Hot-plug cases poll with Until so the
 * half-second rescan timer of USBDeviceList can tick.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ADF5902;
using Xunit;

// Starts Main_Form as Program does, with USB_BUS at a new folder holding the given boards, and
// reaches its private controls.
class Window : IDisposable
{
    /// <summary>
    /// A fresh folder per window, so boards and transcripts from one test never show up in another.
    /// </summary>
    public readonly string Bus = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    public readonly Main_Form Form;

    public Window(params string[] boards)
    {
        foreach (string board in boards) { File.WriteAllText(Path.Combine(Bus, board), ""); }
        // Set before the form is built, because USBDeviceList reads USB_BUS in a field initializer
        // and SdpBase reads it in its constructor.
        Environment.SetEnvironmentVariable("USB_BUS", Bus);
        // a new start of the program: the static connection state begins empty
        foreach (FieldInfo field in typeof(Main_Form).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(field => !field.IsLiteral))
        {
            // Value-type fields get their default value and reference fields get null; constants
            // are skipped because they cannot be set.
            field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
        }
        Form = new Main_Form();
        Form.Show();
        // Pumps pending messages once, so work the form does when first shown is done before any
        // assertion reads a control.
        Application.DoEvents();
    }

    public T Get<T>(string name)
    {
        // Both flags are searched, so static state can be read too; GetValue ignores Form for a
        // static field, and a misspelt name makes GetField return null and the call throw.
        return (T)typeof(Main_Form).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(Form);
    }

    /// <summary>
    /// Only for Control members; ToolStripStatusLabel is not a Control, so the tests read those
    /// labels through Get instead.
    /// </summary>
    public string Text(string name) { return Get<Control>(name).Text; }

    public void Click(string button) { Get<Button>(button).PerformClick(); }

    // lets the window run until done() holds, at most 15 seconds
    public void Until(Func<bool> done)
    {
        // Sleeps 50 ms between checks and pumps messages each time, because the rescan timer of
        // USBDeviceList only ticks while messages are pumped.
        for (DateTime end = DateTime.Now.AddSeconds(15); !done() && DateTime.Now < end; Thread.Sleep(50)) { Application.DoEvents(); }
        // Checked again after the loop, so a 15-second timeout fails the test rather than passing
        // silently.
        Assert.True(done());
    }

    // the lines the board has received since the last call
    public string[] Received(string board)
    {
        string[] lines = File.ReadAllLines(Path.Combine(Bus, board));
        // Emptying the file after reading means the next call returns only lines added since this
        // one.
        File.WriteAllText(Path.Combine(Bus, board), "");
        return lines;
    }

    /// <summary>
    /// Request code DD followed by the word's bytes in BitConverter order; on a little-endian
    /// machine 0x00F18005 gives "05-80-F1-00", matching the literal expected in the write test.
    /// </summary>
    public static string Xfer(uint word) { return "xfer DD " + BitConverter.ToString(BitConverter.GetBytes(word)); }

    public void Dispose() { Form.Close(); }
}

public class MainFormTests
{
    [Fact]
    public void StartLogsAndShowsTheWordsForTheDefaults()
    {
        using (Window window = new Window())
        {
            Assert.Contains("Application started.", window.Text("EventLog"));
            Assert.Equal("801FE5E0", window.Text("R05902Box"));
            Assert.Equal("F18005", window.Text("R55902Box"));
            Assert.Equal("6", window.Text("R65902Box"));
            Assert.Equal("A027", window.Text("R75902Box"));
            // No register is highlighted right after start; only a register changed later turns
            // green.
            Assert.Equal(SystemColors.Control, window.Get<TextBox>("R55902Box").BackColor);
        }
    }

    [Fact]
    public void FrequencyPlanFollowsReferenceCounterDoublerAndDivider()
    {
        using (Window window = new Window())
        {
            // The defaults trace as follows: PFD = 100 / R 1 = 100 MHz, and N = 24150 / (2 × 100)
            // = 120.75. That gives INT 120 and FRAC 0.75 × 2^25 = 25165824, so the expected values
            // fit RF = 2 × PFD × N.
            Assert.Equal(new[] { "100", "120", "25165824", "33554432", "120.75", "24150" },
                new[] { window.Text("PFD5902Box"), window.Text("INT5902Box"), window.Text("FRAC5902Box"), window.Text("MOD5902Box"), window.Text("Nvalue5902Label"), window.Text("RFout5902Box") });
            // A resolution of 100 MHz / 33554432 is about 2.98023 Hz, so the expectation is PFD /
            // MOD.
            Assert.StartsWith("2.98023", window.Text("ChannelSpacing5902Label"));

            window.Get<TextBox>("RefFreq5902Box").Text = "50";
            // Index 1 of the R counter list built from Codes(1, 32) is "2". With the doubler on,
            // PFD = 50 × 2 / 2 = 50 MHz and N = 24150 / 100 = 241.5, so FRAC = 0.5 × 2^25 =
            // 16777216.
            window.Get<ComboBox>("Rcounter5902Box").SelectedIndex = 1;
            window.Get<CheckBox>("RefDoubler5902Box").Checked = true;
            Assert.Equal(new[] { "50", "241", "16777216", "241.5", "24150", "1E30005", "A447" },
                new[] { window.Text("PFD5902Box"), window.Text("INT5902Box"), window.Text("FRAC5902Box"), window.Text("Nvalue5902Label"), window.Text("RFout5902Box"), window.Text("R55902Box"), window.Text("R75902Box") });

            // Dividing by 2 gives PFD = 25 MHz and N = 483 exactly, so FRAC drops to 0.
            window.Get<CheckBox>("RefD25902Box").Checked = true;
            Assert.Equal(new[] { "25", "483", "0", "3C60005", "AC47" },
                new[] { window.Text("PFD5902Box"), window.Text("INT5902Box"), window.Text("FRAC5902Box"), window.Text("R55902Box"), window.Text("R75902Box") });

            window.Get<TextBox>("RefFreq5902Box").Text = ""; // cleared to type a new value: the words stay until it is a number
            window.Get<TextBox>("RFOutFreq5902Box").Text = "";
            Assert.Equal("3C60005", window.Text("R55902Box"));
        }
    }

    [Theory]
    [InlineData("24149.9999975586", "F18005", "6")] // FRAC_LSB rounds to 8192: carried into FRAC_MSB
    [InlineData("24199.99999998", "F20005", "6")]   // and FRAC_MSB to 4096: carried into INT
    public void FracRoundingCarriesIntoTheNextWord(string rfOutput, string r5, string r6)
    {
        using (Window window = new Window())
        {
            window.Get<TextBox>("RFOutFreq5902Box").Text = rfOutput;
            Assert.Equal(r5, window.Text("R55902Box"));
            Assert.Equal(r6, window.Text("R65902Box"));
        }
    }

    [Fact]
    public void RampPlanGivesDeviationTimeDelayAndCurveSetWords()
    {
        using (Window window = new Window())
        {
            window.Get<NumericUpDown>("DEV1Box").Value = 100;
            window.Get<NumericUpDown>("DEVOff1Box").Value = 2;
            window.Get<NumericUpDown>("Step1Box").Value = 1000;
            window.Get<NumericUpDown>("Delay1Box").Value = 50;
            window.Get<NumericUpDown>("DEV0Box").Value = -1;
            // Step deviation is 100 × 2^2 × 2.98023 Hz ≈ 1.192093 kHz, and over 1000 steps the
            // total is about 1192.09 kHz. Time per ramp is 1000 × CLK1 10 × CLK2 100 / 100 MHz =
            // 10000 us.
            Assert.Equal(new[] { "1.192093", "1,192.092896", "10,000.000000" },
                new[] { window.Text("Fdev1Label"), window.Text("TotalDev1Label"), window.Text("TimePerRamp1Label") });
            uint[] setA = window.Get<uint[]>("Reg5902A");
            Assert.Equal(new uint[] { 0x322D, 0x2400C8E, 0x2007D0F, 0x800650 }, new[] { setA[13], setA[14], setA[15], setA[16] });
            Assert.Equal("1FFFEE", window.Text("R145902Box")); // a negative deviation word in 16 bits

            // Both tabs are selected first because Visible returns false while any parent is
            // hidden; only then does it show the group's own state.
            window.Get<TabControl>("TabControl").SelectedIndex = 1;
            window.Get<TabControl>("tabControl1").SelectedIndex = 1;
            Assert.False(window.Get<GroupBox>("DelayGroup").Visible);
            window.Get<ComboBox>("RampDelayBox").SelectedIndex = 1;
            window.Get<NumericUpDown>("Delay0Box").Value = 1000;
            Assert.True(window.Get<GroupBox>("DelayGroup").Visible);
            // Delay is 1000 PFD cycles at 100 MHz = 10 us; with the PFD × CLK1 clock it is ten
            // times that.
            Assert.Equal("10.000", window.Text("DelayLabel"));
            window.Get<ComboBox>("DelayCLKSelectBox").SelectedIndex = 1;
            Assert.Equal("100.000", window.Text("DelayLabel"));
        }
    }

    [Fact]
    public void ChipSettingsChangeTheirRegisterAndTurnItGreen()
    {
        using (Window window = new Window())
        {
            window.Get<ComboBox>("PUPVCOBox").SelectedIndex = 0;
            Assert.Equal("801FE1E0", window.Text("R05902Box"));
            // Only the most recently changed register is green; changing R11 below returns R0 to
            // the normal colour.
            Assert.Equal(Color.LightGreen, window.Get<TextBox>("R05902Box").BackColor);
            Assert.Equal(SystemColors.Control, window.Get<TextBox>("R15902Box").BackColor);

            window.Get<ComboBox>("RampModeBox").SelectedIndex = 2;
            Assert.Equal("110B", window.Text("R115902Box"));
            Assert.Equal(Color.LightGreen, window.Get<TextBox>("R115902Box").BackColor);
            Assert.Equal(SystemColors.Control, window.Get<TextBox>("R05902Box").BackColor);
        }
    }

    [Fact]
    public void LimitCheckFlagsOutOfBoundsAndClearsWhenMended()
    {
        using (Window window = new Window())
        {
            TextBox rfOutput = window.Get<TextBox>("RFOutFreq5902Box"), reference = window.Get<TextBox>("RefFreq5902Box");
            ToolStripStatusLabel status = window.Get<ToolStripStatusLabel>("StatusBarLabel");
            rfOutput.Text = "100";
            // An RF output of 100 MHz and a reference of 300 MHz are both flagged, and the status
            // bar names the last field checked.
            Assert.Equal(Color.Tomato, rfOutput.BackColor);
            Assert.Contains("RF output", status.Text);
            reference.Text = "300";
            Assert.Equal(Color.Tomato, reference.BackColor);
            Assert.Contains("Reference", status.Text);

            rfOutput.Text = "24150";
            reference.Text = "100";
            Assert.NotEqual(Color.Tomato, rfOutput.BackColor);
            Assert.NotEqual(Color.Tomato, reference.BackColor);
            // The status text empties only once both fields are back within limits.
            Assert.Equal("", status.Text);
        }
    }

    [Fact]
    public void ConnectLoadsTheFirmwareAndSetsUpTheAdapter()
    {
        using (Window window = new Window("0456_B40D"))
        {
            window.Click("ConnectDeviceButton");
            Assert.Equal("0456_B40D connected.", window.Get<ToolStripStatusLabel>("DeviceConnectionStatus").Text);
            Assert.Contains("USB ready.", window.Text("EventLog"));
            Assert.False(window.Get<Button>("ConnectDeviceButton").Enabled);
            // Connecting loads the firmware image for ID B40D and sends no words; the stub records
            // the load only when the hex file passes its record checks.
            Assert.Equal(new[] { "firmware adf4xxx_usb_fw_2_0.hex" }, window.Received("0456_B40D"));
        }
    }

    [Fact]
    public void HotPlugSetsUpTheAdapterAndUnplugLetsConnectReportNoAdapter()
    {
        using (Window window = new Window())
        {
            File.WriteAllText(Path.Combine(window.Bus, "0456_B403"), ""); // the backup ID with its own firmware
            // The board file appears after the form started, so it is found by the timer rescan
            // rather than by Connect.
            window.Until(() => window.Text("EventLog").Contains("USB ready."));
            Assert.Equal(new[] { "firmware adf4xxx_usb_fw_1_0.hex" }, window.Received("0456_B403"));
            Assert.False(window.Get<Button>("ConnectDeviceButton").Enabled);

            File.Delete(Path.Combine(window.Bus, "0456_B403"));
            window.Until(() => window.Text("EventLog").Contains("USB device removal detected."));
            Assert.Equal("0456_B403 removed.", window.Get<ToolStripStatusLabel>("DeviceConnectionStatus").Text);
            // After removal, Connect has to look for a board again and report that none is
            // attached.
            window.Click("ConnectDeviceButton"); // the firmware loaded at attach must not count now
            Assert.EndsWith("No USB adapter board attached. Try unplugging and re-plugging the USB cable." + Environment.NewLine, window.Text("EventLog"));
        }
    }

    [Fact]
    public void WriteButtonsSendTheirWordsToTheAdapter()
    {
        using (Window window = new Window("0456_B40D"))
        {
            window.Click("ConnectDeviceButton");
            window.Received("0456_B40D");
            window.Click("R55902Button");
            // One control transfer with request code DD carrying the R5 word, logged as eight hex
            // digits.
            Assert.Equal(new[] { "xfer DD 05-80-F1-00" }, window.Received("0456_B40D"));
            Assert.Contains("0x00F18005 written to device.", window.Text("EventLog"));
            window.Click("R135902Button"); // curve sets A, B, C, then set 0
            Assert.Equal(new[] { Window.Xfer(0x322D), Window.Xfer(0x324D), Window.Xfer(0x326D), Window.Xfer(0x320D) }, window.Received("0456_B40D"));
        }
    }

    [Fact]
    public void AutoWriteSendsChangedRegistersHighestFirst()
    {
        using (Window window = new Window("0456_B40D"))
        {
            window.Click("ConnectDeviceButton");
            window.Get<ToolStripMenuItem>("AutoWriteToolStripMenuItem").PerformClick();
            window.Received("0456_B40D");
            // Fetched once, before the changes; the element reads below happen after each change,
            // so they see new words only if the form writes into these same arrays.
            uint[] set0 = window.Get<uint[]>("Reg5902"), setA = window.Get<uint[]>("Reg5902A"), setB = window.Get<uint[]>("Reg5902B"), setC = window.Get<uint[]>("Reg5902C");

            window.Get<CheckBox>("RefDoubler5902Box").Checked = true;
            // Both registers that the doubler affects are sent, highest number first: R7, then R5.
            Assert.Equal(new[] { Window.Xfer(set0[7]), Window.Xfer(set0[5]) }, window.Received("0456_B40D"));
            window.Get<NumericUpDown>("Step0Box").Value = 5; // register 15 of set 0 goes with its curve sets
            Assert.Equal(new[] { Window.Xfer(setA[15]), Window.Xfer(setB[15]), Window.Xfer(setC[15]), Window.Xfer(0xAF) }, window.Received("0456_B40D"));
            window.Get<ComboBox>("RampModeBox").SelectedIndex = 2;
            // Only the changed register is sent, not the whole set.
            Assert.Equal(new[] { Window.Xfer(0x110B) }, window.Received("0456_B40D"));
            window.Get<ComboBox>("PUPLOBox").SelectedIndex = 0;
            Assert.Equal(new[] { Window.Xfer(set0[0]) }, window.Received("0456_B40D"));
        }
    }

    [Fact]
    public void SdpConnectsAndWritesThroughTheController()
    {
        using (Window window = new Window())
        {
            window.Get<RadioButton>("SDPSelector").Checked = true;
            window.Click("ConnectDeviceButton");
            // No sdp file exists in this folder, so the SdpBase constructor throws and the
            // connection fails.
            Assert.Contains("SDP connection failed.", window.Text("EventLog"));
            window.Click("R05902Button"); // with no board connected
            Assert.Contains("Writing failed.", window.Text("EventLog"));
        }
        using (Window window = new Window("sdp"))
        {
            window.Get<RadioButton>("SDPSelector").Checked = true;
            window.Click("ConnectDeviceButton");
            Assert.Equal("SDP controller connected.", window.Get<ToolStripStatusLabel>("DeviceConnectionStatus").Text);
            Assert.Contains("SDP connected.", window.Text("EventLog"));
            window.Click("R55902Button");
            // LE is pulled low through GPIO bit 0, the word is shifted out over SPI, and LE is
            // raised again.
            Assert.Equal(new[] { "gpio clear 01", "spi 00F18005", "gpio set 01" }, window.Received("sdp"));
        }
    }

    [Fact]
    public void CloseUnlocksTheControllerAndResetsAndReleasesTheAdapter()
    {
        // Not wrapped in using, because the form is closed on purpose and the transcripts are read
        // after closing.
        Window window = new Window("sdp");
        window.Get<RadioButton>("SDPSelector").Checked = true;
        window.Click("ConnectDeviceButton");
        File.WriteAllText(Path.Combine(window.Bus, "0456_B40D"), "");
        window.Until(() => window.Text("EventLog").Contains("USB ready."));
        window.Form.Close();
        // Connecting to the controller appends nothing, so closing leaves "unlocked" as its only
        // line.
        Assert.Equal(new[] { "unlocked" }, window.Received("sdp"));
        // The first line is the firmware load done on attach; closing then resets the adapter and
        // releases it.
        Assert.Equal(new[] { "reset", "closed" }, window.Received("0456_B40D").Skip(1));
    }
}
