/*
 * Tests for the controller's core modules, run against their shared static state. Each test first
 * calls NewModules to rebuild every module and clear the zone profiles and system flags. It then
 * writes settings straight into the modules' config arrays, drives one module's Exec at chosen
 * times and reads the result back. For relays, Slot fills one control slot in unit 0, Exec
 * evaluates slots and timers, and Out reads the physical output; Run repeats Exec once a second to
 * check delays, cycles and flushes. The last test writes every module's settings through its
 * DataIO delegate and reads them back after a reset.
 */
using System;
using Core;
using Utils;
using Xunit;

namespace cc300.Tests
{
    /// <summary>
    /// NewModules is internal static because WeatherTests also resets the modules with it.
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// Creates every module afresh, as the controller's program does at start, with all zones
        /// and system flags clear. No product option is on.
        /// </summary>
        internal static void NewModules()
        {
            // The objects are discarded: the constructors are called for what they reset, and the
            // tests below rely on it, such as RelayC1Ext's product flag reading false until a test
            // sets it.
            new AnaIn(); new DigIn(); new ExSensor(); new Relay(); new RelayC1Ext(); new RhDewPt();
            new DHWPriority(); new Differential(); new Cooling(); new VRF(); new CentralManager(); new ApiClient();
            // A new array of MaxZones entries, so no zone flag set by an earlier test, such as
            // zHt, carries into the next one.
            Core.Zone.ZonePf = new Core.Zone.ZonePfDef[Core.Zone.MaxZones];
            Core.Env.IsSysCooling = Core.Env.IsSysCoolingOverrideHeating = Core.Env.IsSysHeating = false;
            // DigIn_ForcesSeasonAndModeAndRestoresThem expects exactly this Normal mode and Winter
            // season back once its inputs go inactive.
            Core.ZoneSchedule.Mode = Core.ZoneSchedule.ModeDef.Normal;
            Core.ZoneSchedule.Season = Core.ZoneSchedule.SeasonDef.Winter;
        }

        /// <summary>
        /// A fixed time for the tests whose outcome is not tied to the clock.
        /// </summary>
        private static readonly DateTime At = new DateTime(2026, 3, 2, 10, 15, 30);

        /// <summary>
        /// Writes the four settings of control slot ctrl on relay rly in unit 0. The meaning of
        /// flag, idx and idxP depends on type: for Zone the tests pass a RelayTypeZoneDef as flag
        /// and the zone number as idxP, and for AuxSr they pass the sensor as idx and an
        /// ExSensor.ComparisonType as idxP. Each value is cast to byte, so anything above 255
        /// wraps.
        /// </summary>
        private static void Slot(int rly, int ctrl, Relay.RelayTypeDef type, int flag = 0, int idx = 0, int idxP = 0)
        {
            Relay.cfg.RelayType[0, rly, ctrl] = type;
            Relay.cfg.RelayFlag[0, rly, ctrl] = (byte)flag;
            Relay.cfg.RelayIdx[0, rly, ctrl] = (byte)idx;
            Relay.cfg.RelayIdxP[0, rly, ctrl] = (byte)idxP;
        }

        private static bool Out(int rly = 0)
        {
            // OutputPTState is the relay's physical output after the last Exec, as against the
            // per-slot results kept in RelayCtrlState and OutputCtrlMask.
            return Relay.RelayState[0, rly].OutputPTState;
        }

        /// <summary>
        /// Runs Exec once a second from t for n passes and gives the physical output after each.
        /// </summary>
        private static bool[] Run(DateTime t, int n, int rly = 0)
        {
            bool[] res = new bool[n];
            for (int i = 0; i < n; i++)
            {
                // Pass i runs at t plus i seconds, so res[60] is the output 60 seconds after the
                // first pass; the timer tests read their edges from these indexes.
                Relay.Exec(t.AddSeconds(i));
                res[i] = Out(rly);
            }
            return res;
        }

