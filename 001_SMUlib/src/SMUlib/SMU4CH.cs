/*
 * Drives a source-measure unit through a fixed six-byte command frame. Each request is 0x66, a
 * command byte, two data bytes, 0x00 and 0x34, sent through SendMsg. The calling thread then polls
 * MsgHasBeenReceived every millisecond and reads the payload from retMsg bytes 3 to 6.
 * GetCalibrationValues loads fixed-point calibration constants and their fractional-bit counts
 * into the channel's CalibrationParameters, and GetHardwareScales records which voltage and
 * current ranges are active. SetVoltage and GetVoltageAndCurrent pick their calibration set from
 * those two scale properties, so both reads should come before them. Except for
 * GetCalibrationValues, every public method does nothing in demo mode, or returns (0, 0).
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows;

namespace SMUlib
{
    public class SMU4CH : SMU, ISMU
    {
        #region Properties
        /// <summary>
        /// Set by GetHardwareScales to 0 when the device reports code 0x14 and to 1 for any other
        /// code. A value of 1 makes SetVoltage use the DAC4 pair and GetVoltageAndCurrent use the
        /// V4 slope and intercept tables.
        /// </summary>
        public int VoltHardwareScale { get; set; } = 0;
        /// <summary>
        /// Set by GetHardwareScales to 0, 1 or 2 for reported codes 1, 2 or 3, and
        /// GetVoltageAndCurrent uses it to pick the C, C10 or C100 current tables. Any other
        /// reported code leaves the previous value in place.
        /// </summary>
        public int CurrentHardwareScale { get; set; } = 0;  
        #endregion

        #region Ctor

        #endregion

        #region Methods

        /// <summary>
        /// Sends the magnitude of the limit as an unsigned fixed-point number with 11 fractional
        /// bits, high byte first, and Math.Abs drops the sign. Example: 10.5 gives 10.5 × 2048 =
        /// 21504 = 0x5400, sent as data bytes 0x54, 0x00. Only the low 16 bits are sent, so
        /// magnitudes of 32 or more lose their upper bits.
        /// </summary>
        public void SetMaxPosVoltLimit(double maxPosVoltLimit)
        {
            if (!IsDemoMode)
            {
                int val = (int)(Math.Abs(maxPosVoltLimit) * Math.Pow(2, 11));
                byte[] conv = BitConverter.GetBytes(val);
                byte[] msg = new byte[] { 0x66, 0x0a, conv[1], conv[0], 0x00, 0x34 };
                SendMsg(msg);
                // Blocks the calling thread, polling once a millisecond, until the reply flag is
                // set. The same wait follows every SendMsg in this class, so requests and replies
                // run strictly one after another.
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Uses the same encoding as SetMaxPosVoltLimit with command 0x0b. Only the magnitude is
        /// sent, so both −5 and 5 become 5 × 2048 = 10240 = 0x2800.
        /// </summary>
        public void SetMinNegVoltLimit(double minNegVoltLimit)
        {
            if (!IsDemoMode)
            {
                int val = (int)(Math.Abs(minNegVoltLimit) * Math.Pow(2, 11));
                byte[] conv = BitConverter.GetBytes(val);
                byte[] msg = new byte[] { 0x66, 0x0b, conv[1], conv[0], 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Current limits use 6 fractional bits instead of 11. Example: 2.25 becomes 2.25 × 64 =
        /// 144 = 0x0090, sent as 0x00, 0x90. Fractions finer than 1/64 are truncated, and the
        /// 16-bit field only holds magnitudes below 1024.
        /// </summary>
        public void SetMaxPosCurrLimit(double maxPosCurrLimit)
        {
            if (!IsDemoMode)
            {
                int val = (int)(Math.Abs(maxPosCurrLimit) * Math.Pow(2, 6));
                byte[] conv = BitConverter.GetBytes(val);
                byte[] msg = new byte[] { 0x66, 0x0d, conv[1], conv[0], 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Command 0x0e, with the same 6-fractional-bit magnitude encoding as SetMaxPosCurrLimit.
        /// </summary>
        public void SetMinNegCurrLimit(double minNegCurrLimit)
        {
            if (!IsDemoMode)
            {
                int val = (int)(Math.Abs(minNegCurrLimit) * Math.Pow(2, 6));
                byte[] conv = BitConverter.GetBytes(val);
                byte[] msg = new byte[] { 0x66, 0x0e, conv[1], conv[0], 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }
        
        /// <summary>
        /// Command 0x17 carries no data; the reply is awaited but not read.
        /// </summary>
        public void SetHWLimits()
        {
            if (!IsDemoMode)
            {
                byte[] msg = new byte[] { 0x66, 0x17, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Reads the working voltage range with command 0x0c. The reply holds the maximum in bytes
        /// 3 (high) and 4 (low) and the minimum in bytes 5 and 6. Each is rebuilt as an unsigned
        /// 16-bit value and scaled by 2^-11, matching the SetMaxPosVoltLimit encoding; bytes 0x54,
        /// 0x00 give 21504 / 2048 = 10.5. The Point carries the minimum in X and the maximum in Y.
        /// </summary>
        public Point GetMinMaxWorkingVoltage()
        {
            if (!IsDemoMode)
            {
                byte[] msg = new byte[] { 0x66, 0x0c, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                // BitConverter reads this array low byte first on a little-endian machine, and the
                // two zero upper bytes keep the value within 0..65535.
                int maxVoltInt = BitConverter.ToInt32(new byte[] { retMsg[4], retMsg[3], 0, 0 }, 0);
                int minVoltInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], 0, 0 }, 0);
                double minVolt = CalcDblFromQint(minVoltInt, 11);
                double maxVolt = CalcDblFromQint(maxVoltInt, 11);
                return new Point(minVolt, maxVolt);
            }
            else return new Point(0,0);
        }

        /// <summary>
        /// Current counterpart of GetMinMaxWorkingVoltage, using command 0x0f and 6 fractional
        /// bits, so a raw 144 reads as 2.25.
        /// </summary>
        public Point GetMinMaxWorkingCurrent()
        {
            if (!IsDemoMode)
            {
                byte[] msg = new byte[] { 0x66, 0x0f, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int maxCurrInt = BitConverter.ToInt32(new byte[] { retMsg[4], retMsg[3], 0, 0 }, 0);
                int minCurrInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], 0, 0 }, 0);
                double minCurr = CalcDblFromQint(minCurrInt, 6);
                double maxCurr = CalcDblFromQint(maxCurrInt, 6);
                return new Point(minCurr, maxCurr);
            }
            else return new Point(0, 0);
        }

        /// <summary>
        /// Queries command 0x4D. Reply byte 3 is the voltage range code and byte 4 is the current
        /// range code, and both are mapped into the two scale properties that choose calibration
        /// tables.
        /// </summary>
        public void GetHardwareScales()
        {
            if (!IsDemoMode)
            {
                byte[] msg = new byte[] { 0x66, 0x4D, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int voltScale = BitConverter.ToInt32(new byte[] { retMsg[3], 0, 0, 0 }, 0);
                int currScale = BitConverter.ToInt32(new byte[] { retMsg[4], 0, 0, 0 }, 0);
                if (voltScale == 0x14) VoltHardwareScale = 0;
                else VoltHardwareScale = 1;
                if (currScale == 0x01) CurrentHardwareScale = 0;
                else if (currScale == 0x02) CurrentHardwareScale = 1;
                else if (currScale == 0x03) CurrentHardwareScale = 2;
            }
        }

        /// <summary>
        /// Turns the requested voltage into a DAC code by inverting the channel's linear DAC
        /// calibration: code = (Voltage − intercept) / slope, using the DAC4 pair when
        /// VoltHardwareScale is 1. Example: intercept −8.192, slope 0.001 and 1.0 V give 9192 =
        /// 0x23E8, sent as 0x23, 0xE8. GetCalibrationValues must have filled the DAC constants
        /// first.
        /// </summary>
        public void SetVoltage(double Voltage, Channel ch)
        {
            if (!IsDemoMode)
            {
                int val = (int)((Voltage - ch.CalibrationParameters.DACinter) / ch.CalibrationParameters.DACslope);
                if (VoltHardwareScale == 1) val = (int)((Voltage - ch.CalibrationParameters.DAC4inter) / ch.CalibrationParameters.DAC4slope);
                // The code is truncated toward zero, then clamped to the 14-bit range 0..0x3FFF.
                // Voltages below the intercept therefore give 0, and requests that are too large
                // give 0x3FFF, so neither wraps around.
                if (val < 0) val = 0;
                if (val > 0x3FFF) val = 0x3FFF;
                byte[] conv = BitConverter.GetBytes(val);
                byte[] msg = new byte[] { 0x66, 0x2b, conv[1], conv[0], 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Reads one voltage and current sample with command 0x2c and returns the calibrated
        /// voltage as X and current as Y. Each raw value is a 16-bit two's-complement count of 62.5
        /// µV, divided by the gain 2^index from the channel's vpgaIndex or cpgaIndex. It then goes
        /// through slope and intercept tables indexed by that same gain index. GetCalibrationValues
        /// fills those tables for indices 0..3.
        /// </summary>
        public Point GetVoltageAndCurrent(Channel ch)
        {
            if (!IsDemoMode)
            {
                byte[] msg = new byte[] { 0x66, 0x2c, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int vpga = ch.vpgaIndex;
                int cpga = ch.cpgaIndex;
                // Gain index 0, 1, 2 or 3 becomes gain 1, 2, 4 or 8.
                int VGain = (int)Math.Pow(2, vpga);
                int IGain = (int)Math.Pow(2, cpga);
                byte[] msgVoltage = new byte[] { retMsg[4], retMsg[3], 0x00, 0x00 };
                int rxVoltage = BitConverter.ToInt32(msgVoltage, 0);
                double volt = 0;
                // Counts below 32768 are positive, and larger ones are negative once 65536 is
                // subtracted. Example: 0xFFF0 = 65520 gives −16 × 62.5 µV = −1 mV at gain 1, or
                // −0.25 mV at gain 4.
                if (rxVoltage < Math.Pow(2, 15))
                {
                    volt = 62.5e-6 * rxVoltage/VGain;
                }
                else
                {
                    volt = -(Math.Pow(2, 16) - rxVoltage) * 62.5 * 1e-6 / VGain;
                }
                double VSlope = ch.CalibrationParameters.Vslope[vpga];
                if (VoltHardwareScale == 1) VSlope = ch.CalibrationParameters.V4slope[vpga];
                double VInter = ch.CalibrationParameters.Vinter[vpga];
                if (VoltHardwareScale == 1) VInter = ch.CalibrationParameters.V4inter[vpga];
                // Linear correction of the ADC voltage: reading = volt × slope + intercept, for
                // example 0.5 × 20 + 0.1 = 10.1.
                double Vreading = volt * VSlope + VInter;
                
                byte[] msgCurrent = new byte[] { retMsg[6], retMsg[5], 0x00, 0x00 };
                // Debug.Print is compiled only in DEBUG builds and writes the raw current count.
                Debug.Print("bcurr: " + BitConverter.ToInt32(msgCurrent, 0).ToString());
                int rxCurrent = BitConverter.ToInt32(msgCurrent, 0);
                // The current sample is decoded exactly like the voltage one, reusing volt, VSlope
                // and VInter. Here volt is the ADC voltage before current calibration.
                if (rxCurrent < Math.Pow(2, 15))
                {
                    volt = 62.5e-6 * rxCurrent / IGain;
                }
                else
                {
                    volt = -(Math.Pow(2, 16) - rxCurrent) * 62.5 * 1e-6 / IGain;
                }
                // Scale 0, 1 and 2 select the C, C10 and C100 tables, each indexed by the current
                // gain index.
                switch(CurrentHardwareScale)
                {
                    case 0:
                        VSlope = ch.CalibrationParameters.Cslope[cpga];
                        VInter = ch.CalibrationParameters.Cinter[cpga];
                        break;
                    case 1:
                        VSlope = ch.CalibrationParameters.C10slope[cpga];
                        VInter = ch.CalibrationParameters.C10inter[cpga];
                        break;
                    case 2:
                        VSlope = ch.CalibrationParameters.C100slope[cpga];
                        VInter = ch.CalibrationParameters.C100inter[cpga];
                        break;
                }
                double Ireading = volt * VSlope + VInter;
                return new Point(Vreading, Ireading);
            }
            else return new Point(0, 0);
        }

        

        /// <summary>
        /// Reads the full calibration set into ch.CalibrationParameters, with no demo-mode check.
        /// Each constant arrives as a 32-bit fixed-point value in reply bytes 3..6, most
        /// significant byte first. Its fractional-bit count comes from an earlier query, so every
        /// q-count read must come before the value it scales. The order is Vmin/Vmax/Cmin/Cmax,
        /// then the per-gain q counts, the per-gain slopes and intercepts, and finally the DAC
        /// constants.
        /// </summary>
        public void GetCalibrationValues(Channel ch)
        {
            CalibrationParameters calParams = ch.CalibrationParameters;
            calParams.UIDN = GetUIDN();

            // Command 0x3e returns one fractional-bit count per byte for Vmin, Vmax, Cmin and
            // Cmax, used by the four reads that follow.
            byte[] msg = new byte[] { 0x66, 0x3e, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            calParams.qVmin = retMsg[3];
            calParams.qVmax = retMsg[4];
            calParams.qCmin = retMsg[5];
            calParams.qCmax = retMsg[6];
            
            msg = new byte[] { 0x66, 0x34, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            // The bytes are reversed into the array so that retMsg[3] becomes the most significant
            // byte on a little-endian machine. Example: 0x00, 0x30, 0x00, 0x00 gives 0x00300000 =
            // 3145728, which is 3.0 with q = 20.
            int qInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.Vmin = CalcDblFromQint(qInt, calParams.qVmin);

            msg = new byte[] { 0x66, 0x35, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            qInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.Vmax = CalcDblFromQint(qInt, calParams.qVmax);

            msg = new byte[] { 0x66, 0x36, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);    
            }
            qInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.Cmin = CalcDblFromQint(qInt, calParams.qCmin);

            msg = new byte[] { 0x66, 0x37, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);   
            }
            qInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.Cmax = CalcDblFromQint(qInt, calParams.qCmax);

            // Commands 0x3f, 0x50, 0x41, 0x51, 0x40, 0x42, 0x54, 0x55, 0x58 and 0x59 each return
            // four fractional-bit counts, one per gain index 0..3 in bytes 3..6. These counts
            // scale the slope and intercept tables read in the loop below.
            msg = new byte[] { 0x66, 0x3f, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {            
                Thread.Sleep(1);
            }

            calParams.qVslope[0] = retMsg[3];
            calParams.qVslope[1] = retMsg[4];
            calParams.qVslope[2] = retMsg[5];
            calParams.qVslope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x50, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            calParams.qV4slope[0] = retMsg[3];
            calParams.qV4slope[1] = retMsg[4];
            calParams.qV4slope[2] = retMsg[5];
            calParams.qV4slope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x41, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);   
            }
            calParams.qVinter[0] = retMsg[3];
            calParams.qVinter[1] = retMsg[4];
            calParams.qVinter[2] = retMsg[5];
            calParams.qVinter[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x51, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            calParams.qV4inter[0] = retMsg[3];
            calParams.qV4inter[1] = retMsg[4];
            calParams.qV4inter[2] = retMsg[5];
            calParams.qV4inter[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x40, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);  
            }
            calParams.qCslope[0] = retMsg[3];
            calParams.qCslope[1] = retMsg[4];
            calParams.qCslope[2] = retMsg[5];
            calParams.qCslope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x42, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            calParams.qCinter[0] = retMsg[3];
            calParams.qCinter[1] = retMsg[4];
            calParams.qCinter[2] = retMsg[5];
            calParams.qCinter[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x54, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);   
            }
            calParams.qC10slope[0] = retMsg[3];
            calParams.qC10slope[1] = retMsg[4];
            calParams.qC10slope[2] = retMsg[5];
            calParams.qC10slope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x55, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            calParams.qC10inter[0] = retMsg[3];
            calParams.qC10inter[1] = retMsg[4];
            calParams.qC10inter[2] = retMsg[5];
            calParams.qC10inter[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x58, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);   
            }
            calParams.qC100slope[0] = retMsg[3];
            calParams.qC100slope[1] = retMsg[4];
            calParams.qC100slope[2] = retMsg[5];
            calParams.qC100slope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x59, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            calParams.qC100inter[0] = retMsg[3];
            calParams.qC100inter[1] = retMsg[4];
            calParams.qC100inter[2] = retMsg[5];
            calParams.qC100inter[3] = retMsg[6];

            // For each gain index i, 0x43 is sent with 1, 2, 4 or 8 before the voltage slope and
            // intercept reads stored at index i. 0x44 is sent with the same value before the
            // current reads, and each value is decoded with its own q count for index i.
            for (int i = 0; i < 4; i++)
            {
                msg = new byte[] { 0x66, 0x43, 0x00, (byte)Math.Pow(2, i), 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }

                msg = new byte[] { 0x66, 0x38, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intVslope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.Vslope[i] = CalcDblFromQint(intVslope, calParams.qVslope[i]);

                msg = new byte[] { 0x66, 0x4E, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intV4slope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.V4slope[i] = CalcDblFromQint(intV4slope, calParams.qV4slope[i]);

                msg = new byte[] { 0x66, 0x39, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intVinter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.Vinter[i] = CalcDblFromQint(intVinter, calParams.qVinter[i]);

                msg = new byte[] { 0x66, 0x4f, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intV4inter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.V4inter[i] = CalcDblFromQint(intV4inter, calParams.qV4inter[i]);

                msg = new byte[] { 0x66, 0x44, 0x00, (byte)Math.Pow(2, i), 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                msg = new byte[] { 0x66, 0x3a, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intCslope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.Cslope[i] = CalcDblFromQint(intCslope, calParams.qCslope[i]);

                msg = new byte[] { 0x66, 0x52, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intC10slope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.C10slope[i] = CalcDblFromQint(intC10slope, calParams.qC10slope[i]);

                msg = new byte[] { 0x66, 0x56, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intC100slope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.C100slope[i] = CalcDblFromQint(intC100slope, calParams.qC100slope[i]);

                msg = new byte[] { 0x66, 0x3b, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intCinter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.Cinter[i] = CalcDblFromQint(intCinter, calParams.qCinter[i]);

                msg = new byte[] { 0x66, 0x53, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intC10inter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.C10inter[i] = CalcDblFromQint(intC10inter, calParams.qC10inter[i]);

                msg = new byte[] { 0x66, 0x57, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int intC100inter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.C100inter[i] = CalcDblFromQint(intC100inter, calParams.qC100inter[i]);

            }
            // After the loop, 0x43 and 0x44 are sent again with 1, the value used for index 0.
            msg = new byte[] { 0x66, 0x43, 0x00, 0x01, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            msg = new byte[] { 0x66, 0x44, 0x00, 0x01, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            // Command 0x5a gives the DAC slope q count in byte 3 and the DAC4 slope q count in
            // byte 5, and 0x5b does the same for the intercepts. Both must be read before 0x47,
            // 0x48, 0x4a and 0x4b, whose values they scale.
            msg = new byte[] { 0x66, 0x5a, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                   Thread.Sleep(1);
            }
            calParams.qDACslope = retMsg[3];
            calParams.qDAC4slope = retMsg[5];
            msg = new byte[] { 0x66, 0x5b, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                   Thread.Sleep(1);
            }
            calParams.qDACinter = retMsg[3];
            calParams.qDAC4inter = retMsg[5];
            msg = new byte[] { 0x66, 0x47, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int intDACslope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.DACslope = CalcDblFromQint(intDACslope, calParams.qDACslope);

            msg = new byte[] { 0x66, 0x48, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int intDACinter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.DACinter = CalcDblFromQint(intDACinter, calParams.qDACinter);

            msg = new byte[] { 0x66, 0x4a, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int intDAC4slope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.DAC4slope = CalcDblFromQint(intDAC4slope, calParams.qDAC4slope);

            msg = new byte[] { 0x66, 0x4b, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int intDAC4inter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.DAC4inter = CalcDblFromQint(intDAC4inter, calParams.qDAC4inter);
        }

        /// <summary>
        /// Turns a fixed-point integer with q fractional bits into a double by multiplying by 2^-q.
        /// Example: 21504 with q = 11 gives 10.5, and −2048 with q = 11 gives −1.0. Zero-extended
        /// 16-bit inputs stay non-negative, while full 32-bit inputs with the sign bit set come out
        /// negative.
        /// </summary>
        private double CalcDblFromQint(int qInt, int q)
        {
            if (qInt <= Math.Pow(2, 31) - 1) return qInt * Math.Pow(2, -q);
            else return -(Math.Pow(2, 32) - qInt) * Math.Pow(2, -q);
        }

        /// <summary>
        /// Inverse of CalcDblFromQint for 16-bit fields: non-negative values become d × 2^q
        /// truncated, and negative ones are wrapped into 16-bit two's complement by adding 65536.
        /// Example: −1.5 with q = 6 gives 65536 − 96 = 65440 = 0xFFA0.
        /// </summary>
        private int CalcIntFrom(double d, int q)
        {
            if (d >= 0) return (int)(d * Math.Pow(2, q));
            else return (int)(Math.Pow(2, 16) + d * Math.Pow(2, q));
        }

        #endregion
    }
}
