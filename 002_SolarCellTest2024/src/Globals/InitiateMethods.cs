/*
 * Builds the instrument model at startup and creates the controls that show it.
 * ConnectToInstruments detects instruments and creates an SMU4CH or SMU8CH for each matching one,
 * or two demo SMUs when nothing is found. It adds each SMU to Declarations.SMUs and then calls
 * AddChannel for each of its channels, so every channel can find its parent by a one-based index.
 * The Fill methods then read Declarations.SMUs, Channels and Groups to build the data logger,
 * sensor and selection panels. They must therefore run after ConnectToInstruments.
 * FillDataLoggerPanel and FillTempHumSensorPannel also append to the global view model lists.
 */
using telvoTro.Models;
using telvoTro.Utilities;
using telvoTro.ViewModels;
using telvoTro.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;

namespace telvoTro.Globals
{
    public static class InitiateMethods
    {
        /// <summary>
        /// A public delegate field rather than an event. It is raised with a null sender once
        /// ConnectToInstruments has finished adding instruments, whether they are real or demo.
        /// </summary>
        public static EventHandler InstrumentAvailabilityChanged;
        /// <summary>
        /// Blocks the calling thread throughout: a 4 s pause at the start, 100 ms after each unit
        /// switch, and 100 ms for each channel inside AddChannel. The lists are appended to, not
        /// cleared, so calling this twice adds duplicate SMUs and channels.
        /// </summary>
        public static void ConnectToInstruments(ConnectVM vm)
        {
            vm.InfoText = "Connecting...";
            System.Threading.Thread.Sleep(4000);

            TaltezoInstrument taltezo = new TaltezoInstrument();

            List<instrumentInfo> taltezoInstruments = taltezo.GetInstrument();
            // With no instruments detected, execution goes to the demo branch below.
            if (taltezoInstruments.Count > 0)
            {
                // Builds one "name @ port" line for each detected instrument, whether or not it is
                // later recognised, and shows them all in InfoText.
                string str = "";
                for (int i = 0; i < taltezoInstruments.Count; i++)
                {
                    instrumentInfo item = taltezoInstruments[i];
                    str = str + item.name + " @ " + item.port + "\n";
                }

                vm.InfoText = str;

                instrumentInfo instr = taltezoInstruments[0];
                // i is the position in the detected list, not in Declarations.SMUs. It names the
                // SMU and picks its color. So if an unrecognised instrument is at position 0, the
                // first SMU added is named "SMU2". If instruments are found but none matches
                // either idn, no SMU is added and IsDemoMode keeps its previous value.
                for (int i = 0; i < taltezoInstruments.Count; i++)
                {
                    instr = taltezoInstruments[i];
                    if (instr.idn == 1000019) //4ch
                    {
                        Declarations.IsDemoMode = false;
                        // create the instrument
                        var smu4 = new SMU4CH
                        {
                            NumChannels = 4,
                            HasDatalogger = true
                        };
                        // The port name comes from detection and is assigned before any command is
                        // sent.
                        smu4.serialPort.PortName = instr.port;
                        smu4.IDN = instr.idn;
                        smu4.VoltageRanges = smu4.VoltageRanges_4CH;
                        smu4.CurrentRanges = smu4.CurrentRanges_4CH;
                        smu4.Name = "SMU" + (i + 1).ToString() + " 4CH";
                        smu4.SMUcolor = Declarations.SMUcolors[i];
                        // Addresses unit 8 for the screen set-up calls that follow. It then
                        // switches back to unit 0 before reading the UIDN. Each switch is followed
                        // by a 100 ms pause.
                        smu4.SetActiveUnit(8);
                        System.Threading.Thread.Sleep(100);
                        smu4.SetRectangleColor(i);
                        smu4.SetDateAndTimeForScreen();
                        // Marks all four channels active on the screen, then clears each channel's
                        // displayed IV parameters to zero.
                        bool[] actives = new bool[] { true, true, true, true };
                        smu4.SetActiveChannelsOnScreen(actives);
                        for (int ii = 0; ii < smu4.NumChannels; ii++)
                        {
                            smu4.SetIVparametersForChannelOnScreen(ii, 0, 0, 0, 0);
                        }
                        smu4.SetActiveUnit(0);
                        System.Threading.Thread.Sleep(100);
                        smu4.UIDN0 = smu4.GetUIDN();
                        // The SMU must be in the list before AddChannel runs. AddChannel reads its
                        // ranges by index, and Count - 1 is the index of this newly added SMU.
                        Declarations.SMUs.Add(smu4);
                        for (int k = 0; k < smu4.NumChannels; k++)
                        {
                            AddChannel(Declarations.SMUs.Count - 1, k);
                            // Channels.Count - 1 always refers to the channel that AddChannel has
                            // just appended.
                            Declarations.Channels[Declarations.Channels.Count - 1].TwoFourWireVis = Visibility.Visible;
                            Declarations.Channels[Declarations.Channels.Count - 1].SMU = smu4;
                            // Selects unit k before GetCalibrationValues, so each channel's
                            // calibration read follows its own unit selection.
                            smu4.SetActiveUnit(k);
                            vm.Info = "Getting calibration values for channel " + (k + 1).ToString();
                            smu4.GetCalibrationValues(Declarations.Channels[Declarations.Channels.Count - 1]);
                            System.Diagnostics.Debug.Print("CHANNEL " + (k + 1).ToString() + " CALIBRATION VALUES");
                        }
                    }
                    else if (instr.idn == 1000020) //8ch
                    {
                        // Follows the same sequence as the 4-channel branch. The differences are
                        // eight channels and the 8-channel range lists, the two/four-wire control
                        // is not made visible, and the calibration values are printed after each
                        // read.
                        Declarations.IsDemoMode = false;
                        // create the instrument
                        var smu8 = new SMU8CH
                        {
                            NumChannels = 8,
                            HasDatalogger = true
                        };
                        smu8.serialPort.PortName = instr.port;
                        smu8.IDN = instr.idn;
                        smu8.VoltageRanges = smu8.VoltageRanges_8CH;
                        smu8.CurrentRanges = smu8.CurrentRanges_8CH;
                        smu8.Name = "SMU" + (i + 1).ToString() + " 8CH";
                        smu8.SMUcolor = Declarations.SMUcolors[i];
                        smu8.SetActiveUnit(8);
                        System.Threading.Thread.Sleep(100);
                        smu8.SetRectangleColor(i);
                        smu8.SetDateAndTimeForScreen();
                        bool[] actives = new bool[] { true, true, true, true, true, true, true, true };
                        smu8.SetActiveChannelsOnScreen(actives);
                        for (int ii = 0; ii < smu8.NumChannels; ii++)
                        {
                            smu8.SetIVparametersForChannelOnScreen(ii, 0, 0, 0, 0);
                        }
                        smu8.SetActiveUnit(0);
                        System.Threading.Thread.Sleep(100);
                        smu8.UIDN0 = smu8.GetUIDN();
                        Declarations.SMUs.Add(smu8);
                        for (int j = 0; j < smu8.NumChannels; j++)
                        {
                            AddChannel(Declarations.SMUs.Count - 1, j);
                            Declarations.Channels[Declarations.Channels.Count - 1].SMU = smu8;
                            smu8.SetActiveUnit(j);
                            vm.Info = "Getting calibration values for channel " + (j + 1).ToString();
                            smu8.GetCalibrationValues(Declarations.Channels[Declarations.Channels.Count - 1]);
                            System.Diagnostics.Debug.Print("CHANNEL " + (j + 1).ToString() + " CALIBRATION VALUES");
                            Declarations.Channels[Declarations.Channels.Count - 1].CalibrationParameters.PrintCalValues();
                        }
                    }
                }
            }
            else
            {
                // Demo mode creates one SMU of each type with no serial port set-up and no device
                // calls. Fixed UIDN0 values stand in for the GetUIDN result.
                Declarations.IsDemoMode = true;
                //create a 4ch SMU
                var smu4 = new SMU4CH
                {
                    NumChannels = 4,
                    HasDatalogger = true
                };
                smu4.VoltageRanges = smu4.VoltageRanges_4CH;
                smu4.CurrentRanges = smu4.CurrentRanges_4CH;
                smu4.Name = "SMU1 4CH";
                smu4.SMUcolor = Declarations.SMUcolors[0];
                smu4.UIDN0 = 1234567;
                Declarations.SMUs.Add(smu4);
                for (int k = 0; k < smu4.NumChannels; k++)
                {
                    // The index 0 assumes Declarations.SMUs was empty before this call, so the
                    // 4-channel SMU is at position 0.
                    AddChannel(0, k);
                    Declarations.Channels[Declarations.Channels.Count - 1].TwoFourWireVis = Visibility.Visible;
                    Declarations.Channels[Declarations.Channels.Count - 1].SMU = smu4;
                }



                //create an 8ch SMU:
                var smu8 = new SMU8CH
                {
                    NumChannels = 8,
                    HasDatalogger = true
                };
                smu8.VoltageRanges= smu4.VoltageRanges_8CH;
                smu8.CurrentRanges = smu4.CurrentRanges_8CH;
                smu8.Name = "SMU2 8CH";
                smu8.SMUcolor = Declarations.SMUcolors[1];
                smu8.UIDN0 = 2345678;
                Declarations.SMUs.Add(smu8);
                for (int k = 0; k < smu8.NumChannels; k++)
                {
                    // IndexOf finds the 8-channel SMU's actual position. Its channels get SMUindex
                    // 2 when the list started empty.
                    AddChannel(Declarations.SMUs.IndexOf(smu8), k);
                    Declarations.Channels[Declarations.Channels.Count - 1].SMU = smu8;
                }
            }
            InstrumentAvailabilityChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Adds a data logger control only for SMUs with HasDatalogger set. Each control's view
        /// model is labelled with the SMU's name and color and linked to that SMU.
        /// </summary>
        public static void FillDataLoggerPanel(StackPanel pnl)
        {
            foreach (ISMU smu in Declarations.SMUs)
            {
                if (smu.HasDatalogger == true)
                {
                    ucDataLogger dl = new ucDataLogger();
                    DataLoggerVM dlVM = dl.dataloggerVM;
                    Declarations.DataLoggers.Add(dlVM);
                    dlVM.LblBackColor = smu.SMUcolor;
                    dlVM.LblText = smu.Name;
                    dlVM.SMU = smu;

                    pnl.Children.Add(dl);
                }
            }
            // Runs only after the loop, so Declarations.DataLoggers already holds every view model
            // when the settings are read.
            IOservice.ReadDataLoggerSettings();
        }

        /// <summary>
        /// Creates one sensor control for every SMU. It also stores the view model back on the SMU
        /// through tempHumSensor, so each SMU and its view model refer to each other.
        /// </summary>
        public static void FillTempHumSensorPannel(StackPanel pnl)
        {
            foreach (ISMU smu in Declarations.SMUs)
            {
                ucTempHumSensor t = new ucTempHumSensor();
                TempHumSensorVM tVM = t.tempHumSensorVM;
                Declarations.TempHumSensors.Add(tVM);
                tVM.LblBackColor = smu.SMUcolor;
                tVM.LblText = smu.Name;
                tVM.SMU = smu;
                smu.tempHumSensor = tVM;
                pnl.Children.Add(t);
            }
        }

        /// <summary>
        /// Rebuilds the panel as a colored header label for each SMU, followed by the labels of the
        /// channels that belong to it. The match uses the one-based SMUindex against i + 1. For
        /// example, the second SMU (i = 1) collects the channels with SMUindex 2.
        /// </summary>
        public static void FillSelectionPanel(WrapPanel wPnl, WrapPanel wPnlDataLogger)
        {
            wPnl.Children.Clear();
            for (int i = 0; i < Declarations.SMUs.Count; i++)
            {
                Label cbSMU = new Label
                {
                    Content = Declarations.SMUs[i].Name,
                    Width = 335,
                    Height = 30,
                    Foreground = Brushes.White,
                    Background = Declarations.SMUs[i].SMUcolor,
                    Margin = new Thickness(0, 5, 0, 5),
                    FontWeight = System.Windows.FontWeights.Bold,
                    FontSize = 16,

                };
                wPnl.Children.Add(cbSMU);
                for (int j = 0; j < Declarations.Channels.Count; j++)
                {
                    if (Declarations.Channels[j].SMUindex == i + 1)
                    {
                        wPnl.Children.Add(Declarations.Channels[j].lblOwner);
                    }
                }


            }
        }
        /// <summary>
        /// Rebuilds the panel from Declarations.Groups in order and selects the first group. With
        /// no groups the panel is left empty and nothing is selected.
        /// </summary>
        public static void FillGroupSelectionPanel(WrapPanel wPnl)
        {
            wPnl.Children.Clear();
            for (int i = 0; i < Declarations.Groups.Count; i++)
            {
                wPnl.Children.Add(Declarations.Groups[i].lblOwner);
            }
            if (Declarations.Groups.Count > 0)
            {
                MeasurementOwnerSelection.SelectMeasurementOwner(Declarations.Groups[0]);
            }
        }

        private delegate void addAChannel(int SMUindex, int channelIndex);
        /// <summary>
        /// SMUindex is zero-based and must already be valid in Declarations.SMUs. The new channel
        /// stores it plus one. Its names are one-based: channelIndex 0 gives ShortName "1" and
        /// FullName "CH1". It takes the SMU's voltage and current range lists.
        /// </summary>
        public static void AddChannel(int SMUindex, int channelIndex)
        {
            Channel newChannel = new Channel
            {
                ShortName = (channelIndex + 1).ToString(),
                FullName = "CH" + (channelIndex + 1).ToString(),
                SMUindex = SMUindex + 1,
                ChannelIndexInSMU = channelIndex,
                VoltageRanges = Declarations.SMUs[SMUindex].VoltageRanges,
                CurrentRanges = Declarations.SMUs[SMUindex].CurrentRanges
            };
            Declarations.Channels.Add(newChannel);
            // This 100 ms pause per channel adds 0.8 s for an 8-channel SMU.
            Thread.Sleep(100);
        }
    }
}