        [Fact]
        public void Relay_ActiveEnableAndFailSlots()
        {
            NewModules();
            // Without the extension product only slot 0 of a relay counts, as the next test shows,
            // so slots 13 and 14 below would be ignored.
            RelayC1Ext.module.IsProductEnabled = true;
            Slot(0, 0, Relay.RelayTypeDef.Zone, (int)Relay.RelayTypeZoneDef.Ht, 0, 4);
            // Zone 4 is not heating yet, so the slot is inactive and the output is off.
            Relay.Exec(At);
            Assert.False(Out());
            Core.Zone.ZonePf[4].zHt = true;
            Relay.Exec(At);
            Assert.True(Out());

            // Adding slot 13 for zone 5 cooling, which is still off, turns the output off even
            // though slot 0 stays active: both slots must hold before it turns on.
            Slot(0, 13, Relay.RelayTypeDef.Zone, (int)Relay.RelayTypeZoneDef.Cl, 0, 5);
            Relay.Exec(At);
            Assert.False(Out());
            Core.Zone.ZonePf[5].zCl = true;
            Relay.Exec(At);
            Assert.True(Out());
            // OutputCtrlMask has one bit per active slot: slots 0 and 13 give 1 + 8192 = 8193.
            Assert.Equal(1 | 1 << 13, Relay.RelayState[0, 0].OutputCtrlMask);

            // Relay 3's slot follows zone 6's zSPCh2; zSPCh1 alone leaves it off.
            Slot(3, 0, Relay.RelayTypeDef.Zone, (int)Relay.RelayTypeZoneDef.Ch2, 0, 6);
            Core.Zone.ZonePf[6].zSPCh1 = true;
            Relay.Exec(At);
            Assert.False(Out(3));
            Core.Zone.ZonePf[6].zSPCh2 = true;
            Relay.Exec(At);
            Assert.True(Out(3));

            // This is a system slot for system cooling. Once IsSysCooling is set, its bit joins
            // the mask (8193 + 16384 = 24577), yet the output goes off, so an active slot 14
            // overrides slots 0 and 13.
            Slot(0, 14, Relay.RelayTypeDef.System, (int)Relay.RelayTypeSystemDef.SysCl);
            Core.Env.IsSysCooling = true;
            Relay.Exec(At);
            Assert.False(Out());
            Assert.Equal(1 | 1 << 13 | 1 << 14, Relay.RelayState[0, 0].OutputCtrlMask);
        }

        [Fact]
        public void Relay_WithoutTheExtensionProductOnlySlotZeroCounts()
        {
            NewModules();
            // Slot 1 is set but slot 0 keeps its default, so with the product off nothing drives
            // the relay although zone 0 heats.
            Slot(0, 1, Relay.RelayTypeDef.Zone, (int)Relay.RelayTypeZoneDef.Ht, 0, 0);
            Core.Zone.ZonePf[0].zHt = true;
            Relay.Exec(At);
            Assert.False(Out());
            // Turning the product on is enough for slot 1 to count and for the output to follow
            // zone 0.
            RelayC1Ext.module.IsProductEnabled = true;
            Relay.Exec(At);
            Assert.True(Out());
        }

        [Fact]
        public void Relay_OnAndOffDelays()
        {
            NewModules();
            Slot(0, 0, Relay.RelayTypeDef.Zone, (int)Relay.RelayTypeZoneDef.Ht, 0, 0);
            // TmrOn and TmrOff count minutes, as the edges below show: with zone 0 heating from
            // the first pass, on[59] is still off and on[60] is on, 60 seconds in.
            Relay.cfg.Tmr[0, 0].TmrOn = 1;
            Relay.cfg.Tmr[0, 0].TmrOff = 2;
            Core.Zone.ZonePf[0].zHt = true;
            bool[] on = Run(At, 61);
            Assert.False(on[59]);
            Assert.True(on[60]);
            Core.Zone.ZonePf[0].zHt = false;
            // The off run continues the clock one second after the last on pass; TmrOff 2 holds
            // the output for 120 seconds, so off[119] is on and off[120] is off.
            bool[] off = Run(At.AddSeconds(61), 121);
            Assert.True(off[119]);
            Assert.False(off[120]);
        }

