/*
 * Holds one persisted flag for cooling. DataIO packs it into a 50-byte write buffer and returns
 * the used bytes plus one.
 */
using System;
using Utils;

namespace Core
{
    public class Cooling
    {
        public static Module module;

        public struct DatDef
        {
            public bool Enable;
        }

        public static DatDef Dat;

        /// <summary>
        /// Reports whether the product is enabled, independent of the stored Dat.Enable flag.
        /// </summary>
        public static bool IsEnabled
        {
            get { return (module.IsProductEnabled); }
        }

        public Cooling()
        {
            module = new Module(Module.Id.Cooling, Default, DataIO, null, true, true, false,"Cooling (CC200-M-CL)");
            Default();
        }

        public static bool Default()
        {
            Dat = new DatDef();
            return (true);
        }

        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            byte[] newBuf;
            if (dir == DatIODirDef.Write)
                buf = new byte[50];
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
