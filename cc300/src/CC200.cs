/*
 * Mirrors the zones of one serial controller in memory and works out heat demand for them. Run is
 * meant to be called over and over. Each call refreshes the schedule setpoints on every 60th call.
 * It then derives each zone's card-out, window, timer, active setpoint and heat flag, and sends at
 * most one Modbus request, chosen by the reg step. Replies come back through
 * ModbusMaster.MasterRcvdEv into ModbusMaster_MasterRcvdEv, which writes the register values into
 * zone and io and then raises modbusMasterRcvdEv. Mode profiles and the active season are read
 * from the shared CC300.dat, so it must exist before an instance is built.
 */
using Avalonia.Media.Imaging;
using System;
using System.IO.Modbus;
using Utils;
using Addr = System.IO.Modbus.RegMapping.Addr;
using Reg = System.IO.Modbus.RegMapping.Reg;

namespace cc300
{
    public class CC200
    {
        /// <summary>
        /// Raised at the end of every handled reply, whatever register it carried, so listeners can
        /// redraw from zone and io.
        /// </summary>
        public delegate void ModbusMasterRcvdEv();
        public event ModbusMasterRcvdEv modbusMasterRcvdEv;

        /// <summary>
        /// Raised only when a Type reply has been stored, which makes the Type read the last step
        /// of a ping or upload.
        /// </summary>
        public delegate void PingCompleteEv();
        public event PingCompleteEv pingCompleteEv;
        
        /// <summary>
        /// Counts Run calls and wraps at 60; the value 0 marks the call on which zone timers tick.
        /// </summary>
        private int secCntr;
        public Env env;
        public Zone zone;
        public ZoneSchedule Schedule;
        public ModbusMaster modbusMaster;
        public IO io;
        /// <summary>
        /// Set by other code to force a schedule refresh on the next Run call, which clears it
        /// again.
        /// </summary>
        public bool IsRefreshScheduleSp = false;
        public bool IsComPortAvailable = false;

        public CC200()
        {
            Init("", "", 0, false);
        }

        public CC200(string _name, string _port, int _addr, bool _IsValidated)
        {
            Init(_name, _port, _addr, _IsValidated);
        }

        /// <summary>
        /// env is built first because the port passed to ModbusMaster comes from env.dat. The
        /// schedule refresh comes last because it reads zone, Schedule and env.dat.MaxZones, and it
        /// uses only the hour and minute of the current time.
        /// </summary>
        public void Init(string _name, string _port, int _addr, bool _IsValidated)
        {
            env = new Env(_name, _port, _addr, _IsValidated);
            zone = new Zone();
            Schedule = new ZoneSchedule();
            io = new IO();
            modbusMaster = new ModbusMaster(env.dat.port);
            modbusMaster.MasterRcvdEv += ModbusMaster_MasterRcvdEv;
            DateTime dt = DateTime.Now;
            RefreshScheduleSetPoints((int)CC300.dat.sysEnv.dat.ActiveSeason, new TimeOnly(dt.Hour, dt.Minute));
        }

