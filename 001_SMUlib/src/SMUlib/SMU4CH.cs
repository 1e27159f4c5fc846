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
        public int VoltHardwareScale { get; set; } = 0;
        public int CurrentHardwareScale { get; set; } = 0;  
        #endregion

        #region Ctor

        #endregion

        #region Methods

        public void SetMaxPosVoltLimit(double maxPosVoltLimit)
        {
            if (!IsDemoMode)
            {
                int val = (int)(Math.Abs(maxPosVoltLimit) * Math.Pow(2, 11));
                byte[] conv = BitConverter.GetBytes(val);
                byte[] msg = new byte[] { 0x66, 0x0a, conv[1], conv[0], 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
            }
        }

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
                int val1 = BitConverter.ToInt32(new byte[] { retMsg[4], retMsg[3], 0, 0 }, 0);
                int val2 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], 0, 0 }, 0);
                double minVolt = CalcDblFromQint(val2, 11);
                double maxVolt = CalcDblFromQint(val1, 11);
                return new Point(minVolt, maxVolt);
            }
            else return new Point(0,0);
        }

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
                int val1 = BitConverter.ToInt32(new byte[] { retMsg[4], retMsg[3], 0, 0 }, 0);
                int val2 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], 0, 0 }, 0);
                double minCurr = CalcDblFromQint(val2, 6);
                double maxCurr = CalcDblFromQint(val1, 6);
                return new Point(minCurr, maxCurr);
            }
            else return new Point(0, 0);
        }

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
                int val1 = BitConverter.ToInt32(new byte[] { retMsg[3], 0, 0, 0 }, 0);
                int val2 = BitConverter.ToInt32(new byte[] { retMsg[4], 0, 0, 0 }, 0);
                if (val1 == 0x14) VoltHardwareScale = 0;
                else VoltHardwareScale = 1;
                if (val2 == 0x01) CurrentHardwareScale = 0;
                else if (val2 == 0x02) CurrentHardwareScale = 1;
                else if (val2 == 0x03) CurrentHardwareScale = 2;
            }
        }

        public void SetVoltage(double Voltage, Channel ch)
        {
            if (!IsDemoMode)
            {
                int val = (int)((Voltage - ch.CalibrationParameters.DACinter) / ch.CalibrationParameters.DACslope);
                if (VoltHardwareScale == 1) val = (int)((Voltage - ch.CalibrationParameters.DAC4inter) / ch.CalibrationParameters.DAC4slope);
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
                int VGain = (int)Math.Pow(2, vpga);
                int IGain = (int)Math.Pow(2, cpga);
                byte[] msgVoltage = new byte[] { retMsg[4], retMsg[3], 0x00, 0x00 };
                int rxVoltage = BitConverter.ToInt32(msgVoltage, 0);
                double volt = 0;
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
                double Vreading = volt * VSlope + VInter;
                
                byte[] msgCurrent = new byte[] { retMsg[6], retMsg[5], 0x00, 0x00 };
                Debug.Print("bcurr: " + BitConverter.ToInt32(msgCurrent, 0).ToString());
                int rxCurrent = BitConverter.ToInt32(msgCurrent, 0);
                if (rxCurrent < Math.Pow(2, 15))
                {
                    volt = 62.5e-6 * rxCurrent / IGain;
                }
                else
                {
                    volt = -(Math.Pow(2, 16) - rxCurrent) * 62.5 * 1e-6 / IGain;
                }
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

        

        public void GetCalibrationValues(Channel ch)
        {
            CalibrationParameters chns = ch.CalibrationParameters;
            chns.UIDN = GetUIDN();

            byte[] msg = new byte[] { 0x66, 0x3e, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            chns.qVmin = retMsg[3];
            chns.qVmax = retMsg[4];
            chns.qCmin = retMsg[5];
            chns.qCmax = retMsg[6];
            
            msg = new byte[] { 0x66, 0x34, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int qInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            chns.Vmin = CalcDblFromQint(qInt, chns.qVmin);

            msg = new byte[] { 0x66, 0x35, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            qInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            chns.Vmax = CalcDblFromQint(qInt, chns.qVmax);

            msg = new byte[] { 0x66, 0x36, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);    
            }
            qInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            chns.Cmin = CalcDblFromQint(qInt, chns.qCmin);

            msg = new byte[] { 0x66, 0x37, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);   
            }
            qInt = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            chns.Cmax = CalcDblFromQint(qInt, chns.qCmax);

            msg = new byte[] { 0x66, 0x3f, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {            
                Thread.Sleep(1);
            }

            chns.qVslope[0] = retMsg[3];
            chns.qVslope[1] = retMsg[4];
            chns.qVslope[2] = retMsg[5];
            chns.qVslope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x50, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            chns.qV4slope[0] = retMsg[3];
            chns.qV4slope[1] = retMsg[4];
            chns.qV4slope[2] = retMsg[5];
            chns.qV4slope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x41, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);   
            }
            chns.qVinter[0] = retMsg[3];
            chns.qVinter[1] = retMsg[4];
            chns.qVinter[2] = retMsg[5];
            chns.qVinter[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x51, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            chns.qV4inter[0] = retMsg[3];
            chns.qV4inter[1] = retMsg[4];
            chns.qV4inter[2] = retMsg[5];
            chns.qV4inter[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x40, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);  
            }
            chns.qCslope[0] = retMsg[3];
            chns.qCslope[1] = retMsg[4];
            chns.qCslope[2] = retMsg[5];
            chns.qCslope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x42, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            chns.qCinter[0] = retMsg[3];
            chns.qCinter[1] = retMsg[4];
            chns.qCinter[2] = retMsg[5];
            chns.qCinter[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x54, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);   
            }
            chns.qC10slope[0] = retMsg[3];
            chns.qC10slope[1] = retMsg[4];
            chns.qC10slope[2] = retMsg[5];
            chns.qC10slope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x55, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            chns.qC10inter[0] = retMsg[3];
            chns.qC10inter[1] = retMsg[4];
            chns.qC10inter[2] = retMsg[5];
            chns.qC10inter[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x58, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);   
            }
            chns.qC100slope[0] = retMsg[3];
            chns.qC100slope[1] = retMsg[4];
            chns.qC100slope[2] = retMsg[5];
            chns.qC100slope[3] = retMsg[6];

            msg = new byte[] { 0x66, 0x59, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            chns.qC100inter[0] = retMsg[3];
            chns.qC100inter[1] = retMsg[4];
            chns.qC100inter[2] = retMsg[5];
            chns.qC100inter[3] = retMsg[6];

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
                int val = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.Vslope[i] = CalcDblFromQint(val, chns.qVslope[i]);

                msg = new byte[] { 0x66, 0x4E, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int val2 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.V4slope[i] = CalcDblFromQint(val2, chns.qV4slope[i]);

                msg = new byte[] { 0x66, 0x39, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int val3 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.Vinter[i] = CalcDblFromQint(val3, chns.qVinter[i]);

                msg = new byte[] { 0x66, 0x4f, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int val4 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.V4inter[i] = CalcDblFromQint(val4, chns.qV4inter[i]);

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
                int val5 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.Cslope[i] = CalcDblFromQint(val5, chns.qCslope[i]);

                msg = new byte[] { 0x66, 0x52, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int val6 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.C10slope[i] = CalcDblFromQint(val6, chns.qC10slope[i]);

                msg = new byte[] { 0x66, 0x56, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int val7 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.C100slope[i] = CalcDblFromQint(val7, chns.qC100slope[i]);

                msg = new byte[] { 0x66, 0x3b, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int val8 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.Cinter[i] = CalcDblFromQint(val8, chns.qCinter[i]);

                msg = new byte[] { 0x66, 0x53, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int val9 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.C10inter[i] = CalcDblFromQint(val9, chns.qC10inter[i]);

                msg = new byte[] { 0x66, 0x57, 0x00, 0x00, 0x00, 0x34 };
                SendMsg(msg);
                while (!MsgHasBeenReceived)
                {
                    Thread.Sleep(1);
                }
                int val10 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
                chns.C100inter[i] = CalcDblFromQint(val10, chns.qC100inter[i]);

            }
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
            msg = new byte[] { 0x66, 0x5a, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                   Thread.Sleep(1);
            }
            chns.qDACslope = retMsg[3];
            chns.qDAC4slope = retMsg[5];
            msg = new byte[] { 0x66, 0x5b, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                   Thread.Sleep(1);
            }
            chns.qDACinter = retMsg[3];
            chns.qDAC4inter = retMsg[5];
            msg = new byte[] { 0x66, 0x47, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int val11 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            chns.DACslope = CalcDblFromQint(val11, chns.qDACslope);

            msg = new byte[] { 0x66, 0x48, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int val12 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            chns.DACinter = CalcDblFromQint(val12, chns.qDACinter);

            msg = new byte[] { 0x66, 0x4a, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int val13 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            chns.DAC4slope = CalcDblFromQint(val13, chns.qDAC4slope);

            msg = new byte[] { 0x66, 0x4b, 0x00, 0x00, 0x00, 0x34 };
            SendMsg(msg);
            while (!MsgHasBeenReceived)
            {
                Thread.Sleep(1);
            }
            int val14 = BitConverter.ToInt32(new byte[] { retMsg[6], retMsg[5], retMsg[4], retMsg[3] }, 0);
            chns.DAC4inter = CalcDblFromQint(val14, chns.qDAC4inter);
        }

        private double CalcDblFromQint(int qInt, int q)
        {
            if (qInt <= Math.Pow(2, 31) - 1) return qInt * Math.Pow(2, -q);
            else return -(Math.Pow(2, 32) - qInt) * Math.Pow(2, -q);
        }

        private int CalcIntFrom(double d, int q)
        {
            if (d >= 0) return (int)(d * Math.Pow(2, q));
            else return (int)(Math.Pow(2, 16) + d * Math.Pow(2, q));
        }

        #endregion
    }
}
