/*
 * Sends commands to a four-channel source-measure unit and reads back its replies. Most public
 * methods build a six-byte frame that starts with 0x66 and ends with 0x34, pass it to SendMsg, and
 * then block until MsgHasBeenReceived is true. Queries then decode payload bytes 3 to 6 of retMsg.
 * GetHardwareScales fills VoltHardwareScale and CurrentHardwareScale, and GetCalibrationValues
 * fills a channel's CalibrationParameters. SetVoltage, the MPP setters and both measurement
 * readers use that state, so those two calls must run first. In demo mode every method except
 * GetCalibrationValues and CalcIntFrom sends nothing, and the readers return (0, 0).
 */
using System;
using telvoTro.Globals;
using telvoTro.ViewModels;
using System.Windows;

namespace telvoTro.Models
{
    /// <summary>
    /// Extends SMU8CH. SendMsg, retMsg, MsgHasBeenReceived, activeUnit, the hardware-scale arrays
    /// and CalcDblFromQint are not declared here, so they come from the base hierarchy.
    /// </summary>
    public class SMU4CH : SMU8CH, ISMU
    {
        public SMU4CH()
        {
            // Stores this instance in taltezo. Then it subscribes OnStatusChanged, so status
            // events raised by the base reach this object from construction onward.
            taltezo = this;
            this.NewStatusAvailable += this.OnStatusChanged;
        }

