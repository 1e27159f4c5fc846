/*
 * Drives one source-measure instrument over the serial protocol inherited from TaltezoInstrument.
 * Each method builds a six-byte command frame (0x66, command byte, high data byte, low data byte,
 * checksum slot, 0x34) and sends it with SendMsg. It then sleeps in 1 ms steps until MsgReceived
 * sets MsgHasBeenReceived, and decodes bytes 3 to 6 of the shared retMsg reply. SetVoltage and
 * GetVoltageAndCurrent convert between raw DAC/ADC counts and volts or amps, using the per-channel
 * calibration that GetCalibrationValues reads from the device. Calls must not overlap, because
 * every command resets and waits on the same flag and reply buffer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Threading;
using System.Windows;




namespace SMUlib
{
    public class SMU : TaltezoInstrument, ISMU
    {
        public bool HasDatalogger { get; set; } = false;
        public int NumChannels { get; set; } = 4;
        public string Name { get; set; } = "SMU 8CH";
        public int IDN = 0;

        public int VoltHardwareScale { get; set; } = 0;
        public int CurrentHardwareScale { get; set; } = 0;

        public List<string> VoltageRanges { get; set; } = new List<string>(); //vector of different voltage ranges
        public List<string> CurrentRanges { get; set; } = new List<string>();

        /// <summary>
        /// Four voltage and four current labels, the same count as the four gain indices (0 to 3)
        /// whose calibration GetCalibrationValues reads.
        /// </summary>
        public List<string> VoltageRanges_8CH = new List<string>()
        {"±5 V","±2.5 V", "±1.75 V", "±0.625 V"};
        public List<string> CurrentRanges_8CH = new List<string>()
        {"±40 mA", "±20 mA", "±10 mA", "±5 mA"};

        /// <summary>
        /// Six voltage and twelve current range labels for the four-channel variant.
        /// </summary>
        public List<string> VoltageRanges_4CH = new List<string>()
        {"±17.5 V","±8.75 V", "±5 V", "±2.5 V", "±1.25 V", "±0.625 V"};
        public List<string> CurrentRanges_4CH = new List<string>()
        {"±1 A", "±500 mA", "±250 mA", "±125 mA",
            "±100 mA", "±50 mA", "±25 mA", "±12.5 mA",
            "±10 mA", "±5 mA", "±2.5 mA", "±1.25 mA"};

        public Screen Screen { get; set; } = new Screen();



        /// <summary>
        /// Used only for the noise added by GetVoltageAndCurrentDemo.
        /// </summary>
        private Random rnd = new Random();

        public void SetVPGA(int vpgaIndex)
        {
            // The gain is a power of two, so indices 0 to 3 give 1, 2, 4 and 8.
            // GetCalibrationValues steps through these same values, and GetVoltageAndCurrent
            // divides by them.
            int vpga = (int)Math.Pow(2, vpgaIndex);
            if (!IsDemoMode)
            {
                byte[] msgInBytes = BitConverter.GetBytes(vpga);
                // On a little-endian platform BitConverter puts the low byte at [0], so the frame
                // carries the high byte first. For example, index 3 (gain 8) sends 0x66, 67, 0, 8,
                // 0, 0x34. Byte 4 is a placeholder that SendMsg overwrites with the checksum.
                byte[] sendMsg = new byte[] { 0x66, 67, msgInBytes[1], msgInBytes[0], 0, 0x34 };

                SendMsg(sendMsg);

                // SendMsg cleared MsgHasBeenReceived, and MsgReceived sets it on the serial event
                // thread once a reply frame arrives, so this spins until the device answers.
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }

            }
        }
        public void SetCPGA(int cpgaIndex)
        {
            // Same encoding as SetVPGA but with command 68, which GetCalibrationValues also uses
            // to select the current gain before reading current calibration.
            int cpga = (int)Math.Pow(2, cpgaIndex);
            if (!IsDemoMode)
            {
                byte[] msgInBytes = BitConverter.GetBytes(cpga);
                byte[] sendMsg = new byte[] { 0x66, 68, msgInBytes[1], msgInBytes[0], 0, 0x34 };

                SendMsg(sendMsg);

                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }

        public void SetMode(SMUmode mode)
        {
            if (!IsDemoMode)
            {
                // Starts at the VFIX code, so any enum value not matched below is sent as VFIX.
                byte byteMode = 0x10;
                switch (mode)
                {
                    case SMUmode.VFIX:
                        byteMode = 0x10;
                        break;
                    case SMUmode.MPPT:
                        byteMode = 0x1F;
                        break;
                    case SMUmode.SYNC:
                        byteMode = 0x20;
                        break;
                }

                // The mode code travels in the low data byte of command 45.
                byte[] sendMsg = new byte[] { 0x66, 45, 0, byteMode, 0, 0x34 };


                SendMsg(sendMsg);

                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }

        public void SetOutputON(bool is4wire)
        {
            if (!IsDemoMode)
            {
                // Low data byte 0x01 turns the output on, and 0x03 is sent instead for four-wire;
                // SetOutputOFF sends 0x00 with the same command.
                byte[] sendMsg = new byte[] { 0x66, 0x46, 0, 0x01, 0, 0x34 };
                if (is4wire)
                    sendMsg = new byte[] { 0x66, 0x46, 0, 0x03, 0, 0x34 };

                SendMsg(sendMsg);

                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }

            }
        }

        public void SetOutputOFF()
        {
            if (!IsDemoMode)
            {
                byte[] sendMsg = new byte[] { 0x66, 0x46, 0, 0x00, 0, 0x34 };

                SendMsg(sendMsg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }

        public void SetVoltage(double Voltage, Channel ch)
        {

            if (!IsDemoMode)
            {
                // Inverts the DAC line Voltage = DACslope * code + DACinter, so
                // GetCalibrationValues must have filled ch.CalibrationParameters first. Example:
                // DACinter 0.5, DACslope 0.001 and 2.0 V give (2.0 - 0.5) / 0.001 = 1500 = 0x05DC,
                // sent as bytes 0x05, 0xDC. The cast truncates toward zero.
                int v = (int)((Voltage - ch.CalibrationParameters.DACinter) / ch.CalibrationParameters.DACslope);

                // Clamps to the 14-bit code range 0 to 16383, so targets outside the calibrated
                // span saturate instead of wrapping in the two data bytes.
                if (v < 0)
                    v = 0;

                if (v > (int)(Math.Pow(2, 14) - 1))
                    v = (int)(Math.Pow(2, 14) - 1);

                byte[] valInBytes = BitConverter.GetBytes(v);

                // Only ch's calibration is used here; the frame itself carries no channel number.
                byte[] sendMsg = new byte[] { 0x66, 43, valInBytes[1], valInBytes[0], 0, 0x34 };

                SendMsg(sendMsg);


                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }

            }
        }

        public Point GetVoltageAndCurrentDemo(double Voltage)
        {
            // Demo curve: below 0.3 V the current sits near -10, with up to 0.1 of noise. Above
            // that it rises as a parabola; at 0.8 V, (10 * 0.5)^2 - 10 = 15, plus up to 0.5 of
            // noise.
            if (Voltage < 0.3) return new Point(Voltage, -10 + 0.1 * rnd.NextDouble());
            else return new Point(Voltage, Math.Pow(10 * (Voltage - 0.3), 2) - 10 + 0.5 * rnd.NextDouble());
        }

        /// <summary>
        /// Sends command 44; the reply holds the voltage ADC count in retMsg[3..4] and the current
        /// count in retMsg[5..6], each high byte first. The gain indices stored on ch must match
        /// what was last sent with SetVPGA and SetCPGA, because they pick both the divisor and
        /// which calibration slope and intercept apply.
        /// </summary>
        public Point GetVoltageAndCurrent(Channel ch)
        {
            if (!IsDemoMode)
            {
                byte[] sendMsg = new byte[] { 0x66, 44, 0, 0, 0, 0x34 };

                SendMsg(sendMsg);

                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }




                int vi = ch.vpgaIndex;
                int ci = ch.cpgaIndex;

                int vpga = (int)Math.Pow(2, vi);
                int cpga = (int)Math.Pow(2, ci);

                // Reversing the two bytes into a little-endian array yields an unsigned count from
                // 0 to 65535.
                byte[] dataBytesV = new byte[] { retMsg[4], retMsg[3], 0, 0 };
                int vADC = BitConverter.ToInt32(dataBytesV, 0);
                double V = 0;
                // Decodes the count as 16-bit two's complement at 62.5 µV per count before gain.
                // Example: 0xFFF0 = 65520 becomes -(65536 - 65520) = -16 counts, or -1 mV, which
                // is -0.5 mV with gain 2; 0x0010 gives +0.5 mV.
                if (vADC < Math.Pow(2, 15))
                {
                    V = 62.5e-6 * vADC / vpga;
                }
                else
                {
                    V = -(Math.Pow(2, 16) - vADC) * 62.5 * 1e-6 / vpga;
                }

                // Applies the per-gain linear correction read by GetCalibrationValues, indexed by
                // the same gain index that chose the divisor.
                double Vmeas = (V) * ch.CalibrationParameters.Vslope[vi] + ch.CalibrationParameters.Vinter[vi];

                byte[] dataBytesI = new byte[] { retMsg[6], retMsg[5], 0, 0 };

                int cADC = BitConverter.ToInt32(dataBytesI, 0);

                // The current path reuses V for its raw sense value and applies the same
                // two's-complement decode, scaled by the current gain.
                if (cADC < Math.Pow(2, 15))
                {
                    V = 62.5e-6 * cADC / cpga;
                }
                else
                {
                    V = -(Math.Pow(2, 16) - cADC) * 62.5 * 1e-6 / cpga;
                }

                // The reported current is the calibrated sense value with its sign flipped.
                double Cmeas = -(V * ch.CalibrationParameters.Cslope[ci] + ch.CalibrationParameters.Cinter[ci]);

                return new Point(Vmeas, Cmeas);
            }
            // Demo mode returns (0, 0); demo curves come only from GetVoltageAndCurrentDemo.
            return new Point(0, 0);
        }

        /// <summary>
        /// Command 41 selects a unit, and the device echoes the index in retMsg[3..4]; the method
        /// returns true only when that echo matches. Only the low 16 bits of unitIndex are sent, so
        /// 65536 goes out as 0 and cannot match. In demo mode it returns false.
        /// </summary>
        public bool SetActiveUnit(int unitIndex)
        {
            if (!IsDemoMode)
            {
                byte[] outMsgInBytes = BitConverter.GetBytes(unitIndex);
                byte[] sendMsg = new byte[] { 0x66, 41, outMsgInBytes[1], outMsgInBytes[0], 0, 0x34 };
                SendMsg(sendMsg);


                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);

                }

                byte[] recMsgInBytes = { retMsg[4], retMsg[3], 0x00, 0x00 };



                int recUnitIndex = BitConverter.ToInt32(recMsgInBytes, 0);

                if (recUnitIndex == unitIndex)
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the full calibration for ch in a fixed order. The q values (fractional-bit counts)
        /// come first, because CalcDblFromQint needs them to turn each later 32-bit fixed-point
        /// reply into a double. Then, for each gain index 0 to 3, it switches the device gain and
        /// reads that gain's slope and intercept into the [i] slots. It finishes by restoring both
        /// gains to 1 and reading the DAC line used by SetVoltage.
        /// </summary>
        public void GetCalibrationValues(Channel ch)
        {
            CalibrationParameters calParams = ch.CalibrationParameters;

            calParams.UIDN = GetUIDN();

            byte[] sendMsg = new byte[] { 0x66, 62, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }

            // Command 62 returns four q values in one reply, one per byte from 3 to 6.
            calParams.qVmin = retMsg[3];
            calParams.qVmax = retMsg[4];
            calParams.qCmin = retMsg[5];
            calParams.qCmax = retMsg[6];

            sendMsg = new byte[] { 0x66, 52, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            // 32-bit values arrive most significant byte first in retMsg[3..6], so they are
            // reversed for BitConverter.
            int retVminInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.Vmin = CalcDblFromQint(retVminInt, calParams.qVmin);


            sendMsg = new byte[] { 0x66, 53, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int retVmaxInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.Vmax = CalcDblFromQint(retVmaxInt, calParams.qVmax);

            sendMsg = new byte[] { 0x66, 54, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int retIminInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.Cmin = CalcDblFromQint(retIminInt, calParams.qCmin);

            sendMsg = new byte[] { 0x66, 55, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int retImaxInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.Cmax = CalcDblFromQint(retImaxInt, calParams.qCmax);

            sendMsg = new byte[] { 0x66, 63, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            // One voltage-slope q per gain index; commands 65, 64 and 66 below fill the other
            // three q arrays the same way.
            calParams.qVslope[0] = retMsg[3];
            calParams.qVslope[1] = retMsg[4];
            calParams.qVslope[2] = retMsg[5];
            calParams.qVslope[3] = retMsg[6];

            sendMsg = new byte[] { 0x66, 65, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            calParams.qVinter[0] = retMsg[3];
            calParams.qVinter[1] = retMsg[4];
            calParams.qVinter[2] = retMsg[5];
            calParams.qVinter[3] = retMsg[6];

            sendMsg = new byte[] { 0x66, 64, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            calParams.qCslope[0] = retMsg[3];
            calParams.qCslope[1] = retMsg[4];
            calParams.qCslope[2] = retMsg[5];
            calParams.qCslope[3] = retMsg[6];

            sendMsg = new byte[] { 0x66, 66, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            calParams.qCinter[0] = retMsg[3];
            calParams.qCinter[1] = retMsg[4];
            calParams.qCinter[2] = retMsg[5];
            calParams.qCinter[3] = retMsg[6];

            for (int i = 0; i < 4; i++)
            {
                // Same frame that SetVPGA(i) sends, with gain 2^i in the low byte; the slope and
                // intercept read next belong to this gain.
                sendMsg = new byte[] { 0x66, 67, 0, (byte)Math.Pow(2, i), 0, 0x34 };
                SendMsg(sendMsg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }


                sendMsg = new byte[] { 0x66, 56, 0, 0, 0, 0x34 };
                SendMsg(sendMsg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int retSlopeInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.Vslope[i] = CalcDblFromQint(retSlopeInt, calParams.qVslope[i]);

                sendMsg = new byte[] { 0x66, 57, 0, 0, 0, 0x34 };
                SendMsg(sendMsg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int retInterInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.Vinter[i] = CalcDblFromQint(retInterInt, calParams.qVinter[i]);

                // Same step for the current gain, so Cslope[i] and Cinter[i] are read with current
                // gain 2^i selected.
                sendMsg = new byte[] { 0x66, 68, 0, (byte)Math.Pow(2, i), 0, 0x34 };
                SendMsg(sendMsg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }


                sendMsg = new byte[] { 0x66, 58, 0, 0, 0, 0x34 };
                SendMsg(sendMsg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                retSlopeInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.Cslope[i] = CalcDblFromQint(retSlopeInt, calParams.qCslope[i]);

                sendMsg = new byte[] { 0x66, 59, 0, 0, 0, 0x34 };
                SendMsg(sendMsg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                retInterInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                calParams.Cinter[i] = CalcDblFromQint(retInterInt, calParams.qCinter[i]);
            }

            // Leaves both device gains at 1 (index 0) after the loop; the gain indices stored on
            // ch are not changed here.
            sendMsg = new byte[] { 0x66, 67, 0, 1, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            sendMsg = new byte[] { 0x66, 68, 0, 1, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            sendMsg = new byte[] { 0x66, 73, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            // Command 73 supplies both DAC q values, which must be read before the two DAC words
            // below.
            calParams.qDACslope = retMsg[3];
            calParams.qDACinter = retMsg[4];

            sendMsg = new byte[] { 0x66, 71, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            // The raw fixed-point DAC words are kept in iDACslope and iDACinter alongside the
            // converted doubles.
            int DACSlopeInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.iDACslope = DACSlopeInt;
            calParams.DACslope = CalcDblFromQint(DACSlopeInt, calParams.qDACslope);

            sendMsg = new byte[] { 0x66, 72, 0, 0, 0, 0x34 };
            SendMsg(sendMsg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int DACInterInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            calParams.iDACinter = DACInterInt;
            calParams.DACinter = CalcDblFromQint(DACInterInt, calParams.qDACinter);
        }

        /// <summary>
        /// Returns 0 in demo mode; otherwise returns the four reply bytes of command 47 as a
        /// big-endian 32-bit integer.
        /// </summary>
        public int GetUIDN()
        {
            if (!IsDemoMode)
            {
                byte[] sendMsg = new byte[] { 0x66, 47, 0, 0, 0, 0x34 };
                SendMsg(sendMsg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                return BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            }
            return 0;
        }


        /// <summary>
        /// Converts a signed fixed-point value with q fractional bits into qInt / 2^q. Example:
        /// qInt 768 with q 8 gives 3.0, and qInt -256 with q 8 gives -1.0.
        /// </summary>
        private double CalcDblFromQint(int qInt, int q)
        {
            if (qInt <= Math.Pow(2, 31) - 1)
                return qInt * Math.Pow(2, -q);
            else
                return -(Math.Pow(2, 32) - qInt) * Math.Pow(2, -q);
        }

        /// <summary>
        /// Formats bytes as lowercase two-digit hex with no separators; for example, {0x66, 0x0A}
        /// gives "660a".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

    }
}
