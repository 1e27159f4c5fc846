/*
 * Talks to source-measure units over a serial link using framed byte messages. GetInstrument scans
 * Windows serial ports, asks each matching one for its identity number through GetIDN, and turns
 * the answers into instrumentInfo entries. SendMsg stamps a checksum into the outgoing frame and
 * clears the reply flags. MsgReceived, called by the port when data arrives, keeps the last ten
 * bytes in InBuffer and sets MsgHasBeenReceived or feMsgReceived when a frame matches. Callers
 * therefore send, wait, and then poll the flags, as GetIDN does with a 100 ms sleep.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using static telvoTro.Globals.Declarations;

namespace telvoTro.Models
{
    public class TaltezoInstrument : ObservableObject
    {


        public TaltezoInstrument self;
        public SerialPort serialPort = new()
            {
                BaudRate = 9600,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                ReadTimeout = 1000,
                WriteTimeout = 1000,
            };

        private byte[] msgByte;
        private byte commndByte;
        /// <summary>
        /// retMsg gets a copy of the last accepted 0x01 reply. InBuffer is the rolling ten-byte
        /// window that MsgReceived fills and GetIDN reads directly.
        /// </summary>
        public byte[] retMsg = new byte[10];
        private byte[] InBuffer = new byte[10];

        public bool MsgHasBeenReceived { get; set; } = false;
        /// <summary>
        /// Set when a frame with command byte 0xFE arrives and reset by SendMsg. Both flags are
        /// written from the port's DataReceived thread.
        /// </summary>
        public bool feMsgReceived = false;

        public TaltezoInstrument()
        {
            serialPort.DataReceived += MsgReceived;
            serialPort.ErrorReceived += SerialPort_ErrorReceived;
            self = this;
        }

        /// <summary>
        /// Only prints the command byte of the last sent message; the error itself is not acted on.
        /// </summary>
        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Debug.Print(commndByte.ToString());
        }

        public EventHandler<MyStatusEventArgs> NewStatusAvailable { get; set; }

        public List<instrumentInfo> GetInstrument()
        {
            List<instrumentInfo> instrumentsAvailable= new List<instrumentInfo>();
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort");
                using ManagementObjectCollection ports = searcher.Get();

                foreach (ManagementObject queryObj in ports)
                {
                    // Only ports whose description contains this driver string are probed. A port
                    // with no Description value throws here, which ends the scan through the catch
                    // and returns the instruments found so far.
                    if (queryObj.Properties["Description"].Value.ToString().Contains("Silicon Labs CP210"))
                    {
                        serialPort.PortName = queryObj.Properties["DeviceID"].Value.ToString();
                        // GetIDN opens the port through SendMsg. The port is closed again, and the
                        // loop waits 100 ms, before the next port is probed. An idn of 0 means no
                        // reply and becomes "Unknown".
                        int idn = GetIDN();
                        serialPort.Close();
                        Thread.Sleep(100);
                        instrumentsAvailable.Add(new instrumentInfo(idn,serialPort.PortName));
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
            return instrumentsAvailable;
        }       

        public void SetSerialPort(string portName)
        {
            // Handlers are removed from the old port before it is closed and dropped, so it no
            // longer calls into this instance. The new port gets shorter 500 ms timeouts and the
            // same handlers.
            serialPort.DataReceived -= MsgReceived;
            serialPort.ErrorReceived -= SerialPort_ErrorReceived;
            serialPort.Close();
            serialPort = new()
            {
                BaudRate = 9600,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                ReadTimeout = 500,
                WriteTimeout = 500,
                PortName = portName,
            };        
            serialPort.DataReceived += MsgReceived;
            serialPort.ErrorReceived += SerialPort_ErrorReceived;
        }

        #region communication
        public void SendMsg(byte[] msg)
        {
            try
            {
                // In demo mode nothing is sent and neither reply flag is reset.
                if (!IsDemoMode)
                {
                    feMsgReceived = false;
                    MsgHasBeenReceived = false;
                    // Kept so that the error handler can print which command was in flight.
                    commndByte = msg[1];
                    // All bytes, including the checksum slot itself, are summed, and the low byte
                    // of 0x10000 minus the sum goes into the second-to-last byte of the caller's
                    // array. For 66 10 00 00 00 34 the sum is 0xAA and 0x10000-0xAA is 0xFF56, so
                    // the slot becomes 0x56 and the bytes then add to 0x100.
                    int sum = 0;
                    for (int i = 0; i < msg.Length; i++)
                    {
                        sum += msg[i];
                    }
                    sum = 0x10000 - sum;
                    byte[] b = BitConverter.GetBytes(sum);
                    msg[msg.Length - 2] = b[0];
                    // The port is opened on first send and stays open afterwards.
                    if (!serialPort.IsOpen)
                        serialPort.Open();
                    serialPort.Write(msg, 0, msg.Length);
                    // Hex dump of the sent frame, such as "66 10 00 00 56 34 ", reported through
                    // NewStatusAvailable.
                    string str = "";
                    for (int i = 0; i < msg.Length; i++)
                        str = str + msg[i].ToString("X2") + " ";
                    MyStatusEventArgs statusEventArgs = new MyStatusEventArgs { Status = str };
                    NewStatusAvailable?.Invoke(this, statusEventArgs);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Sending\n" + ex.Message + "\n" + ex.StackTrace );
            }
        }

        public void MsgReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {              
                // InBuffer is shifted left by the number of bytes read and the new bytes are
                // appended, so it holds the latest ten bytes even when a frame arrives in pieces.
                // For example, with 4 bytes read, old positions 4..9 move to 0..5 and the new
                // bytes fill 6..9.
                byte[] buffer = new byte[10];
                int bytesRead = serialPort.Read(buffer, 0, 10);
                for (int i = 0; i <= 9 - bytesRead; i++)
                {
                    InBuffer[i] = InBuffer[i + bytesRead];
                }
                for (int i = 0; i <= bytesRead - 1; i++)
                {
                    InBuffer[10 - bytesRead + i] = buffer[i];
                }
                // A frame is accepted only when the window starts with 0x66 or 0x90 and ends with
                // 0x34. Partial windows fail this test and wait for more bytes.
                if ((InBuffer[0] == 0x66 || InBuffer[0] == 0x90) && InBuffer[9] == 0x34)
                {
                    if (InBuffer[1] == 0x01)
                    {
                        // Clone gives retMsg its own array, so later shifts of InBuffer do not
                        // alter it.
                        retMsg = (byte[])InBuffer.Clone();
                        MsgHasBeenReceived = true;
                        string str = "";
                        for (int i = 0; i < retMsg.Length; i++)
                            str = str + retMsg[i].ToString("X2") + " ";
                        MyStatusEventArgs statusEventArgs = new MyStatusEventArgs { Status = str };
                        NewStatusAvailable?.Invoke(null, statusEventArgs);
                    }
                    else if (InBuffer[1] == 0xFE)
                    {
                        feMsgReceived = true;
                    }
                    else
                    {
                        // Other command bytes are logged but still set MsgHasBeenReceived, so a
                        // waiting caller goes on to read whatever is in InBuffer.
                        Debug.Print("Error in received message from SMU\n" + InBuffer[1].ToString());
                        MsgHasBeenReceived = true;
                    }
                }

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            }
        }
        #endregion

        //methods
        public int GetIDN()
        {
            // The collection expression makes a fresh array on each call, which SendMsg then fills
            // with the checksum.
            msgByte = [0x66, 0x10, 0x00, 0x00, 0x00, 0x34];
            SendMsg(msgByte);
            // Fixed 100 ms wait: a reply arriving later is not seen here, and 0 is returned.
            Thread.Sleep(100);
            if (MsgHasBeenReceived)
            {
                // Bytes 3 to 6 of InBuffer, not retMsg, are combined as base-100 digits, most
                // significant first. For example, bytes 01 00 00 13 give 19 + 0 + 0 + 1,000,000 =
                // 1000019.
                return InBuffer[6] + InBuffer[5] * 100 + InBuffer[4] * 10000 + InBuffer[3] * 1000000;
            }
            else return 0;

        }
    }

    /// <summary>
    /// Pairs a port name with its identity number and a display name chosen from it. Any number
    /// other than the two listed, including the 0 that GetIDN returns without a reply, is named
    /// "Unknown".
    /// </summary>
    public class instrumentInfo
    {
        public instrumentInfo(int IDN, string portName)
        {
            idn = IDN;
            port = portName;
            switch (IDN)
            {
                case 1000019:
                    name = "4CH SMU";
                    break;
                case 1000020:
                    name = "8CH SMU";
                    break;
                default:
                    name = "Unknown";
                    break;
            }
        }
        public string name { get; set; }
        public string port { get; set; }
        public int idn { get; set; }

    }
}
