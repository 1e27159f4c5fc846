using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using telvoTro.ViewModels;
using telvoTro.Models;
using telvoTro.Globals;

namespace telvoTro.Utilities
{
    public class MeasureMethods
    {
        public static EventHandler? IVpointAdded;
        public static bool SetupChannelSMUforIV(Channel ch, IVparameters ivParameters, SMUmode mode)
        {

            MeasureLampPower(null);

            ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
            Thread.Sleep(100);
            ch.SMU.SetMode(mode);
           
            if (ch.SMU.GetType() == typeof(SMU4CH))
            {
                SMU4CH smu = ch.SMU as SMU4CH;
             
                Debug.Print("HW has changed=" + ivParameters.HWhasChanged.ToString());
                if (ivParameters.HWhasChanged)
                {
                    smu.SetMaxPosVoltLimit(ivParameters.Pos4CHVoltageLimit);
                    smu.SetMinNegVoltLimit(ivParameters.Neg4CHVoltageLimit);
                    smu.SetMaxPosCurrLimit(ivParameters.Pos4CHCurrentLimit);
                    smu.SetMinNegCurrLimit(ivParameters.Neg4CHCurrentLimit);
                    smu.SetHWLimits();
                    Thread.Sleep(100);
                    smu.GetHardwareScales();
                    ch.ivParameters.HWhasChanged = false;
                }
                ch.ivParameters.vpgaIndex = GetBestVpgaIndex(smu.VoltHardwareScale[ch.ChannelIndexInSMU], ivParameters.Vmin, ivParameters.Vmax);
                smu.SetVPGA(ch.ivParameters.vpgaIndex);
                smu.SetCPGA(ivParameters.cpgaIndex);
                Thread.Sleep(200);
                double volt = ch.SMU.GetVoltageAndCurrent(ch).X;
                if (volt > ch.CalibrationParameters.Vmax)
                {
                    MessageBox.Show("OVER VOLTAGE on channel " + ch.ChannelIndexInSMU + " V=" + volt+"V", "Warning");
                    return false;
                }
                else
                    smu.SetOutputON(ivParameters.Is4wire);
            }
            else if (ch.SMU.GetType() == typeof(SMU8CH))
            {
                SMU8CH smu = ch.SMU as SMU8CH;
                smu.SetVPGA(ivParameters.vpgaIndex);
                smu.SetCPGA(ivParameters.cpgaIndex);
                smu.SetCurrentLimit8CH(ivParameters.CurrentLimit8CH);
                Thread.Sleep(200);
                double volt = ch.SMU.GetVoltageAndCurrent(ch).X;
                if (volt > ch.CalibrationParameters.Vmax)
                {
                    MessageBox.Show("OVER VOLTAGE on channel " + ch.ChannelIndexInSMU + " V=" + volt + "V", "Warning");
                    return false;
                }
                else
                    smu.SetOutputON(ivParameters.Is4wire);
            }
            return true;
        }
        public static bool SetupChannelForMPPT(Channel ch)
        {
            MeasureLampPower(null);

            ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
            Thread.Sleep(100);
            ch.SMU.SetMode(SMUmode.MPPT);
            Thread.Sleep(200);
            double volt = ch.SMU.GetVoltageAndCurrent(ch).X;
            if (volt > ch.CalibrationParameters.Vmax)
            {
                MessageBox.Show("OVER VOLTAGE on channel " + ch.ChannelIndexInSMU + " V=" + volt + "V", "Warning");
                return false;
            }
            else
            {
                ch.SMU.SetOutputON(ch.ivParameters.Is4wire);
                Thread.Sleep(200);
            }
            return true;
        }

