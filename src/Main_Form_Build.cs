using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyUSB;
using sdpApi1;
using sdpApi1.Generic;

namespace ADF5902
{
     public partial class Main_Form :Form
    { 
         private void BuildRegisters()
         {
             // generates full register set from user selected values
             ShowHideStuff();
             // These copies are taken before any register is rebuilt. They are the baseline for
             // the green highlighting and for deciding which registers auto-write sends. Copying
             // after the rebuild would make every comparison equal.
             UInt32[] Old = new UInt32[18]; // temp holder to track new register settings vs old
             UInt32[] OldA = new UInt32[18];
             UInt32[] OldB = new UInt32[18];
             UInt32[] OldC = new UInt32[18];

             for (int i = 0; i < 18; i++) { Old[i] = Reg5902[i]; }
             for (int i = 0; i < 18; i++) { OldA[i] = Reg5902A[i]; }
             for (int i = 0; i < 18; i++) { OldB[i] = Reg5902B[i]; }
             for (int i = 0; i < 18; i++) { OldC[i] = Reg5902C[i]; }


             // The value set here is never read; it is assigned again from the ramp status combo
             // before register 4 is built.
             UInt32 RampStatus = 0;


             if (!double.TryParse(RFOutFreq5902Box.Text, out RFout5902)) { return; } //Output frequency must come in as MHz. It will be converted to Hz before going to chip.
             RFout5902 = RFout5902 / 2;  // because it is full range, output frequency gets divided by 2;
             if (!double.TryParse(RefFreq5902Box.Text, out REFin5902)) { return; } //Reference input frequency must come in as MHz.  It will be converted to Hz before going to chip.

             // The combo index runs 0 to 31 for R = 1 to 32, so index 31 gives 32 in both
             // branches. Register 7 keeps only 5 bits of R, so R = 32 is written to the chip as 0.
             if (Rcounter5902Box.SelectedIndex == 31) { R5902 = 32; }
             else { R5902 = Rcounter5902Box.SelectedIndex + 1; } // R-counter is 1-32 in index 0-31, hence + 1

             PFDFreq5902 = REFin5902 / R5902; // PFD frequency is input frequency / R-counter
             if (RefDoubler5902Box.Checked) { PFDFreq5902 = PFDFreq5902 * 2; } // Multiply PFD Freq by 2 if the ref doubler is turned on
             if (RefD25902Box.Checked) { PFDFreq5902 = PFDFreq5902 / 2; } // Divide PFD Freq by 2 if the ref divide-by-2 is turned on

             PFDFrequency5902Label.Text = PFDFreq5902.ToString();

             // The division ratio comes from the halved output, so N is set by half the requested
             // frequency. Example: 24150 MHz entered becomes 12075 MHz. With a 100 MHz reference,
             // R = 1 and neither doubler nor divide-by-2, the PFD is 100 MHz and N = 120.75.
             N5902 = RFout5902 / PFDFreq5902;
             INT5902 = (UInt32)N5902;

             // The fractional part is split into a 12-bit MSB word and a 13-bit LSB word. Together
             // they form a 25-bit fraction over MOD = 2^25. In the 120.75 example, 0.75 * 4096 =
             // 3072 exactly, so FRAC_MSB is 3072 and FRAC_LSB is 0.
             FRAC_MSB5902 = (UInt32)Math.Floor((N5902 - INT5902) * Math.Pow(2, 12)); // Computes FRAC1 value. It is first 12 bits of fractional part
                                                                                        // the "floor" function rounds down.
             FRAC_LSB5902 = (UInt32)Math.Round(((((N5902 - INT5902) * Math.Pow(2, 12)) - FRAC_MSB5902) * Math.Pow(2, 13)));  // computes the remaining 13 bits of fractional part
                                                                                                                          //  C# will divide as integer if the operand values are all integers
                                                                                                                          // always cast numerator and denomenator as (double) before dividing.
             if (FRAC_LSB5902 == 8192) { FRAC_LSB5902 = 0; FRAC_MSB5902++; } // rounding can reach 2^13: carry it into FRAC_MSB
             if (FRAC_MSB5902 == 4096) { FRAC_MSB5902 = 0; INT5902++; }      // and FRAC_MSB's overflow into INT
             MOD5902 = (UInt32)Math.Pow(2,25); // Modulus is 2^ (25) 
             // This joins the two words back into one 25-bit FRAC for display: FRAC_MSB * 8192 +
             // FRAC_LSB. In the example that is 3072 * 8192 = 25165824, and 25165824 / 33554432 =
             // 0.75.
             FRAC5902 = (UInt32)((FRAC_MSB5902 * Math.Pow(2, 13)) + FRAC_LSB5902);

             // Frequency resolution in Hz is PFD / 2^25, scaled from MHz. A 100 MHz PFD gives
             // about 2.98 Hz.
             ChannelSpacing5902Label.Text = ((PFDFreq5902 / MOD5902)*1E6).ToString("r") ;
             INT5902Box.Text = INT5902.ToString();
             MOD5902Box.Text = MOD5902.ToString();
             FRAC5902Box.Text = FRAC5902.ToString();
             PFD5902Box.Text = PFDFreq5902.ToString();

             // This rebuilds N from the quantised INT, FRAC and MOD, so the label shows the value
             // the chip will actually use, not the requested one.
             temp5902 = (double)FRAC5902 / (double)MOD5902;
             temp5902 += INT5902;
             Nvalue5902Label.Text = temp5902.ToString();

             // Multiplying by 2 undoes the halving of the user's frequency, so this box can be
             // compared with what was typed in.
             temp5902 *= PFDFreq5902 *2;
             RFout5902Box.Text = temp5902.ToString();

             //  this builds sawtooth deviations from user supplied DEV, DEV Offset, and PFD Freq
             // the DEV offset is clock divided, and it multiplies the DEV value
             Fdev0 = (PFDFreq5902*1e6 / Math.Pow(2, 25)) * ((double)DEV0Box.Value * Math.Pow(2, (double)DEVOff0Box.Value));
             Fdev0Label.Text = (Fdev0/1000).ToString("N6");
             // The total sweep is the step deviation times the number of steps. It is divided by
             // 1000 so the label shows kHz.
             TotalDev0 = Fdev0 * (double)Step0Box.Value;
             TotalDev0Label.Text = (TotalDev0/1000).ToString("N6");
             // One step lasts CLK1 * CLK2 PFD periods. Example: CLK1 = 10, CLK2 = 100 and a 100
             // MHz PFD gives 1000 / 1e8 = 10 us per step.
             TimePerStep0 = (double)CLK1Box.Value * (double)CLKDividerBox2_0.Value * (1 / (PFDFreq5902*1e6)); // each step is this many seconds
             TimePerRamp0 = TimePerStep0 * (double)Step0Box.Value; // each ramp is this many seconds
             TimePerRamp0Label.Text = (TimePerRamp0*1e6).ToString("N6"); // each ramp in microseconds
             

             // Curve set A uses the same formula as set 0, with its own DEV, offset, step count
             // and CLK2 divider. CLK1 is shared by all four sets.
             Fdev1 = (PFDFreq5902*1e6 / Math.Pow(2, 25)) * ((double)DEV1Box.Value * Math.Pow(2, (double)DEVOff1Box.Value));
             Fdev1Label.Text = (Fdev1/1000).ToString("N6");
             TotalDev1 = Fdev1 * (double)Step1Box.Value;
             TotalDev1Label.Text = (TotalDev1/1000).ToString("N6");
             TimePerStep1 = (double)CLK1Box.Value * (double)CLKDividerBox2_1.Value * (1 /(PFDFreq5902 * 1e6)); // each step is this many seconds
             TimePerRamp1 = TimePerStep1 * (double)Step1Box.Value; // each ramp is this many seconds
             TimePerRamp1Label.Text = (TimePerRamp1*1e6).ToString("N6"); // each ramp in microseconds

             // Curve set B, computed the same way as set 0.
             Fdev2 = (PFDFreq5902*1e6 / Math.Pow(2, 25)) * ((double)DEV2Box.Value * Math.Pow(2, (double)DEVOff2Box.Value));
             Fdev2Label.Text = (Fdev2/1000).ToString("N6");
             TotalDev2 = Fdev2 * (double)Step2Box.Value;
             TotalDev2Label.Text = (TotalDev2/1000).ToString("N6");
             TimePerStep2 = (double)CLK1Box.Value * (double)CLKDividerBox2_2.Value * (1/(PFDFreq5902 * 1e6)); // each step is this many seconds
             TimePerRamp2 = TimePerStep2 * (double)Step2Box.Value; // each ramp is this many seconds
             TimePerRamp2Label.Text = (TimePerRamp2*1e6).ToString("N6"); // each ramp in microseconds

             // Curve set C, computed the same way as set 0.
             Fdev3 = (PFDFreq5902*1e6 / Math.Pow(2, 25)) * ((double)DEV3Box.Value * Math.Pow(2, (double)DEVOff3Box.Value));
             Fdev3Label.Text = (Fdev3/1000).ToString("N6");
             TotalDev3 = Fdev3 * (double)Step3Box.Value;
             TotalDev3Label.Text = (TotalDev3 /1000).ToString("N6");
             TimePerStep3 = (double)CLK1Box.Value * (double)CLKDividerBox2_3.Value * (1 / (PFDFreq5902 * 1e6)); // each step is this many seconds
             TimePerRamp3 = TimePerStep3 * (double)Step3Box.Value; // each ramp is this many seconds
             TimePerRamp3Label.Text = (TimePerRamp3*1e6).ToString("N6"); // each ramp in microseconds
             

             // build the delay and adjust it as the user changes the delay value and whether or not cand CLK settings
             if (DelayCLKSelectBox.SelectedIndex == 0) { DelayLabel.Text = ((1/(PFDFreq5902 * 1e6)) * (double)Delay0Box.Value * 1e6).ToString("N3"); }
             else { DelayLabel.Text = ((1/(PFDFreq5902 * 1e6)) * (double)Delay0Box.Value * (double)CLK1Box.Value * 1e6).ToString("N3"); }


//==========Regster Builder==============================================================
  

             // regsiter 4 bits 6-5
             // ramp status is computed here.  notes in manual on page 35
             RampStatus = 0;

             // Each combo index maps to a fixed value that is shifted into register 4 starting at
             // bit 5. Any index not listed, including no selection, gives 0.
             if (Ramp_Status_box.SelectedIndex == 1) { RampStatus = 192; }
             else if (Ramp_Status_box.SelectedIndex == 2) { RampStatus = 256; }
             else if (Ramp_Status_box.SelectedIndex == 3) { RampStatus = 1283; }
             else if (Ramp_Status_box.SelectedIndex == 4) { RampStatus = 2307; }
             else { RampStatus = 0; }
             
             
             
             // Every register is built as a sum of field * 2^bit position, added up in double and
             // cast to UInt32. Each field has to stay within its own width, because an oversized
             // value would spill into the next field instead of being cut off. The low bits of
             // each word hold that register's address, here 0.
             Reg5902[0] = (UInt32)((1 * Math.Pow(2, 31)) +
                 (31 * Math.Pow(2, 16)) +
                  (1 * Math.Pow(2, 15)) +
                  (1 * Math.Pow(2, 14)) +
                  (1 * Math.Pow(2, 13)) +

                  (TX2AmpCalBox.SelectedIndex * Math.Pow(2, 12)) +
                  (TX1AmpCalBox.SelectedIndex * Math.Pow(2, 11)) +
                  (PUPVCOBox.SelectedIndex * Math.Pow(2, 10)) +
                  (VCOAmpCalBox.SelectedIndex * Math.Pow(2, 9)) +
                  (PUPADCBox.SelectedIndex * Math.Pow(2, 8)) +
                  (PUPTX2Box.SelectedIndex * Math.Pow(2, 7)) +
                  (PUPTX1Box.SelectedIndex * Math.Pow(2, 6)) +
                  (PUPLOBox.SelectedIndex * Math.Pow(2, 5)) + 0);

             // The constant shifted to bit 13 fills the upper bits of register 1. The TX amplitude
             // calibration code sits at bit 5, and the address is 1.
             Reg5902[1] = (UInt32)(((0x7FFBF) * Math.Pow(2, 13)) +
                 ((double)TxAmpCalCodeBox.Value * Math.Pow(2, 5)) +
                  1);

             // These are the ADC settings. The fixed 1 at bit 17 and the address 2 are required
             // bits.
             Reg5902[2] =(UInt32)( (1 * Math.Pow(2, 17)) +
                 (ADCStartBox.SelectedIndex * Math.Pow(2, 15)) +
                  (ADCaveragesBox.SelectedIndex * Math.Pow(2, 13)) +
                  ((double)ADCCLKDivBox.Value * Math.Pow(2, 5)) + 
                  2); // settings here are per datasheet, datasheet has = 0X 020142

             // The fixed bits at 23, 19 and 16 are required bits for register 3. MUXOUT, I/O level
             // and readback are the user fields.
             Reg5902[3] = (UInt32)((3 * Math.Pow(2, 23)) +
                  (1 * Math.Pow(2, 19)) +
                  (1 * Math.Pow(2, 16)) + 
                 (Muxout5902Box.SelectedIndex * Math.Pow(2, 12)) +
                  (IOLevelBox.SelectedIndex * Math.Pow(2, 11)) +
                 (Readback5902Box.SelectedIndex * Math.Pow(2, 5)) + 3); // this setting is neccessary per the manual, and to match up with the example in the manual

             // This register holds only the ramp status value at bit 5 and the address 4.
             Reg5902[4] = (UInt32)((RampStatus * Math.Pow(2, 5)) + 4);

             // INT and FRAC_MSB are masked to 12 bits so an out-of-range N cannot spill into the
             // ramp on/off bit or the address.
             Reg5902[5] = (UInt32)((RampOnOffBox.SelectedIndex * Math.Pow(2, 29)) +           // 1 bit at 29
                 ((INT5902 & 0xFFF) * Math.Pow(2, 17)) +                    // 12 bits starting at 17
                 ((FRAC_MSB5902 & 0xFFF) * Math.Pow(2, 5)) +                // 12 bits starting at 5
                 5);                                                        // 3 bits starting at 0

             // FRAC_LSB is masked to 13 bits. A rounding to 8192 was carried into FRAC_MSB above.
             Reg5902[6] = (UInt32)(((FRAC_LSB5902 & 0x1FFF) * Math.Pow(2, 5)) + 6);    // 13 bits starting at 5

             // This word packs the same R, doubler and divide-by-2 settings that were used for the
             // PFD calculation above. Changing one without the other breaks the displayed figures.
             Reg5902[7] = (UInt32)((MasterResetBox.SelectedIndex * Math.Pow(2,25)) +
                 (PreSelBox.SelectedIndex * Math.Pow(2, 24)) +
                 ((double)(CLK1Box.Value) * Math.Pow(2, 12)) +
                ((RefD25902Box.Checked ? 1 : 0) * Math.Pow(2, 11)) +
                 ((RefDoubler5902Box.Checked ? 1 : 0) * Math.Pow(2, 10)) +
                 ((R5902 & 0x1F)* Math.Pow(2, 5))  +
                 7);

             Reg5902[8] = (UInt32)((1 * Math.Pow(2, 30)) + 
                 ((double)(CalFreqDividerBox.Value) * Math.Pow(2, 5)) +
                  8);

             // Registers 9 and 10 are fixed words that no user input can change.
             Reg5902[9] = 671136041;
             Reg5902[10] = 489858634;

             Reg5902[11] = (UInt32)((1 * Math.Pow(2, 12)) +
                 (SDResetBox.SelectedIndex * Math.Pow(2, 11)) +
                 (SingFullTriBox.SelectedIndex * Math.Pow(2, 9)) +
                 (RampModeBox.SelectedIndex * Math.Pow(2, 7)) +
                 (R11CountersBox.SelectedIndex * Math.Pow(2, 5)) +
                  11);

             // This sets the charge pump current at bit 17 and three-state at bit 15, with fixed
             // 1s at bits 22 and 16.
             Reg5902[12] = (UInt32)((0 * Math.Pow(2, 25)) +  //The R8 DB26 bits is always setto 0
                 (0 * Math.Pow(2, 23)) +      // The R8 DB24 bits is always set to 0
                 (1 * Math.Pow(2, 22)) +      // DB23 bit is always set to 1
                 (ChargePumpSettingBox.SelectedIndex * Math.Pow(2, 17)) +     // bits 21 - 18
                 (1 * Math.Pow(2, 16)) +      // The R8 DB16 bit is always set to 1
                 (ChargePump3StateBox.SelectedIndex * Math.Pow(2, 15)) +      // bits 17 - 15
                 (12));


             // Bits 6-5 select the curve set: 0 here, and 1, 2 and 3 for sets A, B and C.
             // Registers 14, 15 and 16 carry the same set number in their own bit position.
             Reg5902[13] = (UInt32)((LESELBox.SelectedIndex * Math.Pow(2, 21)) +
                 (CLKDivModeBox.SelectedIndex * Math.Pow(2, 19)) +
                 (((int)CLKDividerBox2_0.Value & 0xFFF) * Math.Pow(2, 7)) +
                 (0 * Math.Pow(2, 5)) +
                 (13));

             Reg5902[14] = (UInt32)((TXDATAInvertBox.SelectedIndex * Math.Pow(2, 31)) + 
                 (TXRampCLKBox.SelectedIndex * Math.Pow(2, 30)) +
                 (InterruptBox.SelectedIndex * Math.Pow(2, 28)) + 
                 (0 * Math.Pow(2, 25)) +
                 (((int)DEVOff0Box.Value & 0xF) * Math.Pow(2, 21)) +
                 (((int)DEV0Box.Value & 0xFFFF) * Math.Pow(2, 5)) +
                  (14));

             // The step count is masked to 20 bits.
             Reg5902[15] = (UInt32)((0 * Math.Pow(2, 25)) + 
                 (((int)Step0Box.Value & 0xFFFFF) * Math.Pow(2, 5)) + 
                 (15));

             // The ramp delay count is masked to 12 bits. The curve-set number goes at bit 23 in
             // this register.
             Reg5902[16] = (UInt32) ((0 * Math.Pow(2, 23)) +
                  (0 * Math.Pow(2, 21)) +
                 (TXRBBox.SelectedIndex * Math.Pow(2, 20)) +
                 (RampDelayBox.SelectedIndex * Math.Pow(2, 19)) +
                 (DelayCLKSelectBox.SelectedIndex * Math.Pow(2, 18)) +
                 (0 * Math.Pow(2, 17)) +
                 (((int)Delay0Box.Value & 0xFFF)* Math.Pow(2, 5)) + 
                 (16));


                         // curveset A
                         Reg5902A[13] = (UInt32)((LESELBox.SelectedIndex * Math.Pow(2, 21)) +
                 (CLKDivModeBox.SelectedIndex * Math.Pow(2, 19)) +
                 (((int)CLKDividerBox2_1.Value & 0xFFF) * Math.Pow(2, 7)) +
                 (1 * Math.Pow(2, 5)) +            // set curveset A register address to 001
                 (13));

             // This matches register 14 for set 0, except that the set number is 1 at bit 25 and
             // it takes the set A DEV values.
             Reg5902A[14] = (UInt32)((TXDATAInvertBox.SelectedIndex * Math.Pow(2, 31)) +
                 (TXRampCLKBox.SelectedIndex * Math.Pow(2, 30)) +
                 (InterruptBox.SelectedIndex * Math.Pow(2, 28)) +
                 (1 * Math.Pow(2, 25)) +
                 (((int)DEVOff1Box.Value & 0xF) * Math.Pow(2, 21)) +
                 (((int)DEV1Box.Value & 0xFFFF) * Math.Pow(2, 5)) +
                  (14));

             Reg5902A[15] = (UInt32)((1 * Math.Pow(2, 25)) +
                 (((int)Step1Box.Value & 0xFFFFF) * Math.Pow(2, 5)) +
                 (15));

             // This is register 16 for set A, with the set number moved to bit 23.
             Reg5902A[16] = (UInt32)((1 * Math.Pow(2, 23)) +
                  (0 * Math.Pow(2, 21)) +
                 (TXRBBox.SelectedIndex * Math.Pow(2, 20)) +
                 (RampDelayBox.SelectedIndex * Math.Pow(2, 19)) +
                 (DelayCLKSelectBox.SelectedIndex * Math.Pow(2, 18)) +
                 (0 * Math.Pow(2, 17)) +
                 (((int)Delay1Box.Value & 0xFFF) * Math.Pow(2, 5)) +
                 (16));


            // curve set B
                         Reg5902B[13] = (UInt32)((LESELBox.SelectedIndex * Math.Pow(2, 21)) +
                 (CLKDivModeBox.SelectedIndex * Math.Pow(2, 19)) +
                 (((int)CLKDividerBox2_2.Value & 0xFFF) * Math.Pow(2, 7)) +
                 (2 * Math.Pow(2, 5)) +            // set curveset B register address to 010
                 (13));
             // Curve set B uses number 2 in bits 26-25.
             Reg5902B[14] = (UInt32)((TXDATAInvertBox.SelectedIndex * Math.Pow(2, 31)) +
                 (TXRampCLKBox.SelectedIndex * Math.Pow(2, 30)) +
                 (InterruptBox.SelectedIndex * Math.Pow(2, 28)) +
                 (2 * Math.Pow(2, 25)) +
                 (((int)DEVOff2Box.Value & 0xF) * Math.Pow(2, 21)) +
                 (((int)DEV2Box.Value & 0xFFFF) * Math.Pow(2, 5)) +
                  (14));

             Reg5902B[15] = (UInt32)((2 * Math.Pow(2, 25)) +
                 (((int)Step2Box.Value & 0xFFFFF) * Math.Pow(2, 5)) +
                 (15));

             // Curve set B uses number 2 in bits 24-23.
             Reg5902B[16] = (UInt32)((2 * Math.Pow(2, 23)) +
                  (0 * Math.Pow(2, 21)) +
                 (TXRBBox.SelectedIndex * Math.Pow(2, 20)) +
                 (RampDelayBox.SelectedIndex * Math.Pow(2, 19)) +
                 (DelayCLKSelectBox.SelectedIndex * Math.Pow(2, 18)) +
                 (0 * Math.Pow(2, 17)) +
                 (((int)Delay2Box.Value & 0xFFF) * Math.Pow(2, 5)) +
                 (16));


                         // curve set C
                         Reg5902C[13] = (UInt32)((LESELBox.SelectedIndex * Math.Pow(2, 21)) +
                 (CLKDivModeBox.SelectedIndex * Math.Pow(2, 19)) +
                 (((int)CLKDividerBox2_3.Value & 0xFFF) * Math.Pow(2, 7)) +
                 (3 * Math.Pow(2, 5)) + // for curving set 3 
                 (13));

             // Curve set C uses number 3 in bits 26-25.
             Reg5902C[14] = (UInt32)((TXDATAInvertBox.SelectedIndex * Math.Pow(2, 31)) +
                 (TXRampCLKBox.SelectedIndex * Math.Pow(2, 30)) +
                 (InterruptBox.SelectedIndex * Math.Pow(2, 28)) +
                 (3 * Math.Pow(2, 25)) +
                 (((int)DEVOff3Box.Value & 0xF) * Math.Pow(2, 21)) +
                 (((int)DEV3Box.Value & 0xFFFF) * Math.Pow(2, 5)) +
                 (14));

             Reg5902C[15] =(UInt32)((3 * Math.Pow(2, 25)) +
                 (((int)Step3Box.Value & 0xFFFFF) * Math.Pow(2, 5)) +
                 (15));


             // Curve set C uses number 3 in bits 24-23.
             Reg5902C[16] = (UInt32)((3 * Math.Pow(2, 23)) +
                 (0 * Math.Pow(2, 21)) +
                 (TXRBBox.SelectedIndex * Math.Pow(2, 20)) +
                 (RampDelayBox.SelectedIndex * Math.Pow(2, 19)) +
                 (DelayCLKSelectBox.SelectedIndex * Math.Pow(2, 18)) +
                 (0 * Math.Pow(2, 17)) +
                 (((int)Delay3Box.Value & 0xFFF) * Math.Pow(2, 5)) +
                 (16));

             

            //=========End Register Stuff
            
            // set general register values


            // set register 17 to housekeeping setting
             Reg5902[17] = 17;        // normal settings

            
            // populates the GUI with calculated Register Values
                 R05902Box.Text = String.Format("{0:X}", Reg5902[0]) ;
                 // The values are shown as hex with no leading zeros.
                 R15902Box.Text = String.Format("{0:X}", Reg5902[1]);
                 R25902Box.Text = String.Format("{0:X}", Reg5902[2]);
                 R35902Box.Text = String.Format("{0:X}", Reg5902[3]);
                 R45902Box.Text = String.Format("{0:X}", Reg5902[4]);
                 R55902Box.Text = String.Format("{0:X}", Reg5902[5]);
                 R65902Box.Text = String.Format("{0:X}", Reg5902[6]);
                 R75902Box.Text = String.Format("{0:X}", Reg5902[7]);
                 R85902Box.Text = String.Format("{0:X}", Reg5902[8]);
                 R95902Box.Text = String.Format("{0:X}", Reg5902[9]);
                 R105902Box.Text = String.Format("{0:X}", Reg5902[10]);
                 R115902Box.Text = String.Format("{0:X}", Reg5902[11]);
                 R125902Box.Text = String.Format("{0:X}", Reg5902[12]);
                 R135902Box.Text = String.Format("{0:X}", Reg5902[13]);
                 R145902Box.Text = String.Format("{0:X}", Reg5902[14]);
                 R155902Box.Text = String.Format("{0:X}", Reg5902[15]);
                 R165902Box.Text = String.Format("{0:X}", Reg5902[16]);


                 //===============================================================================
                 // this routine is for color coding the values sent to the device, so user knows when it is time to push the appropriate button
                 if (Reg5902[0] != Old[0]) { R05902Box.BackColor = Color.LightGreen; } else { R05902Box.BackColor = SystemColors.Control; }
                 // A green box means the value differs from what it was before this rebuild. A box
                 // that is not green was left unchanged by this pass.
                 if (Reg5902[1] != Old[1]) { R15902Box.BackColor = Color.LightGreen; } else { R15902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[2] != Old[2]) { R25902Box.BackColor = Color.LightGreen; } else { R25902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[3] != Old[3]) { R35902Box.BackColor = Color.LightGreen; } else { R35902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[4] != Old[4]) { R45902Box.BackColor = Color.LightGreen; } else { R45902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[5] != Old[5]) { R55902Box.BackColor = Color.LightGreen; } else { R55902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[6] != Old[6]) { R65902Box.BackColor = Color.LightGreen; } else { R65902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[7] != Old[7]) { R75902Box.BackColor = Color.LightGreen; } else { R75902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[8] != Old[8]) { R85902Box.BackColor = Color.LightGreen; } else { R85902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[9] != Old[9]) { R95902Box.BackColor = Color.LightGreen; } else { R95902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[10] != Old[10]) { R105902Box.BackColor = Color.LightGreen; } else { R105902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[11] != Old[11]) { R115902Box.BackColor = Color.LightGreen; } else { R115902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[12] != Old[12]) { R125902Box.BackColor = Color.LightGreen; } else { R125902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[13] != Old[13]) { R135902Box.BackColor = Color.LightGreen; } else { R135902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[14] != Old[14]) { R145902Box.BackColor = Color.LightGreen; } else { R145902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[15] != Old[15]) { R155902Box.BackColor = Color.LightGreen; } else { R155902Box.BackColor = SystemColors.Control; }
                 if (Reg5902[16] != Old[16]) { R165902Box.BackColor = Color.LightGreen; } else { R165902Box.BackColor = SystemColors.Control; }
                 //===============================================================================




                 // this routine checks to see if the values are in bounds, and flags anything thats out of bounds.
                 Limit_Check();  

             // this will automatically write the register values to the device
                 if ((AutoWriteToolStripMenuItem.Checked))
                 {
                     // Changed registers are sent from highest to lowest, so register 0 is always
                     // last. The writes go through the buttons' click handlers.
                     if (Reg5902[16] != Old[16] || Reg5902A[16] != OldA[16] || Reg5902B[16] != OldB[16] || Reg5902C[16] != OldC[16]) { R165902Button.PerformClick(); } //only write the registers that have changed...concern about flashing of pll
                     if (Reg5902[15] != Old[15] || Reg5902A[15] != OldA[15] || Reg5902B[15] != OldB[15] || Reg5902C[15] != OldC[15]) { R155902Button.PerformClick(); }
                     if (Reg5902[14] != Old[14] || Reg5902A[14] != OldA[14] || Reg5902B[14] != OldB[14] || Reg5902C[14] != OldC[14]) { R145902Button.PerformClick(); }
                     if (Reg5902[13] != Old[13] || Reg5902A[13] != OldA[13] || Reg5902B[13] != OldB[13] || Reg5902C[13] != OldC[13]) { R135902Button.PerformClick(); }
                     if (Reg5902[12] != Old[12]) { R125902Button.PerformClick(); }
                     if (Reg5902[11] != Old[11]) { R115902Button.PerformClick(); }

                     // Registers 9 and 10 are constants, so they compare equal on every pass after
                     // the first.
                     if (Reg5902[10] != Old[10]) { R105902Button.PerformClick(); }
                     if (Reg5902[9] != Old[9]) { R95902Button.PerformClick(); }
                     if (Reg5902[8] != Old[8]) { R85902Button.PerformClick(); }
                     if (Reg5902[7] != Old[7]) { R75902Button.PerformClick(); }
                     if (Reg5902[6] != Old[6]) { R65902Button.PerformClick(); }
                     if (Reg5902[5] != Old[5]) { R55902Button.PerformClick(); }
                     if (Reg5902[4] != Old[4]) { R45902Button.PerformClick(); }
                     if (Reg5902[3] != Old[3]) { R35902Button.PerformClick(); }
                     if (Reg5902[2] != Old[2]) { R25902Button.PerformClick(); }
                     if (Reg5902[1] != Old[1]) { R15902Button.PerformClick(); }
                     if (Reg5902[0] != Old[0]) { R05902Button.PerformClick(); }

                 }
           
             // This runs again after any auto-write clicks, so the limit flags reflect the state
             // after those handlers have run.
             Limit_Check();

            

         }