        /// <summary>
        /// Only FC03 replies change state; FC06 echoes fall straight through to the notification.
        /// RegAddr is the start register of the request that was sent last, and Dat[0] belongs to
        /// zone 0 (or IO 0), Dat[1] to zone 1, and so on. Any exception, such as a reply with more
        /// values than there are zones, is swallowed, and modbusMasterRcvdEv is then not raised for
        /// that frame.
        /// </summary>
        private void ModbusMaster_MasterRcvdEv(FCDef FnCode, int RegAddr, int[] Dat)
        { 
            try
            {
                if (FnCode == FCDef.Fn03)
                {
                    switch (RegAddr)
                    {
                        case (int)Addr.EnableMask:
                            break;

                        case (int)Addr.ZnEnMask:
                            break;

                        case (int)Addr.MaxZones:
                            // This count bounds the later block reads in Run and the loop in
                            // RefreshScheduleSetPoints.
                            env.dat.MaxZones = Dat[0];
                            break;

                        case (int)Addr.T:
                            for (int idx = 0; idx < Dat.Length; idx++)
                            {
                                zone.dat[idx].T = Dat[idx];
                            }
                            break;

                        case (int)Addr.SensorSP:
                            for (int idx = 0; idx < Dat.Length; idx++)
                            {
                                zone.dat[idx].SensorSP = Dat[idx];
                            }
                            break;

                        case (int)Addr.Mode:
                            for (int idx = 0; idx < Dat.Length; idx++)
                            {
                                // Only the low byte of each register is compared. Schedule is
                                // stored directly as ScheduleH, while every other code goes
                                // through SetZoneMode and its profile check. A code that matches
                                // none of these leaves the zone's mode as it was. The
                                // ZnNrmlModeDef numbers differ from the Modes numbers, so the
                                // mapping is by name, not by value.
                                if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.Schedule)
                                {
                                    zone.dat[idx].mode = Zone.Modes.ScheduleH;
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.SchHt_AutoCl)
                                {
                                    SetZoneMode(Zone.Modes.ScheduleHC, idx);
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.Stop)
                                {
                                    SetZoneMode(Zone.Modes.Unoccupied, idx);
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.Disable)
                                {
                                    SetZoneMode(Zone.Modes.Disable, idx);
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.Off_for_Today)
                                {
                                    SetZoneMode(Zone.Modes.Off_for_Today, idx);
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.Constant_Off)
                                {
                                    SetZoneMode(Zone.Modes.OffConstant, idx);
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.Constant_On)
                                {
                                    SetZoneMode(Zone.Modes.OnConstant, idx);
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.On_for_1Hr)
                                {
                                    SetZoneMode(Zone.Modes.On1Hr, idx);
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.On_for_2Hr)
                                {
                                    SetZoneMode(Zone.Modes.On2Hr, idx);
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.On_for_3Hr)
                                {
                                    SetZoneMode(Zone.Modes.On3Hr, idx);
                                }
                                else if ((byte)Dat[idx] == (int)Zone.ZnNrmlModeDef.Boost)
                                {
                                    SetZoneMode(Zone.Modes.OnTMins, idx);
                                }
                            }
                            break;

                        case (int)Addr.Tmr:
                            break;

                        case (int)Addr.tState:
                            for (int idx = 0; idx < Dat.Length; idx++)
                            {
                                zone.dat[idx].tState = (Zone.TState)Dat[idx];
                            }
                            break;

                        case (int)Addr.TPoBits:
                              break;

                        case (int)Addr.LongName:
                            break;

                        case (int)Addr.Type:
                            for (int idx = 0; idx < Dat.Length; idx++)
                            {
                                zone.dat[idx].type = (Lannevio.Zone.Type)Dat[idx];
                            }
                            if (pingCompleteEv != null)
                            {
                                pingCompleteEv();
                            }
                            break;

                        case (int)Addr.SrcType:
                            for (int idx = 0; idx < Dat.Length; idx++)
                            {
                                zone.dat[idx].SrcType = (Lannevio.Zone.SrcTypeDef)Dat[idx];
                            }
                            break;

                        // Each zone's name has its own register, and the zone index is the offset
                        // from Addr.Name. For example, RegAddr = Addr.Name + 3 writes zone 3. Each
                        // returned value becomes one character, so Dat {72, 105} gives "Hi".
                        case >= (int)Addr.Name when RegAddr <= ((int)Addr.Name + Core.Zone.MaxZones):

                            int ZnIdx = RegAddr - (int)Addr.Name;

                            string tempName = "";
                            for (int idx = 0; idx < Dat.Length; idx++)
                            {
                                tempName += ((char)Dat[idx]).ToString();
                            }
                            zone.dat[ZnIdx].name = tempName;
                            break;

                        case (int)Addr.DIData:
                            break;

                        case (int)Addr.DIData+1:
                            break;

                        case (int)Addr.DIData+2:
                            // Each register's low 8 bits map to the IsOpen ports 0 to 7 of the IO
                            // with the same index. For example, a value of 0x05 marks ports 0 and
                            // 2 open and the other six closed.
                            for (int idx = 0; idx < Dat.Length; idx++)
                            {
                                int mask = 1;
                                for (int i = 0; i < 8; i++)
                                {
                                    if ((Dat[idx] & mask) == mask)
                                    {
                                        io.dat[idx].IsOpen[i] = true;
                                    }
                                    else
                                    {
                                        io.dat[idx].IsOpen[i] = false;
                                    }
                                    mask <<= 1;
                                }
                            }
                            break;

                        case (int)Addr.DIData+3:
                            break;

                        case >= (int)Addr.DOData when RegAddr <= (int)Addr.DOData+Lannevio.IO.MaxIO - 1:
                            break;
                    }
                }
                // The notification is raised after every reply that reached the handler, including
                // FC06 echoes and registers that store nothing.
                if (modbusMasterRcvdEv != null)
                {
                    modbusMasterRcvdEv();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// zoneModeProfiles is indexed by (int)mode. A mode whose profile is disabled falls back to
        /// ScheduleH rather than leaving the previous mode in place.
        /// </summary>
        private void SetZoneMode(Zone.Modes mode, int ZnIdx)
        {
            if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)mode].IsEnabled)
                zone.dat[ZnIdx].mode = mode;
            else
                zone.dat[ZnIdx].mode = Zone.Modes.ScheduleH;
        }


