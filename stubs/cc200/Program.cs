/*
 * Stand-in for a cc200 zone controller (a device, not rebuilt here). It opens a serial port path
 * and, as Modbus RTU slave 1, answers function 03 reads from a register table kept in a plain
 * text file and stores function 06 writes, printing each request. A read of a zone's Name
 * register answers that zone's whole label, one character a register.
 * Usage: cc200stub <serial port path> <table file>
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Modbus;
using System.IO.Ports;
using Addr = System.IO.Modbus.RegMapping.Addr;

namespace Cc200Stub
{
    public class Controller
    {
        private readonly string tablePath;
        private DateTime tableTime;
        private Dictionary<int, int> table = new Dictionary<int, int>();
        private Dictionary<int, string> labels = new Dictionary<int, string>();
        public readonly Dictionary<int, int> written = new Dictionary<int, int>();
        public const int SlaveAddr = 1;

        public Controller(string _tablePath)
        {
            tablePath = _tablePath;
        }

        private void Load()
        {
            DateTime t = File.GetLastWriteTimeUtc(tablePath);
            if (t == tableTime) return;
            tableTime = t;
            var newTable = new Dictionary<int, int>();
            var newLabels = new Dictionary<int, string>();
            foreach (string raw in File.ReadAllLines(tablePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#") || !line.Contains('=')) continue;
                string key = line.Substring(0, line.IndexOf('=')).Trim();
                string[] v = line.Substring(line.IndexOf('=') + 1).Split(',');
                if (key == "MaxZones")
                {
                    newTable[(int)Addr.MaxZones] = int.Parse(v[0]);
                }
                else if (key.StartsWith("Zone"))
                {
                    int z = int.Parse(key.Substring(4)) - 1;
                    newLabels[z] = v[0].Trim();
                    newTable[(int)Addr.T + z] = int.Parse(v[1]);
                    newTable[(int)Addr.tState + z] = int.Parse(v[2]);
                    newTable[(int)Addr.SensorSP + z] = int.Parse(v[3]);
                    newTable[(int)Addr.Mode + z] = int.Parse(v[4]);
                    newTable[(int)Addr.Type + z] = int.Parse(v[5]);
                    newTable[(int)Addr.SrcType + z] = int.Parse(v[6]);
                }
                else if (key.StartsWith("DI"))
                {
                    int card = int.Parse(key.Substring(2)) - 1;
                    newTable[(int)Addr.DIData + 2 + card] = Convert.ToInt32(v[0].Trim(), v[0].Trim().StartsWith("0x") ? 16 : 10);
                }
            }
            table = newTable;
            labels = newLabels;
        }

        private static string Name(int addr)
        {
            return Enum.IsDefined(typeof(Addr), addr) ? ((Addr)addr).ToString() : "0x" + addr.ToString("X4");
        }

        /// <summary>
        /// Answers one request frame, or gives null for a frame that is not a valid request to this
        /// slave.
        /// </summary>
        public byte[] Answer(byte[] req)
        {
            if (req.Length != 8 || req[0] != SlaveAddr || !CRC.crc16_valid(req, true)) return null;
            int addr = (req[2] << 8) | req[3];
            int val = (req[4] << 8) | req[5];
            if (req[1] == (byte)FCDef.Fn06)
            {
                written[addr] = val;
                Console.WriteLine("write " + Name(addr) + " = 0x" + val.ToString("X4"));
                return (byte[])req.Clone();
            }
            // Any function other than 03 and 06 gets no answer in this stub, while a Modbus RTU
            // slave answers an unsupported function with exception code 01.
            if (req[1] != (byte)FCDef.Fn03) return null;
            Load();
            int[] regs;
            if (addr >= (int)Addr.Name && addr < (int)Addr.Name + 32)
            {
                labels.TryGetValue(addr - (int)Addr.Name, out string label);
                label = string.IsNullOrEmpty(label) ? " " : label;
                regs = new int[label.Length];
                for (int i = 0; i < label.Length; i++) regs[i] = label[i];
            }
            else
            {
                // The quantity is cut to 120 and a quantity of 0 gives an empty reply in this
                // stub, while Modbus function 03 takes 1 to 125 registers and answers any other
                // quantity with exception code 03.
                regs = new int[Math.Min(val, 120)];
                for (int i = 0; i < regs.Length; i++)
                {
                    if (!written.TryGetValue(addr + i, out regs[i])) table.TryGetValue(addr + i, out regs[i]);
                }
            }
            Console.WriteLine("read " + Name(addr) + " x" + val + " -> " + string.Join(" ", regs));
            byte[] ans = new byte[5 + regs.Length * 2];
            ans[0] = SlaveAddr;
            ans[1] = (byte)FCDef.Fn03;
            ans[2] = (byte)(regs.Length * 2);
            for (int i = 0; i < regs.Length; i++)
            {
                ans[3 + i * 2] = (byte)(regs[i] >> 8);
                ans[4 + i * 2] = (byte)regs[i];
            }
            return CRC.AddCRC(ans);
        }

        /// <summary>
        /// Reads requests from the port until it closes, answering each.
        /// </summary>
        public void Serve(string portPath)
        {
            using SerialPort port = new SerialPort(portPath, 38400, Parity.None, 8, StopBits.One);
            port.Open();
            Console.WriteLine("cc200 stand-in on " + portPath + ", slave " + SlaveAddr + ", table " + tablePath);
            List<byte> frame = new List<byte>();
            byte[] buf = new byte[256];
            while (true)
            {
                int n = port.BaseStream.Read(buf, 0, buf.Length);
                if (n <= 0) break;
                for (int i = 0; i < n; i++) frame.Add(buf[i]);
                while (frame.Count >= 8)
                {
                    byte[] ans = Answer(frame.GetRange(0, 8).ToArray());
                    if (ans == null)
                    {
                        frame.RemoveAt(0);
                        continue;
                    }
                    frame.RemoveRange(0, 8);
                    port.BaseStream.Write(ans, 0, ans.Length);
                }
            }
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: cc200stub <serial port path> <table file>");
                Environment.Exit(2);
            }
            new Controller(args[1]).Serve(args[0]);
        }
    }
}