        public static void SetupGroupForSyncIV(Group g)
        {
            MeasureLampPower(null);

            foreach (Channel ch in g.Channels)
            {
                ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
                ch.SMU.SetMode(SMUmode.VFIX);

                

                if (ch.SMU.GetType() == typeof(SMU4CH))
                {
                    SMU4CH smu = g.SMU as SMU4CH;
              
                    if (g.ivParameters.HWhasChanged)
                    {
                        smu.SetMaxPosVoltLimit(g.ivParameters.Pos4CHVoltageLimit);
                        smu.SetMinNegVoltLimit(g.ivParameters.Neg4CHVoltageLimit);
                        smu.SetMaxPosCurrLimit(g.ivParameters.Pos4CHCurrentLimit);
                        smu.SetMinNegCurrLimit(g.ivParameters.Neg4CHCurrentLimit);
                        smu.SetHWLimits();
                        smu.GetHardwareScales();
                        g.ivParameters.HWhasChanged = false;
                    }
                    double Range = 17.5;
                    if (ch.SMU.VoltHardwareScale[ch.ChannelIndexInSMU] == 1)
                        Range = 5.0;
                    double maxvolt = Math.Max(Math.Abs(g.ivParameters.Vmin), Math.Abs(g.ivParameters.Vmax));
                    if (Range > 0)
                    {
                        double mu = Range / (2.0 * maxvolt);
                        if (mu <= 1.0)
                        { g.ivParameters.vpgaIndex = 0; }
                        else if (mu <= 2.0)
                        { g.ivParameters.vpgaIndex = 1; }
                        else if (mu <= 4.0)
                        { g.ivParameters.vpgaIndex = 2; }
                        else if (mu > 4.0)
                        { g.ivParameters.vpgaIndex = 3; }
                    }
                    else
                    {
                        g.ivParameters.vpgaIndex = 0;
                    }

                    ch.ivParameters.vpgaIndex = g.ivParameters.vpgaIndex;
                    smu.SetVPGA(g.ivParameters.vpgaIndex);
                    smu.SetCPGA(g.ivParameters.cpgaIndex);
                    smu.SetOutputOFF();
                }
                else if (ch.SMU.GetType() == typeof(SMU8CH))
                {
                    SMU8CH smu = g.SMU as SMU8CH;
                    smu.SetVPGA(g.ivParameters.vpgaIndex);
                    smu.SetCPGA(g.ivParameters.cpgaIndex);
                    smu.SetCurrentLimit8CH(g.ivParameters.CurrentLimit8CH);
                }
            }
        }
        private static int GetBestVpgaIndex(int hardWareScale, double Vmin, double Vmax)
        {
            int vpga = 0;
            double Range = 17.5;
            if (hardWareScale == 1)
                Range = 5.0;
            double maxvolt = Math.Max(Math.Abs(Vmin), Math.Abs(Vmax));
            if (maxvolt > 0)
            {
                double mu = Range / (2.0 * maxvolt);
                if (mu <= 2.0)
                { vpga = 0; }
                else if (mu <= 4.0)
                { vpga = 1; }
                else if (mu <= 8.0)
                { vpga = 2; }
                else if (mu > 8.0)
                { vpga = 3; }
            }
            return vpga;
        }

        public static void SetActionsAfterIV(Channel ch, MeasurementObject measObj)
        {
            ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
            
            if (measObj.IsRecurrent)
            {
                if (ch.TimeStudyParameters.ZeroVoltAfterMeas)
                {
                    //Set V=0 after recc measurement
                    ch.SMU.SetVoltage(0, ch);
                }
                else if (ch.TimeStudyParameters.MPPVoltAfterMeas)
                {
                    //set V to the last known MPP voltage for this cell
                    if(ch.IVdataList.Count>0)
                    {
                        double mppv = ch.IVdataList[ch.IVdataList.Count - 1].MPPV;
                        ch.SMU.SetVoltage(mppv, ch);
                    }
                }
                else if(ch.TimeStudyParameters.VocVoltAfterMeas)
                {
                    //set V to last known Voc for this cell
                    if (ch.IVdataList.Count > 0)
                    {
                        double voc = ch.IVdataList[ch.IVdataList.Count - 1].Voc;
                        ch.SMU.SetVoltage(voc, ch);
                    }
                }

            }
            else//a single (non-recc) measurement
            {
                ch.SMU.SetOutputOFF();
                Thread.Sleep(200);
            }
            if(measObj.CancellationSource.IsCancellationRequested)
            {
                ch.SMU.SetOutputOFF();
                Thread.Sleep(200);
            }
            Utilities.MeasureMethods.MeasureTempHumFromSHT31(ch.SMU.tempHumSensor);
            Thread.Sleep(100);
            ch.SMU.SetActiveUnit(0);
        }

