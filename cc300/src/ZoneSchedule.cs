/*
 * Holds stored settings: a schedule grid of five time slots for every season and zone, open flags
 * for each I/O card's inputs, and system settings with the table of zone mode profiles. Each
 * constructor allocates every nested array and list it declares, so no element is null after
 * construction. SysEnv also derives a registration code from the first running Ethernet adapter's
 * hardware address and compares it with the stored RegisterCode to set the shared IsRegistered
 * flag.
 */
using MsBox.Avalonia;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using Utils;

namespace cc300
{
    public class ZoneSchedule //each zone has a free standing ZoneSchedule
    {
        /// <summary>
        /// Cast to int, a season indexes the first dimension of znTimeSlots. The members match
        /// Core.ZoneSchedule.SeasonDef in name and order.
        /// </summary>
        public enum seasons // slot array indexes MUST match sIndex array indexes
        {
            Winter = 0,
            Summer,
            Economy,
            Party,
            Vacation,
            Custom
        };
        static int seasonMax = 0;
        public static int SeasonMax
        {
            get
            {
                // Zero stands for "not yet counted"; with six seasons the property settles at 6.
                if (seasonMax == 0) // we only want to calc this once.
                    seasonMax = Enumeration.Length<seasons>();

                return seasonMax;
            }
        }
        /// <summary>
        /// Fixed at 5. It sizes every slot array and the rows the schedule editor builds.
        /// </summary>
        public static int TimeSlotMax
        {
            get { return 5; }
        }
        public class ZnTimeSlots
        {
            /// <summary>
            /// The number of leading slots in use: slots 0 to Count-1 count, and the rest keep
            /// their values. The editor stores its picker's selected index here.
            /// </summary>
            public int Count;

            public class Slot
            {
                /// <summary>
                /// Holds the set-point value itself; the editor shows it as list position Sp -
                /// MinSP.
                /// </summary>
                public int Sp;

                /// <summary>
                /// Start and end times are stored as the editor's hour and minute picker indices
                /// and written back unchanged on close.
                /// </summary>
                public int SHr;
                public int SMn;
                public int EHr;
                public int EMn;

                /// <summary>
                /// Every new slot starts at Sp 20, with start and end hours and minutes all 0.
                /// </summary>
                public Slot()
                {
                    Sp = 20;
                }
            }
            public Slot[] slot;
            
            /// <summary>
            /// Allocates all five slots at once, so slot[i] is never null below TimeSlotMax. Two
            /// slots are marked in use by default.
            /// </summary>
            public ZnTimeSlots()
            {
                Count = 2;
                slot = new Slot[TimeSlotMax];
                for (int y = 0; y < TimeSlotMax; y++) // set for a season
                    slot[y] = new Slot();
            }
        }
        
        public ZnTimeSlots[,] znTimeSlots;

        /// <summary>
        /// Builds 6 seasons by Core.Zone.MaxZones (32) zones, which gives 192 ZnTimeSlots holding
        /// 960 slots. Each has its own objects, so editing one zone never touches another.
        /// </summary>
        public ZoneSchedule()
        {
            znTimeSlots = new ZnTimeSlots[SeasonMax, Core.Zone.MaxZones];
            for (int k = 0; k < SeasonMax; k++) // set for all the seasons
                for (int j = 0; j < Core.Zone.MaxZones; j++)    // set for all the slots
                    znTimeSlots[k, j] = new ZnTimeSlots();
        }
    }

    public class IO
    {
        public class Dat
        {
            public bool[] IsOpen; // One per zone

            public Dat()
            {
                // Sized by Lannevio.IO.MaxDI, with every flag false at start.
                IsOpen = new bool[Lannevio.IO.MaxDI]; 
            }
        }

        public Dat[] dat; // one per IO card...or wall controller or laptop.

