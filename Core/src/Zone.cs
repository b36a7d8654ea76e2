/*
 * Per-zone state that the modules read and set: demand flags, humidity, the zone's type and the
 * I/O module that feeds it.
 */
using System;

namespace Core
{
    public class Zone
    {
        public const int MaxZones = Lannevio.Zone.MaxZones;

        public struct ZonePfDef
        {
            public bool zHt;
            public bool zCl;
            public bool zClF1;
            public bool zClF2;
            public bool zClF3;
            public bool zHC;
            public bool zSch;
            public bool zRH;
            public bool zSPCh1;
            public bool zSPCh2;
            public bool zDiff;
            public int SrcZnIORef;
            public Lannevio.Zone.Type Type;
            public bool IsEnableCtrlRh;
            public bool IsRhValid;
            public int Rh;
            public int RhSP;
        }

        public static ZonePfDef[] ZonePf = new ZonePfDef[MaxZones];

        /// <summary>
        /// Brings every zone in line with the all-zones mode at once. Any other mode leaves the
        /// zones to their own control.
        /// </summary>
        public static void Mode_All_Init(DateTime dt)
        {
            for (int z = 0; z < MaxZones; z++)
            {
                if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllHeatingON)
                    ZonePf[z].zHt = true;
                else if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllHeatingOff || ZoneSchedule.Mode == ZoneSchedule.ModeDef.AllHeatingDHWOff)
                    ZonePf[z].zHt = false;
            }
        }
    }
}