        public static void MeasureIV(MeasurementObject measObj)
        {

            try
            {

                Debug.Print("Measurement Started");
                Channel ch = (Channel)measObj.owner;
                if (!SetupChannelSMUforIV(ch, ch.ivParameters, SMUmode.VFIX))
                    return;
                ch.tempIVdata = new();

                if (ch.ivParameters.DirectionIndex == 0)
                {
                    MeasureIVforward(ch, measObj.CancellationSource);
                }
                else if (ch.ivParameters.DirectionIndex == 1)
                {
                    MeasureIVreverse(ch, measObj.CancellationSource);
                }
                else if (ch.ivParameters.DirectionIndex == 2)
                {
                    MeasureIVreverse(ch, measObj.CancellationSource);
                    Application.Current.Dispatcher.Invoke(ch.AfterReverseIVHasfinished);
                    if (SetupChannelSMUforIV(ch, ch.ivParameters, SMUmode.VFIX))
                        MeasureIVforward(ch, measObj.CancellationSource);
                }

                SetActionsAfterIV(ch, measObj);
               
                Application.Current.Dispatcher.Invoke(ch.AfterMeasurementHasFinished);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message + "\t"+ex.StackTrace);
            }
        }
        public static void MeasureGroupIV(MeasurementObject measObj)
        {
            Group grp = (Group)measObj.owner;
            foreach (Channel ch in grp.Channels)
            {

                if (!SetupChannelSMUforIV(ch, grp.ivParameters, SMUmode.VFIX))
                    continue;

                if (ch.ivParameters.DirectionIndex == 0)
                {
                    MeasureIVforward(ch, measObj.CancellationSource);
                }
                else if (ch.ivParameters.DirectionIndex == 1)
                {
                    MeasureIVreverse(ch, measObj.CancellationSource);
                }
                else if (ch.ivParameters.DirectionIndex == 2)
                {
                    MeasureIVreverse(ch, measObj.CancellationSource);
                    Application.Current.Dispatcher.Invoke(ch.AfterReverseIVHasfinished);
                    if (SetupChannelSMUforIV(ch, grp.ivParameters, SMUmode.VFIX))
                        MeasureIVforward(ch, measObj.CancellationSource);
                }

                SetActionsAfterIV(ch, measObj);
               
            }
            Application.Current.Dispatcher.Invoke(grp.AfterMeasurementHasFinished);
        }
        private static void MeasureIVforward(Channel ch,CancellationTokenSource cts)
        {
            ISMU smu = ch.SMU;
            IVdata ivData = new()
            {
                DateOfMeasurement = DateTime.Now,
            };

            double start;
            double stop;
            double scanrate;

            start = ch.ivParameters.Vmin;
            stop = ch.ivParameters.Vmax;
            scanrate = ch.ivParameters.Vstep;
           
            for (double volt = start; volt <= stop + 0.0001; volt += scanrate/1000.0)
            {
                Point xy = new Point(0.0, 0.0);
                if (Declarations.IsDemoMode)
                {
                    xy = smu.GetVoltageAndCurrentDemo(volt);
                    if(ch==Declarations.Channels[0])
                        xy.Y *= 0.5;
                    Thread.Sleep(50);
                }
                else
                {
                    smu.SetVoltage(volt, ch);
                    Thread.Sleep(1);
                    xy = smu.GetVoltageAndCurrent(ch);                 
                }
                
                ivData.DataPoints.Add(xy);
                ch.tempIVdata.DataPoints.Add(xy);
                IVpointAdded?.Invoke(null, EventArgs.Empty);
                if (cts.IsCancellationRequested) { break; }
            }
            ch.tempIVdata.DataPoints.Clear();
            IVMath.GetIVparameters(ivData, ch.Area, Declarations.LampPowerSettings.GetLampPower());
            Debug.Print("PCE: " + ivData.PCE.ToString("f3") + "% FF: " + ivData.FF.ToString("f3") + "%");
            ch.IVdataList.Add(ivData);

            //update SMU
            smu.SetActiveUnit(8);
            Thread.Sleep(100);
            smu.SetIVparametersForChannelOnScreen(ch.ChannelIndexInSMU, ivData.PCE, ivData.Voc, ivData.Isc, ivData.FF);
            Thread.Sleep(100);
            smu.SetActiveUnit(0);//back to channel 0000
        }

        private static void MeasureIVreverse(Channel ch, CancellationTokenSource cts)
        {
            ISMU smu = ch.SMU;
            IVdata ivData = new()
            {
                DateOfMeasurement = DateTime.Now,
            };

            double stop;
            double start;
            double scanrate;

            start = ch.ivParameters.Vmin-0.000001;
            stop = ch.ivParameters.Vmax;
            scanrate = ch.ivParameters.Vstep;

            for (double volt = stop; volt >= start - 0.0001; volt -= scanrate / 1000.0)
            {

                Point xy = new Point(0.0, 0.0);
                if (Declarations.IsDemoMode)
                {
                    xy = smu.GetVoltageAndCurrentDemo(volt);
                    Thread.Sleep(50);
                }
                else
                {
                    smu.SetVoltage(volt, ch);
                    Thread.Sleep(1);
                    xy = smu.GetVoltageAndCurrent(ch);
                }
                ivData.DataPoints.Add(xy);
                ch.tempIVdata.DataPoints.Add(xy);
                IVpointAdded?.Invoke(null, EventArgs.Empty);
                if (cts.IsCancellationRequested) { break; }
            }
            ch.tempIVdata.DataPoints.Clear();
            IVMath.GetIVparameters(ivData, ch.Area, Declarations.LampPowerSettings.GetLampPower());
            Debug.Print("PCE: " + ivData.PCE.ToString("f3") + "% FF: " + ivData.FF.ToString("f3") + "%");
            ch.IVdataList.Add(ivData);

            //update SMU
            smu.SetActiveUnit(8);
            Thread.Sleep(100);
            smu.SetIVparametersForChannelOnScreen(ch.ChannelIndexInSMU, ivData.PCE, ivData.Voc, ivData.Isc, ivData.FF);
            Thread.Sleep(100);
            smu.SetActiveUnit(0);//back to channel 0000
        }