        //========================= USB routnes

        private void ConnectDeviceButton_Click(object sender, EventArgs e)
        {
            if (USBselector.Checked) { Connect_CyUSB(); }
            if (SDPSelector.Checked) { Connect_SDP(); }
        }

        const byte LE = 0x01; // the controller's GPIO pin that drives the chip's LE

        // Writes one register word to the connected board.
        private void WriteToDevice(UInt32 data)
        {
            XferSuccess = false;
            if (protocol)
            {
                // LE low, the word, LE high: the chip latches the word when LE rises
                g_session.Clear(LE);
                session.Write(data);
                g_session.Set(LE);
                XferSuccess = true;
            }
            else if (FirmwareLoaded && connectedDevice != null)
            {
                // the USB adapter takes the word's 4 bytes, least significant first
                byte[] buffer = { (byte)data, (byte)(data >> 8), (byte)(data >> 16), (byte)(data >> 24) };
                int length = buffer.Length;
                XferSuccess = connectedDevice.ControlEndPt.XferData(ref buffer, ref length);
            }
            if (XferSuccess) { log("0x" + data.ToString("X8") + " written to device."); }
            else { log("Writing failed."); }
        }

        // Write button n: registers 13 to 16 exist once per curve set, so A, B and C go before set 0.
        private void WriteRegister(int n, TextBox box)
        {
            if (n >= 13) { WriteToDevice(Reg5902A[n]); WriteToDevice(Reg5902B[n]); WriteToDevice(Reg5902C[n]); }
            WriteToDevice(Reg5902[n]);
            box.BackColor = SystemColors.Control;
        }

