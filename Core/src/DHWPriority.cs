/*
 * Holds the hot-water priority settings. These are an enable flag and which zone kinds it
 * overrides. They also say whether the priority demand comes from zones or from a digital input,
 * given by module and input index. Default gives the starting set, and DataIO streams all ten
 * fields in declaration order.
 */
using Utils;

namespace Core
{
    public class DHWPriority
    {
        public static Module module;

        public struct DatDef
        {
            public bool Enable;
            public bool OverrideUFH;
            public bool OverrideUProbe;
            public bool OverrideRAD;
            public bool OverrideProbe;
            public bool OverrideE_UFH;
            public bool Src_Zone_Enable;
            public bool Src_Input_Enable;
            public int Src_Input_Module_Idx;
            public int Src_Input_Module_Input_Idx;
        }

        public static DatDef Dat;

        public DHWPriority()
        {
            module = new Module(Module.Id.DHWPriority, Default, DataIO, null, true, true, true,"DHW Priority (CC200-M-DHW-P)");
            Default();
        }

        /// <summary>
        /// By default priority is off. When it is on, it overrides the first two zone kinds only
        /// and takes its demand from zones, not from an input. Module and input index 0 point at
        /// the first entries.
        /// </summary>
        public static bool Default()
        {
            Dat = new DatDef();
            Dat.Enable = false;
            Dat.OverrideUFH = true;
            Dat.OverrideUProbe = true;
            Dat.OverrideRAD = false;
            Dat.OverrideProbe = false;
            Dat.OverrideE_UFH = false;
            Dat.Src_Zone_Enable = true;
            Dat.Src_Input_Enable = false;
            Dat.Src_Input_Module_Idx = 0;
            Dat.Src_Input_Module_Input_Idx = 0;
            return (true);
        }

        /// <summary>
        /// The ten fields travel in declaration order. Reading and writing must keep that order,
        /// because the two index fields sit at the end.
        /// </summary>
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            if (dir == DatIODirDef.Write)
                buf = new byte[100];
            int x = 0;
            File.BufIO(ref buf, ref x, dir, ref Dat.Enable);
            File.BufIO(ref buf, ref x, dir, ref Dat.OverrideUFH);
            File.BufIO(ref buf, ref x, dir, ref Dat.OverrideUProbe);
            File.BufIO(ref buf, ref x, dir, ref Dat.OverrideRAD);
            File.BufIO(ref buf, ref x, dir, ref Dat.OverrideProbe);
            File.BufIO(ref buf, ref x, dir, ref Dat.OverrideE_UFH);
            File.BufIO(ref buf, ref x, dir, ref Dat.Src_Zone_Enable);
            File.BufIO(ref buf, ref x, dir, ref Dat.Src_Input_Enable);
            File.BufIO(ref buf, ref x, dir, ref Dat.Src_Input_Module_Idx);
            File.BufIO(ref buf, ref x, dir, ref Dat.Src_Input_Module_Input_Idx);
            return (buf);
        }

        public static bool IsDataWriteEnabled()
        {
            return (module.IsProductEnabled);
        }
    }
}
