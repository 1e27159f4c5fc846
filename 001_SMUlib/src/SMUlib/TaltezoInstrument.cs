/*
 * Implements the serial link used by the instrument classes: commands go out as six-byte frames
 * and replies come back as ten-byte frames. SendMsg clears the reply flags, fills the checksum
 * byte and writes the frame. MsgReceived runs on the SerialPort event thread and slides incoming
 * bytes through a ten-byte window. When the window starts with 0x66, ends with 0x34 and has 0x01
 * as its second byte, it copies the window to retMsg and sets MsgHasBeenReceived for the waiting
 * caller. While IsDemoMode is true, which is the default, SendMsg sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Management;
using System.IO.Ports;
using System.Threading;


namespace SMUlib
{
    public class TaltezoInstrument
    {
        private byte commndByte;
        /// <summary>
        /// Fixed 9600 baud 8N1 settings; SetSerialPort recreates the port with the same values.
        /// </summary>
        public SerialPort serialPort = new SerialPort
        {
            BaudRate = 9600,
            DataBits = 8,
            Parity = Parity.None,
            StopBits = StopBits.One,
            ReadTimeout = 500,
            WriteTimeout = 100,
        };
        /// <summary>
        /// Latest accepted reply, replaced by a copy of the window each time; callers take the
        /// payload from bytes 3 to 6.
        /// </summary>
        public byte[] retMsg = new byte[10];
        /// <summary>
        /// Holds the last ten bytes received across events, so a frame split over several
        /// DataReceived calls is reassembled.
        /// </summary>
        private byte[] InBuffer = new byte[10];
        private byte[] msgByte = new byte[6];
        public bool IsDemoMode { get; set; } = true;
        public bool feMsgReceived = false;
        /// <summary>
        /// Set by MsgReceived and cleared by SendMsg; callers poll it to know that retMsg holds the
        /// reply to their command.
        /// </summary>
        public bool MsgHasBeenReceived = false;

        public TaltezoInstrument()
        {
            // The handler is wired at construction, and SetSerialPort rewires it whenever the port
            // object is replaced.
            serialPort.DataReceived += new SerialDataReceivedEventHandler(MsgReceived);
        }

        /// <summary>
        /// Adds every serial port whose WMI description contains the CP210 text, pointing
        /// serialPort at each in turn and asking its IDN. serialPort is left on the last match. If
        /// GetIDN throws, the error is shown and the port is still listed with IDN 0.
        /// </summary>
        public List<instrumentInfo> GetInstrument()
        {
            List<instrumentInfo> ret = new List<instrumentInfo>();

            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort");
                using ManagementObjectCollection ports = searcher.Get();

                foreach (ManagementObject queryObj in ports)
                {
                    if (queryObj.Properties["Description"].Value.ToString().Contains("Silicon Labs CP210"))
                    {
                        serialPort.PortName = queryObj.Properties["DeviceID"].Value.ToString();
                        int idn = 0;
                        try
                        {
                            idn = GetIDN();
                        }
                        catch (Exception ee)
                        {
                            MessageBox.Show(ee.Message + "\n" + ee.StackTrace);
                        }
                        // Closed after each query; SendMsg reopens the port when it next sends.
                        serialPort.Close();
                        ret.Add(new instrumentInfo(idn, serialPort.PortName));
                    }
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message + "\n" + ee.StackTrace);
            }

            return ret;
        }

           

        public void SetSerialPort(string portName)
        {
            // Detaching before replacing keeps the old port from raising events into this object.
            serialPort.DataReceived -= MsgReceived;
            serialPort.Close();
            serialPort = new SerialPort()
            {
                BaudRate = 9600,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                ReadTimeout = 500,
                WriteTimeout = 100,

                PortName = portName,
            };
            serialPort.DataReceived += new SerialDataReceivedEventHandler(MsgReceived);
        }

        public void SendMsg(byte[] msg)
        {
            if (!IsDemoMode)
            {
                feMsgReceived = false;
                MsgHasBeenReceived = false;
                commndByte = msg[1];

                #region checksum for 2cpt

                // The checksum assumes msg[4] is zero on entry, as every shown caller passes it.
                int sum = 0;

                for (int i = 0; i < msg.Length; i++)
                {
                    sum += msg[i];
                }

                sum = (int)(Math.Pow(2, 16) - sum);

                byte[] checkInBytes = BitConverter.GetBytes(sum);

                // Only the low byte is kept. Example: {0x66, 16, 0, 0, 0, 0x34} sums to 170, and
                // 65536 - 170 = 0xFF56, so msg[4] becomes 0x56 and the six bytes then total 256.
                // The caller's array is modified in place.
                msg[4] = checkInBytes[0];


                #endregion

                // The port is opened on first use, whichever port GetInstrument or SetSerialPort
                // last set.
                if (!serialPort.IsOpen)
                    serialPort.Open();

                serialPort.Write(msg, 0, 6);
            }
        }


        public void MsgReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                byte[] m = new byte[10];

                // Reads up to ten bytes; an event may deliver fewer.
                int readCount = serialPort.Read(m, 0, 10);

                // Shifts the window left by readCount and appends the new bytes. Example: with 4
                // new bytes, old bytes 4 to 9 move to 0 to 5 and the new ones fill 6 to 9.
                for (int i = 0; i <= 9 - readCount; i++)
                {
                    InBuffer[i] = InBuffer[i + readCount];
                }
                for (int i = 0; i <= readCount - 1; i++)
                {
                    InBuffer[10 - readCount + i] = m[i];
                }

                // A frame is recognised only when it fills the whole window. A 0xFE frame sets
                // feMsgReceived instead, and any other type shows an error box.
                if (InBuffer[0] == 0x66 && InBuffer[9] == 0x34)
                {
                    if (InBuffer[1] == 0x01)
                    {
                        retMsg = (byte[])InBuffer.Clone();
                        MsgHasBeenReceived = true;
                    }
                    else if (InBuffer[1] == 0xFE)
                    {
                        feMsgReceived = true;
                    }
                    else
                    {
                        MessageBox.Show("error");
                    }
                }
            }
            catch
            {


            }
        }

        /// <summary>
        /// Waits a fixed 100 ms instead of polling, then reads InBuffer directly. Bytes 3 to 6 are
        /// combined as base-100 digits, so 1, 2, 3, 4 gives 1020304. Returns 0 if no reply arrived
        /// in time.
        /// </summary>
        public int GetIDN()
        {
            msgByte = new byte[] { 0x66, 16, 0, 0, 0, 0x34 };
            SendMsg(msgByte);

            Thread.Sleep(100);
            if (MsgHasBeenReceived)
            {
                return (InBuffer[6] + InBuffer[5] * 100 + InBuffer[4] * 10000 + InBuffer[3] * 1000000);
            }
            else
                return 0;
        }
    }
}