        public void Connect_CyUSB()
        {
            // This runs on the UI thread. DoEvents lets the status label paint before the device
            // work starts.
            log("Attempting USB board connection...");
            FirmwareLoaded = false;
            ConnectingLabel.Visible = true;
            Application.DoEvents();
            // These numbers index the device list together with 0x456. The backup ID uses a
            // different firmware image.
            int default_fw_pid = 0xB40D; // PID = 46093;  the Product ID
            int backup_fw_pid = 0xB403; // PID = 46083 this will download firmware if the first one fails. edit for your board

            // The cast returns null when no FX2 device with the default ID is present. That null
            // sends the code to the backup ID.
            connectedDevice = usbDevices[0x456, default_fw_pid] as CyFX2Device;

            if (connectedDevice != null)
            {
                // The hex image is loaded from the application folder. If the file or the download
                // fails, FirmwareLoaded is false and only the failure message is logged.
                FirmwareLoaded = connectedDevice.LoadExternalRam(Application.StartupPath + @"\adf4xxx_usb_fw_2_0.hex");
            }
            else // try backup firmware
            {
                connectedDevice = usbDevices[0x456, backup_fw_pid] as CyFX2Device;
                if (connectedDevice != null) { FirmwareLoaded = connectedDevice.LoadExternalRam(Application.StartupPath + @"\adf4xxx_usb_fw_1_0.hex"); }
            }

            // FirmwareLoaded is cleared at the start of this method, so a result left over from
            // an earlier attach cannot pass this check.
            if (FirmwareLoaded)
            {
                log("Firmware loaded.");

                // This prepares a vendor request to the device, with code 0xDD and value and index
                // both 0. Later transfers go out with these endpoint settings.
                connectedDevice.ControlEndPt.Target = CyConst.TGT_DEVICE;
                connectedDevice.ControlEndPt.ReqType = CyConst.REQ_VENDOR;
                connectedDevice.ControlEndPt.Direction = CyConst.DIR_TO_DEVICE;
                connectedDevice.ControlEndPt.ReqCode = 0xDD;
                connectedDevice.ControlEndPt.Value = 0x00;
                connectedDevice.ControlEndPt.Index = 0x00;
                DeviceConnectionStatus.Text = connectedDevice.FriendlyName + " connected.";
                DeviceConnectionStatus.ForeColor = System.Drawing.Color.Green;
                log("USB adapter board connected.");
                ConnectDeviceButton.Enabled = false;

                // Setting protocol to false selects the control transfer protocol 1 format for the
                // transfers that follow.
                protocol = false; // assume USB control transfer protocol 1, which is what I used to define the software control transfers

                USBDelayBar.Visible = true;
                // This is a five-second wait in one-second steps. The UI thread is blocked during
                // each Sleep, and DoEvents only repaints between them.
                System.Threading.Thread.Sleep(1000);
                USBDelayBar.Value = 20;
                Application.DoEvents();

                System.Threading.Thread.Sleep(1000);

                USBDelayBar.Value = 40;
                Application.DoEvents();

                System.Threading.Thread.Sleep(1000);
                USBDelayBar.Value = 60;
                Application.DoEvents();

                //===============================
                System.Threading.Thread.Sleep(1000);
                USBDelayBar.Value = 80;
                Application.DoEvents();

                System.Threading.Thread.Sleep(1000);
                USBDelayBar.Value = 100;
                Application.DoEvents();
                USBDelayBar.Visible = false;

                log("USB ready.");

            }
            else { log("No USB adapter board attached. Try unplugging and re-plugging the USB cable."); }
            ConnectingLabel.Visible = false;
        }

