/*
 * Drives a multi-channel source-measure instrument through a byte-command link. Each method builds
 * a short fixed-length frame, hands it to SendMsg, then sleeps in 1 ms steps until
 * MsgHasBeenReceived is set and reads the answer from the shared retMsg buffer. Setters turn
 * volts, currents, temperatures and IV results into DAC codes or fixed-point integers. Getters
 * turn reply bytes back into volts, amperes or floats, using per-channel calibration slopes and
 * intercepts that GetCalibrationValues reads from the device. Most methods send nothing and return
 * zero when Declarations.IsDemoMode is set. Shared state is activeUnit, which SetActiveUnit
 * changes only after the device echoes the new unit, and setVoltage, which the voltage setters
 * record for the error check in GetVoltageAndCurrent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using System.Windows;
using telvoTro;
using System.Threading;
using System.CodeDom;
using System.Windows.Media.Media3D;
using telvoTro.Globals;

namespace telvoTro.Models
{
    /// <summary>
    /// Instrument wrapper that also implements ISMU. Frames beginning 0x66 are six bytes long and
    /// frames beginning 0x90,0x90 are seven bytes long; both end in the same trailing byte. Value
    /// bytes are placed high byte first.
    /// </summary>
    public class SMU8CH : TaltezoInstrument, ISMU
    {
        /// <summary>
        /// Set to this instance in the constructor, so callers holding the property reach this same
        /// object.
        /// </summary>
        public TaltezoInstrument taltezo { get; set; }
        /// <summary>
        /// Raised again for every NewStatusAvailable event of the base, with this instance as the
        /// sender.
        /// </summary>
        public event EventHandler<MyStatusEventArgs> OnStatusAvailable;

        /// <summary>
        /// Unit index the link currently addresses. It changes only through SetActiveUnit after the
        /// reply confirms it. The display methods refuse to send unless it is 8.
        /// </summary>
        public int activeUnit { get; set; } = 0;
        public int UIDN0 { get; set; } = 0;
        
        public bool HasDatalogger { get; set; } = false;
        public int NumChannels { get; set; } = 4;
        /// <summary>
        /// Public field kept apart from the UIDN0 property.
        /// </summary>
        public int IDN = 0;

        public Brush SMUcolor { get; set; } = Brushes.Blue;
        // Very useful (hardware ranges)
        public int[] VoltHardwareScale { get; set; } = new int[8];
        public int[] CurrentHardwareScale { get; set; } = new int[8];
        
        public List<string> VoltageRanges { get; set; } = new List<string>();
        public List<string> CurrentRanges { get; set; } = new List<string>();

        /// <summary>
        /// Display labels for the 8-channel board: four voltage ranges, each half the previous one.
        /// </summary>
        public List<string> VoltageRanges_8CH= new List<string>
        {
            "±5 V",
            "±2.5 V",
            "±1.25 V",
            "±0.625 V",
        };
        /// <summary>
        /// Four current labels, matching the four voltage labels one-to-one by index.
        /// </summary>
        public List<string> CurrentRanges_8CH= new List<string>
        {
            "±40 mA",
            "±20 mA",
            "±10 mA",
            "±5 mA",
        };

        /// <summary>
        /// Labels for the 4-channel board: six voltage ranges, halving from ±17.5 V after the first
        /// step.
        /// </summary>
        public List<string> VoltageRanges_4CH = new List<string>
        {
            "±17.5 V",
            "±8.75 V",
            "±5 V",
            "±2.5 V",
            "±1.25 V",
            "±0.625 V",
        };
        /// <summary>
        /// Twelve current labels for the 4-channel board, from ±1 A down to ±1.25 mA.
        /// </summary>
        public List<string> CurrentRanges_4CH = new List<string>
        {
            "±1 A",
            "±500 mA",
            "±250 mA",
            "±125 mA",
            "±100 mA",
            "±50 mA",
            "±25 mA",
            "±12.5 mA",
            "±10 mA",
            "±5 mA",
            "±2.5 mA",
            "±1.25 mA",
        };

        /// <summary>
        /// Last voltage sent by SetVoltage or SetVoltageSync. GetVoltageAndCurrent treats an
        /// all-zero reply as an error only when this is non-zero.
        /// </summary>
        private double setVoltage = 0;
        /// <summary>
        /// Noise source for GetVoltageAndCurrentDemo.
        /// </summary>
        private Random rnd = new Random();


        /// <summary>
        /// Wires the base class status event to OnStatusChanged, so listeners on OnStatusAvailable
        /// receive every status the base raises.
        /// </summary>
        public SMU8CH()
        {   
            // Constructor
            taltezo = this;
            this.NewStatusAvailable += OnStatusChanged;
        }

        /// <summary>
        /// Relays the base status event. The null-conditional call does nothing when no one has
        /// subscribed.
        /// </summary>
        public void OnStatusChanged(object sender, MyStatusEventArgs e)
        {
            OnStatusAvailable?.Invoke(this, e);
        }

        public ViewModels.TempHumSensorVM tempHumSensor { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Sends the current date and time to the display as two frames, date first and then time.
        /// Each frame waits for its reply before the next is sent.
        /// </summary>
        public void SetDateAndTimeForScreen()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                // Only unit 8 accepts these 0x90-framed commands. Any other active unit gets a
                // message box and nothing is sent.
                if (activeUnit != 8) { MessageBox.Show("wrong unit"); return; }

                // Packs the date into one integer: the day sits in bits 0–4 (at most 31), the
                // month in bits 5–8 (32×12 stays below 512), and the years since 2000 start at bit
                // 9.
                int boardDate = DateTime.Now.Day + 32 * DateTime.Now.Month + 512 * (DateTime.Now.Year - 2000);
                // On a little-endian host, time[0] is the low byte. The frame sends time[1] then
                // time[0], so the two low bytes go high first.
                byte[] time = BitConverter.GetBytes(boardDate);
                byte[] cmd = { 0x90, 0x90, 0x46, time[1], time[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                // Hour and minute each fit in one byte, so only element 0 of each array is used.
                byte[] minutes = BitConverter.GetBytes(DateTime.Now.Minute);
                byte[] hours = BitConverter.GetBytes(DateTime.Now.Hour);
                cmd = new byte[] { 0x90, 0x90, 0x47, hours[0], minutes[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Turns a per-channel on/off array into one bitmask byte for the display.
        /// </summary>
        public void SetActiveChannelsOnScreen(bool[] channelStatus)
        {
            // boolArray[0] = CH1, boolArray[1] = CH2, ...
            if (!Globals.Declarations.IsDemoMode)
            {
                if (activeUnit != 8) { MessageBox.Show("wrong unit"); return; }

                // Bit i is set when channelStatus[i] is true. For example, {true, false, true}
                // gives 1 + 4 = 5.
                byte stateByte = 0;
                for (int i = 0; i < channelStatus.Length; i++)
                {
                    if (channelStatus[i])
                    {
                        stateByte += (byte)Math.Pow(2, i);
                    }
                }
                byte[] cmd = new byte[] { 0x90, 0x90, 0x48, 0x00, stateByte, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Writes one channel's PCE, Voc, Isc and FF to the display as four 16-bit register writes.
        /// The register for each value is a base address plus cellIndex, so cellIndex 2 targets
        /// 0x6A, 0x52, 0x5A and 0x62.
        /// </summary>
        public void SetIVparametersForChannelOnScreen(int cellIndex, double PCE, double Voc, double Isc, double FF)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                if (activeUnit != 8) { MessageBox.Show("wrong unit"); return; }

                byte[] reg = BitConverter.GetBytes(0x68 + cellIndex);
                // Scales a percentage to a 16-bit fraction. For example, PCE 20 gives 20/100 ×
                // 65536 = 13107.2, which floors to 13107 (0x3333).
                ushort PCESend = (ushort)(Math.Floor(PCE / 100 * 65536));
                byte[] pceArr = BitConverter.GetBytes(PCESend);
                byte[] cmd = new byte[] { 0x90, 0x90, reg[0], pceArr[1], pceArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                reg = BitConverter.GetBytes(0x50 + cellIndex);
                // Voc 0.6 gives 4915.2, which floors to 4915.
                ushort VocSend = (ushort)(Math.Floor(Voc * 8192)); // 8192 = 65536/8
                byte[] vocArr = BitConverter.GetBytes(VocSend);
                cmd = new byte[] { 0x90, 0x90, reg[0], vocArr[1], vocArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                reg = BitConverter.GetBytes(0x58 + cellIndex);
                // The sign of Isc is dropped before scaling. For example, an absolute value of 25
                // gives 25600.
                ushort IscSend = (ushort)(Math.Floor(Math.Abs(Isc) * 1024)); // 1024 = 65536/64
                byte[] iscArr = BitConverter.GetBytes(IscSend);
                cmd = new byte[] { 0x90, 0x90, reg[0], iscArr[1], iscArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                reg = BitConverter.GetBytes(0x60 + cellIndex);
                // Uses the same percentage scaling as PCE. For example, FF 75 gives 49152.
                ushort FFSend = (ushort)(Math.Floor(FF / 100 * 65536));
                byte[] ffArr = BitConverter.GetBytes(FFSend);
                cmd = new byte[] { 0x90, 0x90, reg[0], ffArr[1], ffArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Selects the voltage amplifier gain as 2^vpgaIndex. Index 2 sends gain 4 as bytes 0x00,
        /// 0x04.
        /// </summary>
        public void SetVPGA(int vpgaIndex)
        {            
            if (vpgaIndex < 0 || vpgaIndex > 3) MessageBox.Show("wrong vpga index");

            int vpga = (int)Math.Pow(2, vpgaIndex);
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] vpgaArr = BitConverter.GetBytes(vpga);
                byte[] cmd = new byte[] { 0x66, 0x43, vpgaArr[1], vpgaArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Selects the current amplifier gain the same way as SetVPGA, but with command byte 0x44.
        /// </summary>
        public void SetCPGA(int cpgaIndex)
        {           
            if (cpgaIndex < 0 || cpgaIndex > 3) MessageBox.Show("wrong cpga index");

            int cpga = (int)Math.Pow(2, cpgaIndex);
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cpgaArr = BitConverter.GetBytes(cpga);
                byte[] cmd = new byte[] { 0x66, 0x44, cpgaArr[1], cpgaArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Maps the mode to its command byte. A mode not listed keeps the default 0x10, which is
        /// the same byte as VFIX.
        /// </summary>
        public void SetMode(SMUmode mode)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte cmdByte = 0x10;
                switch (mode)
                {
                    case SMUmode.VFIX:
                        cmdByte = 0x10;
                        break;
                    case SMUmode.MPPT:
                        cmdByte = 0x1F;
                        break;
                    case SMUmode.SYNC:
                        cmdByte = 0x20;
                        break;
                }
                byte[] cmd = new byte[] { 0x66, 0x2D, 0x00, cmdByte, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Queries the mode and maps reply byte 4 back to SMUmode. Any unrecognised byte is
        /// reported as VFIX. This query is sent even in demo mode.
        /// </summary>
        public SMUmode GetMode()
        {
            byte[] cmd = new byte[] { 0x66, 0x2E, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

            switch (retMsg[4])
            {
                case 0x10: return SMUmode.VFIX;
                case 0x1F: return SMUmode.MPPT;
                case 0x20: return SMUmode.SYNC;
            }
            return SMUmode.VFIX;
        }

        /// <summary>
        /// Enables the output with value 0x01. In 4-wire mode the value is 0x03, which also sets
        /// bit 1.
        /// </summary>
        public void SetOutputON(bool is4wire)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x46, 0x00, 0x01, 0x00, 52 };
                if (is4wire) cmd = new byte[] { 0x66, 0x46, 0x00, 0x03, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        public void SetOutputOFF()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x46, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Sends the output-state query. The reply is left in retMsg for the caller to read.
        /// </summary>
        public void GetOutputState()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x45, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Converts a target voltage into a DAC code with the channel's DAC intercept and slope,
        /// and clamps the code to 0..16383 (14 bits). For example, with intercept −8 and slope
        /// 0.001, a target of 1 V gives 9000.
        /// </summary>
        public void SetVoltage(double Voltage, ViewModels.Channel ch)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                int iDAC = (int)((Voltage - ch.CalibrationParameters.DACinter) / ch.CalibrationParameters.DACslope);
                if (iDAC < 0) iDAC = 0;
                if (iDAC > 16383) iDAC = 16383;

                byte[] dacArr = BitConverter.GetBytes(iDAC);
                byte[] cmd = new byte[] { 0x66, 0x2B, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                // Recorded only after the frame has been acknowledged, for the zero-reply check in
                // GetVoltageAndCurrent.
                setVoltage = Voltage;
            }
        }

        /// <summary>
        /// Sends the voltage as a 16-bit two's-complement value with 12 fractional bits, without
        /// calibration. The usable range is about ±8 V.
        /// </summary>
        public void SetVoltageSync(double Voltage)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                int iDAC = 0;
                // For example, 1.5 V gives 6144 (0x1800), and −1 V gives −4096 + 65536 = 61440
                // (0xF000).
                if (Voltage >= 0) // * 2 ^ 12 ( = 65536 / 16)
                {iDAC = (int)(Voltage * Math.Pow(2, 12));} 
                else
                {iDAC = (int)(Voltage * Math.Pow(2, 12) + Math.Pow(2, 16));}

                byte[] dacArr = BitConverter.GetBytes(iDAC);
                byte[] cmd = new byte[] { 0x66, 0x2A, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                setVoltage = Voltage;
            }
        }

        /// <summary>
        /// Synthetic IV curve for demo mode: a flat −40 current below 0.6, then a rising parabola,
        /// each with up to 1 of random noise. For example, V = 0.7 gives (40 × 0.1)² − 40 = −24
        /// plus noise.
        /// </summary>
        public Point GetVoltageAndCurrentDemo(double Voltage)
        {
            if (Voltage < 0.6)
                return new Point(Voltage, -40 + 1* rnd.NextDouble());
            else
                return new Point(Voltage, Math.Pow(40 * (Voltage - 0.6), 2) - 40 + 1 * rnd.NextDouble());

        }

        /// <summary>
        /// Reads one voltage/current pair and converts it to calibrated values. The gain indices
        /// come from the channel's ivParameters, so they must match the gains last set with SetVPGA
        /// and SetCPGA, or the scaling is wrong.
        /// </summary>
        public Point GetVoltageAndCurrent(ViewModels.Channel ch)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x2C, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                // An all-zero reply while a non-zero voltage has been set shows a reset prompt.
                // The method still goes on to decode the reply.
                if (setVoltage != 0 && retMsg[3] == 0 && retMsg[4] == 0 & retMsg[5] == 0 && retMsg[6] == 0)
                {
                    MessageBox.Show("Signal value error.\nPlease reset the SMU", "Error");
                }

                int vpgaIndex = ch.ivParameters.vpgaIndex;
                int cpgaIndex = ch.ivParameters.cpgaIndex;

                // Turns the gain index into the divisor. For example, index 3 gives 8.
                int vpga = (int)Math.Pow(2, vpgaIndex);
                int cpga = (int)Math.Pow(2, cpgaIndex);

                // Reply byte 3 is the high byte and byte 4 the low byte of a 16-bit ADC reading.
                // The two zero bytes keep the result positive, 0..65535.
                byte[] arr = { retMsg[4], retMsg[3], 0x00, 0x00 };
                int vADC = BitConverter.ToInt32(arr, 0);
                double voltage = 0;
                // Readings from 32768 up are negative in two's complement. Each step is 0.0625 mV,
                // divided by the gain. For example, 1600 at gain 1 gives 0.1 V, and 0x8000 gives
                // −2.048 V.
                if (vADC < Math.Pow(2, 15))
                {
                    voltage = (vADC * 0.0625 / 1000) / vpga; //[V]
                }
                else
                {
                    voltage = -(Math.Pow(2, 16) - vADC) * 0.0625 * 1E-3 / vpga;
                }

                // The calibration arrays are indexed by gain index, so each gain has its own slope
                // and intercept.
                double Vslope = ch.CalibrationParameters.Vslope[vpgaIndex];
                double Vinter = ch.CalibrationParameters.Vinter[vpgaIndex];
                double Vmeas = voltage * Vslope + Vinter;

                // The current channel uses the same 16-bit decoding, from reply bytes 5 (high) and
                // 6 (low).
                byte[] arr2 = { retMsg[6], retMsg[5], 0x00, 0x00 };
                int cADC = BitConverter.ToInt32(arr2, 0);
                if (cADC < Math.Pow(2, 15))
                {
                    //current = cADC*APGA/2^15*0.0625
                    voltage = (cADC * 0.0625 / 1000) / cpga; //[V]
                }
                else
                {
                    voltage = -(Math.Pow(2, 16) - cADC) * 0.0625 * 1E-3 / cpga; //[V]
                }

                double Cslope = ch.CalibrationParameters.Cslope[cpgaIndex];
                double Cinter = ch.CalibrationParameters.Cinter[cpgaIndex];
                // The calibrated current is negated before it is returned.
                double Cmeas = -(voltage * Cslope + Cinter);

                return new Point(Vmeas, Cmeas); // [V] and [A]
            }
            else return new Point(0, 0);
        }

        /// <summary>
        /// Same decoding and calibration as GetVoltageAndCurrent. The difference is that command
        /// 0x33 fetches the pair from the device's tracking mode, and there is no zero-reply check.
        /// </summary>
        public Point GetMPPvoltageAndCurrent(ViewModels.Channel ch)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x33, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                int vpgaIndex = ch.ivParameters.vpgaIndex;
                int cpgaIndex = ch.ivParameters.cpgaIndex;

                int vpga = (int)Math.Pow(2, vpgaIndex);
                int cpga = (int)Math.Pow(2, cpgaIndex);

                byte[] arr = { retMsg[4], retMsg[3], 0x00, 0x00 };
                int vADC = BitConverter.ToInt32(arr, 0);
                double voltage = 0;
                if (vADC < Math.Pow(2, 15))
                {
                    voltage = (vADC * 0.0625 / 1000) / vpga; //[V]
                }
                else
                {
                    voltage = -(Math.Pow(2, 16) - vADC) * 0.0625 * 1E-3 / vpga;
                }

                double vMeas = voltage * ch.CalibrationParameters.Vslope[vpgaIndex] + ch.CalibrationParameters.Vinter[vpgaIndex];

                byte[] arr2 = { retMsg[6], retMsg[5], 0x00, 0x00 };
                int cADC = BitConverter.ToInt32(arr2, 0);
                if (cADC < Math.Pow(2, 15))
                {
                    //current = cADC*APGA/2^15*0.0625
                    voltage = (cADC * 0.0625 / 1000) / cpga; //[V]
                }
                else
                {
                    voltage = -(Math.Pow(2, 16) - cADC) * 0.0625 * 1E-3 / cpga; //[V]
                }

                double cMeas = -(voltage * ch.CalibrationParameters.Cslope[cpgaIndex] + ch.CalibrationParameters.Cinter[cpgaIndex]);

                return new Point(vMeas, cMeas); // [V] and [mA]
            }
            else return new Point(0, 0);
        }

        /// <summary>
        /// Reads temperature and humidity from an SHT31 sensor, using that sensor's standard
        /// conversion formulas. A reply with four zero bytes is returned as (0, 0).
        /// </summary>
        public Point GetTempHumFromSHT31Sensor()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x90, 0x90, 0x2A, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                if (retMsg[3] == 0 && retMsg[4] == 0 && retMsg[5] == 0 && retMsg[6] == 0) return new Point (0, 0);

                else
                {
                    byte[] tempArr = { retMsg[4], retMsg[3], 0x00, 0x00 };
                    int tempInt = BitConverter.ToInt32(tempArr, 0);
                    // For example, a raw value of 26214 gives 26214 × 175 / 65535 − 45 = 25.0
                    // degrees.
                    double T = tempInt * 175.0 / 65535 - 45;

                    byte[] humArr = { retMsg[6], retMsg[5], 0x00, 0x00 };
                    int humInt = BitConverter.ToInt32(humArr, 0);
                    // For example, a raw value of 32768 gives about 50 percent humidity.
                    double H = humInt * 100.0 / 65535;

                    return new Point(T, H);
                }

            }
            else return new Point(0, 0);
        }

        /// <summary>
        /// Like GetVoltageAndCurrent, but sends index in the request frame, high byte first, to
        /// fetch one numbered ADC reading. There is no zero-reply check.
        /// </summary>
        public Point GetVoltageAndCurrentADC(int index, ViewModels.Channel ch)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] idx = BitConverter.GetBytes(index);
                byte[] cmd = new byte[] { 0x66, 0x28, idx[1], idx[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                int vpgaIndex = ch.ivParameters.vpgaIndex;
                int cpgaIndex = ch.ivParameters.cpgaIndex;

                int vpga = (int)Math.Pow(2, vpgaIndex);
                int cpga = (int)Math.Pow(2, cpgaIndex);

                byte[] arr = { retMsg[4], retMsg[3], 0x00, 0x00 };
                int vADC = BitConverter.ToInt32(arr, 0);
                double voltage = 0;
                if (vADC < Math.Pow(2, 15))
                {
                    voltage = (vADC * 0.0625 / 1000) / vpga; //[V]
                }
                else
                {
                    voltage = -(Math.Pow(2, 16) - vADC) * 0.0625 * 1E-3 / vpga;
                }

                double Vmeas = voltage * ch.CalibrationParameters.Vslope[vpgaIndex] + ch.CalibrationParameters.Vinter[vpgaIndex];

                byte[] arr2 = { retMsg[6], retMsg[5], 0x00, 0x00 };
                int cADC = BitConverter.ToInt32(arr2, 0);
                if (cADC < Math.Pow(2, 15))
                {
                    //current = cADC*APGA/2^15*0.0625
                    voltage = (cADC * 0.0625 / 1000) / cpga; //[V]
                }
                else
                {
                    voltage = -(Math.Pow(2, 16) - cADC) * 0.0625 * 1E-3 / cpga; //[V]
                }

                double Cmeas = -(voltage * ch.CalibrationParameters.Cslope[cpgaIndex] + ch.CalibrationParameters.Cinter[cpgaIndex]);
                
                return new Point(Vmeas, Cmeas); // [V] and [A]
            }
            else return new Point(0, 0);
        }

        /// <summary>
        /// Switches the addressed unit and returns true only when the device echoes the new index.
        /// It returns false in demo mode and returns true at once, sending nothing, when the unit
        /// is already active.
        /// </summary>
        public bool SetActiveUnit(int unitIndex)
        {            
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] unitIndexArr = BitConverter.GetBytes(unitIndex);

                if (unitIndex == activeUnit)
                    return true;

                // Moving to unit 8 takes two frames: a 0x66 frame sent without waiting, a 100 ms
                // pause, then the 0x90 frame whose reply is awaited.
                if (unitIndex == 8)
                {
                    byte[] cmd = new byte[] { 0x66, 0x29, 0x00, 0x8, 0x00, 52 };
                    SendMsg(cmd);
                    Thread.Sleep(100);
                    cmd = new byte[] { 0x90, 0x90, 0x29, 0x00, 0x8, 0x00, 52 };
                    SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                }
                else if (activeUnit == 8)
                {
                    byte[] cmd = new byte[] { 0x90, 0x90, 0x29, 0x00, 0xff, 0x00, 52 };
                    SendMsg(cmd);
                    Thread.Sleep(100);
                    cmd = new byte[] { 0x66, 0x29, unitIndexArr[1], unitIndexArr[0], 0x00, 52 };
                    SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                }
                else
                {
                    byte[] cmd = new byte[] { 0x66, 0x29, unitIndexArr[1], unitIndexArr[0], 0x00, 52 };
                    SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                }

                // and confirm new unitIndex and iDN
                byte[] unit = { retMsg[4], retMsg[3], 0x00, 0x00 };
                int iDN = BitConverter.ToInt32(unit, 0);

                if (iDN == unitIndex)
                {
                    activeUnit = unitIndex;
                    return true;
                }
                else
                {
                    MessageBox.Show("Error in changing active unit");
                    return false;
                }
            }
            else
            {
                return false;
            }


        }

        /// <summary>
        /// Scales a limit in mA to a 12-bit code with 40 mA as full scale. For example, 10 mA gives
        /// 1023.75, which truncates to 1023. The sign is dropped and the code is capped at 4095.
        /// </summary>
        public void SetCurrentLimit8CH(double currLimit)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                int ciDAC = Math.Abs((int)(currLimit * 4095 / 40)); // [mA]
                if (ciDAC < 0) ciDAC = 0;
                if (ciDAC > 4095) ciDAC = 4095;

                byte[] dacArr = BitConverter.GetBytes(ciDAC);
                byte[] cmd = new byte[] { 0x66, 0x07, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Reads the whole calibration set into the channel's CalibrationParameters. The
        /// fixed-point exponents (q values) are read first, because every later raw value is
        /// decoded with them. None of this is skipped in demo mode.
        /// </summary>
        public void GetCalibrationValues(ViewModels.Channel ch)
        {
            // get corresponing calibration
            CalibrationParameters calibParams = ch.CalibrationParameters;

            // get UIDN to check the connection and also to compare to main board UIDN
            calibParams.UIDN = GetUIDN();

            // get q scale values
            byte[] cmd = new byte[] { 0x66, 0x3E, 0x00, 0x00, 0x00, 52 };
            // One reply carries four exponents, one per byte: Vmin, Vmax, Cmin and Cmax.
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            calibParams.qVmin = retMsg[3];
            calibParams.qVmax = retMsg[4];
            calibParams.qCmin = retMsg[5];
            calibParams.qCmax = retMsg[6];

            cmd = new byte[] { 0x66, 0x34, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            // 32-bit values arrive most significant byte first in reply bytes 3..6. The reversed
            // array lets BitConverter read them on a little-endian host.
            int iTemp = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.Vmin = CalcDblFromQint(iTemp, calibParams.qVmin);

            cmd = new byte[] { 0x66, 0x35, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            iTemp = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.Vmax = CalcDblFromQint(iTemp, calibParams.qVmax);

            cmd = new byte[] { 0x66, 0x36, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            iTemp = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.Cmin = CalcDblFromQint(iTemp, calibParams.qCmin);

            cmd = new byte[] { 0x66, 0x37, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            iTemp = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.Cmax = CalcDblFromQint(iTemp, calibParams.qCmax);

            // Per-gain exponents: one byte for each of the four gain indices.
            cmd = new byte[] { 0x66, 0x3F, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            calibParams.qVslope[0] = retMsg[3];
            calibParams.qVslope[1] = retMsg[4];
            calibParams.qVslope[2] = retMsg[5];
            calibParams.qVslope[3] = retMsg[6];

            cmd = new byte[] { 0x66, 0x41, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            calibParams.qVinter[0] = retMsg[3];
            calibParams.qVinter[1] = retMsg[4];
            calibParams.qVinter[2] = retMsg[5];
            calibParams.qVinter[3] = retMsg[6];

            cmd = new byte[] { 0x66, 0x40, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            calibParams.qCslope[0] = retMsg[3];
            calibParams.qCslope[1] = retMsg[4];
            calibParams.qCslope[2] = retMsg[5];
            calibParams.qCslope[3] = retMsg[6];

            cmd = new byte[] { 0x66, 0x42, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            calibParams.qCinter[0] = retMsg[3];
            calibParams.qCinter[1] = retMsg[4];
            calibParams.qCinter[2] = retMsg[5];
            calibParams.qCinter[3] = retMsg[6];

            // For each gain index i, the gain 2^i is selected first, because the slope and
            // intercept read next belong to whichever gain is currently selected.
            for (int i = 0; i < 4; i++)
            {
                cmd = new byte[] { 0x66, 0x43, 0x00, (byte)Math.Pow(2,i), 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                cmd = new byte[] { 0x66, 0x38, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                iTemp = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.Vslope[i] = CalcDblFromQint(iTemp, calibParams.qVslope[i]);

                cmd = new byte[] { 0x66, 0x39, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                iTemp = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.Vinter[i] = CalcDblFromQint(iTemp, calibParams.qVinter[i]);

                cmd = new byte[] { 0x66, 0x44, 0x00, (byte)Math.Pow(2,i), 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

                cmd = new byte[] { 0x66, 0x3A, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                iTemp = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.Cslope[i] = CalcDblFromQint(iTemp, calibParams.qCslope[i]);

                cmd = new byte[] { 0x66, 0x3B, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                iTemp = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.Cinter[i] = CalcDblFromQint(iTemp, calibParams.qCinter[i]);
            }

            // Puts both amplifiers back to gain 1 after the loop, so the hardware state no longer
            // matches any ivParameters indices chosen earlier.
            cmd = new byte[] { 0x66, 0x43, 0x00, 0x01, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            cmd = new byte[] { 0x66, 0x44, 0x00, 0x01, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }

            cmd = new byte[] { 0x66, 0x49, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            calibParams.qDACslope = retMsg[3];
            calibParams.qDACinter = retMsg[4];

            cmd = new byte[] { 0x66, 0x47, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            iTemp = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            // The raw DAC slope integer is kept next to its decoded value.
            calibParams.iDACslope = iTemp;
            calibParams.DACslope = CalcDblFromQint(iTemp, calibParams.qDACslope);

            cmd = new byte[] { 0x66, 0x48, 0x00, 0x00, 0x00, 52 };
            SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            int iDACinter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.iDACinter = iDACinter;
            calibParams.DACinter = CalcDblFromQint(iDACinter, calibParams.qDACinter);
        }

        /// <summary>
        /// Converts the lower voltage bound with the same DAC mapping and 14-bit clamp as
        /// SetVoltage. Unlike SetVoltage, it does not update setVoltage.
        /// </summary>
        public void SetMPPvMin(double MPP_Vmin, ViewModels.Channel ch)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                int iDAC = (int)((MPP_Vmin - ch.CalibrationParameters.DACinter) / ch.CalibrationParameters.DACslope);
                if (iDAC < 0) iDAC = 0;
                if (iDAC > 16383) iDAC = 16383;

                byte[] dacArr = BitConverter.GetBytes(iDAC);
                byte[] cmd = new byte[] { 0x66, 0x30, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Upper bound counterpart of SetMPPvMin, sent with command byte 0x31.
        /// </summary>
        public void SetMPPvMax(double MPP_Vmax, ViewModels.Channel ch)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                int iDAC = (int)((MPP_Vmax - ch.CalibrationParameters.DACinter) / ch.CalibrationParameters.DACslope);
                if (iDAC < 0) iDAC = 0;
                if (iDAC > 16383) iDAC = 16383;

                byte[] dacArr = BitConverter.GetBytes(iDAC);
                byte[] cmd = new byte[] { 0x66, 0x31, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Sets the low three bits of frame byte 4. SetDataLoggerOutput places its value in byte 3
        /// instead.
        /// </summary>
        public void EnableDataloggerOutputs()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                // enable user and active output
                byte[] cmd = new byte[] { 0x66, 0x01, 0x00, 0x00, 0b00000111, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Returns reply byte 3 directly, as an unscaled byte.
        /// </summary>
        public int GetPGAmA()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x08, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                return retMsg[3];
            }
            else return 0;
        }

        /// <summary>
        /// Uses the same command byte as GetPGAmA, with the gain value placed in byte 3.
        /// </summary>
        public void SetPGAmA(byte pga)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x08, 0x00, pga, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// The reply holds an IEEE single-precision float, most significant byte in retMsg[3],
        /// which CalcDblFrom decodes.
        /// </summary>
        public double GetDataLoggerV10()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x18, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                byte[] arr = { retMsg[6], retMsg[5], retMsg[4], retMsg[3] };
                return CalcDblFrom(arr);
            }
            else return 0;
        }

        public double GetDataLoggerV5()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x19, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                byte[] arr = { retMsg[6], retMsg[5], retMsg[4], retMsg[3] };
                return CalcDblFrom(arr);
            }
            else return 0;
        }

        public double GetDataLoggerV1()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x1A, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                byte[] arr = { retMsg[6], retMsg[5], retMsg[4], retMsg[3] };
                return CalcDblFrom(arr);
            }
            else return 0;
        }

        public double GetDataLoggermA()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x1B, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                byte[] arr = { retMsg[6], retMsg[5], retMsg[4], retMsg[3] };
                return CalcDblFrom(arr);
            }
            else return 0;
        }

        /// <summary>
        /// Reads a resistance and converts it to temperature by inverting the Callendar–Van Dusen
        /// quadratic for R0 = 100, which is valid at or above 0 °C.
        /// </summary>
        public double GetDataLoggerPT100()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x1C, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                byte[] arr = { retMsg[6], retMsg[5], retMsg[4], retMsg[3] };
                double PT100 = CalcDblFrom(arr);

                //https://www.pt100calculator.com/
                double A = 0.0039083;
                double B = -0.0000005775;
                // The discriminant of the quadratic. If it is negative there is no real root, and
                // 0 is returned.
                double tempValue = (Math.Pow(A, 2) - (4 * B) * (1 - PT100 / 100));
                if (tempValue < 0) return 0;

                // For example, 100 ohms gives 0 degrees, and 138.5 ohms gives about 100 degrees.
                return (-A + Math.Sqrt(Math.Pow(A, 2) - 4 * B * (1 - PT100 / 100))) / (2 * B);
            }
            else return 0;
        }

        public double GetDataloggerCaseTemp()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x1D, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                byte[] arr = { retMsg[6], retMsg[5], retMsg[4], retMsg[3] };
                return CalcDblFrom(arr);
            }
            else return 0;
        }

        /// <summary>
        /// Scales the temperature by 2^8. For example, 25 gives 6400. NaN becomes 0, and the sign
        /// is dropped.
        /// </summary>
        public void SetDataLoggerPT100Temp(double temp)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                int ciDAC = calcIntFromPT100(temp, 7);
                byte[] dacArr = BitConverter.GetBytes(ciDAC);
                byte[] cmd = new byte[] { 0x90, 0x90, 0x03, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        public void SetDataloggerV10ToScreen(double V10)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                // Scales by 2^12. For example, 2.5 gives 10240. Negative readings are sent as 0,
                // because calcIntFrom drops the sign.
                int ciDAC = calcIntFrom(V10, 11);
                if (V10 < 0) ciDAC = 0;

                byte[] dacArr = BitConverter.GetBytes(ciDAC);
                byte[] cmd = new byte[] { 0x90, 0x90, 0x04, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }
        public void SetDataloggerV5ToScreen(double V5)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                // Scales by 2^13. Negative values are forced to 0.
                int ciDAC = calcIntFrom(V5, 12);
                if (V5 < 0) ciDAC = 0;

                byte[] dacArr = BitConverter.GetBytes(ciDAC);
                byte[] cmd = new byte[] { 0x90, 0x90, 0x05, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        public void SetDataloggerV1ToScreen(double V1)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                // Scales by 2^15, the finest scale of the display setters. Negative values are
                // forced to 0.
                int ciDAC = calcIntFrom(V1, 14);
                if (V1 < 0) ciDAC = 0;

                byte[] dacArr = BitConverter.GetBytes(ciDAC);
                byte[] cmd = new byte[] { 0x90, 0x90, 0x06, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        public void SetDataloggermAtoScreen(double mA)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                // Scales by 2^11. The sign is dropped, so a negative current is shown as its
                // magnitude.
                int ciDAC = calcIntFrom(mA, 10);
                if (mA == 0) ciDAC = 0;

                byte[] dacArr = BitConverter.GetBytes(ciDAC);
                byte[] cmd = new byte[] { 0x90, 0x90, 0x07, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        public void SetDataloggerCaseTempToScreen(double temp)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                // Subtracts 273.15 to convert kelvin to Celsius, then scales by 2^8. For example,
                // 298.15 K gives 25, and 25 gives 6400.
                int ciDAC = calcIntFrom(temp - 273.15, 7);

                byte[] dacArr = BitConverter.GetBytes(ciDAC);
                byte[] cmd = new byte[] { 0x90, 0x90, 0x02, dacArr[1], dacArr[0], 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Places the raw output byte in frame byte 3.
        /// </summary>
        public void SetDataLoggerOutput(byte output)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x01, 0x00, output, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Places the output-state bitmask in byte 4 of a 0x90 frame.
        /// </summary>
        public void SetDataLoggerOutputStatesToScreen(byte outputStates)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x90, 0x90, 0x01, 0x00, outputStates, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Reads a 32-bit identifier, most significant byte first. Returns 0 in demo mode.
        /// </summary>
        public int GetUIDN()
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x66, 0x2F, 0x00, 0x00, 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
                return BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            }
            else return 0;
        }

        /// <summary>
        /// Sends the index plus one, so index 0 arrives as 1.
        /// </summary>
        public void SetRectangleColor(int smuIndex)
        {
            if (!Globals.Declarations.IsDemoMode)
            {
                byte[] cmd = new byte[] { 0x90, 0x90, 0x15, 0x00, (byte)(smuIndex+1), 0x00, 52 };
                SendMsg(cmd); while (!MsgHasBeenReceived) { Thread.Sleep(1); }
            }
        }

        /// <summary>
        /// Decodes a fixed-point integer with q fractional bits as qInt × 2^−q. For example, 98304
        /// with q 16 gives 1.5, and −65536 with q 16 gives −1.
        /// </summary>
        public double CalcDblFromQint(int qInt, int q)
        {
            if (qInt <= Math.Pow(2, 31) - 1) return qInt * Math.Pow(2, -q);
            else return -(Math.Pow(2, 32) - qInt) * Math.Pow(2, -q);
        }

        /// <summary>
        /// Encodes the magnitude of d with q+1 fractional bits. For example, 1.0 with q 11 gives
        /// 4096. The sign is always lost.
        /// </summary>
        public int calcIntFrom(double d, int q)
        {
            return (int)(Math.Abs(d) * Math.Pow(2, q + 1)); // [V] only
        }

        /// <summary>
        /// Same encoding as calcIntFrom, except that NaN returns 0.
        /// </summary>
        public int calcIntFromPT100(double d, int q)
        {
            if (double.IsNaN(d)) return 0;

            return (int)(Math.Abs(d) * Math.Pow(2, q + 1));
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte. For example, {0x0A, 0xFF} gives "0aff".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba) hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// Decodes an IEEE 754 single-precision float bit by bit: bit 31 is the sign, bits 30–23
        /// are the biased exponent, and bits 22–0 add fractional powers of two onto an implicit 1.
        /// For example, 0x3FC00000 has exponent 127 and fraction 0.5, which gives 1.5.
        /// </summary>
        private static double CalcDblFrom(byte[] b)
        {
            uint i = BitConverter.ToUInt32(b, 0);
            const uint BitMask = 0x80000000; // i.e. 10000000 00000000 00000000 00000000
            uint signBit = 0;
            uint exponent = 0;
            double twoToXth = 1;
            int bitT;
            for (int bitPos = 31; bitPos >= 0; bitPos--)
            {
                if ((i & BitMask) != 0)
                {
                    bitT = 1;
                }
                else
                {
                    bitT = 0;
                }
                // Shifting left moves the next lower bit into the tested top position. Each bit is
                // read against the fixed mask, from bit 31 down to bit 0.
                i <<= 1; // shift all the bits left 1 so the next bit is tested
                if (bitPos == 31) // bit 31 indicates the sign
                {
                    signBit = (uint)bitT;
                }
                else if (bitPos > 22) // bit 30 - 23 are the exponent bits
                {
                    // Exponent bit 30 adds 2^7 and bit 23 adds 2^0.
                    exponent += (uint)(bitT * Math.Pow(2, bitPos - 23));
                }
                else
                {
                    // Mantissa bit 22 adds 2^−1 and bit 0 adds 2^−23.
                    twoToXth = twoToXth + (bitT * Math.Pow(2, bitPos - 23));
                }
            }

            // Removes the exponent bias of 127 and applies the sign.
            return Math.Pow(-1, signBit) * Math.Pow(2, exponent - 127.0) * twoToXth;
        }
    }
}
