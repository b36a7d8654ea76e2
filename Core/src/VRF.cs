/*
 * Registers the VRF module and persists one enable flag through DataIO. That flag is packed into a
 * 50-byte write buffer and trimmed to the used bytes plus one.
 */
using System;
using Utils;

namespace Core
{
    public class VRF
    {
        public static Module module;


        /// <summary>
        /// Lists the supported unit types. The persisted data holds only the Enable flag.
        /// </summary>
        public enum VRFTypeDef
        {
            VRF_Procon_Mod_IP50 = 0,
            VRF_Procon_MelcoBEMS_Mini_A1M,
            VRF_IntersisBox_FJ_RC_MBS_1,
            VRF_Dakin
        };

        public struct DatDef
        {
            public bool Enable;
        }

        public static DatDef Dat;

        public VRF()
        {
            module = new Module(Module.Id.VRF, Default, DataIO, null, true, true, false,"Device-VRF (CC200-D-VRF)");
            Default();
        }

        public static bool Default()
        {
            Dat = new DatDef();
            return (true);
        }

        /// <summary>
        /// Only Dat.Enable is stored, so the layout is a single field.
        /// </summary>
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
