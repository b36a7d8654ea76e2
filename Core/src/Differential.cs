/*
 * Registers the differential module with a single enable flag. Default resets it by replacing Dat.
 */
using System;
using Utils;

namespace Core
{
    public class Differential
    {
        public static Module module;

        public struct DatDef
        {
            public bool Enable;
        }

        public static DatDef Dat;

        public Differential()
        {
            module = new Module(Module.Id.Differential, Default, DataIO, null, true, true, true, "Differential (CC200-SM-DIFF)");
            Default();
        }

        /// <summary>
        /// Replacing Dat resets Enable to false.
        /// </summary>
        public static bool Default()
        {
            Dat = new DatDef();
            return (true);
        }

        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            byte[] newBuf;
            if (dir == DatIODirDef.Write)
                buf = new byte[100];
            int x = 0;
            File.BufIO(ref buf, ref x, dir, ref Dat.Enable);
            newBuf = new byte[x + 1];
            Array.Copy(buf, newBuf, newBuf.Length);
            return (newBuf);
        }

        public static bool IsDataWriteEnabled()
        {
            return (module.IsProductEnabled);
        }
    }
}
