/*
 * Reads the solar spectrum table into the shared spectrum lists, appends timestamped log lines,
 * and writes IV measurement files and per-folder summary files for channels and groups. Data
 * logger range settings live in one tab-separated file in the working directory. Saving replaces
 * the lines for one logger's UID, and reading assigns matching lines back to every known logger. A
 * restart snapshot writes each channel, group and data logger as line-per-value files under a
 * RestartSettings folder, one subfolder per SMU, and loading reads them back in the same line
 * order: channels first, then groups, then data loggers. Several public methods catch exceptions
 * and show them in a message box rather than throwing.
 */
using telvoTro.Globals;
using telvoTro.Models;
using telvoTro.ViewModels;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;


namespace telvoTro.Utilities
{
    /// <summary>
    /// Static class with some subroutines used to read and write some data
    /// </summary>
    public static class IOservice
    {
        /// <summary>
        /// Read the standard AM1.5 Spectrum file
        /// </summary>
        public static void ReadAMspectraFile()
        {
            using StreamReader sreader = new StreamReader("AM1_5 spec.txt");
            // Each line must hold at least four tab-separated numbers with a period as the decimal
            // separator, since parsing uses the invariant culture. A shorter or non-numeric line,
            // including a trailing blank line, throws, and nothing here catches it. The lists are
            // only appended to, so a second call adds every point again.
            while (!sreader.EndOfStream)
            {
                string line =sreader.ReadLine();
                string[] vars = line.Split('\t');
                double wavelength = double.Parse(vars[0],System.Globalization.CultureInfo.InvariantCulture);
                double am15g = double.Parse(vars[1], System.Globalization.CultureInfo.InvariantCulture);
                double am15g9deg = double.Parse(vars[2], System.Globalization.CultureInfo.InvariantCulture);
                double am15d = double.Parse(vars[3], System.Globalization.CultureInfo.InvariantCulture);
                // Wavelength is the X of every point. The second column goes to AM1_0, the third
                // to AM1_5G and the fourth to AM1_5D, so the three lists grow together and stay
                // index-aligned.
                Declarations.AM1_0.Add(new Point(wavelength, am15g));
                Declarations.AM1_5G.Add(new Point(wavelength, am15g9deg));
                Declarations.AM1_5D.Add(new Point(wavelength, am15d));
            }
        }