        //========================= SDP routines

        public void Connect_SDP()
        {
            log("Attempting SDP connection...");
            try
            {
                sdp = new CsaController();
                session = new Spi(sdp);
                g_session = new Gpio(sdp);
            }
            catch
            {
                log("SDP connection failed.");
                return;
            }
            protocol = true;
            ConnectDeviceButton.Enabled = false;
            DeviceConnectionStatus.Text = "SDP controller connected.";
            DeviceConnectionStatus.ForeColor = Color.Green;
            log("SDP connected.");
        }

         void usbDevices_DeviceAttached(object sender, EventArgs e)
        {
            // FirmwareLoaded is cleared first so an earlier success cannot make this attach look
            // loaded.
            FirmwareLoaded = false;
            ConnectingLabel.Visible = true;
            int default_fw_pid = 0xB40D; // PID = 46093;  the Product ID
            int backup_fw_pid = 0xB403; // PID = 46083 this will download firmware if the first one fails. edit for your board

            // This is the same default-then-backup lookup and firmware load as in Connect_CyUSB.
            connectedDevice = usbDevices[0x456, default_fw_pid] as CyFX2Device;

            if (connectedDevice != null)
            {
                FirmwareLoaded = connectedDevice.LoadExternalRam(Application.StartupPath + @"\adf4xxx_usb_fw_2_0.hex");
            }
            else // try backup firmware
            {
                connectedDevice = usbDevices[0x456, backup_fw_pid] as CyFX2Device;
                if (connectedDevice != null) { FirmwareLoaded = connectedDevice.LoadExternalRam(Application.StartupPath + @"\adf4xxx_usb_fw_1_0.hex"); }
            }

            if (FirmwareLoaded)
            {
                log("Firmware loaded.");

                connectedDevice.ControlEndPt.Target = CyConst.TGT_DEVICE;
                connectedDevice.ControlEndPt.ReqType = CyConst.REQ_VENDOR;
                connectedDevice.ControlEndPt.Direction = CyConst.DIR_TO_DEVICE;
                connectedDevice.ControlEndPt.ReqCode = 0xDD;
                connectedDevice.ControlEndPt.Value = 0x00;
                connectedDevice.ControlEndPt.Index = 0x00;
                DeviceConnectionStatus.Text = connectedDevice.FriendlyName + " connected.";
                DeviceConnectionStatus.ForeColor = System.Drawing.Color.Green;
                log("USB adapter board connected.");
                ConnectDeviceButton.Enabled = false;

                protocol = false; // assume USB control transfer protocol 1, which is what I used to define the software control transfers

                USBDelayBar.Visible = true;
                System.Threading.Thread.Sleep(1000);
                USBDelayBar.Value = 20;
                Application.DoEvents();

                System.Threading.Thread.Sleep(1000);

                USBDelayBar.Value = 40;
                Application.DoEvents();

                System.Threading.Thread.Sleep(1000);
                USBDelayBar.Value = 60;
                Application.DoEvents();

                //===============================
                System.Threading.Thread.Sleep(1000);
                USBDelayBar.Value = 80;
                Application.DoEvents();

                System.Threading.Thread.Sleep(1000);
                USBDelayBar.Value = 100;
                Application.DoEvents();
                USBDelayBar.Visible = false;

                log("USB ready.");

            }
            else
            {
                log("No USB adapter board attached. Try unplugging and re-plugging the USB cable.");

            }
            ConnectingLabel.Visible = false;
        }

       

        void usbDevices_DeviceRemoved(object sender, EventArgs e)
        {
            // The cast gives null if the event is not a USBEventArgs. FriendlyName is read from it
            // only when USBselector is checked.
            USBEventArgs usb = e as USBEventArgs;
            
            log("USB device removal detected.");
            
            if (USBselector.Checked)
            {
                DeviceConnectionStatus.Text = usb.FriendlyName + " removed.";
                DeviceConnectionStatus.ForeColor = Color.Tomato;
            }
            // The device reference is always dropped and the connect button re-enabled, even when
            // the status text is left unchanged.
            connectedDevice = null;
            ConnectDeviceButton.Enabled = true;
       }
    }
}