        public void SetMaxPosVoltLimit(double maxPosVoltLimit)
        {
            if (!Declarations.IsDemoMode)
            {
                // The sign is dropped, so the limit goes out as a magnitude scaled by 2^11.
                // GetMinMaxWorkingVoltage decodes its reply with the same exponent. Example: 5.0 V
                // gives 5 * 2048 = 10240 = 0x2800.
                int intVoltage = (int)(Math.Abs(maxPosVoltLimit) * Math.Pow(2, 11));
                // On a little-endian host, index 0 is the low byte.
                byte[] intVoltBytes = BitConverter.GetBytes(intVoltage);
                // The frame carries the high byte before the low byte. Only the low 16 bits of the
                // scaled value are sent, so for 10240 the payload is 0x28, 0x00. Anything above
                // 65535 loses its upper bits.
                byte[] message = new byte[6] { 0x66, 0x0A, intVoltBytes[1], intVoltBytes[0], 0x00, 0x34 };
                SendMsg(message);
                // Polls every millisecond with no time limit, so the method returns only once the
                // reply flag has been set. The same wait follows every SendMsg in this class.
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
            }
        }
        public void SetMinNegVoltLimit(double minNegVoltLimit)
        {
            if (!Declarations.IsDemoMode)
            {
                // Same encoding as SetMaxPosVoltLimit but with command 0x0B. Math.Abs means a
                // negative limit such as -5 V is sent as 10240, exactly like +5 V.
                int intVoltage = (int)(Math.Abs(minNegVoltLimit) * Math.Pow(2, 11));
                byte[] intVoltBytes = BitConverter.GetBytes(intVoltage);
                byte[] message = new byte[6] { 0x66, 0x0B, intVoltBytes[1], intVoltBytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
            }
        }
        public void SetMaxPosCurrLimit(double maxPosCurrLimit)
        {
            if (!Declarations.IsDemoMode)
            {
                // Current limits are scaled by 2^6, matching the exponent GetMinMaxWorkingCurrent
                // uses. Example: 2.5 A gives 2.5 * 64 = 160 = 0x00A0.
                int intCurrent = (int)(Math.Abs(maxPosCurrLimit) * Math.Pow(2, 6));
                byte[] intCurrBytes = BitConverter.GetBytes(intCurrent);
                byte[] message = new byte[6] { 0x66, 0x0D, intCurrBytes[1], intCurrBytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);

            }
        }
        public void SetMinNegCurrLimit(double minNegCurrLimit)
        {
            if (!Declarations.IsDemoMode)
            {
                // Same magnitude-only encoding as SetMaxPosCurrLimit, sent with command 0x0E.
                int intCurrent = (int)(Math.Abs(minNegCurrLimit) * Math.Pow(2, 6));
                byte[] intCurrBytes = BitConverter.GetBytes(intCurrent);
                byte[] message = new byte[6] { 0x66, 0x0E, intCurrBytes[1], intCurrBytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
            }
        }
        public void SetHWLimits()
        {
            if (!Declarations.IsDemoMode)
            {
                // Sends command 0x17 with an empty payload. Nothing is read from the reply.
                byte[] message = new byte[6] { 0x66, 0x17, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
            }
        }
        public Point GetMinMaxWorkingVoltage()
        {
            if (!Declarations.IsDemoMode)
            {
                // Sends a query with no payload. The reply holds two 16-bit fields, each high byte
                // first: bytes 3 and 4 hold the maximum, and bytes 5 and 6 hold the minimum.
                byte[] message = new byte[6] { 0x66, 0x0C, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                // Zero-filling the top two bytes makes the result unsigned, retMsg[3] * 256 +
                // retMsg[4], in the range 0 to 65535.
                int maxVoltageInt = BitConverter.ToInt32(new byte[] { retMsg[4], retMsg[3], 0, 0 }, 0);
                int minVoltageInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], 0, 0 }, 0);
                // Exponent 11 is the one the voltage-limit setters use, so a raw value of 10240
                // decodes through CalcDblFromQint with that same scaling.
                double minVoltage = CalcDblFromQint(minVoltageInt, 11);
                double maxVoltage = CalcDblFromQint(maxVoltageInt, 11);
                // The Point carries the minimum in X and the maximum in Y, even though the reply
                // lists the maximum first.
                return new Point(minVoltage, maxVoltage);
            }
            else
                return new Point(0, 0);
        }
        public Point GetMinMaxWorkingCurrent()
        {
            if (!Declarations.IsDemoMode)
            {
                byte[] message = new byte[6] { 0x66, 0x0F, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                // Same reply layout as GetMinMaxWorkingVoltage: maximum in bytes 3 and 4, minimum
                // in bytes 5 and 6, both unsigned 16-bit.
                int maxCurrentInt = BitConverter.ToInt32(new byte[] { retMsg[4], retMsg[3], 0, 0 }, 0);
                int minCurrentInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], 0, 0 }, 0);
                // Exponent 6 matches the scaling used by SetMaxPosCurrLimit and
                // SetMinNegCurrLimit.
                double minCurrent = CalcDblFromQint(minCurrentInt, 6);
                double maxCurrent = CalcDblFromQint(maxCurrentInt, 6);
                return new Point(minCurrent, maxCurrent);
            }
            else
                return new Point(0, 0);
        }
        public void SetMPPvMin(double MPP_Vmin, Channel ch)
        {
            if (!Declarations.IsDemoMode)
            {
                // Inverts the channel's DAC calibration line, code = (volts - intercept) / slope,
                // truncated toward zero. Example: intercept 0 and slope 0.001 map 2.5 V to code
                // 2500.
                int DAC = (int)((MPP_Vmin - ch.CalibrationParameters.DACinter) / ch.CalibrationParameters.DACslope);
                // The hardware scale is looked up by the channel's ChannelIndexInSMU here, whereas
                // SetVoltage looks it up by activeUnit. Scale 1 switches to the DAC4 calibration
                // pair read by GetCalibrationValues.
                if (VoltHardwareScale[ch.ChannelIndexInSMU] == 1)
                    DAC = (int)((MPP_Vmin - ch.CalibrationParameters.DAC4inter) / ch.CalibrationParameters.DAC4slope);
                // Clamps the code to 0..16383, the range 14 bits can hold. Out-of-range voltages
                // therefore saturate instead of wrapping.
                if (DAC < 0)
                    DAC = 0;
                if (DAC > 16383)
                    DAC = 16383;
                byte[] DACbytes = BitConverter.GetBytes(DAC);
                // The clamped code goes out high byte first under command 0x30. Because of the
                // clamp it always fits in 16 bits.
                byte[] message = new byte[6] { 0x66, 0x30, DACbytes[1], DACbytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
            }
        }
        public void SetMPPvMax(double MPP_Vmax, Channel ch)
        {
            if (!Declarations.IsDemoMode)
            {
                // Same calibration inversion and clamping as SetMPPvMin, sent under command 0x31.
                int DAC = (int)((MPP_Vmax - ch.CalibrationParameters.DACinter) / ch.CalibrationParameters.DACslope);
                if (VoltHardwareScale[ch.ChannelIndexInSMU] == 1)
                    DAC = (int)((MPP_Vmax - ch.CalibrationParameters.DAC4inter) / ch.CalibrationParameters.DAC4slope);
                if (DAC < 0)
                    DAC = 0;
                if (DAC > 16383)
                    DAC = 16383;
                byte[] DACbytes = BitConverter.GetBytes(DAC);
                byte[] message = new byte[6] { 0x66, 0x31, DACbytes[1], DACbytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
            }
        }

        public void GetHardwareScales()
        {
            if (!Declarations.IsDemoMode)
            {
                // Sends query 0x4D. Only retMsg[3] (voltage scale) and retMsg[4] (current scale)
                // of the reply are used.
                byte[] message = new byte[6] { 0x66, 0x4d, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                // Zero-filling the top three bytes turns one reply byte into an unsigned value
                // from 0 to 255.
                int VoltScale = BitConverter.ToInt32(new byte[] { retMsg[3], 0, 0, 0 }, 0);
                int CurrScale = BitConverter.ToInt32(new byte[] { retMsg[4], 0, 0, 0 }, 0);
                // A reported 20 maps to entry 0, which selects the plain V and DAC calibration
                // sets. Any other value maps to 1, which selects the V4 and DAC4 sets.
                if (VoltScale == 20)
                    VoltHardwareScale[activeUnit] = 0;
                else
                    VoltHardwareScale[activeUnit] = 1;
                // Reported values 1, 2 and 3 map to entries 0, 1 and 2, which choose the C, C10
                // and C100 current calibration sets. Any other value leaves the entry for
                // activeUnit unchanged.
                if (CurrScale == 1)
                    CurrentHardwareScale[activeUnit] = 0;
                else if (CurrScale == 2)
                    CurrentHardwareScale[activeUnit] = 1;
                else if (CurrScale == 3)
                    CurrentHardwareScale[activeUnit] = 2;
            }
        }

        public void SetVoltage(double Voltage, Channel ch)
        {
            if (!Declarations.IsDemoMode)
            {
                // Same DAC-calibration inversion as SetMPPvMin. Here, though, the scale choice is
                // indexed by activeUnit, so GetHardwareScales must have filled the entry for the
                // current unit.
                int DAC = (int)((Voltage - ch.CalibrationParameters.DACinter) / ch.CalibrationParameters.DACslope);
                if (VoltHardwareScale[activeUnit] == 1)
                    DAC = (int)((Voltage - ch.CalibrationParameters.DAC4inter) / ch.CalibrationParameters.DAC4slope);
                // Clamps to the 14-bit DAC range 0..16383 before framing.
                if (DAC < 0)
                    DAC = 0;
                if (DAC > 16383)
                    DAC = 16383;
                byte[] DACbytes = BitConverter.GetBytes(DAC);
                byte[] message = new byte[6] { 0x66, 0x2B, DACbytes[1], DACbytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
            }
        }
        public void SetVoltageSync(double Voltage)
        {
            if (!Declarations.IsDemoMode)
            {
                // Unlike SetVoltage, this path ignores calibration. It encodes the requested
                // voltage directly as a signed 16-bit fixed-point value with 10 fractional bits,
                // or 12 when the voltage hardware scale is 1.
                int DAC = 0;
                if (Voltage >= 0)
                {
                    // Example: 1.5 V at scale 0 gives 1.5 * 1024 = 1536 = 0x0600.
                    DAC = (int)(Voltage * Math.Pow(2, 10));
                    if (VoltHardwareScale[activeUnit] == 1)
                        DAC = (int)(Voltage * Math.Pow(2, 12));
                }
                else
                {
                    // Negative values are wrapped into two's complement by adding 2^16. Example:
                    // -1 V at scale 0 gives -1024 + 65536 = 64512 = 0xFC00.
                    DAC = (int)((Voltage * Math.Pow(2, 10)) + Math.Pow(2, 16));
                    if (VoltHardwareScale[activeUnit] == 1)
                        DAC = (int)((Voltage * Math.Pow(2, 12)) + Math.Pow(2, 16));
                }
                // There is no clamp here, so a magnitude beyond 16 bits has its upper bits dropped
                // when only bytes 1 and 0 are framed.
                byte[] DACbytes = BitConverter.GetBytes(DAC);
                byte[] message = new byte[6] { 0x66, 0x2A, DACbytes[1], DACbytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
            }
        }
        public Point GetVoltageAndCurrent(Channel ch)
        {
            if (!Declarations.IsDemoMode)
            {
                // Query 0x2C returns a raw voltage sample in bytes 3 and 4 and a raw current
                // sample in bytes 5 and 6, each high byte first.
                byte[] message = new byte[6] { 0x66, 0x2C, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                // The channel's gain indexes select a divisor of 2^index and also the calibration
                // array slot. The same index must therefore be valid for both the Vslope and
                // Cslope arrays, which GetCalibrationValues fills for indexes 0 to 3.
                int vpgaIndex = ch.ivParameters.vpgaIndex;
                int cpgaIndex = ch.ivParameters.cpgaIndex;
                int vpgaFactor = (int)Math.Pow(2, vpgaIndex);
                int cpgaFactor = (int)Math.Pow(2, cpgaIndex);
                double volt = 0;
                int intVoltage = BitConverter.ToInt32(new byte[] { retMsg[4], retMsg[3], 0, 0 }, 0);
                System.Diagnostics.Debug.Print("iVolt: " + intVoltage);

                // Raw values of 32768 and above are read as negative two's complement. Each count
                // is worth 62.5 µV before the gain divisor is applied; the first branch's
                // 0.0625E-3 is the same factor. Example: raw 0xFFF0 = 65520 gives (65520 - 65536)
                // * 62.5e-6 = -0.001, then divided by vpgaFactor.
                if (intVoltage < Math.Pow(2, 15))
                {
                    volt = 0.0625E-3 * intVoltage / vpgaFactor;
                }
                else
                {
                    volt = (-(Math.Pow(2, 16)) + intVoltage) * 62.5 * 1E-6 / vpgaFactor;
                }

                // Chooses the V4 slope and intercept when the unit's voltage scale is 1, and the
                // plain V pair otherwise. The corrected voltage is volt * slope + inter.
                double slope = ch.CalibrationParameters.Vslope[vpgaIndex];
                if (VoltHardwareScale[activeUnit] == 1)
                    slope = ch.CalibrationParameters.V4slope[vpgaIndex];
                double inter = ch.CalibrationParameters.Vinter[vpgaIndex];
                if (VoltHardwareScale[activeUnit] == 1)
                    inter = ch.CalibrationParameters.V4inter[vpgaIndex];
                double voltage = volt * slope + inter;
                System.Diagnostics.Debug.Print("volt: " + voltage);

                double current = 0;
                // Decodes the current sample exactly as the voltage: 16-bit two's complement, 62.5
                // µV per count, divided by the current gain factor.
                int intCurrent = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], 0, 0 }, 0);
                if (intCurrent < Math.Pow(2, 15))
                {
                    current = 0.0625E-3 * intCurrent / cpgaFactor;
                }
                else
                {
                    current = (-(Math.Pow(2, 16)) + intCurrent) * 62.5 * 1E-6 / cpgaFactor;
                }
                // Scale entry 0, 1 or 2 selects the C, C10 or C100 calibration pair. Any other
                // value hits the default branch, and slope and inter still hold the voltage pair
                // chosen above.
                switch (CurrentHardwareScale[activeUnit])
                {
                    case 0:
                        slope = ch.CalibrationParameters.Cslope[cpgaIndex];
                        inter = ch.CalibrationParameters.Cinter[cpgaIndex];
                        break;
                    case 1:
                        slope = ch.CalibrationParameters.C10slope[cpgaIndex];
                        inter = ch.CalibrationParameters.C10inter[cpgaIndex];
                        break;
                    case 2:
                        slope = ch.CalibrationParameters.C100slope[cpgaIndex];
                        inter = ch.CalibrationParameters.C100inter[cpgaIndex];
                        break;
                    default:
                        break;
                }
                // X is the calibrated voltage and Y is the calibrated current.
                return new Point(voltage, current * slope + inter);
            }
            else
                return new Point(0, 0);
        }
        public Point GetVoltageAndCurrentADC(int index, Channel ch)
        {
            if (!Declarations.IsDemoMode)
            {
                // Sends the sample index high byte first under command 0x28, so only indexes 0 to
                // 65535 are addressed. The decoding that follows is identical to
                // GetVoltageAndCurrent.
                byte[] index_byte = BitConverter.GetBytes(index);
                byte[] message = new byte[6] { 0x66, 0x28, index_byte[1], index_byte[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int vpgaIndex = ch.ivParameters.vpgaIndex;
                int cpgaIndex = ch.ivParameters.cpgaIndex;
                int vpgaFactor = (int)Math.Pow(2, vpgaIndex);
                int cpgaFactor = (int)Math.Pow(2, cpgaIndex);
                double volt = 0;
                int intVoltage = BitConverter.ToInt32(new byte[] { retMsg[4], retMsg[3], 0, 0 }, 0);
                System.Diagnostics.Debug.Print("iVolt: " + intVoltage);
                // Same two's-complement split at 2^15 and the same 62.5 µV-per-count scaling as
                // GetVoltageAndCurrent.
                if (intVoltage < Math.Pow(2, 15))
                {
                    volt = 0.0625E-3 * intVoltage / vpgaFactor;
                }
                else
                {
                    volt = (-(Math.Pow(2, 16)) + intVoltage) * 62.5 * 1E-6 / vpgaFactor;
                }

                // Calibration selection mirrors GetVoltageAndCurrent: V4 pair for voltage scale 1,
                // and C, C10 or C100 for current scale 0, 1 or 2.
                double slope = ch.CalibrationParameters.Vslope[vpgaIndex];
                if (VoltHardwareScale[activeUnit] == 1)
                    slope = ch.CalibrationParameters.V4slope[vpgaIndex];
                double inter = ch.CalibrationParameters.Vinter[vpgaIndex];
                if (VoltHardwareScale[activeUnit] == 1)
                    inter = ch.CalibrationParameters.V4inter[vpgaIndex];
                double voltage = volt * slope + inter;
                System.Diagnostics.Debug.Print("volt: " + voltage);

                double current = 0;
                int intCurrent = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], 0, 0 }, 0);
                if (intCurrent < Math.Pow(2, 15))
                {
                    current = 0.0625E-3 * intCurrent / cpgaFactor;
                }
                else
                {
                    current = (-(Math.Pow(2, 16)) + intCurrent) * 62.5 * 1E-6 / cpgaFactor;
                }
                // Any current-scale value outside 0 to 2 leaves the voltage slope and intercept in
                // place for the current.
                switch (CurrentHardwareScale[activeUnit])
                {
                    case 0:
                        slope = ch.CalibrationParameters.Cslope[cpgaIndex];
                        inter = ch.CalibrationParameters.Cinter[cpgaIndex];
                        break;
                    case 1:
                        slope = ch.CalibrationParameters.C10slope[cpgaIndex];
                        inter = ch.CalibrationParameters.C10inter[cpgaIndex];
                        break;
                    case 2:
                        slope = ch.CalibrationParameters.C100slope[cpgaIndex];
                        inter = ch.CalibrationParameters.C100inter[cpgaIndex];
                        break;
                    default:
                        break;
                }
                return new Point(voltage, current * slope + inter);
            }
            else
                return new Point(0, 0);
        }

        public void GetCalibrationValues(Channel ch)
        {
            // This method has no demo-mode check, so it always exchanges messages with the device.
            // It writes every result into the channel's CalibrationParameters object.
            CalibrationParameters calibParams = ch.CalibrationParameters;
            calibParams.UIDN = GetUIDN();
            byte[] message;

            // The fixed-point exponents must be read before the values they decode. Reply bytes 3
            // to 6 give the exponents for Vmin, Vmax, Cmin and Cmax, each taken as one unsigned
            // byte.
            message = new byte[6] { 0x66, 0x3E, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qVmin = retMsg[3];
            calibParams.qVmax = retMsg[4];
            calibParams.qCmin = retMsg[5];
            calibParams.qCmax = retMsg[6];

            message = new byte[6] { 0x66, 0x34, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            // The calibration values are 32-bit, with retMsg[3] as the most significant byte.
            // Reversing the bytes into BitConverter's little-endian order gives a signed Int32.
            int intVmin = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.Vmin = CalcDblFromQint(intVmin, calibParams.qVmin);

            message = new byte[6] { 0x66, 0x35, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            int intVmax = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.Vmax = CalcDblFromQint(intVmax, calibParams.qVmax);

            message = new byte[6] { 0x66, 0x36, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            int intCmin = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.Cmin = CalcDblFromQint(intCmin, calibParams.qCmin);

            message = new byte[6] { 0x66, 0x37, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            int intCmax = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.Cmax = CalcDblFromQint(intCmax, calibParams.qCmax);

            // Each of these exponent queries returns four one-byte exponents, one per gain index 0
            // to 3. The loop below uses them to decode the matching slot.
            message = new byte[6] { 0x66, 0x3F, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qVslope[0] = (retMsg[3]);
            calibParams.qVslope[1] = (retMsg[4]);
            calibParams.qVslope[2] = (retMsg[5]);
            calibParams.qVslope[3] = (retMsg[6]);

            message = new byte[6] { 0x66, 0x50, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qV4slope[0] = (retMsg[3]);
            calibParams.qV4slope[1] = (retMsg[4]);
            calibParams.qV4slope[2] = (retMsg[5]);
            calibParams.qV4slope[3] = (retMsg[6]);

            message = new byte[6] { 0x66, 0x41, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qVinter[0] = (retMsg[3]);
            calibParams.qVinter[1] = (retMsg[4]);
            calibParams.qVinter[2] = (retMsg[5]);
            calibParams.qVinter[3] = (retMsg[6]);

            message = new byte[6] { 0x66, 0x51, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qV4inter[0] = (retMsg[3]);
            calibParams.qV4inter[1] = (retMsg[4]);
            calibParams.qV4inter[2] = (retMsg[5]);
            calibParams.qV4inter[3] = (retMsg[6]);

            message = new byte[6] { 0x66, 0x40, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qCslope[0] = (retMsg[3]);
            calibParams.qCslope[1] = (retMsg[4]);
            calibParams.qCslope[2] = (retMsg[5]);
            calibParams.qCslope[3] = (retMsg[6]);

            message = new byte[6] { 0x66, 0x42, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qCinter[0] = (retMsg[3]);
            calibParams.qCinter[1] = (retMsg[4]);
            calibParams.qCinter[2] = (retMsg[5]);
            calibParams.qCinter[3] = (retMsg[6]);

            message = new byte[6] { 0x66, 0x54, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qC10slope[0] = (retMsg[3]);
            calibParams.qC10slope[1] = (retMsg[4]);
            calibParams.qC10slope[2] = (retMsg[5]);
            calibParams.qC10slope[3] = (retMsg[6]);

            message = new byte[6] { 0x66, 0x55, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qC10inter[0] = (retMsg[3]);
            calibParams.qC10inter[1] = (retMsg[4]);
            calibParams.qC10inter[2] = (retMsg[5]);
            calibParams.qC10inter[3] = (retMsg[6]);

            message = new byte[6] { 0x66, 0x58, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qC100slope[0] = (retMsg[3]);
            calibParams.qC100slope[1] = (retMsg[4]);
            calibParams.qC100slope[2] = (retMsg[5]);
            calibParams.qC100slope[3] = (retMsg[6]);

            message = new byte[6] { 0x66, 0x59, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qC100inter[0] = (retMsg[3]);
            calibParams.qC100inter[1] = (retMsg[4]);
            calibParams.qC100inter[2] = (retMsg[5]);
            calibParams.qC100inter[3] = (retMsg[6]);

            // Every pass stores its results at index i. So it depends on command 0x43 (voltage
            // values) and 0x44 (current values) carrying the byte 2^i, that is 1, 2, 4 or 8,
            // before the values for slot i are read.
            for (int i = 0; i < 4; ++i)
            {
                message = new byte[6] { 0x66, 0x43, 0x00, (byte)Math.Pow(2, i), 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);

                message = new byte[6] { 0x66, 0x38, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                // Decoded with the exponent for the same slot i that was read before the loop.
                int intVslope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.Vslope[i] = CalcDblFromQint(intVslope, calibParams.qVslope[i]);

                message = new byte[6] { 0x66, 0x4E, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int intV4slope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.V4slope[i] = CalcDblFromQint(intV4slope, calibParams.qV4slope[i]);

                message = new byte[6] { 0x66, 0x39, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int intVinter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);

                calibParams.Vinter[i] = CalcDblFromQint(intVinter, calibParams.qVinter[i]);

                message = new byte[6] { 0x66, 0x4F, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int intV4inter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.V4inter[i] = CalcDblFromQint(intV4inter, calibParams.qV4inter[i]);


                // The current values are read only after this second command with byte 2^i has
                // been answered. Moving these reads before it would store them in slot i without
                // that command having been sent for i.
                message = new byte[6] { 0x66, 0x44, 0x00, (byte)Math.Pow(2, i), 0x00, 0x34 };
                
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);

                message = new byte[6] { 0x66, 0x3A, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int intCslope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.Cslope[i] = CalcDblFromQint(intCslope, calibParams.qCslope[i]);

                message = new byte[6] { 0x66, 0x52, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int intC10slope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.C10slope[i] = CalcDblFromQint(intC10slope, calibParams.qC10slope[i]);

                message = new byte[6] { 0x66, 0x56, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int intC100slope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.C100slope[i] = CalcDblFromQint(intC100slope, calibParams.qC100slope[i]);

                message = new byte[6] { 0x66, 0x3B, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int intCinter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.Cinter[i] = CalcDblFromQint(intCinter, calibParams.qCinter[i]);

                message = new byte[6] { 0x66, 0x53, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int intC10inter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.C10inter[i] = CalcDblFromQint(intC10inter, calibParams.qC10inter[i]);

                message = new byte[6] { 0x66, 0x57, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                int intC100inter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calibParams.C100inter[i] = CalcDblFromQint(intC100inter, calibParams.qC100inter[i]);
            }

            // After the loop, both commands are sent again with byte 1, the same value the first
            // pass used for index 0.
            message = new byte[6] { 0x66, 0x43, 0x00, 0x01, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            message = new byte[6] { 0x66, 0x44, 0x00, 0x01, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);

            // DAC exponents come in one reply: byte 3 for the plain pair and byte 5 for the 4
            // pair. Bytes 4 and 6 are not used.
            message = new byte[6] { 0x66, 0x5A, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qDACslope = (retMsg[3]);
            calibParams.qDAC4slope = (retMsg[5]);

            message = new byte[6] { 0x66, 0x5B, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            calibParams.qDACinter = (retMsg[3]);
            calibParams.qDAC4inter = (retMsg[5]);

            message = new byte[6] { 0x66, 0x47, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            // These four DAC values feed the voltage-to-code inversion in SetVoltage and the MPP
            // setters, so those methods rely on this method having run for the channel.
            int intDACslope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.DACslope = CalcDblFromQint(intDACslope, calibParams.qDACslope);

            message = new byte[6] { 0x66, 0x48, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            int intDACinter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.DACinter = CalcDblFromQint(intDACinter, calibParams.qDACinter);

            message = new byte[6] { 0x66, 0x4A, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            int intDAC4slope = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.DAC4slope = CalcDblFromQint(intDAC4slope, calibParams.qDAC4slope);

            message = new byte[6] { 0x66, 0x4B, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(message);
            while (MsgHasBeenReceived == false)
                System.Threading.Thread.Sleep(1);
            int intDAC4inter = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calibParams.DAC4inter = CalcDblFromQint(intDAC4inter, calibParams.qDAC4inter);
        }
        public void SetIVparametersForChannelOnScreen(int cellIndex, double PCE, double Voc, double Isc, double FF)
        {
            if (!Declarations.IsDemoMode)
            {
                // Only unit 8 is accepted. Any other activeUnit shows a message box and returns
                // before anything is sent.
                if (activeUnit != 8)
                {
                    MessageBox.Show("wrong unit");
                    return;
                }
                // These frames are seven bytes long and start with 0x90, 0x90. The third byte is a
                // register number, a base plus cellIndex: 0x68 for PCE, 0x50 for Voc, 0x58 for Isc
                // and 0x60 for FF. Only the low byte is sent, so for example cellIndex 2 gives
                // register 0x6A.
                byte[] cellIndexbytes = BitConverter.GetBytes(0x68 + cellIndex);
                // A percentage becomes a fraction of 65536. Example: 25 % gives 0.25 * 65536 =
                // 16384 = 0x4000, sent high byte first.
                ushort cPCE = (ushort)Math.Floor(PCE / 100 * 65536);
                byte[] PCEbytes = BitConverter.GetBytes(cPCE);
                byte[] message = new byte[7] { 0x90, 0x90, cellIndexbytes[0], PCEbytes[1], PCEbytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                byte[] VocIndexbytes = BitConverter.GetBytes(0x50 + cellIndex);
                // Voc is scaled by 2^11 and floored. Example: 0.6 V gives floor(1228.8) = 1228.
                ushort cVoc = (ushort)Math.Floor(Voc * 2048);
                byte[] Vocbytes = BitConverter.GetBytes(cVoc);
                message = new byte[7] { 0x90, 0x90, VocIndexbytes[0], Vocbytes[1], Vocbytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                byte[] IscIndexbytes = BitConverter.GetBytes(0x58 + cellIndex);
                // The sign of Isc is dropped, then the magnitude is scaled by 2^6. Example: -0.5
                // gives 32.
                ushort cIsc = (ushort)Math.Floor(Math.Abs(Isc) * 64);
                byte[] Iscbytes = BitConverter.GetBytes(cIsc);
                message = new byte[7] { 0x90, 0x90, IscIndexbytes[0], Iscbytes[1], Iscbytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
                byte[] FFIndexbytes = BitConverter.GetBytes(0x60 + cellIndex);
                // FF uses the same percent-to-fraction scaling as PCE. Example: 80 % gives
                // floor(52428.8) = 52428.
                ushort cFF = (ushort)Math.Floor(FF / 100 * 65536);
                byte[] FFbytes = BitConverter.GetBytes(cFF);
                message = new byte[7] { 0x90, 0x90, FFIndexbytes[0], FFbytes[1], FFbytes[0], 0x00, 0x34 };
                SendMsg(message);
                while (MsgHasBeenReceived == false)
                    System.Threading.Thread.Sleep(1);
            }
        }
        /// <summary>
        /// Encodes d as a 16-bit fixed-point value with q fractional bits. A negative d is wrapped
        /// by adding 2^16. Example: d = -0.5 and q = 11 give 65536 - 1024 = 64512; d = 0.5 gives
        /// 1024.
        /// </summary>
        private int CalcIntFrom(double d, int q)
        {
            if (d >= 0)
                return (int)(d * Math.Pow(2, q));
            else
                return (int)(Math.Pow(2, 16) + d * Math.Pow(2, q));
        }

    }
}
