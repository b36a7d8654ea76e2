/*
 * Maps each digital input on every I/O module to a function that forces a heating mode or a
 * schedule season. Exec saves the current mode and season while no input override is held. It then
 * applies every active input that has a function. On the first pass with any such input it
 * re-initialises all zones, and when none remain it restores the saved values and re-initialises
 * again. Only the function table is persisted.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    public class DigIn
    {

        public static Module module;

        public enum IOInpFnDef:byte
        {
            Unused=0,
            Winter_Schedule,
            Summer_Schedule,
            Economy_Schedule,
            Party_Schedule,
            Vacation_Schedule,
            Custom_Schedule,
            Heating_Off,
            Heating_ON,
            Heating_DHW_Off
        }

        public struct _2dnFixDef
        {
            public int typeIdx;
            public string comment;
        };

        public static int MaxInputDigital = 8;
        public static int MaxInput = 8;
        public static int MaxInputCC771 = 5;
        public static int MaxInputCC773 = 2;
        /// <summary>
        /// Indexed [module, input]. A stored byte value selects the function for that input.
        /// </summary>
        public static IOInpFnDef[,] IOInpFn;

        /// <summary>
        /// Not persisted. Default sets every entry true, so any input with a function other than
        /// Unused asserts the override.
        /// </summary>
        public static bool[,] InputActive;
        public static _2dnFixDef[,] _2dnFix;

        /// <summary>
        /// InpSpFnAssert is recomputed on every pass. InpSpFnAsserted holds the previous pass's
        /// result, so the pair detects a rising or falling edge.
        /// </summary>
        public static bool InpSpFnAsserted, InpSpFnAssert;
        /// <summary>
        /// The mode and season in force before the override began. They are restored when the
        /// override ends.
        /// </summary>
        public static ZoneSchedule.ModeDef ArchiveMode;
        public static ZoneSchedule.SeasonDef ArchiveSeason;

        public DigIn()
        {
            module = new Module(Module.Id.DigIn, Default, DataIO, Exec, true, false,false,"Digital Input Functions (CC200-SM-IF)");
            Default();
        }

        /// <summary>
        /// Rebuilds all three grids at IO.MaxModule by MaxInput. This sets every function to Unused
        /// and every input active.
        /// </summary>
        public static bool Default()
        {
            IOInpFn = new IOInpFnDef[IO.MaxModule, MaxInput];
            _2dnFix = new _2dnFixDef[IO.MaxModule, MaxInput];
            InputActive = new bool[IO.MaxModule, MaxInput];
            for (int i = 0; i < IO.MaxModule; i++)
            {
                for (int j = 0; j < MaxInput; j++)
                {
                    InputActive[i, j] = true;
                    _2dnFix[i, j].comment = "";
                }
            }

            return (true);
        }

        /// <summary>
        /// Stores one byte per function, 8*8 = 64 bytes, in module-major order within a 200-byte
        /// write buffer.
        /// </summary>
        public static byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {

            if (dir == Utils.DatIODirDef.Write)
                buf = new byte[200];
            int x = 0;
            for (int i = 0; i < IO.MaxModule; i++)
            {
                for (int j = 0; j < MaxInput; j++)
                {
                    IOInpFn[i, j] = (IOInpFnDef)Utils.File.BufIO(ref buf, ref x, dir, (byte)IOInpFn[i, j]);
                }
            }

            byte[] newBuf = new byte[x + 1];
            Array.Copy(buf, newBuf, newBuf.Length);
            return (newBuf);
        }

        public static Module.StatusDef Exec(DateTime dt)
        {

            if (module.IsProductEnabled)
            {
                // The snapshot is taken only while no override is held. While inputs are asserted
                // it stays frozen at the pre-override values.
                if(!InpSpFnAsserted)
                {
                    ArchiveMode = ZoneSchedule.Mode;
                    ArchiveSeason = ZoneSchedule.Season;
                }

                // Cleared before the scan, so it ends true only if some active input with a
                // function was found on this pass.
                InpSpFnAssert = false;
                for (int i = 0; i < IO.MaxModule; i++)
                {
                    for (int j = 0; j < MaxInput; j++)
                    {
                        if (InputActive[i, j])
                        {
                            if (IOInpFn[i, j] != IOInpFnDef.Unused)
                            {
                                InpSpFnAssert = true;
                                // Later entries in scan order win. If module 0 selects
                                // Winter_Schedule and module 1 selects Summer_Schedule, the season
                                // ends as Summer. Mode and season are set independently, so an
                                // input changes only one of them.
                                if (IOInpFn[i, j] == IOInpFnDef.Heating_ON)
                                    ZoneSchedule.Mode = ZoneSchedule.ModeDef.AllHeatingON;
                                else if (IOInpFn[i, j] == IOInpFnDef.Heating_Off)
                                    ZoneSchedule.Mode = ZoneSchedule.ModeDef.AllHeatingOff;
                                else if (IOInpFn[i, j] == IOInpFnDef.Heating_DHW_Off)
                                    ZoneSchedule.Mode = ZoneSchedule.ModeDef.AllHeatingDHWOff;
                                else if (IOInpFn[i, j] == IOInpFnDef.Winter_Schedule)
                                    ZoneSchedule.Season = ZoneSchedule.SeasonDef.Winter;

                                else if (IOInpFn[i, j] == IOInpFnDef.Summer_Schedule)
                                    ZoneSchedule.Season = ZoneSchedule.SeasonDef.Summer;

                                else if (IOInpFn[i, j] == IOInpFnDef.Economy_Schedule)
                                    ZoneSchedule.Season = ZoneSchedule.SeasonDef.Economy;

                                else if (IOInpFn[i, j] == IOInpFnDef.Party_Schedule)
                                    ZoneSchedule.Season = ZoneSchedule.SeasonDef.Party;

                                else if (IOInpFn[i, j] == IOInpFnDef.Vacation_Schedule)
                                    ZoneSchedule.Season = ZoneSchedule.SeasonDef.Vacation;

                                else if (IOInpFn[i, j] == IOInpFnDef.Custom_Schedule)
                                    ZoneSchedule.Season = ZoneSchedule.SeasonDef.Custom;
                            }
                        }
                    }
                }
                // Zones are re-initialised only on the edge. If the active inputs change while the
                // override is still held, Mode_All_Init is not called again.
                if(InpSpFnAssert && !InpSpFnAsserted)
                {
                    InpSpFnAsserted = true;
                    Zone.Mode_All_Init(Utils.RTC.Now);
                }
                else if(!InpSpFnAssert && InpSpFnAsserted)
                {
                    // Both the saved mode and season are restored, even if the inputs changed only
                    // one of them.
                    ZoneSchedule.Mode = ArchiveMode;
                    ZoneSchedule.Season = ArchiveSeason;
                    InpSpFnAsserted = false;
                    Zone.Mode_All_Init(Utils.RTC.Now);

                }
            }
            return (module.status);
        }

        public static bool IsDataWriteEnabled()
        {
            return (module.IsProductEnabled);
        }
        /// <summary>
        /// Gives one 1-based label per input, "Inp #1" to "Inp #8".
        /// </summary>
        public static List<string> ListDigitalInput()
        {
            List<string> items = new List<string>();
            for (int i = 0; i < MaxInput; i++)
            {
                items.Add("Inp #" + (i + 1));
            }
            return (items);
        }

    }
}
