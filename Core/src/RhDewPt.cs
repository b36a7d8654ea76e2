/*
 * Registers the humidity module and sets or clears each zone's zRH flag on every Exec pass. Exec
 * first clears the flag, then sets it only when the product is enabled, the zone has RH control
 * enabled, the reading is valid and humidity exceeds the zone setpoint.
 */
using System;
namespace Core
{
    public class RhDewPt
    {
        public static Module module;

        public struct DatDef
        {
            public bool Enable;
        }
        public static DatDef Dat;

        public RhDewPt()
        {
            module = new Module(Module.Id.RhDewPt, Default, DataIO, Exec, true, true, true, "Device - Relative Humidity (CC200-D-RH-DP)");
            Default();
        }
        public static bool Default()
        {
            Dat = new DatDef();
            return(true);
        }

        public static byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {
            byte[] newBuf;
            if (dir == Utils.DatIODirDef.Write)
                buf = new byte[100];
            int x = 0;
            Utils.File.BufIO(ref buf, ref x, dir, ref Dat.Enable);
            newBuf = new byte[x + 1];
            Array.Copy(buf, newBuf, newBuf.Length);
            return (newBuf);
        }

        public static bool IsDataWriteEnabled()
        {
            return (module.IsProductEnabled);
        }

        /// <summary>
        /// Runs over every zone on each call, so the flags are always rebuilt from current
        /// readings.
        /// </summary>
        public static Module.StatusDef Exec(DateTime dt)
        {
            for (int z = 0; z < Zone.MaxZones; z++)
            {
                // Cleared first, so disabling the product or zone control, or losing a valid
                // reading, drops the flag on the next pass.
                Zone.ZonePf[z].zRH = false;

                if (module.IsProductEnabled)
                {
                    if (Zone.ZonePf[z].IsEnableCtrlRh && Zone.ZonePf[z].IsRhValid)
                    {
                        // The comparison is strict. With RhSP 60, Rh 60 leaves zRH false and Rh 61
                        // sets it.
                        if (Zone.ZonePf[z].Rh > Zone.ZonePf[z].RhSP)
                            Zone.ZonePf[z].zRH = true;
                    }
                }
            }
            return(module.status);
        }
    }
}