        /// <summary>
        /// The next step of the polling sequence in Run. Starting at T means the first Run call
        /// reads temperatures.
        /// </summary>
        Reg reg = Reg.T;
        /// <summary>
        /// Reads one register at MaxZones to refresh env.dat.MaxZones. The await covers only
        /// sending, not the reply, which arrives later through the receive event.
        /// </summary>
        public async void Ping()
        {
            await modbusMaster.XmitFC03(1, 1, Addr.MaxZones);
        }

        /// <summary>
        /// Makes the next two Run calls read MaxZones and then Type. After that, polling rejoins
        /// the normal cycle at tState.
        /// </summary>
        public void Upload()
        {
            IsUpload = true;
            reg = Reg.MaxZones;
        }

        public async void UploadZoneNumber()
        {
            await modbusMaster.XmitFC03(1, 1, Addr.MaxZones);
        }

        /// <summary>
        /// Reads a single register, so the handler stores a one-character name for that zone.
        /// </summary>
        public async void UploadZoneLabel(int ZnIdx)
        {
            await modbusMaster.XmitFC03(1, 1, Addr.Name + ZnIdx);
        }

        /// <summary>
        /// A Type reply also raises pingCompleteEv through the handler.
        /// </summary>
        public async void UploadZoneTypes()
        {
            await modbusMaster.XmitFC03(1, env.dat.MaxZones, Addr.Type);
        }


        bool IsUpload = false;
        /// <summary>
        /// async void: callers cannot await it or see its exceptions. Because only one request goes
        /// out per call, a full normal cycle takes nine calls: tState, T, sensor setpoint, Mode,
        /// SrcType, the lower and upper lockout masks, digital inputs, then heat demand.
        /// </summary>
        public async void Run()
        {
            secCntr++;
            if (secCntr == 60 || IsRefreshScheduleSp == true)
            {
                // The modulo turns 60 into 0 and so also resets the counter. A forced refresh at,
                // say, count 25 leaves 25 unchanged, so the regular refresh still comes when the
                // count next reaches 60.
                secCntr %= 60;
                IsRefreshScheduleSp = false;
                DateTime dt = DateTime.Now;
                RefreshScheduleSetPoints((int)CC300.dat.sysEnv.dat.ActiveSeason, new TimeOnly(dt.Hour, dt.Minute));
            }

            // Process Card Out Mode
            for (int ZnIdx = 0; ZnIdx < Core.Zone.MaxZones; ZnIdx++)
            {
                // The card and window flags follow the digital input only while both the global
                // profile and the zone's own switch are enabled. IOCardIn picks the IO and
                // PortCardIn the bit, 0 to 7, that the DIData+2 reply filled in.
                if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.CardOut].IsEnabled && zone.dat[ZnIdx].IsCardOutEnabled == true)
                {
                    zone.dat[ZnIdx].IsCardOut = io.dat[zone.dat[ZnIdx].IOCardIn].IsOpen[zone.dat[ZnIdx].PortCardIn];
                }
                else
                {
                    zone.dat[ZnIdx].IsCardOut = false;
                }