        [Fact]
        public void Relay_CyclesAtHourBoundariesAndFlushesAtItsMinute()
        {
            NewModules();
            // Relay 0 has no slot, so only the cycle timer can turn it on.
            Relay.cfg.Tmr[0, 0].Cycle = true;
            Relay.cfg.Tmr[0, 0].CycleInterval = 2;
            Relay.cfg.Tmr[0, 0].CycleDuration = 1;
            DateTime t = new DateTime(2026, 3, 2, 10, 59, 59);
            // The clock is taken across the 11 o'clock and then the 12 o'clock boundary. The
            // output is off half an hour in and again just before 12. From 12:00:00 a cycle of
            // CycleDuration 1 minute holds it on for passes 0 to 59, and it is off at 12:01:00.
            Relay.Exec(t);
            Relay.Exec(t.AddSeconds(1));
            Relay.Exec(t.AddMinutes(30));
            Assert.False(Out());
            Relay.Exec(t.AddHours(1));
            Assert.False(Out());
            bool[] cycle = Run(t.AddHours(1).AddSeconds(1), 61);
            Assert.True(cycle[0]);
            Assert.True(cycle[59]);
            Assert.False(cycle[60]);

            // Relay 1 is checked from here on, also without any slot, so its output comes from the
            // flush timer alone, set to start at 6:30 for 1 minute.
            Relay.cfg.Tmr[0, 1].FlushEnable = true;
            Relay.cfg.Tmr[0, 1].FlushStartHr = 6;
            Relay.cfg.Tmr[0, 1].FlushStartMin = 30;
            Relay.cfg.Tmr[0, 1].FlushDuration = 1;
            // The last pass of this run is at 6:29:59, one second before the flush starts.
            Assert.False(Run(new DateTime(2026, 3, 2, 6, 29, 1), 59, 1)[58]);
            bool[] flush = Run(new DateTime(2026, 3, 2, 6, 30, 0), 61, 1);
            Assert.True(flush[0]);
            Assert.True(flush[59]);
            Assert.False(flush[60]);
            // At 7:30 the output stays off: the flush is tied to its hour as well as its minute.
            Assert.False(Run(new DateTime(2026, 3, 2, 7, 30, 0), 1, 1)[0]);
        }

        [Fact]
        public void Relay_FollowsAnotherRelayAndComparesAuxSensors()
        {
            NewModules();
            RelayC1Ext.module.IsProductEnabled = true;
            Slot(0, 0, Relay.RelayTypeDef.Zone, (int)Relay.RelayTypeZoneDef.Ht, 0, 0);
            // Relay 1 follows relay 0; a single Exec is enough for it to take up relay 0's new
            // state in both directions.
            Slot(1, 0, Relay.RelayTypeDef.Relay, 0, 0, 0);
            Core.Zone.ZonePf[0].zHt = true;
            Relay.Exec(At);
            Assert.True(Out(1));
            Core.Zone.ZonePf[0].zHt = false;
            Relay.Exec(At);
            Assert.False(Out(1));

            // Relay 2's slot 0 checks sensor 3's channel 1 above a setpoint, and slot 1 checks its
            // channel 2 below another; either slot holding turns the relay on.
            Slot(2, 0, Relay.RelayTypeDef.AuxSr, 0, 3, (int)ExSensor.ComparisonType.TgtC1S1);
            Slot(2, 1, Relay.RelayTypeDef.AuxSr, 0, 3, (int)ExSensor.ComparisonType.TltC2S2);
            ExSensor.T.Ch.T[3, 0] = 20;
            ExSensor.T.Ch.T[3, 1] = 20;
            Relay.Exec(At);
            Assert.False(Out(2));
            ExSensor.T.Ch.T[3, 0] = 21;
            Relay.Exec(At);
            Assert.True(Out(2));
            ExSensor.T.Ch.T[3, 0] = 20;
            // With channel 1 back at 20, only slot 1 holds (20 is below the 21 written here), and
            // RelayCtrlState shows that per slot.
            ExSensor.cfg.sp[3, 1, 1] = 21;
            Relay.Exec(At);
            Assert.True(Out(2));
            Assert.Equal(new[] { false, true }, new[] { Relay.cfg.RelayCtrlState[0, 2, 0], Relay.cfg.RelayCtrlState[0, 2, 1] });
        }