        public static void MeasureMPP(MeasurementObject m)
        {
            Channel ch = (Channel)m.owner;
            ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
            Thread.Sleep(100);
            ch.SMU.SetMPPvMin(ch.mppParameters.MPPVmin, ch);
            ch.SMU.SetMPPvMax(ch.mppParameters.MPPVmax, ch);
            if (ch.IVdataList.Count == 0)//this is the first MPP-calculation, need to set voltage first
            {
                ch.SMU.SetVoltage(ch.mppParameters.InitialVoltage, ch);//to kickstart the MPP.
            }

#if DEBUG
            Debug.Print("Measurement Started");
#endif
            IVdata ivData = new()//Just here to store the MPPmeasurment. No I-V
            {
                DateOfMeasurement = DateTime.Now,
            };

            if (Declarations.IsDemoMode)
            {
                ivData.MPPV = 0.6;
                ivData.MPPI = -10.00;
            }
            else
            {
                Point xy = ch.SMU.GetVoltageAndCurrent(ch);
                ivData.MPPV = xy.X;
                ivData.MPPI = xy.Y;
            }

            ivData.PCE = ivData.MPPV * (-ivData.MPPI) * 1000 / (ch.Area * Declarations.LampPowerSettings.GetLampPower());

#if DEBUG
            Debug.Print("PCE: " + ivData.PCE.ToString("f3") + "% FF: " + ivData.FF.ToString("f3") + "%");
#endif
            ch.IVdataList.Add(ivData);

            //update SMU
            ch.SMU.SetActiveUnit(8);
            ch.SMU.SetIVparametersForChannelOnScreen(ch.ChannelIndexInSMU, ivData.PCE, ivData.Voc, ivData.Isc, ivData.FF);
            Utilities.MeasureMethods.MeasureTempHumFromSHT31(ch.SMU.tempHumSensor);
            Thread.Sleep(100);

            Application.Current.Dispatcher.Invoke(ch.AfterMeasurementHasFinished);
        }


        public static void MeasureGroupMPP(MeasurementObject m)
        {
            Group grp = (Group)m.owner;

            #if DEBUG
            Debug.Print("Measurement Started");
            #endif
            for (int n = 0; n < grp.Channels.Count; n++)
            {
                Channel ch = grp.Channels[n];
                ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
                ch.SMU.SetMPPvMin(grp.mppParameters.MPPVmin, ch);
                ch.SMU.SetMPPvMax(grp.mppParameters.MPPVmax, ch);
                if (ch.IVdataList.Count == 0)//this is the first MPP-calculation, need to set voltage first
                    ch.SMU.SetVoltage(grp.mppParameters.InitialVoltage, ch);//to kickstart the MPP.
                #if DEBUG
                Debug.Print("Measurement Started");
                #endif

                IVdata ivData = new()//Just here to store the MPPmeasurment. No I-V
                {
                    DateOfMeasurement = DateTime.Now,
                };
               
                if (Declarations.IsDemoMode)
                {
                    ivData.MPPV = 0.6;
                    ivData.MPPI = -10.00;
                }
                else
                {
                    Point xy = ch.SMU.GetVoltageAndCurrent(ch);
                    ivData.MPPV = xy.X;
                    ivData.MPPI = xy.Y;
                }

                ivData.PCE = ivData.MPPV * (-ivData.MPPI) * 1000 / (ch.Area * Declarations.LampPowerSettings.GetLampPower());
                #if DEBUG
                Debug.Print("PCE: " + ivData.PCE.ToString("f3") + "% FF: " + ivData.FF.ToString("f3") + "%");
                #endif
                ch.SMU.SetActiveUnit(8);
                ch.SMU.SetIVparametersForChannelOnScreen(ch.ChannelIndexInSMU, ivData.PCE, ivData.Voc, ivData.Isc, ivData.FF);
                Utilities.MeasureMethods.MeasureTempHumFromSHT31(ch.SMU.tempHumSensor);
                Thread.Sleep(100);
                ch.IVdataList.Add(ivData);
            }

            Application.Current.Dispatcher.Invoke(grp.AfterMeasurementHasFinished);
        }


        public static void MeasureGroupIVSync(MeasurementObject m)
        {
            Group g = (Group)m.owner;
           
            SetupGroupForSyncIV(g);

            if (g.ivParameters.DirectionIndex == 0)
            {
                MeasureSyncIVforward(g, m.CancellationSource);
            }
            else if (g.ivParameters.DirectionIndex == 1)
            {
                MeasureSyncIVreverse(g, m.CancellationSource);
            }
            else if (g.ivParameters.DirectionIndex == 2)
            {
                MeasureSyncIVreverse(g, m.CancellationSource);
                Application.Current.Dispatcher.Invoke(g.AfterReverseIVHasfinished);

                MeasureSyncIVforward(g, m.CancellationSource);
            }
        }

