/*
 * Defines the zone modes, sensor states and controller mode codes, and holds the per-zone records
 * that CC200 fills from replies and from its own Run logic. Each zone record's mode setter also
 * loads the zone's countdown timer, so assigning a mode both changes the mode and restarts or
 * clears Tmr.
 */
using System;
using Utils;

namespace cc300
{
    public class Zone
    {
        /// <summary>
        /// The order matters: (int)mode indexes CC300.dat.sysEnv.dat.zoneModeProfiles throughout
        /// the code.
        /// </summary>
        public enum Modes
        {
            ScheduleH,
            ScheduleHC,
            Disable,
            Off_for_Today,
            OffConstant,
            OnConstant,
            On1Hr,
            On2Hr,
            On3Hr,
            OnTMins,
            PreHeat,
            Unoccupied,
            CardOut,
            WindowOpen,
        }

        public enum TState
        {
            ErrNone,
            ErrComms,
            ErrInvalidHi,
            ErrInvalidLo
        }

        /// <summary>
        /// Values compared against the low byte of the controller's Mode register. CC200 maps them
        /// to Modes by name, because the two numberings differ, for example Constant_On is 9 while
        /// OnConstant is 5.
        /// </summary>
        public enum ZnNrmlModeDef : byte
        {
            Schedule,
            SchHt_AutoCl,
            Stop,
            Disable,
            Off_for_Today,
            On_for_1Hr,
            On_for_2Hr,
            On_for_3Hr,

            Boost,
            Constant_On,
            Constant_Off,
        }

        /// <summary>
        /// 0 means "not yet computed". The count is cached after the first non-zero result.
        /// </summary>
        static int maxMode = 0;

        public static int MaxMode
        {
            get
            {
                if (maxMode == 0)
                {
                    maxMode = Enumeration.Length<Modes>();
                }
                return maxMode;
            }
        }

        public Dat[] dat = null;
        
        public Zone()
        {
            // The array is sized by the shared zone-count constant, not by the controller's
            // reported MaxZones. Default names count from 1, so index 0 is "Zone #1".
            dat = new Dat[Core.Zone.MaxZones];

            for (int i=0; i<Core.Zone.MaxZones; i++)
            {
                dat[i] = new Dat();
                dat[i].id = i;
                dat[i].name = "Zone #" + (i+1).ToString();
            }
        }

        public void Run(int ZnIdx)
        {
        }

        public class Dat
        {
            public string name;
            public int id;
            public int T;
            public int SPActive;
            public int SPSchedule;
            public int SPScheduleSet;
            /// <summary>
            /// The mode held just before the latest assignment.
            /// </summary>
            public Modes modeReturn;
            public Modes _mode;
            public Lannevio.Zone.SrcTypeDef SrcType;
            public bool IsSensorLockout;
            public bool IsCardOutEnabled;
            public bool IsCardOut;
            public bool IsWindowOpen;
            public bool IsWindowOpenEnabled;
            public bool IsHtReq;
            public bool IsHt;
            public bool IsAC;
            public TState tState;
            public int Tmr;
            public Lannevio.Zone.Type type;

            /// <summary>
            /// IOCardIn and IOWindowOpen select an IO record and PortCardIn and PortWindowOpen a
            /// bit (0 to 7) of its IsOpen array. CC200.Run reads them while the matching feature is
            /// enabled.
            /// </summary>
            public int IOCardIn;
            public int PortCardIn;
            public int IOWindowOpen;
            public int PortWindowOpen;

            /// <summary>
            /// The setpoint read from the controller. It becomes the active setpoint only while
            /// IsSensorLockout is false and no window is open.
            /// </summary>
            public int SensorSP;
            public Modes SensorMode;


            /// <summary>
            /// Timed modes load Tmr, which CC200.Run counts down once per 60 Run calls. PreHeat and
            /// OnTMins take their minutes from the mode profile. On1Hr, On2Hr and On3Hr take 60,
            /// 120 and 180, and every other mode clears Tmr, ending any countdown.
            /// </summary>
            public Modes mode
            { 
                get { return _mode; }
                set 
                {
                    if (value == Modes.PreHeat)
                    {
                        Tmr = CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Modes.PreHeat].TMins;
                    }
                    else if (value == Modes.OnTMins)
                    {
                        Tmr = CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Modes.OnTMins].TMins;
                    }
                    else if(value == Modes.On1Hr)
                    {
                        Tmr = 60;
                    }
                    else if (value == Modes.On2Hr)
                    {
                        Tmr = 120;
                    } 
                    else if (value == Modes.On3Hr)
                    {
                        Tmr = 180;
                    }
                    else
                    {
                        Tmr = 0;
                    }

                    // The old mode is recorded before the new one is stored, even when both are
                    // the same.
                    modeReturn = _mode;
                    _mode = value;
                }
            }

            /// <summary>
            /// Unoccupied goes through the setter without touching CC300.dat, so records can be
            /// built before profiles exist. Lockout starts on, so setpoints come from the schedule
            /// and profiles until it is cleared.
            /// </summary>
            public Dat()
            {
                name = "";
                mode = Modes.Unoccupied;
                type = Lannevio.Zone.Type.None;
                IsSensorLockout = true;
            }
        }
    }
}