        [Fact]
        public void IO_IsInUseOnlyWithAConfiguredSlot()
        {
            NewModules();
            // Unit 2 has no configured slot after NewModules. Giving one slot of unit 2 a type
            // marks only that unit as in use.
            Assert.False(Core.IO.IsInUse(2));
            Relay.cfg.RelayType[2, 15, 15] = Relay.RelayTypeDef.Input;
            Assert.True(Core.IO.IsInUse(2));
            Assert.False(Core.IO.IsInUse(1));
        }

        [Fact]
        public void DigIn_ForcesSeasonAndModeAndRestoresThem()
        {
            NewModules();
            // Two inputs on different units: one forces heating on, the other the party season.
            // Both already read as active after NewModules; the test clears them at the end.
            DigIn.IOInpFn[0, 1] = DigIn.IOInpFnDef.Heating_ON;
            DigIn.IOInpFn[2, 3] = DigIn.IOInpFnDef.Party_Schedule;
            // With the product off, Exec changes neither the mode nor the zones.
            DigIn.Exec(At);
            Assert.Equal(Core.ZoneSchedule.ModeDef.Normal, Core.ZoneSchedule.Mode);
            Assert.False(Core.Zone.ZonePf[7].zHt);

            DigIn.module.IsProductEnabled = true;
            DigIn.Exec(At);
            Assert.Equal(Core.ZoneSchedule.ModeDef.AllHeatingON, Core.ZoneSchedule.Mode);
            Assert.Equal(Core.ZoneSchedule.SeasonDef.Party, Core.ZoneSchedule.Season);
            // Heating_ON sets zHt on every zone.
            Assert.All(Core.Zone.ZonePf, z => Assert.True(z.zHt));

            DigIn.IOInpFn[0, 1] = DigIn.IOInpFnDef.Heating_Off;
            DigIn.Exec(At);
            Assert.Equal(Core.ZoneSchedule.ModeDef.AllHeatingOff, Core.ZoneSchedule.Mode);
            // Switching the input to Heating_Off changes the mode but leaves the zHt flags from
            // the previous pass set.
            Assert.True(Core.Zone.ZonePf[7].zHt);

            DigIn.InputActive[0, 1] = false;
            DigIn.InputActive[2, 3] = false;
            DigIn.Exec(At);
            // With both inputs inactive, mode and season return to the Normal and Winter that
            // NewModules set.
            Assert.Equal(Core.ZoneSchedule.ModeDef.Normal, Core.ZoneSchedule.Mode);
            Assert.Equal(Core.ZoneSchedule.SeasonDef.Winter, Core.ZoneSchedule.Season);
        }

        [Fact]
        public void RhDewPt_StrictComparisonAndAnInvalidReadingDropsTheFlag()
        {
            NewModules();
            // Zone 2 asks for humidity control, with a valid reading of 61 against a setpoint of
            // 60.
            Core.Zone.ZonePf[2] = new Core.Zone.ZonePfDef { IsEnableCtrlRh = true, IsRhValid = true, RhSP = 60, Rh = 61 };
            RhDewPt.Exec(At);
            Assert.False(Core.Zone.ZonePf[2].zRH);
            RhDewPt.module.IsProductEnabled = true;
            RhDewPt.Exec(At);
            Assert.True(Core.Zone.ZonePf[2].zRH);
            // The comparison is strict: a reading of 60 against a setpoint of 60 clears zRH.
            Core.Zone.ZonePf[2].Rh = 60;
            RhDewPt.Exec(At);
            Assert.False(Core.Zone.ZonePf[2].zRH);
            Core.Zone.ZonePf[2].Rh = 61;
            // Back at 61 but with the reading marked invalid, the flag drops as well.
            Core.Zone.ZonePf[2].IsRhValid = false;
            RhDewPt.Exec(At);
            Assert.False(Core.Zone.ZonePf[2].zRH);
        }

