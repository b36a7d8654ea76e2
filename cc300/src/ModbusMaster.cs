/*
 * Sends Modbus requests over a serial transport and reassembles replies that arrive in chunks.
 * Each XmitFC03, XmitFC06 or XmitFC23 call records the slave and start register and clears the
 * receive buffer before sending. RcvEv then appends incoming bytes until the frame length implied
 * by the function code is reached. It checks the slave address and checksum, unpacks big-endian
 * 16-bit values and raises MasterRcvdEv with the recorded register. Only one request can be
 * outstanding, because a reply is always tied to whichever request was sent last.
 */
using System.IO.Modbus;
using System.IO.Ports;
using System.Threading.Tasks;
using SerialTransport;
using Addr = System.IO.Modbus.RegMapping.Addr;

namespace cc300
{
    public class ModbusMaster
    {
        /// <summary>
        /// RegAddr in this event is the register of the last request sent, not a value read from
        /// the reply.
        /// </summary>
        public delegate void MasterRcvdDelegate(FCDef FnCode, int RegAddr, int[] Dat);
        public event MasterRcvdDelegate MasterRcvdEv;

        public delegate void CommentDelegate(string Comment);

        public SerialPortTransport serialTransport;
        public SerialTransport.ErrDef err = SerialTransport.ErrDef.None;
        public uint _address = 0;
        public uint address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// Incremented by every transmit and reset by any frame from the addressed slave. It
        /// therefore counts requests sent since the last reply.
        /// </summary>
        int TxRxAttemptCnt = 0;
        public int CntOpen = 0;
        public int CntClose = 0;
        public int RcvTimeout; 
        public int RCVbufLen = LEN_RCVBUF;  
        public int regAddr = 0;
        public int slaAddr = 0;
        /// <summary>
        /// Healthy while fewer than 5 requests in a row have gone without a reply (counts 0 to 4).
        /// </summary>
        public bool IsCommHealthy
        {
            get
            { 
                if(TxRxAttemptCnt < 5)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool InSetup;

        /// <summary>
        /// Bytes beyond this length are dropped until the buffer is reset by a complete frame or a
        /// new transmit.
        /// </summary>
        const int LEN_RCVBUF = 100;
        byte[] rcvBuf = new byte[LEN_RCVBUF];

        public const int FC23_WRITE_DAT_BYTE_LEN = 18;

        int rcvIdx = 0;
        bool RcvPending = false;


        /// <summary>
        /// The numeric serial settings are codes of the transport class and are passed through
        /// unchanged. Subscribing RcvEv with EvOnRcv set routes every received chunk into the
        /// reassembly below.
        /// </summary>
        public ModbusMaster(string portName)
        {
            serialTransport = new SerialPortTransport();
            serialTransport.portName = portName;
            serialTransport.baudRate = 2;
            serialTransport.parity = 0;
            serialTransport.stopbits = 2;
            serialTransport.databits = 1;
            serialTransport.DataDirCtrlEnable = false;
            serialTransport.enable = true;
            serialTransport.RcvTimeout_Tms = 900;
            serialTransport.FrameBufferLength = 50;
            serialTransport.FrameTimeout = 1000;
            serialTransport.healthEnable = false;
            serialTransport.EvOnRcv = true;
            serialTransport.RcvEv += RcvEv;

        }

        /// <summary>
        /// Called once per received chunk, so a frame may span several calls. Bytes accumulate in
        /// rcvBuf at rcvIdx until enough have arrived.
        /// </summary>
        void RcvEv(byte[] _rcvBuf)
        {
            
            try
            {
                int len = 0;
                int FnCode = 0;

                for (int idx = 0; idx < _rcvBuf.Length; idx++)
                {
                    if (rcvIdx < LEN_RCVBUF)
                    {
                        // Before a frame has started, bytes equal to 0xff are skipped; once one
                        // byte is stored, every byte is kept.
                        if ((rcvIdx == 0 && _rcvBuf[idx] != 0xff) || (rcvIdx > 0))
                        {
                            rcvBuf[rcvIdx] = _rcvBuf[idx];
                            rcvIdx++;
                        }
                    }
                }

                // The function code and, for reads, the byte count are needed to know the frame
                // length. FC03 and 0x17 replies take 5 + byte count (address, code, count, data,
                // two check bytes), and FC06 echoes take 8. Any other code leaves len at 0, so the
                // buffer waits for the next transmit.
                if (rcvIdx > 2)
                {
                    FnCode = rcvBuf[1];

                    if (FnCode == 0x03)
                    {
                        len = 5 + rcvBuf[2];
                    }
                    else if (FnCode == 0x17)
                    {
                        len = 5 + rcvBuf[2];
                    }
                    else if (FnCode == 0x06)
                    {
                        len = 8;
                    }
                }
                if (len > 0)
                {
                    // The buffer is reset as soon as a full frame is present, even if it then
                    // turns out to be for another slave or fails its check.
                    if (rcvIdx >= len)
                    {
                        rcvIdx = 0;

                        int SlaAddr = rcvBuf[0];

                        // Frames from another slave address are dropped without resetting the
                        // attempt counter.
                        if (SlaAddr == slaAddr)
                        {
                            TxRxAttemptCnt = 0;

                            if (FnCode == 0x03 || FnCode == 0x17)
                            {
                                int ByteCnt = rcvBuf[2];
                                if (ByteCnt >= 2)
                                {
                                    // Valid Data Length
                                    int DatLen = ByteCnt / 2;
                                    int[] IntDat = new int[DatLen];

                                    for (int ZnIdx = 0; ZnIdx < DatLen; ZnIdx++)
                                    {
                                        // Values are big-endian pairs. For example, byte count 6
                                        // gives a frame length of 11 and three values, the first
                                        // being rcvBuf[3] * 256 + rcvBuf[4].
                                        IntDat[ZnIdx] = (rcvBuf[3 + ZnIdx * 2] << 8) + rcvBuf[4 + ZnIdx * 2];
                                    }

                                    byte[] Dat = new byte[ByteCnt + 5];
                                    for (int ZnIdx = 0; ZnIdx < Dat.Length; ZnIdx++)
                                    {
                                        Dat[ZnIdx] = rcvBuf[ZnIdx];
                                    }

                                    // 0x17 replies are checked with the same additive sum that
                                    // XmitFC23 uses: 0xAAAA plus every byte except the last two,
                                    // compared with those two bytes read high first. Other reads
                                    // use CRC.crc16_valid.
                                    if (FnCode == 0x17)
                                    {
                                        int CRC_cksm = 0xAAAA;
                                        for (int idx = 0; idx < Dat.Length - 2; idx++)
                                        {
                                            CRC_cksm += Dat[idx];
                                        }
                                        int msg_cksm = ((Dat[Dat.Length - 2] << 8) + Dat[Dat.Length-1]);

                                        if (CRC_cksm == msg_cksm)
                                        {
                                            MasterRcvdEv?.Invoke((FCDef)FnCode, regAddr, IntDat);
                                            RcvPending = false;
                                        }
                                    }
                                    else
                                    {
                                        if (CRC.crc16_valid(Dat, true))
                                        {
                                            MasterRcvdEv?.Invoke((FCDef)FnCode, regAddr, IntDat);
                                            RcvPending = false;
                                        }
                                    }
                                }
                            }
                            else if (FnCode == 0x06)
                            {
                                // An FC06 echo carries the written value in bytes 4 and 5, which
                                // becomes the single event value.
                                byte[] Dat = new byte[len];
                                int[] intDat;
                                for (int i = 0; i < len; i++)
                                {
                                    Dat[i] = rcvBuf[i];
                                }
                                intDat = new int[1];
                                if (MasterRcvdEv != null && CRC.crc16_valid(Dat, true))
                                {
                                    intDat[0] = (rcvBuf[4] << 8) + rcvBuf[5];
                                    MasterRcvdEv?.Invoke((FCDef)FnCode, regAddr, intDat);
                                    RcvPending = false;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds the 8-byte read request: slave, 0x03, start register and point count, each high
        /// byte first. The two trailing bytes stay zero before CRC.AddCRC produces the frame that
        /// is sent. For example, register 258 and 8 points give 01 03 01 02 00 08. The await ends
        /// when sending ends, not when the reply arrives.
        /// </summary>
        public async Task<SerialTransport.ErrDef> XmitFC03(int SlaAddr = 1, int Points = 1, Addr RegAddr = Addr.MaxZones)
        {
            slaAddr = SlaAddr;
            regAddr = (int)RegAddr;
            rcvIdx = 0;

            byte[] XmitBuf = new byte[8];
            XmitBuf[0] = (byte)SlaAddr;
            XmitBuf[1] = 0x03;
            XmitBuf[2] = (byte)(regAddr >> 8);
            XmitBuf[3] = (byte)(regAddr & 0x00ff);
            XmitBuf[4] = (byte)(Points >> 8);
            XmitBuf[5] = (byte)(Points & 0x00ff);
            XmitBuf = CRC.AddCRC(XmitBuf);
            var err = await serialTransport.Xmit(XmitBuf);
            TxRxAttemptCnt++;
            return err;
        }

        /// <summary>
        /// Same layout as XmitFC03, with the 16-bit value to write in place of the point count.
        /// Bits above 15 of ParmData are not sent.
        /// </summary>
        public async Task<SerialTransport.ErrDef> XmitFC06(int SlaAddr = 1, Addr RegAddr = Addr.MaxZones, int ParmData = 0)
        {
            slaAddr = SlaAddr;
            regAddr = (int)RegAddr;
            rcvIdx = 0;

            byte[] XmitBuf = new byte[8];
            XmitBuf[0] = (byte)SlaAddr;
            XmitBuf[1] = 0x06;
            XmitBuf[2] = (byte)(regAddr >> 8);
            XmitBuf[3] = (byte)(regAddr & 0x00ff);
            XmitBuf[4] = (byte)(ParmData >> 8);
            XmitBuf[5] = (byte)(ParmData & 0x00ff);
            XmitBuf = CRC.AddCRC(XmitBuf);
            var err = await serialTransport.Xmit(XmitBuf);
            TxRxAttemptCnt++;
            return err;
        }

        /// <summary>
        /// Builds a 0x17 frame: slave, code, read start from the low byte of RegAddr only, a fixed
        /// read count of 9, write start 0, write register count, byte count, the data, then a
        /// two-byte sum.
        /// </summary>
        public async Task<SerialTransport.ErrDef> XmitFC23(int SlaAddr, int RegAddr, byte[] Dat)
        {
            slaAddr = SlaAddr;
            regAddr = RegAddr;
            rcvIdx = 0;

            // 11 header bytes plus the data plus 2 check bytes. For example, the 18 data bytes of
            // FC23_WRITE_DAT_BYTE_LEN give a 31-byte frame with a write count of 9.
            int BufLen = 13 + Dat.Length;
            byte[] XmitBuf = new byte[BufLen];

            XmitBuf[0] = (byte)SlaAddr;
            XmitBuf[1] = 0x17;
            XmitBuf[2] = 0x00;
            XmitBuf[3] = (byte)RegAddr;
            XmitBuf[4] = 0x00;
            XmitBuf[5] = 0x09;
            XmitBuf[6] = 0x00;
            XmitBuf[7] = 0x00;
            XmitBuf[8] = 0x00;
            XmitBuf[9] = (byte)(Dat.Length / 2);
            XmitBuf[10] = (byte)(Dat.Length);

            for (int idx = 0; idx < Dat.Length; idx++)
            {
                XmitBuf[11 + idx] = Dat[idx];
            }

            byte CRC_low = 0;
            byte CRC_high = 0;
            // The sum starts at 0xAAAA and adds every byte before the check field. Only its low 16
            // bits are stored, high byte first.
            int cksm = 0xAAAA;
            for (int idx = 0; idx < BufLen - 2; idx++)
            {
                cksm += XmitBuf[idx];
            }
            CRC_high = (byte)(cksm >> 8);
            CRC_low = (byte)(cksm);
            XmitBuf[BufLen - 2] = CRC_high;
            XmitBuf[BufLen - 1] = CRC_low;

            var err = await serialTransport.Xmit(XmitBuf);
            TxRxAttemptCnt++;
            return err;
        }

        public void Close()
        {
            if (serialTransport != null)
                serialTransport.Close();
        }
    }
}