                if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.WindowOpen].IsEnabled && zone.dat[ZnIdx].IsWindowOpenEnabled == true)
                {
                    zone.dat[ZnIdx].IsWindowOpen = io.dat[zone.dat[ZnIdx].IOWindowOpen].IsOpen[zone.dat[ZnIdx].PortWindowOpen];
                }
                else
                {
                    zone.dat[ZnIdx].IsWindowOpen = false;
                }

                // Timers tick once per 60 Run calls, so On1Hr's Tmr of 60 lasts 3600 calls. When a
                // timer reaches zero, PreHeat returns to ScheduleH and any other timed mode
                // becomes OffConstant. The mode setter then sets Tmr to 0.
                if (secCntr == 0)
                {
                    if (zone.dat[ZnIdx].Tmr > 0)
                    {
                        zone.dat[ZnIdx].Tmr -= 1;

                        if (zone.dat[ZnIdx].Tmr == 0)
                        {
                            if (zone.dat[ZnIdx].mode == Zone.Modes.PreHeat)
                            {
                                zone.dat[ZnIdx].mode = Zone.Modes.ScheduleH;
                            }
                            else
                            {
                                zone.dat[ZnIdx].mode = Zone.Modes.OffConstant;
                            }
                        }
                    }
                }

                // Setpoint priority: an open window wins, then the controller's own SensorSP
                // unless the zone is locked out. After that, the schedule applies, replaced by the
                // card-out setpoint when the card is out in a schedule mode. Any other mode uses
                // its profile's setpoint.
                if (zone.dat[ZnIdx].IsWindowOpen == true)
                {
                    zone.dat[ZnIdx].SPActive = CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.WindowOpen].SP;
                }
                else if (zone.dat[ZnIdx].IsSensorLockout == false)
                {
                    zone.dat[ZnIdx].SPActive = zone.dat[ZnIdx].SensorSP;
                }
                else
                { 
                    if (zone.dat[ZnIdx].mode == Zone.Modes.ScheduleH || zone.dat[ZnIdx].mode == Zone.Modes.ScheduleHC)
                    {
                        if (zone.dat[ZnIdx].IsCardOut == true)
                        {
                            zone.dat[ZnIdx].SPActive = CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.CardOut].SP;
                        }
                        else
                        {
                            zone.dat[ZnIdx].SPActive = zone.dat[ZnIdx].SPSchedule;
                        }
                    }
                    else
                    {
                        zone.dat[ZnIdx].SPActive = CC300.dat.sysEnv.dat.zoneModeProfiles[(int)zone.dat[ZnIdx].mode].SP;
                    }
                }

                // Heat is demanded only while the sensor state is ErrNone and the temperature is
                // strictly below the active setpoint. Equal values give no demand.
                if (zone.dat[ZnIdx].tState == Zone.TState.ErrNone)
                {
                    if (zone.dat[ZnIdx].T < zone.dat[ZnIdx].SPActive)
                    {
                        zone.dat[ZnIdx].IsHt = true;
                    }
                    else
                    {
                        zone.dat[ZnIdx].IsHt = false;
                    }
                }
                else
                {
                    zone.dat[ZnIdx].IsHt = false;
                }
            }


            // The upload path clears IsUpload itself after the Type read, so these two steps run
            // once per Upload call.
            if (IsUpload == true)
            {
                if (reg == Reg.MaxZones)
                {
                    await modbusMaster.XmitFC03(1, env.dat.MaxZones, Addr.MaxZones);
                    reg = Reg.Type;
                }
                else if (reg == Reg.Type)
                {
                    await modbusMaster.XmitFC03(1, env.dat.MaxZones, Addr.Type);
                    reg = Reg.tState;
                    IsUpload = false;
                }
            }
            else
            {
                if (reg == Reg.tState)
                {
                    await modbusMaster.XmitFC03(1, env.dat.MaxZones, Addr.tState);
                    reg = Reg.T;
                }
                else if (reg == Reg.T)
                {
                    await modbusMaster.XmitFC03(1, env.dat.MaxZones, Addr.T);
                    reg = Reg.SpPView;
                }
                else if (reg == Reg.SpPView)
                {
                    await modbusMaster.XmitFC03(1, env.dat.MaxZones, Addr.SensorSP);
                    reg = Reg.Mode;
                }
                else if (reg == Reg.Mode)
                {
                    await modbusMaster.XmitFC03(1, env.dat.MaxZones, Addr.Mode);
                    reg = Reg.SrcType;
                }
                else if (reg == Reg.SrcType)
                {
                    await modbusMaster.XmitFC03(1, env.dat.MaxZones, Addr.SrcType);
                    reg = Reg.IsSensorLockoutLower;
                }
                else if (reg == Reg.IsSensorLockoutLower)
                {
                    // Packs zones 0 to 15 into one register, with zone n at bit n. For example,
                    // zones 0 and 3 locked out give 0x0009. This step and the next read zone.dat
                    // up to index 31, whatever env.dat.MaxZones says.
                    int mask = 0x0001;
                    int ParmData = 0;

                    for (int ZnIdx = 0; ZnIdx < 16; ZnIdx++)
                    {
                        if (zone.dat[ZnIdx].IsSensorLockout == true)
                        {
                            ParmData |= mask;
                        }
                        mask <<= 1;
                    }

                    await modbusMaster.XmitFC06(1, Addr.ForceSetPvMaskLower, ParmData);
                    reg = Reg.IsSensorLockoutUpper;
                }
                else if (reg == Reg.IsSensorLockoutUpper)
                {
                    int mask = 0x0001;
                    int ParmData = 0;

                    // Zone 16 lands in bit 0 of the upper register, zone 31 in bit 15.
                    for (int ZnIdx = 16; ZnIdx < 32; ZnIdx++)
                    {
                        if (zone.dat[ZnIdx].IsSensorLockout == true)
                        {
                            ParmData |= mask;
                        }
                        mask <<= 1;
                    }
                    await modbusMaster.XmitFC06(1, Addr.ForceSetPvMaskUpper, ParmData);
                    reg = Reg.DIData;
                }
                else if (reg == Reg.DIData)
                {
                    // Reads one register per IO starting at DIData+2, which is the one address the
                    // handler decodes into IsOpen bits.
                    await modbusMaster.XmitFC03(1, Lannevio.IO.MaxIO, Addr.DIData + 2);
                    reg = Reg.Ht;
                }
                else if (reg == Reg.Ht)
                {
                    // Each heating zone sets bit n and bit n+16, and at most the first 16 zones
                    // are packed. XmitFC06 puts only the low 16 bits in the frame. For example,
                    // zones 0 and 2 heating give 0x00050005, and 0x0005 is written.
                    int maxZone = 16;
                    if (env.dat.MaxZones < maxZone)
                    {
                        maxZone = env.dat.MaxZones;
                    }
                    int ParmData = 0;
                    int Mask = 0x00010001;
                    for (int ZnIdx = 0; ZnIdx < maxZone; ZnIdx++)
                    {
                        if (zone.dat[ZnIdx].IsHt == true)
                        {
                            ParmData |= Mask;
                        }
                        Mask <<= 1;
                    }

                    await modbusMaster.XmitFC06(1, Addr.ZoneDemandMask, ParmData);
                    reg = Reg.tState;
                }
            }
        }

        /// <summary>
        /// SnIdx selects the season row of the schedule. A zone with no slots gets the ScheduleH
        /// setpoint minus its setback (SB) when it is None or Heater, and SP_OFF otherwise. A zone
        /// with slots gets the matching slot's setpoint, or a setback or SP_OFF outside every slot.
        /// </summary>
        public void RefreshScheduleSetPoints(int SnIdx, TimeOnly t)
        {
            for (int ZnIdx = 0; ZnIdx < env.dat.MaxZones; ZnIdx++)
            {
                bool IsFound = false;
                if (Schedule.znTimeSlots[SnIdx, ZnIdx].Count == 0)
                {
                    if (zone.dat[ZnIdx].type == Lannevio.Zone.Type.None || zone.dat[ZnIdx].type == Lannevio.Zone.Type.Heater)
                    {
                        zone.dat[ZnIdx].SPSchedule = CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleH].SP - CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleH].SB;
                    }
                    else
                    {
                        zone.dat[ZnIdx].SPSchedule = CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleH].SP_OFF;
                    }
                }
                else
                {
                    for (int idx = 0; idx < Schedule.znTimeSlots[SnIdx, ZnIdx].Count; idx++)
                    {
                        TimeOnly shr = new TimeOnly(Schedule.znTimeSlots[SnIdx, ZnIdx].slot[idx].SHr, Schedule.znTimeSlots[SnIdx, ZnIdx].slot[idx].SMn);
                        TimeOnly ehr = new TimeOnly(Schedule.znTimeSlots[SnIdx, ZnIdx].slot[idx].EHr, Schedule.znTimeSlots[SnIdx, ZnIdx].slot[idx].EMn);
                        // Both ends are inclusive, and when slots overlap the last matching one
                        // wins because the loop does not stop. A slot whose end is earlier than
                        // its start matches no time.
                        if (t >= shr && t <= ehr)
                        {
                            zone.dat[ZnIdx].SPScheduleSet = Schedule.znTimeSlots[SnIdx, ZnIdx].slot[idx].Sp;
                            IsFound = true;
                        }
                    }
                    // Zero counts as "never set". Otherwise SPScheduleSet keeps the setpoint of
                    // the last slot matched in an earlier call.
                    if (zone.dat[ZnIdx].SPScheduleSet == 0)
                    {
                        zone.dat[ZnIdx].SPScheduleSet = Schedule.znTimeSlots[SnIdx, ZnIdx].slot[0].Sp;
                    }

                    if (IsFound == true)
                    {
                        zone.dat[ZnIdx].SPSchedule = zone.dat[ZnIdx].SPScheduleSet;
                    }
                    else
                    { 
                        // Outside all slots, a heater sets back from the last slot setpoint. For
                        // example, with SPScheduleSet 22 and SB 3, SPSchedule becomes 19.
                        if (zone.dat[ZnIdx].type == Lannevio.Zone.Type.None || zone.dat[ZnIdx].type == Lannevio.Zone.Type.Heater)
                        {
                            zone.dat[ZnIdx].SPSchedule = zone.dat[ZnIdx].SPScheduleSet - CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleH].SB;
                        }
                        else
                        {
                            zone.dat[ZnIdx].SPSchedule = CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleH].SP_OFF;
                        }
                    }
                }
            }
        }
    }
}