        /// <summary>
        /// Appends one line made of the current local time in the current culture's default format,
        /// a tab, then the message. An empty file name skips writing. Any exception, such as a
        /// locked file or an invalid path, is swallowed, so logging never throws to the caller.
        /// </summary>
        public static void WriteToLog(string msg,string filename)
        {
            try
            {
                if (filename != "")
                {
                    // When the file is missing, its folder is created first; CreateDirectory does
                    // nothing if the folder already exists.
                    FileInfo file = new FileInfo(filename);
                    if (!file.Exists)
                    {
                        Directory.CreateDirectory(file.Directory.FullName);
                        File.Create(filename).Close();
                    }
                    // Append mode keeps earlier entries, so the log grows by one line per call.
                    StreamWriter sw = new StreamWriter(filename, true);
                    sw.WriteLine(DateTime.Now.ToString()+"\t"+msg);
                    sw.Close();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Get the filename and save IVdata
        /// </summary>
        /// <param name="ch">channel that has the data</param>
        /// <param name="iv">iv data</param>
        public static void GetFileNameAndsaveIVdata(Channel ch,IVdata iv)
        {
            // ShowDialog returns a nullable bool, so cancelling or closing the dialog gives false
            // or null and nothing is saved.
            VistaSaveFileDialog saveFileDialog = new VistaSaveFileDialog();
            saveFileDialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            saveFileDialog.DefaultExt = ".txt";
            if (saveFileDialog.ShowDialog() == true)
            {
                SaveIVdata(ch,iv,saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Save IVdata to file
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="iv"></param>
        /// <param name="fileName"></param>

        public static void SaveIVdata(Channel ch, IVdata iv, string fileName)
        {
            // Path.GetDirectoryName returns null only for a null name or a root path. A bare file
            // name such as "run.txt" gives an empty string, still proceeds, and is written
            // relative to the current directory.
            string folder = Path.GetDirectoryName(fileName);
            if (folder == null) return;

            //write data to the text file
            try
            {
                using StreamWriter wr = new StreamWriter(fileName,false);
                //Write file information
                wr.WriteLine("Created Date: "+DateTime.Now.ToString());
                // Header sections are bracketed tags followed by "key: value" lines. The numeric
                // block starts after the "[*data]" tag written further down.
                wr.WriteLine("Channel: " +ch.FullName);
                wr.WriteLine("[Sample information]");
                // Each number is formatted in the current culture and then any comma becomes a
                // period. For example, an area of 0.0925 under a comma-decimal culture prints as
                // "0,0925" and is written as "0.0925".
                wr.WriteLine("Area (cm^2): "+ch.Area.ToString("f4").Replace(",","."));
                wr.WriteLine("[Measurement settings]");
                wr.WriteLine("Lamp Power (W/m^2): " + Declarations.LampPowerSettings.MeasuredLampPower.ToString("f0").Replace(",", "."));
                // Temperature and humidity are the values held by the sensor object of this
                // channel's SMU at the moment the file is written.
                wr.WriteLine("Temperature from Rh/T Sensor (C): " + ch.SMU.tempHumSensor.Temperature.ToString("f1").Replace(",", "."));
                wr.WriteLine("Humidity from Rh/T Sensor (%): " + ch.SMU.tempHumSensor.Humidity.ToString("f1").Replace(",", "."));
                //datalogger
                wr.WriteLine("[DataLogger measurements]");
                // Every data logger in the shared list is written, not only the one on this
                // channel's SMU. Each active input adds one tab-separated line with the logger's
                // SMU name, the configured variable name and unit, and its last reading.
                for (int i=0;i< Declarations.DataLoggers.Count;i++)
                {
                    DataLoggerVM dl = Declarations.DataLoggers[i];
                    if (dl.PT100isActive)
                    {
                        wr.WriteLine(dl.SMU.Name + " PT100:" + "\t" + dl.LastPT100.ToString("f1").Replace(",", "."));
                    }
                    
                    if (dl.V10isActive)
                    {
                        wr.WriteLine(dl.SMU.Name + " " + dl.VarName10V + "(" + dl.UnitName10V + ")" + "\t" + dl.LastV10.ToString("f3").Replace(",", "."));
                    }
                    if (dl.V5isActive)
                    {
                        wr.WriteLine(dl.SMU.Name + " " + dl.VarName5V + "(" + dl.UnitName5V + ")" + "\t" + dl.LastV5.ToString("f3").Replace(",", "."));
                    }
                    if (dl.V1isActive)
                    {
                        wr.WriteLine(dl.SMU.Name + " " + dl.VarName1V + "(" + dl.UnitName1V + ")" + "\t" + dl.LastV1.ToString("f3").Replace(",", "."));
                    }
                    if (dl.mAisActive)
                    {
                        wr.WriteLine(dl.SMU.Name + " " + dl.VarName20mA + "(" + dl.UnitName20mA + ")" + "\t" + dl.LastmA.ToString("f3").Replace(",", "."));
                    }

                }

                // The six results are taken as already computed on the IVdata object; this method
                // performs no calculation on the curve.
                wr.WriteLine("[iv data]");
                wr.WriteLine("PCE (%): "+iv.PCE.ToString("f4").Replace(",","."));
                wr.WriteLine("Voc (V): " + iv.Voc.ToString("f4").Replace(",", "."));
                wr.WriteLine("Isc (mA): " + iv.Isc.ToString("f4").Replace(",", "."));
                wr.WriteLine("FF (%): " + iv.FF.ToString("f4").Replace(",", "."));
                wr.WriteLine("MPP Voltage (V): " + iv.MPPV.ToString("f4").Replace(",", "."));
                wr.WriteLine("MPP Current (mA): " + iv.MPPI.ToString("f4").Replace(",", "."));
                wr.WriteLine("[*data definitions]");
                wr.WriteLine("Voltage [V]");
                wr.WriteLine("Current [mA]");
                wr.WriteLine("[*data]");
                // One line per data point: voltage (X) with four decimals and current (Y) with
                // seven, tab-separated. For example, the point (0.5, -0.0123456) is written as
                // "0.5000\t-0.0123456".
                for (int i=0;i<iv.DataPoints.Count;i++)
                {
                    wr.WriteLine(iv.DataPoints[i].X.ToString("f4").Replace(",", ".")+"\t"+iv.DataPoints[i].Y.ToString("f7").Replace(",", "."));
                }

                wr.Close();
                wr.Dispose();
            }
            catch (Exception ex)
            {
                // A failure such as a missing folder or a file locked by another program is shown
                // to the user, and the file may remain partly written.
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
            
        }

        /// <summary>
        /// Appends one row per measurement to Summary.txt in the channel's time-study data folder,
        /// writing a column header first when the file does not yet exist. Nothing is written when
        /// the folder setting is empty or the channel has no stored IV data.
        /// </summary>
        public static void SaveSummaryData(Channel ch,IVdata iv)
        {
            if (ch.TimeStudyParameters.DataFolder == "")
            {
                return;
            }
            string fileName = ch.TimeStudyParameters.DataFolder+"\\Summary.txt";
            if (ch.IVdataList.Count > 0)
            {
                // Elapsed time is measured from the first entry of IVdataList. For example, a
                // first measurement at 10:00:00 and this one at 10:07:30 give 450 s / 60 = 7.5,
                // written as "7.5000".
                DateTime start = ch.IVdataList[0].DateOfMeasurement;
                double diff = (iv.DateOfMeasurement - start).TotalSeconds / 60.0;
                string forwardBackward = "-";
                // Direction is determined only when SelectedMeasurementIndex is below 2 and the
                // curve has points; otherwise the column holds "-". A sweep whose last voltage
                // exceeds its first, such as -0.1 V to 1.2 V, is Forward. Any other order,
                // including equal end points, is Reverse.
                if (ch.SelectedMeasurementIndex<2 && iv.DataPoints.Count>0)
                {
                    if(iv.DataPoints[iv.DataPoints.Count-1].X> iv.DataPoints[0].X) //forward
                    {
                        forwardBackward = "Forward";
                    }
                    else
                    {
                        forwardBackward = "Reverse";
                    }
                }
                
                // The existence check chooses between creating the file with a header row plus the
                // first data row, and appending a data row. Both rows carry the same eleven
                // tab-separated columns.
                try
                {
                    //check if file exists
                    if (!File.Exists(fileName))
                    {
                        using StreamWriter wr = new StreamWriter(fileName);
                        //write summary header
                        wr.WriteLine("Time Elapsed (min)" + "\t" + "PCE (%)" + "\t" + "Voc (V)" + "\t" + "Isc (A)" + "\t" + "FF(%)" + "\t" + "MPP Voltage (V)" + "\t" + "MPP Current (mA)" + "\t" + "Forward/Reverse" + "\t" + "LampPower(W/M^2)" + "\t" + "Temperature (C)" + "\t"+"Humidity (%)");
                        // Unlike SaveIVdata, these numbers keep the current culture's decimal
                        // separator. Temperature and humidity are written from the sensor's
                        // ready-made string properties.
                        wr.WriteLine(diff.ToString("f4") + "\t" + iv.PCE.ToString("f3") + "\t" + iv.Voc.ToString("f3") + "\t" + iv.Isc.ToString("f3") + "\t" + iv.FF.ToString("f3") + "\t" + iv.MPPV.ToString("f3") + "\t" + iv.MPPI.ToString("f3") + "\t" +forwardBackward + "\t"+ Declarations.LampPowerSettings.MeasuredLampPower.ToString("f0")+ "\t"+ch.SMU.tempHumSensor.StrTemperature +"\t"+ch.SMU.tempHumSensor.StrHumidity);
                        wr.Close();
                        wr.Dispose();
                    }
                    else
                    {
                        using StreamWriter wr = new StreamWriter(fileName, true);
                        //write summary 
                        wr.WriteLine(diff.ToString("f4") + "\t" + iv.PCE.ToString("f3") + "\t" + iv.Voc.ToString("f3") + "\t" + iv.Isc.ToString("f3") + "\t" + iv.FF.ToString("f3") + "\t" + iv.MPPV.ToString("f3") + "\t" + iv.MPPI.ToString("f3") + "\t" + forwardBackward + "\t" + Declarations.LampPowerSettings.MeasuredLampPower.ToString("f0")+"\t" + ch.SMU.tempHumSensor.StrTemperature + "\t" + ch.SMU.tempHumSensor.StrHumidity);
                        wr.Close();
                        wr.Dispose();
                    }

                   
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Writes the newest IV entry of every channel in the group to its own file, in one
        /// subfolder per channel named by ShortName under the group's data folder. Channels with no
        /// IV data still get their subfolder but no file.
        /// </summary>
        public static void SaveLatestGroupIVdata(Group g)
        {
            string folder = g.TimeStudyParameters.DataFolder;
            for (int i=0;i<g.Channels.Count;i++)
            {
                string subfolder = folder + "\\"+ g.Channels[i].ShortName;
                if(!Directory.Exists(subfolder))
                {
                    Directory.CreateDirectory(subfolder);
                }
                if (g.Channels[i].IVdataList.Count > 0)
                {
                    IVdata iv = g.Channels[i].IVdataList[g.Channels[i].IVdataList.Count-1];
                    DateTime t = iv.DateOfMeasurement;
                    // The name is two-digit month, day and year, an underscore, then the 24-hour
                    // time. A measurement at 14:05:09 therefore ends in "_140509.txt". Saving the
                    // same entry again replaces that file, because SaveIVdata opens without
                    // append.
                    string shortDate = t.ToString("MMddyy") + "_" + t.ToString("HHmmss");
                    string filePath = subfolder+@"//"+shortDate+".txt";
                 
                    SaveIVdata(g.Channels[i], iv, filePath);
                }

            }
        }

        /// <summary>
        /// Save settings for datalogger
        /// </summary>
        /// <param name="datalogger"></param>
        public static void SaveDataLoggerSettings( DataLoggerVM datalogger)
        {
            try
            {
                // The UIDN0 value converted to text is the key for every line this logger owns in
                // DataLoggerSettings.txt.
                string UID = datalogger.SMU.UIDN0.ToString();

                List<string> outputStrings = new List<string>();
                //read DataLoggerSettings
                if (File.Exists("DataLoggerSettings.txt"))
                {
                    StreamReader rd = new StreamReader("DataLoggerSettings.txt");
                    while (!rd.EndOfStream)
                    {
                        string str = rd.ReadLine();
                        // Every existing line that contains the UID text anywhere is dropped, so
                        // this logger's earlier entries are replaced rather than duplicated. Lines
                        // of other loggers are kept in their original order.
                        if (!str.Contains(UID))
                        {
                            outputStrings.Add(str);
                        }
                    }
                    rd.Close();
                    rd.Dispose();
                }

                // Each range gets one tab-separated line: UID, range tag (10V, 5V, 1V or 20mA),
                // variable name, unit, then A and B in the current culture's default format.
                // ReadDataLoggerSettings selects by these same tags.
                string newString = datalogger.SMU.UIDN0.ToString() + "\t10V" + "\t" + datalogger.VarName10V + "\t" + datalogger.UnitName10V + "\t" + datalogger.A10V.ToString() + "\t" + datalogger.B10V.ToString();
                outputStrings.Add(newString);
                newString = datalogger.SMU.UIDN0.ToString() + "\t5V" + "\t" + datalogger.VarName5V + "\t" + datalogger.UnitName5V + "\t" + datalogger.A5V.ToString() + "\t" + datalogger.B5V.ToString();
                outputStrings.Add(newString);
                newString = datalogger.SMU.UIDN0.ToString() + "\t1V" + "\t" + datalogger.VarName1V + "\t" + datalogger.UnitName1V + "\t" + datalogger.A1V.ToString() + "\t" + datalogger.B1V.ToString();
                outputStrings.Add(newString);
                newString = datalogger.SMU.UIDN0.ToString() + "\t20mA" + "\t" + datalogger.VarName20mA + "\t" + datalogger.UnitName20mA + "\t" + datalogger.A20mA.ToString() + "\t" + datalogger.B20mA.ToString();
                outputStrings.Add(newString);

                // The whole file is rewritten, not appended, so the kept lines plus the four new
                // ones form its entire content.
                StreamWriter wr = new StreamWriter("DataLoggerSettings.txt");
                for (int i = 0; i < outputStrings.Count; i++)
                {
                    wr.WriteLine(outputStrings[i]);
                }
                wr.Close();
                wr.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Loads every line of DataLoggerSettings.txt and, for each data logger in the shared list,
        /// applies each line containing that logger's UID. A missing file leaves all loggers
        /// unchanged.
        /// </summary>
        public static void ReadDataLoggerSettings()
        {

            try
            {
                List<string> inputStrings = new List<string>();
                //read DataLoggerSettings
                if (File.Exists("DataLoggerSettings.txt"))
                {
                    StreamReader rd = new StreamReader("DataLoggerSettings.txt");
                    while (!rd.EndOfStream)
                    {
                        inputStrings.Add(rd.ReadLine());
                    }
                    rd.Close();
                    rd.Dispose();
                }

                // Lines are matched to loggers by the same substring test on the UID text that
                // SaveDataLoggerSettings uses when removing old lines.
                foreach (DataLoggerVM dl in Declarations.DataLoggers)
                {
                    string UID = dl.SMU.UIDN0.ToString();
                    foreach (string s in inputStrings)
                    {
                        if (s.Contains(UID))
                        {
                            // After PopulateFromString, VarType selects which range receives
                            // VarName, UnitName, A and B. A tag other than the four handled here
                            // is ignored, and if two lines carry the same tag the later one wins.
                            channelSetting set = new channelSetting();
                            set.PopulateFromString(s);
                            if (set.VarType == "10V")
                            {
                                dl.VarName10V = set.VarName;
                                dl.UnitName10V = set.UnitName;
                                dl.A10V = set.A;
                                dl.B10V = set.B;
                            }
                            else if (set.VarType == "5V")
                            {
                                dl.VarName5V = set.VarName;
                                dl.UnitName5V = set.UnitName;
                                dl.A5V = set.A;
                                dl.B5V = set.B;
                            }
                            else if (set.VarType == "1V")
                            {
                                dl.VarName1V = set.VarName;
                                dl.UnitName1V = set.UnitName;
                                dl.A1V = set.A;
                                dl.B1V = set.B;
                            }
                            else if(set.VarType == "20mA")
                            {
                                dl.VarName20mA = set.VarName;
                                dl.UnitName20mA = set.UnitName;
                                dl.A20mA = set.A;
                                dl.B20mA = set.B;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the RestartSettings folder under the current directory from scratch. Existing
        /// files and subfolders are deleted first. Then each SMU gets a folder named by its list
        /// position (SMU0, SMU1 and so on), holding one file per channel, group and data logger on
        /// that SMU.
        /// </summary>
        public static void SaveAllSettingsToRestartFolder()
        {
            try
            {
                string settingPath = Path.Combine(Directory.GetCurrentDirectory(), "RestartSettings");
                if (!Directory.Exists(settingPath)) Directory.CreateDirectory(settingPath);
                DirectoryInfo settingDirectoryInfo = new DirectoryInfo(settingPath);
                // Clearing first matters because the writers below open in append mode. Without
                // it, a second snapshot would add a second block of lines to each file, and the
                // loaders read only the first block.
                settingDirectoryInfo.EnumerateFiles().ToList().ForEach(f => f.Delete());
                settingDirectoryInfo.EnumerateDirectories().ToList().ForEach(d => d.Delete(true));
                foreach (ISMU smu in Declarations.SMUs)
                {
                    // The index is the SMU's position in Declarations.SMUs, so folder names and
                    // data logger file names depend on list order at save time.
                    string smuPath = settingPath + "/SMU" + Declarations.SMUs.IndexOf(smu).ToString();

                    Directory.CreateDirectory(smuPath);


                    //save channel settings
                    foreach (Channel c in Declarations.Channels)
                    {
                        // Channel files are named by FullName. LoadSettingsFromRestartFolder
                        // selects channel files by the substring "CH", group files by "Group" and
                        // logger files by "datalogger", so the names must contain these to be
                        // reloaded.
                        if (c.SMU == smu) SaveChannelSettingsToRestartFile(smuPath + "/" + c.FullName + ".txt", c);
                    }

                    //save group settings
                    foreach (Group g in Declarations.Groups)
                    {
                        if (g.SMU == smu) SaveGroupSettingsToRestartFile(smuPath + "/" + g.ShortName + ".txt", g);
                    }

                    //save datalogger settings
                    foreach (DataLoggerVM d in Declarations.DataLoggers)
                    {
                        if (d.SMU == smu) SaveDataLoggerSettingsToRestartFile(smuPath + "/" + "datalogger" + Declarations.SMUs.IndexOf(d.SMU).ToString() + ".txt", d);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes 24 lines, one value each, in exactly the order ReadChannelSettingsFromFile reads
        /// them, so adding or moving a line here needs the same change there. Numbers use the
        /// current culture's default formatting, and the reader parses them in the current culture
        /// too.
        /// </summary>
        private static void SaveChannelSettingsToRestartFile(string fileName, Channel ch)
        {
            StreamWriter wr = new StreamWriter(fileName, true);

            wr.WriteLine(ch.FullName);
            // SMUindex is stored one lower than the live value, and the loader compares the stored
            // number with the live SMUindex minus one. For example, a live index of 2 is stored as
            // 1 and matches because 1 == 2 - 1.
            wr.WriteLine((ch.SMUindex - 1).ToString());
            wr.WriteLine(ch.GroupIndex);
            wr.WriteLine(ch.Area.ToString());
            wr.WriteLine(ch.SelectedMeasurementIndex.ToString());
            wr.WriteLine(ch.ivParameters.Vmin.ToString());
            wr.WriteLine(ch.ivParameters.Vmax.ToString());
            wr.WriteLine(ch.ivParameters.Vstep.ToString());
            wr.WriteLine(ch.ivParameters.VoltageRange.ToString());
            wr.WriteLine(ch.ivParameters.CurrentRange.ToString());
            wr.WriteLine(ch.ivParameters.vpgaIndex.ToString());
            wr.WriteLine(ch.ivParameters.cpgaIndex.ToString());
            wr.WriteLine(ch.ivParameters.DirectionIndex.ToString());
            wr.WriteLine(ch.ivParameters.Is4wire.ToString());
            wr.WriteLine(ch.ivParameters.CurrentLimit8CH.ToString());
            wr.WriteLine(ch.ivParameters.Neg4CHVoltageLimit.ToString());
            wr.WriteLine(ch.ivParameters.Pos4CHVoltageLimit.ToString());
            wr.WriteLine(ch.ivParameters.Neg4CHCurrentLimit.ToString());
            wr.WriteLine(ch.ivParameters.Pos4CHCurrentLimit.ToString());
            wr.WriteLine(ch.ivParameters.Interval.ToString());
            wr.WriteLine(ch.mppParameters.MPPVmin.ToString());
            wr.WriteLine(ch.mppParameters.MPPVmax.ToString());
            wr.WriteLine(ch.TimeStudyParameters.DataFolder);
            wr.WriteLine(ch.TimeStudyParameters.Interval.ToString());
            wr.Close();
            wr.Dispose();
        }

        /// <summary>
        /// Writes 25 lines in the order ReadGroupSettingsFromFile reads them: name, SMU index
        /// (stored one lower), area, same-area flag and member list, then the same 20 measurement
        /// settings a channel file holds, starting at SelectedMeasurementIndex.
        /// </summary>
        private static void SaveGroupSettingsToRestartFile(string fileName, Group g)
        {
            StreamWriter wr = new StreamWriter(fileName, true);

            wr.WriteLine(g.ShortName);
            wr.WriteLine((g.SMUindex - 1).ToString());
            wr.WriteLine(g.Area.ToString());
            wr.WriteLine(g.IsSameArea.ToString());

            // Members are stored as positions in Declarations.Channels, each followed by a comma;
            // channels at positions 0, 3 and 5 give "0,3,5,". Reloading needs the same channel
            // list in the same order.
            string channelsStr = "";
            foreach (Channel ch in g.Channels)
            {
                channelsStr = channelsStr + Declarations.Channels.IndexOf(ch).ToString() + ",";
            }
            wr.WriteLine(channelsStr);
            wr.WriteLine(g.SelectedMeasurementIndex.ToString());
            wr.WriteLine(g.ivParameters.Vmin.ToString());
            wr.WriteLine(g.ivParameters.Vmax.ToString());
            wr.WriteLine(g.ivParameters.Vstep.ToString());
            wr.WriteLine(g.ivParameters.VoltageRange.ToString());
            wr.WriteLine(g.ivParameters.CurrentRange.ToString());
            wr.WriteLine(g.ivParameters.vpgaIndex.ToString());
            wr.WriteLine(g.ivParameters.cpgaIndex.ToString());
            wr.WriteLine(g.ivParameters.DirectionIndex.ToString());
            wr.WriteLine(g.ivParameters.Is4wire.ToString());
            wr.WriteLine(g.ivParameters.CurrentLimit8CH.ToString());
            wr.WriteLine(g.ivParameters.Neg4CHVoltageLimit.ToString());
            wr.WriteLine(g.ivParameters.Pos4CHVoltageLimit.ToString());
            wr.WriteLine(g.ivParameters.Neg4CHCurrentLimit.ToString());
            wr.WriteLine(g.ivParameters.Pos4CHCurrentLimit.ToString());
            wr.WriteLine(g.ivParameters.Interval.ToString());
            wr.WriteLine(g.mppParameters.MPPVmin.ToString());
            wr.WriteLine(g.mppParameters.MPPVmax.ToString());
            wr.WriteLine(g.TimeStudyParameters.DataFolder);
            wr.WriteLine(g.TimeStudyParameters.Interval.ToString());
            wr.Close();
            wr.Dispose();
        }

        /// <summary>
        /// Writes 10 lines: the SMU position, the interval, then eight on/off flags as True or
        /// False, matching the order ReadDataLoggerFile reads them.
        /// </summary>
        private static void SaveDataLoggerSettingsToRestartFile(string fileName, DataLoggerVM datalogger)
        {
            StreamWriter wr = new StreamWriter(fileName, true);

            wr.WriteLine(Declarations.SMUs.IndexOf(datalogger.SMU).ToString());
            wr.WriteLine(datalogger.Interval_min.ToString());
            wr.WriteLine(datalogger.PT100isActive.ToString());
            wr.WriteLine(datalogger.V10isActive.ToString());
            wr.WriteLine(datalogger.V5isActive.ToString());
            wr.WriteLine(datalogger.V1isActive.ToString());
            wr.WriteLine(datalogger.mAisActive.ToString());
            wr.WriteLine(datalogger.Output24VisActive.ToString());
            wr.WriteLine(datalogger.Output12VisActive.ToString());
            wr.WriteLine(datalogger.Output5VisActive.ToString());

            wr.Close();
            wr.Dispose();
        }

        /// <summary>
        /// Builds a fresh DataLoggerVM from a restart file, where the first line is a position in
        /// Declarations.SMUs and must be in range. On a parse failure the error is shown and the
        /// partly filled object is still returned, with the fields after the bad line left as the
        /// constructor set them.
        /// </summary>
        private static DataLoggerVM ReadDataLoggerFile(string fileName)
        {
            DataLoggerVM dl = new DataLoggerVM();
            StreamReader sr = new StreamReader(fileName);
            try
            {
                int sIndex = int.Parse(sr.ReadLine());
                dl.SMU = Declarations.SMUs[sIndex];
                dl.Interval_min = double.Parse(sr.ReadLine());
                // bool.Parse accepts the "True" and "False" text that bool.ToString wrote,
                // ignoring case.
                dl.PT100isActive = bool.Parse(sr.ReadLine());
                dl.V10isActive = bool.Parse(sr.ReadLine());
                dl.V5isActive = bool.Parse(sr.ReadLine());
                dl.V1isActive = bool.Parse(sr.ReadLine());
                dl.mAisActive = bool.Parse(sr.ReadLine());
                dl.Output24VisActive = bool.Parse(sr.ReadLine());
                dl.Output12VisActive = bool.Parse(sr.ReadLine());
                dl.Output5VisActive = bool.Parse(sr.ReadLine());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                // Closing in finally releases the file on both the success path and the error
                // path.
                sr.Close();
                sr.Dispose();
            }
            return dl;
        }

        /// <summary>
        /// Copies the SMU reference, the interval and the eight flags. The destination's names,
        /// units and A/B calibration stay as they are.
        /// </summary>
        private static void TransferDataLoggerSettings(DataLoggerVM source, DataLoggerVM destination)
        {
            destination.SMU = source.SMU;
            destination.Interval_min = source.Interval_min;
            destination.PT100isActive = source.PT100isActive;
            destination.V10isActive = source.V10isActive;
            destination.V5isActive = source.V5isActive;
            destination.V1isActive = source.V1isActive;
            destination.mAisActive = source.mAisActive;
            destination.Output24VisActive = source.Output24VisActive;
            destination.Output12VisActive = source.Output12VisActive;
            destination.Output5VisActive = source.Output5VisActive;
        }

        /// <summary>
        /// Parses a channel restart file into a detached Channel that serves only for comparison
        /// and copying. On a parse error the message is shown and the channel is returned holding
        /// the fields read so far.
        /// </summary>
        private static Channel ReadChannelSettingsFromFile(string fileName)
        {
            Channel ch = new Channel();
            using StreamReader sr = new StreamReader(fileName);
            try
            {
                ch.FullName = sr.ReadLine();
                // The stored value is already one lower than the live SMUindex, so this field is
                // not on the same scale as a live channel's.
                ch.SMUindex = int.Parse(sr.ReadLine());
                ch.GroupIndex = sr.ReadLine();
                ch.Area = double.Parse(sr.ReadLine());
                ch.SelectedMeasurementIndex = int.Parse(sr.ReadLine());
                ch.ivParameters.Vmin = double.Parse(sr.ReadLine());
                ch.ivParameters.Vmax = double.Parse(sr.ReadLine());
                ch.ivParameters.Vstep = double.Parse(sr.ReadLine());
                ch.ivParameters.VoltageRange = int.Parse(sr.ReadLine());
                ch.ivParameters.CurrentRange = int.Parse(sr.ReadLine());
                ch.ivParameters.vpgaIndex = int.Parse(sr.ReadLine());
                ch.ivParameters.cpgaIndex = int.Parse(sr.ReadLine());
                ch.ivParameters.DirectionIndex = int.Parse(sr.ReadLine());
                ch.ivParameters.Is4wire = bool.Parse(sr.ReadLine());
                ch.ivParameters.CurrentLimit8CH = double.Parse(sr.ReadLine());
                ch.ivParameters.Neg4CHVoltageLimit = double.Parse(sr.ReadLine());
                ch.ivParameters.Pos4CHVoltageLimit = double.Parse(sr.ReadLine());
                ch.ivParameters.Neg4CHCurrentLimit = double.Parse(sr.ReadLine());
                ch.ivParameters.Pos4CHCurrentLimit = double.Parse(sr.ReadLine());
                ch.ivParameters.Interval = int.Parse(sr.ReadLine());
                ch.mppParameters.MPPVmin = double.Parse(sr.ReadLine());
                ch.mppParameters.MPPVmax = double.Parse(sr.ReadLine());
                ch.TimeStudyParameters.DataFolder = sr.ReadLine();
                ch.TimeStudyParameters.Interval = double.Parse(sr.ReadLine());
                sr.Close();
                sr.Dispose();
                return ch;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
            return ch;
        }

        /// <summary>
        /// Unlike the channel reader, the result becomes a live group, so its Channels list holds
        /// references taken from Declarations.Channels.
        /// </summary>
        private static Group ReadGroupSettingsFromFile(string fileName)
        {
            Group gp = new Group();
            using StreamReader sr = new StreamReader(fileName);
            try
            {
                gp.ShortName = sr.ReadLine();
                // The SMU index is taken as stored, one lower than the value the group had when
                // saved.
                gp.SMUindex = int.Parse(sr.ReadLine());
                gp.Area = double.Parse(sr.ReadLine());
                gp.IsSameArea = bool.Parse(sr.ReadLine());
                string str = sr.ReadLine();
                // Splitting the trailing-comma list yields an empty last element, which is
                // skipped, so "0,3,5," gives 0, 3 and 5. An index beyond the current channel list
                // throws and ends the read early.
                string[] strVec = str.Split(',');
                foreach (string s in strVec)
                {
                    if (s != "")
                    {
                        gp.Channels.Add(Declarations.Channels[int.Parse(s)]);
                    }
                }
                gp.SelectedMeasurementIndex = int.Parse(sr.ReadLine());
                gp.ivParameters.Vmin = double.Parse(sr.ReadLine());
                gp.ivParameters.Vmax = double.Parse(sr.ReadLine());
                gp.ivParameters.Vstep = double.Parse(sr.ReadLine());
                gp.ivParameters.VoltageRange = int.Parse(sr.ReadLine());
                gp.ivParameters.CurrentRange = int.Parse(sr.ReadLine());
                gp.ivParameters.vpgaIndex = int.Parse(sr.ReadLine());
                gp.ivParameters.cpgaIndex = int.Parse(sr.ReadLine());
                gp.ivParameters.DirectionIndex = int.Parse(sr.ReadLine());
                gp.ivParameters.Is4wire = bool.Parse(sr.ReadLine());
                gp.ivParameters.CurrentLimit8CH = double.Parse(sr.ReadLine());
                gp.ivParameters.Neg4CHVoltageLimit = double.Parse(sr.ReadLine());
                gp.ivParameters.Pos4CHVoltageLimit = double.Parse(sr.ReadLine());
                gp.ivParameters.Neg4CHCurrentLimit = double.Parse(sr.ReadLine());
                gp.ivParameters.Pos4CHCurrentLimit = double.Parse(sr.ReadLine());
                gp.ivParameters.Interval = int.Parse(sr.ReadLine());
                gp.mppParameters.MPPVmin = double.Parse(sr.ReadLine());
                gp.mppParameters.MPPVmax = double.Parse(sr.ReadLine());
                gp.TimeStudyParameters.DataFolder = sr.ReadLine();
                gp.TimeStudyParameters.Interval = double.Parse(sr.ReadLine());
                sr.Close();
                sr.Dispose();
                return gp;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
            return gp;
        }

        /// <summary>
        /// Copies every stored setting except FullName and SMUindex, which served as match keys and
        /// already agree. ch is the live channel and newCh the parsed one.
        /// </summary>
        private static void TransferPropertiesToChannel(Channel ch, Channel newCh)
        {
            ch.Area = newCh.Area;
            ch.GroupIndex = newCh.GroupIndex;
            ch.SelectedMeasurementIndex = newCh.SelectedMeasurementIndex;
            ch.ivParameters.Vmin = newCh.ivParameters.Vmin;
            ch.ivParameters.Vmax = newCh.ivParameters.Vmax;
            ch.ivParameters.Vstep = newCh.ivParameters.Vstep;
            ch.ivParameters.VoltageRange = newCh.ivParameters.VoltageRange;
            ch.ivParameters.CurrentRange = newCh.ivParameters.CurrentRange;
            ch.ivParameters.vpgaIndex = newCh.ivParameters.vpgaIndex;
            ch.ivParameters.cpgaIndex = newCh.ivParameters.cpgaIndex;
            ch.ivParameters.DirectionIndex = newCh.ivParameters.DirectionIndex;
            ch.ivParameters.Is4wire = newCh.ivParameters.Is4wire;
            ch.ivParameters.CurrentLimit8CH = newCh.ivParameters.CurrentLimit8CH;
            ch.ivParameters.Neg4CHVoltageLimit = newCh.ivParameters.Neg4CHVoltageLimit;
            ch.ivParameters.Pos4CHVoltageLimit = newCh.ivParameters.Pos4CHVoltageLimit;
            ch.ivParameters.Neg4CHCurrentLimit = newCh.ivParameters.Neg4CHCurrentLimit;
            ch.ivParameters.Pos4CHCurrentLimit = newCh.ivParameters.Pos4CHCurrentLimit;
            ch.ivParameters.Interval = newCh.ivParameters.Interval;
            ch.mppParameters.MPPVmin = newCh.mppParameters.MPPVmin;
            ch.mppParameters.MPPVmax = newCh.mppParameters.MPPVmax;
            ch.TimeStudyParameters.DataFolder = newCh.TimeStudyParameters.DataFolder;
            ch.TimeStudyParameters.Interval = newCh.TimeStudyParameters.Interval;
        }

        /// <summary>
        /// Restores a snapshot written by SaveAllSettingsToRestartFolder in three passes: channel
        /// settings onto existing channels, groups added as new entries, then data logger settings
        /// onto existing loggers. It stops with a message if the folder is missing or its number of
        /// SMU subfolders differs from the number of SMUs present.
        /// </summary>
        public static void LoadSettingsFromRestartFolder()
        {
            try
            {
                string settingPath = Path.Combine(Directory.GetCurrentDirectory(), "RestartSettings");
                if (!Directory.Exists(settingPath))
                {
                    MessageBox.Show("Restart Settings folder not found!");
                    return;
                }
                // Each subdirectory is treated as one SMU's folder; plain files directly in
                // RestartSettings are ignored.
                string[] SMUfolders = Directory.GetDirectories(settingPath);

                // Only the counts are compared. Which SMU a file belongs to is decided by the
                // index stored inside it, not by the folder name.
                if (SMUfolders.Count() != Declarations.SMUs.Count)
                {
                    MessageBox.Show("The number of SMUs in the restart settings is not equal to the number of connected SMUs !");
                    return;
                }

                // For each live channel, every channel file is parsed again until one matches on
                // both SMU index and FullName. The first match is applied, and the file loop and
                // the folder loop both stop. A channel with no matching file keeps its current
                // settings.
                foreach (Channel ch in Declarations.Channels)
                {

                    string channelFileStr = null;
                    foreach (string Smufolder in SMUfolders)
                    {
                        string[] files = Directory.GetFiles(Smufolder);
                        foreach (string fileStr in files)
                        {
                            if (fileStr.Contains("CH"))
                            {
                                Channel newCh = ReadChannelSettingsFromFile(fileStr);
                                if ((newCh.SMUindex == (ch.SMUindex - 1)) && (newCh.FullName == ch.FullName))
                                {

                                    channelFileStr = fileStr;
                                    //set the channel parameters
                                    TransferPropertiesToChannel(ch, newCh);
                                    break;
                                }
                            }
                        }
                        // channelFileStr is set only on a match, so this leaves the folder loop
                        // right after the inner break.
                        if (channelFileStr != null) break;
                    }
                }
                
                foreach (string Smufolder in SMUfolders)
                {
                    string[] files = Directory.GetFiles(Smufolder);
                    //load group configuration
                    foreach (string fileStr in files)
                    {
                        // Every group file creates a new group through
                        // CreateRemoveGroup.AddGroupToDeclarations; existing groups are not
                        // matched or replaced here. The reader catches its own errors, so even a
                        // bad file still yields a group object that gets added.
                        if (fileStr.Contains("Group"))
                        {
                            Group gp = ReadGroupSettingsFromFile(fileStr);
                            CreateRemoveGroup.AddGroupToDeclarations(gp);
                        }
                    }
                }

                // load datalogger configuration
                foreach (string Smufolder in SMUfolders)
                {
                    string[] files = Directory.GetFiles(Smufolder);
                    foreach (string fileStr in files)
                    {
                        if (fileStr.Contains("datalogger"))
                        {
                            // The logger's SMU comes from the stored position, so matching against
                            // live loggers is by SMU reference. The first logger on that SMU
                            // receives the settings, and a file whose SMU matches none is ignored.
                            DataLoggerVM dlFromFile = ReadDataLoggerFile(fileStr);
                            foreach (DataLoggerVM d in Declarations.DataLoggers)
                            {
                                if (d.SMU == dlFromFile.SMU)
                                {
                                    //set the datalogger parameters
                                    TransferDataLoggerSettings(dlFromFile, d);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                // An exception in any pass skips the remaining passes, while the changes from
                // earlier passes stay applied.
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }

    }
    
}