        /// <summary>
        /// Each module's settings, changed from their defaults, are written, reset and read back.
        /// </summary>
        [Fact]
        public void DataIO_EveryModulesSettingsSurviveAWriteAndARead()
        {
            NewModules();
            // Every value below differs from what NewModules leaves, so a field that is not saved
            // and restored fails an assertion.
            AnaIn._2dnFix[7, 7].comment = "boiler flow";
            AnaIn._2dnFix[7, 7].typeIdx = 3;
            AnaIn.T.Ch.ChT10DegTw[7, 7] = -125;
            DigIn.IOInpFn[7, 7] = DigIn.IOInpFnDef.Heating_DHW_Off;
            ExSensor.cfg.Enable[6] = true;
            ExSensor.cfg.DisplayType[6] = ExSensor.DisplayTypeDef.Temperature;
            ExSensor.cfg.sp[6, 1, 1] = 33;
            ExSensor.T.Ch.ChT10DegTw[6, 1] = 215;
            ApiClient.Dat.Longitude = "-9.05";
            ApiClient.Dat.WeatherTempDiff = 6;
            ApiClient.Dat.WeatherApiEnable = true;
            CentralManager.Dat.ClusterName = "North wing";
            Cooling.Dat.Enable = VRF.Dat.Enable = RelayC1Ext.Dat.Enable = RhDewPt.Dat.Enable = Differential.Dat.Enable = true;
            DHWPriority.Dat.OverrideRAD = true;
            DHWPriority.Dat.Src_Input_Module_Input_Idx = 6;
            Relay.cfg.Label[3, 9] = "pump";
            Relay.cfg.Tmr[3, 9].FlushStartMin = 45;
            Relay.cfg.Virtual[3] = true;
            // A relay slot in unit 0, relay 9, slot 15, checked back later as bytes.
            Slot(9, 15, Relay.RelayTypeDef.AuxSr, 2, 5, 7);

            var modules = new Module.DataIODef[] { AnaIn.DataIO, DigIn.DataIO, ExSensor.DataIO, ApiClient.DataIO, CentralManager.DataIO, Cooling.DataIO,
                VRF.DataIO, RelayC1Ext.DataIO, RhDewPt.DataIO, Differential.DataIO, DHWPriority.DataIO, Relay.DataIO };
            // Write takes no input bytes and returns the module's bytes; ConvertAll keeps the
            // order, so saved[i] belongs to modules[i].
            byte[][] saved = Array.ConvertAll(modules, m => m(null, DatIODirDef.Write));
            // Resetting between the write and the read makes each assertion depend on the saved
            // bytes alone.
            NewModules();
            for (int i = 0; i < modules.Length; i++)
            {
                modules[i](saved[i], DatIODirDef.Read);
            }

            Assert.Equal(("boiler flow", 3, -125), (AnaIn._2dnFix[7, 7].comment, AnaIn._2dnFix[7, 7].typeIdx, AnaIn.T.Ch.ChT10DegTw[7, 7]));
            Assert.Equal(DigIn.IOInpFnDef.Heating_DHW_Off, DigIn.IOInpFn[7, 7]);
            Assert.Equal((true, ExSensor.DisplayTypeDef.Temperature, 33, 215),
                (ExSensor.cfg.Enable[6], ExSensor.cfg.DisplayType[6], ExSensor.cfg.sp[6, 1, 1], ExSensor.T.Ch.ChT10DegTw[6, 1]));
            Assert.Equal(("-9.05", 6, true), (ApiClient.Dat.Longitude, ApiClient.Dat.WeatherTempDiff, ApiClient.Dat.WeatherApiEnable));
            Assert.Equal("North wing", CentralManager.Dat.ClusterName);
            Assert.True(Cooling.Dat.Enable && VRF.Dat.Enable && RelayC1Ext.Dat.Enable && RhDewPt.Dat.Enable && Differential.Dat.Enable);
            // DHWPriority's Enable was never set, so it must come back false.
            Assert.False(DHWPriority.Dat.Enable);
            Assert.Equal((true, 6), (DHWPriority.Dat.OverrideRAD, DHWPriority.Dat.Src_Input_Module_Input_Idx));
            Assert.Equal(("pump", 45, true), (Relay.cfg.Label[3, 9], Relay.cfg.Tmr[3, 9].FlushStartMin, Relay.cfg.Virtual[3]));
            Assert.Equal((Relay.RelayTypeDef.AuxSr, (byte)2, (byte)5, (byte)7),
                (Relay.cfg.RelayType[0, 9, 15], Relay.cfg.RelayFlag[0, 9, 15], Relay.cfg.RelayIdx[0, 9, 15], Relay.cfg.RelayIdxP[0, 9, 15]));
        }
    }
}
