/*
 * Declares what an instrument class must provide: descriptive properties such as channel count,
 * range lists and hardware scales, plus commands that select a unit, set mode and gain indexes,
 * switch output and read measurements.
 */
using System.Windows;
using System.Collections.Generic;

namespace SMUlib
{
    public enum SMUmode { VFIX, MPPT, SYNC }

    public interface ISMU
    {
        string Name { get; set; }
        int NumChannels { get; set; }
        Screen Screen { get; set; }
        
        List<string> VoltageRanges { get; set; }
        List<string> CurrentRanges { get; set; }
        bool HasDatalogger { get; set; }

        int VoltHardwareScale { get; set; }

        int CurrentHardwareScale { get; set; }

        bool SetActiveUnit(int unitIndex);

        void SetMode(SMUmode mode);

        void SetOutputON(bool is4wire);

        void SetOutputOFF();

        void SetVPGA(int vpgaIndex);

        void SetCPGA(int cpgaIndex);

        void SetVoltage(double Voltage, Channel ch);

        /// <summary>
        /// Both readings come back together in one System.Windows.Point, so a caller gets a pair of
        /// doubles from a single call.
        /// </summary>
        Point GetVoltageAndCurrent(Channel ch);

        Point GetVoltageAndCurrentDemo(double Voltage);

        int GetUIDN();

        void GetCalibrationValues(Channel ch);
    }
}