        private static void MeasureSyncIVforward(Group g, CancellationTokenSource cts)
        {

            Channel ch = g.Channels[g.Channels.Count - 1];

            IVdata[] ivData = new IVdata[g.Channels.Count];
            for (int n = 0; n < g.Channels.Count; n++)
            {
                ivData[n] = new()
                {
                    DateOfMeasurement = DateTime.Now,
                };
            }

            double start;
            double stop;
            double stepsize;
            int ADCindex;
         

            start = g.ivParameters.Vmin;
            stop = g.ivParameters.Vmax;
            stepsize = g.ivParameters.Vstep;
            ADCindex = 0;

            ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
            ch.SMU.SetMode(SMUmode.VFIX);

            for (int n = 0; n < g.Channels.Count - 1; n++)
            {
                Channel ch2 = g.Channels[n];
                ch2.SMU.SetActiveUnit(ch2.ChannelIndexInSMU);
                ch2.SMU.SetMode(SMUmode.SYNC);
            }

            ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
            ch.SMU.SetOutputON(ch.ivParameters.Is4wire);

            for (double volt = start; volt <= stop + 0.0001; volt += stepsize / 1000.0)
            {
                if (Declarations.IsDemoMode)
                {
                    Point xy2 = ch.SMU.GetVoltageAndCurrentDemo(volt);
                    ADCindex++; //ADC index so keep track on stored datapoints in the SMU
                    ivData[g.Channels.Count - 1].DataPoints.Add(xy2);

                    if (cts.IsCancellationRequested)
                        break;
                }
                else
                {
                    #if DEBUG
                    Debug.Print("Voltage set: " + volt.ToString("f4") + "V");
                    #endif
                    ch.SMU.SetVoltageSync(volt);//pass the stuff to SYNC Synctask to sent the Voltageset-command for all, INCLUDEING MASTER
                    Point xy = ch.SMU.GetVoltageAndCurrent(ch);//the master has already has the HW updates when getting this volume back. 
                    #if DEBUG
                    Debug.Print("Master: " + xy.X.ToString("f4") + "\t" + xy.Y.ToString("f4"));
                    #endif
                    ADCindex++; //ADC index so keep track on stored datapoints in the SMU
                    ivData[g.Channels.Count - 1].DataPoints.Add(xy);

                    if (cts.IsCancellationRequested)
                        break;
                }
            }

            ch.SMU.SetOutputOFF();
            ch.SMU.SetMode(SMUmode.VFIX);
            for (int n = 0; n < g.Channels.Count - 1; n++)
            {
                Channel ch2 = g.Channels[n];
                ch2.SMU.SetActiveUnit(ch2.ChannelIndexInSMU);
                ch2.SMU.SetMode(SMUmode.VFIX);
            }

            for (int n = 0; n < g.Channels.Count - 1; n++)
            {
                Channel ch2 = g.Channels[n];
                ch2.SMU.SetActiveUnit(ch2.ChannelIndexInSMU);
                for (int adcIndex = 0; adcIndex < ADCindex; adcIndex++) //read out stored datapoints from the SMU
                {
                    if (Declarations.IsDemoMode)
                    {
                        Point xy3 = ivData[g.Channels.Count - 1].DataPoints[adcIndex];
                        ivData[n].DataPoints.Add(xy3);
                    }
                    else
                    {
                        Point xy3 = ch2.SMU.GetVoltageAndCurrentADC(adcIndex, ch2);
                        #if DEBUG
                        Debug.Print("Slave: " + xy3.X.ToString("f4") + "\t" + xy3.Y.ToString("f4"));
                        #endif
                        ivData[n].DataPoints.Add(xy3);
                    }
                }
            }

            // Add data to ChannelObj
            for (int n = 0; n < g.Channels.Count; n++)
            {
                Channel ch2 = g.Channels[n];
                IVMath.GetIVparameters(ivData[n], ch2.Area, Declarations.LampPowerSettings.GetLampPower());
                ch2.IVdataList.Add(ivData[n]);

                //update SMU
                ch2.SMU.SetActiveUnit(8);
                ch2.SMU.SetIVparametersForChannelOnScreen(ch2.ChannelIndexInSMU, ivData[n].PCE, ivData[n].Voc, ivData[n].Isc, ivData[n].FF);
                Utilities.MeasureMethods.MeasureTempHumFromSHT31(ch2.SMU.tempHumSensor);
            }

            Application.Current.Dispatcher.Invoke(g.AfterMeasurementHasFinished);
        }

