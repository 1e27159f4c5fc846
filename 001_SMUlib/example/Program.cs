using System;
using System.Windows;
using SMUlib;

namespace SMUlibExample
{
    /// <summary>
    /// No argument: a voltage sweep on an SMU4CH in its demo mode.
    /// "list": the SMUs found on the serial ports.
    /// A port name (e.g. COM3): a voltage sweep on channel 1 of the SMU on that port.
    /// </summary>
    public static class Program
    {
        private const double Vstart = 0.0, Vstop = 1.0, Vstep = 0.05;

        public static void Main(string[] args)
        {
            SMU4CH smu = new SMU4CH();

            if (args.Length == 0)
            {
                for (double v = Vstart; v <= Vstop + 1e-9; v += Vstep)
                {
                    Print(smu.GetVoltageAndCurrentDemo(v));
                }
            }
            else if (args[0] == "list")
            {
                smu.IsDemoMode = false;
                foreach (instrumentInfo info in smu.GetInstrument())
                {
                    Console.WriteLine(info.name + " @ " + info.port);
                }
            }
            else
            {
                smu.IsDemoMode = false;
                smu.SetSerialPort(args[0]);
                Channel channel = new Channel();
                smu.SetActiveUnit(0);
                smu.GetHardwareScales();
                smu.GetCalibrationValues(channel);
                smu.SetMode(SMUmode.VFIX);
                smu.SetOutputON(false);
                for (double v = Vstart; v <= Vstop + 1e-9; v += Vstep)
                {
                    smu.SetVoltage(v, channel);
                    Print(smu.GetVoltageAndCurrent(channel));
                }
                smu.SetOutputOFF();
            }
        }

        private static void Print(Point p)
        {
            Console.WriteLine(p.X.ToString("f3") + " V\t" + p.Y.ToString("f4"));
        }
    }
}