        public IO() 
        { 
            // Allocates one Dat for each Lannevio.IO.MaxIO entry, so dat[j].IsOpen can be used at
            // once.
            dat = new Dat[Lannevio.IO.MaxIO]; 
            for (int j = 0; j < Lannevio.IO.MaxIO; j++)
                dat[j] = new Dat();
        }

        
    }
    public class SysEnv
    {
        public class ZoneModeProfile
        {
            /// <summary>
            /// The defaults match the schedule-heating profile. Only the two schedule modes decode
            /// _SP as packed digits; every other mode keeps _SP as given, with SP_OFF and SB at 0.
            /// </summary>
            public ZoneModeProfile(  Zone.Modes _mode = Zone.Modes.ScheduleH,
                                     string _statelabel = "",
                                     bool _IsMode = true,
                                     string _ImageSrc = "IconSm_ScheduleH.png",
                                     bool _IsEnabled = true,
                                     int _SP = 0,
                                     string _labelSP = "",
                                     bool _IsTimer = false,
                                     int _TMins = 20,
                                     string _labelTMins = "",
                                     string _description = "",
                                     bool _IsCardInEnabled = false,
                                     bool _IsWindowOpenEnabled = false
                                 )
            {
                mode = _mode;
                statelabel = _statelabel;
                IsMode = _IsMode;
                ImageSrc = _ImageSrc;
                IsEnabled = _IsEnabled;

                if (mode == Zone.Modes.ScheduleH || mode == Zone.Modes.ScheduleHC)
                {
                    // Integer division splits the six digits. 211804 gives SP 21, SP_OFF (211804 -
                    // 210000) / 100 = 18, and SB 211804 - 210000 - 1800 = 4. A ScheduleHC value of
                    // 4 gives SP 0, SP_OFF 0 and SB 4.
                    SP = _SP / 10000;
                    SP_OFF = (_SP - (SP * 10000)) / 100;
                    SB = _SP - (SP * 10000) - (SP_OFF * 100);
                }
                else
                {
                    SP = _SP;
                    SP_OFF = 0;
                    SB = 0;
                }

                labelSP = _labelSP;
                IsTimer = _IsTimer;
                TMins = _TMins;
                labelTMins = _labelTMins;
                description = _description;
                IsCardInEnabled = _IsCardInEnabled;
                IsWindowOpenEnabled = _IsWindowOpenEnabled;
            }

            public string    statelabel;
            public Boolean   IsEnabled;
            public bool      IsMode;
            public string    ImageSrc;
            public Zone.Modes   mode;
            public Int32     SP;        //for schedule modes the input is XXYYZZ  XX=setpoint, YY=SP_OFF, ZZ=SB.
            public Int32     SP_OFF;
            public Int32     SB;
            public string    labelSP;
            public Boolean   IsTimer;
            public Int32     TMins;
            public string    labelTMins;
            public string       description;
            public Boolean   IsCardInEnabled;
            /// <summary>
            /// The input locations are field defaults, not constructor arguments: every profile
            /// starts with the card input on IO 1 port 1 and the window input on IO 1 port 2.
            /// </summary>
            public Int32     IOCardIn  = 1;
            public Int32     PortCardIn = 1;
            public Boolean   IsWindowOpenEnabled;
            public Int32     IOWindowOpen = 1;
            public Int32     PortWindowOpen = 2;


        }

        /// <summary>
        /// Static, so every SysEnv shares one registration state. It changes only through the
        /// IsRegistered setter, which CheckRegisteration uses.
        /// </summary>
        static bool isRegistered = false;
        public static bool IsRegistered
        {
            get { return isRegistered; }
            set { isRegistered = value; }
        }

        /// <summary>
        /// Index 0, the default mode, always counts whatever its flags. From index 1 to
        /// Zone.MaxMode - 1, a profile counts when both IsMode and IsEnabled are set, so the list
        /// must hold at least Zone.MaxMode entries. With the constructor's defaults and a loop
        /// covering all of them, Pre-Heat and Unoccupied qualify, giving 3. Card Out and Window
        /// Open never count, because their IsMode is false.
        /// </summary>
        public Int32 ModesInUse()
        {
            Int32 count = 1; // plus the default mode

            for (Int32 i = 1; i < Zone.MaxMode; i++) // start after the default mode.
            {
                if (dat.zoneModeProfiles[i].IsMode && dat.zoneModeProfiles[i].IsEnabled)
                    count++;
            }

            return count;
        }

        public class Dat
        {
            public double MainPageWidth;
            public double MainPageHeight;
            public Int32 MinSB = 8;
            public Int32 MaxSP = 30;
            public Int32 MinSP = 0;
            public Int32 MaxIO = 8;
            public Int32 MaxPort = 8;
            public ZoneSchedule.seasons ActiveSeason = ZoneSchedule.seasons.Winter;

            public string Key;
            public Boolean IsKeyEnabled;
            public Boolean IsCardEntry;
            public Boolean IsWindowOpen;
            public Boolean IsCooling;
            
            /// <summary>
            /// CheckRegisteration compares this with GenerateRegisterCode's result.
            /// </summary>
            public Int32 RegisterCode;

            /// <summary>
            /// JsonIgnore keeps the list out of Newtonsoft.Json output and input. A Dat created by
            /// deserialization therefore holds the profiles this constructor builds, and edits to
            /// them are not serialized.
            /// </summary>
            [JsonIgnore]
            public List<ZoneModeProfile> zoneModeProfiles;
                     

