/*
 * Defines the shared interface for source-measure units, so SMU4CH and SMU8CH can sit together in
 * Declarations.SMUs and be driven the same way. It covers unit selection, mode and range setting,
 * voltage output and readback, MPP limits, data logger and sensor reads, and writing values to the
 * instrument's screen.
 */
using telvoTro.Globals;
using telvoTro.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace telvoTro.Models
{
    public interface ISMU
    {
        event EventHandler<MyStatusEventArgs> OnStatusAvailable;
        TaltezoInstrument taltezo { get; set; }
        /// <summary>
        /// ConnectToInstruments fills this from GetUIDN on real hardware and with a fixed number in
        /// demo mode.
        /// </summary>
        int UIDN0 { get; set; }
        /// <summary>
        /// Set by FillTempHumSensorPannel so the SMU can reach the view model that displays its
        /// sensor readings.
        /// </summary>
        TempHumSensorVM tempHumSensor { get; set; }

        List<string> CurrentRanges { get; set; }
        /// <summary>
        /// FillDataLoggerPanel creates a data logger control only when this is true.
        /// </summary>
        bool HasDatalogger { get; set; }
        string Name { get; set; }
        int NumChannels { get; set; }
        /// <summary>
        /// Used as the background of the SMU's header and panel labels.
        /// </summary>
        Brush SMUcolor { get; set; }
        List<string> VoltageRanges { get; set; }
        int[] VoltHardwareScale { get; set; }
        int[] CurrentHardwareScale { get; set; }

        /// <summary>
        /// ConnectToInstruments calls this once per channel, right after SetActiveUnit selects that
        /// channel's index.
        /// </summary>
        void GetCalibrationValues(Channel ch);
        int GetUIDN();

        Point GetVoltageAndCurrent(Channel ch);
        Point GetVoltageAndCurrentDemo(double Voltage);

        /// <summary>
        /// ConnectToInstruments passes channel indices 0 to NumChannels - 1 here, and also 8 before
        /// the screen set-up calls.
        /// </summary>
        bool SetActiveUnit(int unitIndex);
        void SetCPGA(int cpgaIndex);
        void SetMode(SMUmode mode);
        void SetOutputOFF();
        void SetOutputON(bool is4wire);
        void SetVoltage(double Voltage, Channel ch);
        void SetVPGA(int vpgaIndex);
        double GetDataLoggerV10();
        double GetDataLoggerV5();
        double GetDataLoggerV1();
        double GetDataLoggermA();
        double GetDataLoggerPT100();
        void EnableDataloggerOutputs();
        int GetPGAmA();
        void SetPGAmA(byte pga);
        void SetMPPvMin(double MPP_Vmin, Channel ch);
        void SetMPPvMax(double MPP_Vmax, Channel ch);
        Point GetMPPvoltageAndCurrent(Channel ch);
        void GetOutputState();
        SMUmode GetMode();
        Point GetVoltageAndCurrentADC(int index, Channel ch);
        void SetVoltageSync(double Voltage);
        void SetDataLoggerOutput(byte output);
        void SetDataLoggerOutputStatesToScreen(byte outputStates);
        void SetDataLoggerPT100Temp(double temp);
        void SetDataloggerV10ToScreen(double V10);
        void SetDataloggerV5ToScreen(double V5);
        void SetDataloggerV1ToScreen(double V1);
        void SetDataloggermAtoScreen(double mA);
        void SetDataloggerCaseTempToScreen(double temp);
        double GetDataloggerCaseTemp();
        Point GetTempHumFromSHT31Sensor();
        void SetIVparametersForChannelOnScreen(int cellIndex, double PCE, double Voc, double Isc, double FF);
        void SetDateAndTimeForScreen();
    }
}