        private static void MeasureSyncIVreverse(Group g, CancellationTokenSource cts)
        {

            Channel ch = g.Channels[g.Channels.Count - 1];

            IVdata[] ivData = new IVdata[g.Channels.Count];
            for (int n = 0; n < g.Channels.Count; n++)
            {
                ivData[n] = new()
                {
                    DateOfMeasurement = DateTime.Now,
                };
            }

            double start;
            double stop;
            double stepsize;
            int ADCindex;


            start = g.ivParameters.Vmin;
            stop = g.ivParameters.Vmax;
            stepsize = g.ivParameters.Vstep;
            ADCindex = 0;

            ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
            ch.SMU.SetMode(SMUmode.VFIX);

            for (int n = 0; n < g.Channels.Count - 1; n++)
            {
                Channel ch2 = g.Channels[n];
                ch2.SMU.SetActiveUnit(ch2.ChannelIndexInSMU);
                ch2.SMU.SetMode(SMUmode.SYNC);
            }

            ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
            ch.SMU.SetOutputON(ch.ivParameters.Is4wire);

            for (double volt = stop; volt >= start - 0.0001; volt -= stepsize / 1000.0)
            {
                if (Declarations.IsDemoMode)
                {
                    Point xy2 = ch.SMU.GetVoltageAndCurrentDemo(volt);
                    ADCindex++; //ADC index so keep track on stored datapoints in the SMU
                    ivData[g.Channels.Count - 1].DataPoints.Add(xy2);

                    if (cts.IsCancellationRequested)
                        break;
                }
                else
                {
                    Debug.Print("Voltage set: " + volt.ToString("f4") + "V");
                    ch.SMU.SetVoltageSync(volt);//pass the stuff to SYNC Synctask to sent the Voltageset-command for all, INCLUDEING MASTER
                    Point xy = ch.SMU.GetVoltageAndCurrent(ch);//the master has already has the HW updates when getting this volume back. 
                    Debug.Print("Master: " + xy.X.ToString("f4") + "\t" + xy.Y.ToString("f4"));
                    ADCindex++; //ADC index so keep track on stored datapoints in the SMU
                    ivData[g.Channels.Count - 1].DataPoints.Add(xy);

                    if (cts.IsCancellationRequested)
                        break;
                }
            }

            ch.SMU.SetOutputOFF();
            ch.SMU.SetMode(SMUmode.VFIX);
            for (int n = 0; n < g.Channels.Count - 1; n++)
            {
                Channel ch2 = g.Channels[n];
                ch2.SMU.SetActiveUnit(ch2.ChannelIndexInSMU);
                ch2.SMU.SetMode(SMUmode.VFIX);
            }

            for (int n = 0; n < g.Channels.Count - 1; n++)
            {
                Channel ch2 = g.Channels[n];
                ch2.SMU.SetActiveUnit(ch2.ChannelIndexInSMU);
                for (int adcIndex = 0; adcIndex < ADCindex; adcIndex++) //read out stored datapoints from the SMU
                {
                    if (Declarations.IsDemoMode)
                    {
                        Point xy3 = ivData[g.Channels.Count - 1].DataPoints[adcIndex];
                        ivData[n].DataPoints.Add(xy3);
                    }
                    else
                    {
                        Point xy3 = ch2.SMU.GetVoltageAndCurrentADC(adcIndex, ch2);
                        Debug.Print("Slave: " + xy3.X.ToString("f4") + "\t" + xy3.Y.ToString("f4"));
                        ivData[n].DataPoints.Add(xy3);
                    }
                }
            }

            // Add data to ChannelObj
            for (int n = 0; n < g.Channels.Count; n++)
            {
                Channel ch2 = g.Channels[n];
                IVMath.GetIVparameters(ivData[n], ch2.Area, Declarations.LampPowerSettings.GetLampPower());
                ch2.IVdataList.Add(ivData[n]);

                //update SMU
                ch2.SMU.SetActiveUnit(8);
                ch2.SMU.SetIVparametersForChannelOnScreen(ch2.ChannelIndexInSMU, ivData[n].PCE, ivData[n].Voc, ivData[n].Isc, ivData[n].FF);
                Utilities.MeasureMethods.MeasureTempHumFromSHT31(ch2.SMU.tempHumSensor);
            }

            Application.Current.Dispatcher.Invoke(g.AfterMeasurementHasFinished);
        }

        public static void StopMeasurement(MeasurementObject m)
        {

            if (m.owner.GetType() == typeof(Channel))
            {
                Channel ch = (Channel)m.owner;
                ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
                ch.SMU.SetOutputOFF();
                Thread.Sleep(100);
                ch.SMU.SetActiveUnit(0);
            }
            else if (m.owner.GetType() == typeof(Group))
            {
                Group grp = (Group)m.owner;
         
                foreach (Channel ch in grp.Channels)
                {
                    ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
                    ch.SMU.SetOutputOFF();
                    Thread.Sleep(100);
                    ch.SMU.SetActiveUnit(0);
                }
            }
        }