            public Dat()
            {
                MainPageWidth = 1700;
                MainPageHeight = 1000;

                MaxSP = 30;
                MinSP = 0;
                
                zoneModeProfiles = new List<ZoneModeProfile>();

                // Position in this list matters: ModesInUse treats index 0 as the default mode and
                // takes the rest by position, so Schedule Ht must stay first.
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.ScheduleH,         "Schedule Ht",      
                                        true, "IconSm_ScheduleH.png", true, 211804, "SP(Def)",
                                                false, 20, "", 
                                                "Sp(Def) is the SP when the schedule is empty. SP_Off is the SP for Rad type zones and, SB is the SP offset for UFH type zones when not calling for heat."));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.ScheduleHC,        "Schedule Ht/Cl",   
                                        true, "IconSm_ScheduleHC.png", false, 4, "SP Offset",
                                                false, 20, "",
                                                "Set-point offset when calling for cooling. The zone will call for cooling when the Temperture in the room is greater than the Schedule Setpoint plus the Setpoint Offset."));
                
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.Disable,           "Disable",          
                                        true, "IconSm_Disable.png", false, 0, "SP",
                                                false, 20, "",
                                                "Set-point when in Disable mode."));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.Off_for_Today,     "OFF for Today",    
                                        true, "IconSm_OffToday.png", false, 16, "SP",
                                                false, 20, "",
                                                "Set-point when Off for Today."));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.OffConstant,       "Constant OFF",     
                                        true, "IconSm_OffConstant.png", false, 16, "SP",
                                                false, 20, "",
                                                "Set-point when Disabled."));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.OnConstant,        "Constant ON", 
                                        true, "IconSm_OnConstant.png", false, 20, "SP",
                                                false, 20, "",
                                                "Set-point when in Constant ON mode."));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.On1Hr,             "On 1 Hour",        
                                        true, "IconSm_On1Hr.png", false, 20, "SP",
                                                false, 20, "",
                                                "Set-point when calling for heat for 1 hour."));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.On2Hr,             "On 2 Hour",        
                                        true, "IconSm_On2Hr.png", false, 20, "SP",
                                                false, 20, "",
                                                "Set-point when calling for heat for 2 hours"));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.On3Hr,             "On 3 Hour",        
                                        true, "IconSm_On3Hr.png", false, 20, "SP",
                                                false, 20, "",
                                                "Set-point when calling for heat for 3 hours."));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.OnTMins,           "On T Heat",        
                                        true, "IconSm_OnTMin.png", false, 20, "SP",
                                                true, 20, "On T(Min)",
                                                "Set-point when calling for heat a programmable number of minutes (T Mins)"));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.PreHeat,           "Pre-Heat",         
                                        true, "IconSm_PreHeat.png", true, 20, "SP",
                                                true, 20, "Pre-Heat(Min)",
                                                "Set-point when pre-heating a room for a programmable number of minutes (T Mins)."));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.Unoccupied,        "Unoccupied",       
                                        true, "IconSm_Unoccupied.png", true, 15, "SP",
                                                false, 20, "",
                                                "Set-point when zone is unoccupied"));
                // The last arguments turn on IsCardInEnabled here and IsWindowOpenEnabled in the
                // next entry. IsMode false keeps both entries out of ModesInUse.
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.CardOut,           "Card Out",       
                                        false, "IconSm_ScheduleH.png", true, 15, "SP",
                                                false, 20, "",
                                                "Set-point when the Card is OUT (the room occupied but not in use).", true));
                zoneModeProfiles.Add(
                    new ZoneModeProfile(Zone.Modes.WindowOpen,        "Window Open",       
                                        false, "IconSm_ScheduleH.png", true, 0, "SP",
                                                false, 20, "",
                                                "Set-point when the Window is OPEN.", false, true));

                Key = "Password";
                IsKeyEnabled = false;

            }



        }

        public Dat dat;

        public SysEnv()
        {
            dat = new Dat();
        }
        /// <summary>
        /// Recomputes the code from the current adapter on each call, so IsRegistered follows the
        /// machine's first running Ethernet adapter rather than any stored flag.
        /// </summary>
        public static void CheckRegisteration()
        {
            if (CC300.dat.sysEnv.dat.RegisterCode == GenerateRegisterCode())
                IsRegistered = true;
            else
                IsRegistered = false;
        }
        /// <summary>
        /// Starts from 79297929 and adds each address byte plus its position: six bytes of 0x01
        /// give 79297929 + 6 + (0+1+2+3+4+5) = 79297950. A result equal to the start value returns
        /// -1; only an empty address or a single zero byte can produce it. Any exception returns
        /// -2, including the one thrown when a null from GetMacAddress reaches GetAddressBytes.
        /// </summary>
        public static Int32 GenerateRegisterCode()
        {
            Int32 code = 0;

            try
            {
                byte[] temp;
                temp = GetMacAddress().GetAddressBytes();
                code = 79297929;

                if (temp != null)
                {
                    for (int i = 0; i < temp.Length; i++)
                        code = code + temp[i] + i;
                }

                if (code == 79297929)
                    return -1;

            }
            catch
            { return -2; }

            return code;
        }
        public static PhysicalAddress GetMacAddress()
        {
            // Takes the first interface, in enumeration order, that is Ethernet and up. Other
            // types, such as wireless, are skipped, and null comes back when none matches.
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet
                    && nic.OperationalStatus == OperationalStatus.Up)
                {
                    return nic.GetPhysicalAddress();
                }
            }
            return null;
        }

    }

}
