/*
 * A serial port link for the Modbus master, over System.IO.Ports. Settings are indices into the
 * SerialPortHelper enums. Xmit never throws: a port that is disabled, unnamed or cannot be opened
 * answers with an ErrDef, and a closed port is opened on the first Xmit once it is enabled and
 * named. Bytes received are raised through RcvEv.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;

namespace SerialTransport
{
    public enum ErrDef
    {
        None,
        Disabled,
        PortUndefined,
        OpenFailed,
        WriteFailed
    }

    /// <summary>
    /// The position of each member in an Init enum is the index into the matching array below.
    /// BD19200 is 1 and BaudRates[1] is 19200; ParityInit.N is 2 and Parities[2] is Parity.None.
    /// Reordering either side changes the port settings.
    /// </summary>
    public static class SerialPortHelper
    {
        public enum BaudRateInit { BD9600, BD19200, BD38400, BD57600, BD115200 }
        public enum ParityInit { O, E, N }
        public enum StopBitsInit { OnePointFive, Two, One }
        public enum DataBitsInit { Seven, Eight }

        public static readonly int[] BaudRates = { 9600, 19200, 38400, 57600, 115200 };
        public static readonly Parity[] Parities = { Parity.Odd, Parity.Even, Parity.None };
        public static readonly StopBits[] StopBitsList = { StopBits.OnePointFive, StopBits.Two, StopBits.One };
        public static readonly int[] DataBitsList = { 7, 8 };
    }

    public class SerialPortTransport
    {
        public delegate void RcvDelegate(byte[] buf);
        public event RcvDelegate RcvEv;

        public string portName = "";
        /// <summary>
        /// baudRate, parity, stopbits and databits hold those indices, not the values themselves.
        /// An index outside its array throws inside Open's try and comes back as OpenFailed.
        /// </summary>
        public int baudRate;
        public int parity;
        public int stopbits;
        public int databits;
        public bool DataDirCtrlEnable;
        public bool enable;
        /// <summary>
        /// Copied to the port's ReadTimeout, in milliseconds, only when Open creates the port, so a
        /// change needs a close and reopen to take effect.
        /// </summary>
        public int RcvTimeout_Tms;
        public int FrameBufferLength;
        public int FrameTimeout;
        public bool healthEnable;
        /// <summary>
        /// When false, received bytes are still read out of the port and then dropped.
        /// </summary>
        public bool EvOnRcv;

        private SerialPort port;

        public bool IsOpen
        {
            get { return port != null && port.IsOpen; }
        }

        /// <summary>
        /// Closing first means the new settings take effect on the next Open, which Xmit performs;
        /// Refresh itself never reopens. A null name becomes empty, so Open answers PortUndefined.
        /// </summary>
        public void Refresh(SerialPortHelper.BaudRateInit _baudRate, SerialPortHelper.ParityInit _parity,
                            SerialPortHelper.StopBitsInit _stopBits, SerialPortHelper.DataBitsInit _dataBits, string _portName)
        {
            Close();
            baudRate = (int)_baudRate;
            parity = (int)_parity;
            stopbits = (int)_stopBits;
            databits = (int)_dataBits;
            portName = _portName ?? "";
        }

        public ErrDef Open()
        {
            // The checks run in this order, so a disabled port with no name reports Disabled. An
            // already open port returns None without applying newer settings.
            if (!enable) return ErrDef.Disabled;
            if (string.IsNullOrEmpty(portName)) return ErrDef.PortUndefined;
            if (IsOpen) return ErrDef.None;
            try
            {
                port = new SerialPort(portName, SerialPortHelper.BaudRates[baudRate], SerialPortHelper.Parities[parity],
                                      SerialPortHelper.DataBitsList[databits], SerialPortHelper.StopBitsList[stopbits]);
                port.ReadTimeout = RcvTimeout_Tms;
                port.DataReceived += Port_DataReceived;
                port.Open();
                return ErrDef.None;
            }
            catch
            {
                // Clearing the port after a failed open lets the next call start again from a new
                // SerialPort.
                port = null;
                return ErrDef.OpenFailed;
            }
        }

        public void Close()
        {
            try
            {
                port?.Close();
            }
            catch
            {
            }
            // Errors on close are swallowed and port is cleared in every case, so IsOpen is false
            // afterwards.
            port = null;
        }

        public async Task<ErrDef> Xmit(byte[] buf)
        {
            ErrDef err = Open();
            if (err != ErrDef.None) return err;
            try
            {
                await port.BaseStream.WriteAsync(buf, 0, buf.Length);
                return ErrDef.None;
            }
            catch
            {
                // A failed write closes the port, so the next Xmit reopens it with the current
                // settings.
                Close();
                return ErrDef.WriteFailed;
            }
        }

        /// <summary>
        /// System.IO.Ports raises this event on a worker thread, so RcvEv handlers run off the UI
        /// thread. A frame can arrive split over several events, and each piece is delivered as its
        /// own chunk.
        /// </summary>
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                int n = sp.BytesToRead;
                if (n <= 0) return;
                byte[] buf = new byte[n];
                // Read can return fewer bytes than BytesToRead reported, so the array is trimmed
                // to n before it is raised.
                n = sp.Read(buf, 0, n);
                if (EvOnRcv && n > 0)
                {
                    Array.Resize(ref buf, n);
                    RcvEv?.Invoke(buf);
                }
            }
            catch
            {
            }
        }
    }
}
