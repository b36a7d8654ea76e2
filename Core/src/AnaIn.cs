/*
 * Holds per-input settings for the analog probe inputs on every I/O module: a type index, a
 * comment, and a value kept in T. Default sizes every grid by IO.MaxModule and IO.MaxProbeInput.
 * DataIO streams them module by module, input by input.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    public class AnaIn
    {
        public static Module module;
        public static T.TDef T;
        public static int[,] Input;

        /// <summary>
        /// _2dnFix is indexed [module, probe input], the same shape as Input and T.
        /// </summary>
        public static _2dnFixDef[,] _2dnFix;

        public struct _2dnFixDef
        {
            public int typeIdx;
            public string comment;
        };

        public AnaIn()
        {
            module = new Module(Module.Id.AnaIn, Default, DataIO, null, false, true,false);
            Default();
        }

        /// <summary>
        /// Every grid takes its size from the IO counts at the moment this runs. Comments start as
        /// empty strings rather than null before the first write.
        /// </summary>
        public static bool Default()
        {
            T = new T.TDef(IO.MaxModule, IO.MaxProbeInput);
            Input = new int[IO.MaxModule,IO.MaxProbeInput];
            _2dnFix = new _2dnFixDef[IO.MaxModule, IO.MaxProbeInput];
            for (int i = 0; i < IO.MaxModule; i++)
            {
                for (int j = 0; j < IO.MaxProbeInput; j++)
                {
                    _2dnFix[i, j].comment = "";
                }
            }

            return (true);
        }

        /// <summary>
        /// For each of the 8*8 = 64 inputs, the order is comment, typeIdx, then ChT10DegTw. Write
        /// starts from a 2000-byte scratch buffer.
        /// </summary>
        public static byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {

            if (dir == Utils.DatIODirDef.Write)
                buf = new byte[500*4];
            int x = 0;

            for (int i = 0; i < IO.MaxModule; i++)
            {
                for (int j = 0; j < IO.MaxProbeInput; j++)
                {
                    Utils.File.BufIO(ref buf, ref x, dir, ref _2dnFix[i, j].comment);
                    Utils.File.BufIO(ref buf, ref x, dir, ref _2dnFix[i, j].typeIdx);
                    T.Ch.ChT10DegTw[i, j] = Utils.File.BufIO(ref buf, ref x, dir, T.Ch.ChT10DegTw[i, j]);
                }
            }

            byte[] newBuf = new byte[x + 1];
            Array.Copy(buf, newBuf, newBuf.Length);
            return (newBuf);
        }

        public static bool IsDataWriteEnabled()
        {
            return (true);
        }
        /// <summary>
        /// Gives one 1-based label per probe input, "Inp #1" to "Inp #8".
        /// </summary>
        public static List<string> ListAnaInput()
        {
            List<string> items = new List<string>();
            for (int i = 0; i < IO.MaxProbeInput; i++)
            {
                items.Add("Inp #" + (i + 1));
            }
            return (items);
        }

    }
}