        public static void MeasureCaseTemp(MeasurementObject m)
        {
            DataLoggerVM dvm = (DataLoggerVM)m.owner;
            dvm.SMU.SetActiveUnit(9);
            Thread.Sleep(100);
            if (dvm.SMU.GetType() == typeof(SMU4CH))
            {
                double temp = dvm.SMU.GetDataloggerCaseTemp();
                dvm.CaseTemp = temp;
                dvm.SMU.SetActiveUnit(8);
                Thread.Sleep(100);
                dvm.SMU.SetDataloggerCaseTempToScreen(dvm.CaseTemp);
                if (temp > (273.15 + 50)) //50 deg celcius
                {
                    MessageBox.Show("Case temperature is too high\nTurn the instruement off!", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            dvm.SMU.SetActiveUnit(0);
            Thread.Sleep(100);
        }


        public static void MeasureDataLogger(MeasurementObject m)
        {
            double PT100 = 0;
            double v10 = 0;
            double v5 = 0;
            double v1 = 0;
            double mA = 0;

            Debug.Print("Measure DataLogger");
            DataLoggerVM dvm = (DataLoggerVM)m.owner;

            dvm.SMU.SetActiveUnit(9);
            Thread.Sleep(100);
            //Measure
            if (dvm.PT100isActive)
            {
                PT100 = dvm.SMU.GetDataLoggerPT100();
                dvm.LastPT100 = PT100;
            }
            if (dvm.V10isActive)
            {
                v10 = dvm.SMU.GetDataLoggerV10();
                dvm.LastV10 = v10 * dvm.A10V + dvm.B10V;
            }
            if (dvm.V5isActive)
            {
                v5 = dvm.SMU.GetDataLoggerV5();
                dvm.LastV5 = v5 * dvm.A5V + dvm.B5V;
            }
            if (dvm.V1isActive)
            {
                v1 = dvm.SMU.GetDataLoggerV1();
                dvm.LastV1 = v1 * dvm.A1V + dvm.B1V;
            }
            if (dvm.mAisActive)
            {
                mA = dvm.SMU.GetDataLoggermA();
                dvm.LastmA = mA * dvm.A20mA + dvm.B20mA;
            }
            if (dvm.SMU.GetType() == typeof(SMU4CH))
            {
                dvm.CaseTemp = dvm.SMU.GetDataloggerCaseTemp();
            }

            //Log
            Debug.Print("writing to log");
            IOservice.WriteToLog((dvm.LastPT100).ToString("f2") + "\t" + (dvm.LastV10).ToString("f3") + "\t" + (dvm.LastV5).ToString("f3") + "\t" + (dvm.LastV1).ToString("f4") + "\t" + (dvm.LastmA).ToString("f5"), dvm.LogFile);
            //write to display
            
            Debug.Print("writing to screen");
            dvm.SMU.SetActiveUnit(8);
            Thread.Sleep(200);
            Debug.Print("Active unit=8");

            if ( dvm.PT100isActive)
            {
                dvm.SMU.SetDataLoggerPT100Temp(PT100);
            }
            if (dvm.V10isActive)
            {
                dvm.SMU.SetDataloggerV10ToScreen(v10);
            }
            if (dvm.V5isActive)
            {
                dvm.SMU.SetDataloggerV5ToScreen(v5);
            }
            if (dvm.V1isActive)
            {
                dvm.SMU.SetDataloggerV1ToScreen(v1);
            }
            if (dvm.mAisActive)
            {
                dvm.SMU.SetDataloggermAtoScreen(mA);
            }
            if (dvm.SMU.GetType() == typeof(SMU4CH))
            {
                dvm.SMU.SetDataloggerCaseTempToScreen(dvm.CaseTemp);
            }
            Thread.Sleep(100);
            dvm.SMU.SetActiveUnit(0);
            Thread.Sleep(100);
            Debug.Print("Finished measuring datalogger");

        }
        public static void SetDataloggerOutput(MeasurementObject m)
        {
            DataLoggerVM dvm = (DataLoggerVM)m.owner;
            byte outputstates = 0;
            int outputBitIndex = 0;


            byte mask = (byte)(1 << outputBitIndex); // for output 24V
            if (dvm.Output24VisActive)
            {
                outputstates |= mask;//set
            }
            else
            {
                outputstates &= (byte)~mask;//reset
            }

            outputBitIndex = 1;

            mask = (byte)(1 << outputBitIndex); // for output 12V
            if (dvm.Output12VisActive)
            {
                outputstates |= mask;//set
            }
            else
            {
                outputstates &= (byte)~mask;//reset
            }
            outputBitIndex = 2;

            mask = (byte)(1 << outputBitIndex); // for output 5V

            if (dvm.Output5VisActive)
            {
                outputstates |= mask;//set
            }
            else
            {
                outputstates &= (byte)~mask;//reset
            }

            dvm.SMU.SetActiveUnit(9);
            Thread.Sleep(100);
            dvm.SMU.SetDataLoggerOutput(outputstates);
            dvm.SMU.SetActiveUnit(8);
            Thread.Sleep(100);
            dvm.SMU.SetDataLoggerOutputStatesToScreen(outputstates);
            dvm.SMU.SetActiveUnit(0);

        }

        public static void MeasureLampPower(MeasurementObject? m)
        {

            //////////////Measure lamp power

            if (Declarations.LampPowerSettings.IsStaticLampPower)
            {
                Declarations.LampPowerSettings.MeasuredLampPower = Declarations.LampPowerSettings.StaticLampPower;
            }
            else if (Declarations.LampPowerSettings.IsFromCalCellInChannel)
            {
                Channel ch = Declarations.Channels[Declarations.LampPowerSettings.CalCellChannelIndex];

                ch.SMU.SetActiveUnit(ch.ChannelIndexInSMU);
                ch.SMU.SetCPGA(3);
                ch.SMU.SetVoltage(0, ch);
                Point xy = ch.SMU.GetVoltageAndCurrent(ch);

                if (Declarations.IsDemoMode)
                    xy.Y = -Declarations.LampPowerSettings.CalCellCurrent;

                Declarations.LampPowerSettings.CalCellPower = (int)((-1000.0 * xy.Y / Declarations.LampPowerSettings.CalCellCurrent));
                Declarations.LampPowerSettings.MeasuredLampPower = Declarations.LampPowerSettings.CalCellPower;

            }
            else if (Declarations.LampPowerSettings.IsFromDataLoggerChannel)
            {
                int smuIndex = Declarations.LampPowerSettings.getSMUindexFrom(Declarations.LampPowerSettings.DataLoggerChannelIndex);
                ISMU smu = Declarations.SMUs[smuIndex];
                LampPowerVM lps = Declarations.LampPowerSettings;
                DataLoggerVM? dc = null;
                foreach (DataLoggerVM d in Declarations.DataLoggers)
                {
                    if (d.SMU == smu)
                        dc = d;
                }
                if (dc != null)
                {
                    smu.SetActiveUnit(9);
                    Thread.Sleep(100);
                    switch (lps.DataLoggerChannelIndex % 4)
                    {
                        case 0:
                            lps.DataLoggerPower = smu.GetDataLoggerV10() * dc.A10V + dc.B10V;
                            break;
                        case 1:
                            lps.DataLoggerPower = smu.GetDataLoggerV5() * dc.A5V + dc.B5V;
                            break;
                        case 2:
                            lps.DataLoggerPower = smu.GetDataLoggerV1() * dc.A1V + dc.B1V;
                            break;
                        case 3:
                            lps.DataLoggerPower = smu.GetDataLoggermA() * dc.A20mA + dc.B20mA;
                            dc.LastmA = lps.DataLoggerPower;
                            break;
                    }
                    lps.MeasuredLampPower = (int)(10.0 * lps.DataLoggerPower);
                    lps.MeasuredLampPower = lps.MeasuredLampPower / 10.0;
                    Declarations.LampPowerSettings.MeasuredLampPower = lps.MeasuredLampPower;
                }
            }
        }

        public static void MeasureTempHumFromSHT31(ISMU smu)
        {
            smu.SetActiveUnit(8);
            Thread.Sleep(100);
            Point p = smu.GetTempHumFromSHT31Sensor();
            Declarations.SHT31.StrTempFromSHT31 = p.X.ToString("f1").Replace(",", ".");
            Declarations.SHT31.StrHumFromSHT31 = p.Y.ToString("f1").Replace(",", ".");
            smu.SetActiveUnit(0);
            Thread.Sleep(100);
        }
        public static void MeasureTempHumFromSHT31(TempHumSensorVM vm)
        {
            ISMU smu = vm.SMU;
            smu.SetActiveUnit(8);
            Thread.Sleep(100);
            Point p = smu.GetTempHumFromSHT31Sensor();
            vm.Temperature = p.X;
            vm.Humidity = p.Y;
            smu.SetActiveUnit(0);
            Thread.Sleep(100);
        }
        public static void MeasureTempHumFromSHT31(MeasurementObject m)
        {
            TempHumSensorVM vm = (TempHumSensorVM)m.owner;
            ISMU smu = vm.SMU;
            smu.SetActiveUnit(8);
            Thread.Sleep(100);
            Point p = smu.GetTempHumFromSHT31Sensor();
            vm.Temperature = p.X;
            vm.Humidity = p.Y;
            smu.SetActiveUnit(0);
            Thread.Sleep(100);
        }

    
    }
}
