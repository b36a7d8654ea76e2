/*
 * Drives relay outputs for every IO module on each Exec pass, using static configuration and state
 * tables that Default allocates. For each relay, Exec counts down its on and off delays and
 * combines its control slots through ExecuteRelayCtrl into a demanded OutputState. It turns that
 * into the delayed physical OutputPTState, then lets cycling and daily flushing force the output
 * on. ExecuteRelayCtrl reads zone, system, input, sensor and other relay state, and records each
 * slot's result. The constructor registers the module and then calls Default, which must run
 * before Exec because it allocates every table and sets the enum counts used to clamp flags.
 */
using System;
using System.Collections.Generic;

namespace Core
{
	public partial class Relay
	{
		public static Module module;

		/// <summary>
		/// When set, Exec skips all control, delay, cycle and flush handling, so outputs hold their
		/// last values while only the on and off timers keep counting.
		/// </summary>
		public static bool DiagRelayControlExcludingTimers = false;
		/// <summary>
		/// When set and the excluding flag is clear, DiagReqOutputState replaces slot evaluation,
		/// but on and off delays, cycling and flushing still apply.
		/// </summary>
		public static bool DiagRelayControlIncludingTimers = false;

		/// <summary>
		/// Lets IsDataWriteEnabled return true even when the advanced relay product is disabled.
		/// </summary>
		public static bool FileSaveOverride = false;

		public enum RelayStateDef
		{
			OFF, ON
		}

		public const byte MaxRelay    = 16;
		public const byte MaxRelayBank8 = 8;
		public const byte MaxRelaycc771       = 16;
		public const byte MaxRelaycc771Pwrd   = 16 - 4;
		public const byte MaxRelaycc771SL     = 4;
		public const byte MaxRelaycc773       = 10;
		public const byte MaxRelaycc773Pwrd   = 9;
		public const byte MaxRelaycc773PlateSensors = 8;
		public const byte MaxRelaycc773SL     = 1;
		public const byte MaxRelay15  = MaxRelay - 2;
		public const byte MaxRelay16  = MaxRelay - 1;
		public const byte MaxRelay_cc772  = 5;
		public const byte MaxRelay_cc773  = 10;
		public const byte MaxRelayCtrl = 16;
		/// <summary>
		/// Control slot layout used by Exec. Slots below this count are active slots OR'd together,
		/// and the next MAX_IO_OUTPUT_CTRL_ENA slots are enable conditions that must hold. Slots
		/// above that, up to MaxRelay, are fail conditions that force the relay off. With 13, 1 and
		/// 16 this gives active slots 0-12, enable slot 13 and fail slots 14-15.
		/// </summary>
		public static int MAX_IO_OUTPUT_CTRL_ACT = 13;
		public static int MAX_IO_OUTPUT_CTRL_ENA = 1;
		public static int MaxTimerOnOff   =  60;
		public static int MaxCycleInterval=  999;
		public static int MaxCycleDuration=  240;
		public static int MaxFlushDuration=   99;
		public const byte MaxRelayCtrlAct = 13;

		/// <summary>
		/// Enum member counts set in Default; ExecuteRelayCtrl resets any stored zone or system
		/// sub-type at or above them to 0.
		/// </summary>
		public static int RelayTypeZoneMax;
		public static int RelayTypeSystemMax;

		public enum RelayTypeSystemDef : byte
		{
			UfhHt,
			RadHt,
			DhwHt,
			Boiler,
			P_MF,
			SysHt,
			SysCl,
			SysRH,
			SysEHt,
			ClOvH,
			MtDet
		}
		public enum RelayTypeZoneDef : byte
		{
			Ht,
			Cl,
			F1, 
			F2, 
			F3, 
			HC,
			Sch,
			RH,
			Ch1,
			Ch2,
			Diff
		}
		public enum RelayTypeDef : byte
		{
			Undef,
			Zone,
			System,
			Relay,
			Input,
			AuxSr,
			Alarms
		}

		/// <summary>
		/// Per-relay timing settings. TmrOn, TmrOff, CycleDuration and FlushDuration are multiplied
		/// by 60 when loaded into the Exec countdowns, CycleInterval is decremented only on calls
		/// made exactly on the hour, and FlushStartHr and FlushStartMin are matched against the
		/// clock.
		/// </summary>
		public struct TimerDef
		{
			public int TmrOn;
			public int TmrOff;
			public bool Cycle;
			public int CycleDuration;
			public int CycleInterval;
			public bool FlushEnable;
			public int FlushStartHr;
			public int FlushStartMin;
			public int FlushDuration;
		}
	
		public struct CfgDef
		{
			public IO.ModuleTypeDef[] IOModuleType;
			public bool[] Virtual;
			/// <summary>
			/// Indexed [module, relay, control slot]; Undef leaves a slot unused.
			/// </summary>
			public RelayTypeDef[,,] RelayType;
			public string[,] Label;
			public TimerDef[,] Tmr;
			public int[] CycleTmr;
			/// <summary>
			/// Last result of ExecuteRelayCtrl for each [module, relay, slot], written on every
			/// evaluation.
			/// </summary>
			public bool[,,] RelayCtrlState;
			/// <summary>
			/// Sub-type for Zone slots (RelayTypeZoneDef) and System slots (RelayTypeSystemDef).
			/// </summary>
			public byte[,,] RelayFlag;
			/// <summary>
			/// Source module for Relay and Input slots, or sensor index for AuxSr slots.
			/// </summary>
			public byte[,,] RelayIdx;
			/// <summary>
			/// Zone index for Zone slots, relay or input index for Relay and Input slots, or
			/// ExSensor comparison type for AuxSr slots.
			/// </summary>
			public byte[,,] RelayIdxP;

			public bool EnableBasicInstallExtList;
			public bool EnableAdvInstallIncBasicInstall;
		}
		public static CfgDef cfg;
		
		public struct _2dnFixDef
		{
			public int RlyIdx;
			public int DeviceIdx;
		}
		public static _2dnFixDef[,] _2dnFix;

		public const byte MaxRelayDevices = 19;
		public static int Max_2dnFixNetWorkDevice = 15;
		public struct _2dnFixNetWorkDeviceDef
		{
			public int DevTypeIdx;
			public string comment;
		}
		public static _2dnFixNetWorkDeviceDef[,] _2dnFixNetWorkDevice;

		public struct _2dnFixProbes
		{
			public string comment;
			public bool ProbeOn;
		}
		public static _2dnFixProbes[,] _2dnFixProbe;

		public struct InterfaceDef
		{
			public string Comment;
			public int Relay;
			public int Image;
		}
		public static InterfaceDef[]	Interface;

		// ----------------------------------------------------------------------------
		// Relay_Instance_State
		// ----------------------------------------------------------------------------
		public struct ModuleRelayStateDef
		{
			/// <summary>
			/// Demanded state from the control slots, before on and off delays.
			/// </summary>
			public bool OutputState;
			public bool DiagReqOutputState;
			/// <summary>
			/// Physical state after delays, cycling and flushing; Relay-type slots of other relays
			/// read this value.
			/// </summary>
			public bool OutputPTState;
			/// <summary>
			/// Bit n is set when evaluated slot n is an active slot that is true, an enable slot
			/// that passes or a fail slot that trips.
			/// </summary>
			public short OutputCtrlMask;
			/// <summary>
			/// Remaining on-delay count; OutputPTState cannot go true until it reaches 0.
			/// </summary>
			public int TmrOn;
			public int TmrOff;
			public int TmrCycle;
			public int TmrCycleDuration;
			public int TmrFlush;
			public int TmrFlushTmrStart;
			public int TmrFlushTmrDuration;
		}
		public static ModuleRelayStateDef[,] RelayState;

		// ----------------------------------------------------------------------------
		public Relay()
		{
			// The module must exist before Default runs, because Default writes
			// module.IsProductEnabled.
			module = new Module(Module.Id.Relay, Default, DataIO, Exec, false, true, false, "");
			Default();
		}

		// ----------------------------------------------------------------------------
		public static bool Default()
		{
			int ff,f;

			module.IsProductEnabled = true;

			cfg.IOModuleType = new IO.ModuleTypeDef[IO.MaxModule];
			cfg.Virtual = new bool[IO.MaxModule];
			cfg.Label        = new string[IO.MaxModule,MaxRelay];
			cfg.RelayType    = new RelayTypeDef[IO.MaxModule,MaxRelay,MaxRelay];
			cfg.RelayFlag    = new byte[IO.MaxModule,MaxRelay,MaxRelay];
			cfg.Tmr          = new TimerDef[IO.MaxModule,MaxRelay];

			RelayTypeZoneMax = Utils.Enumeration.Length<RelayTypeZoneDef>();
			RelayTypeSystemMax = Utils.Enumeration.Length<RelayTypeSystemDef>();

			cfg.RelayIdx 	= new byte[IO.MaxModule,MaxRelay,MaxRelay];
			cfg.RelayIdxP 	= new byte[IO.MaxModule,MaxRelay,MaxRelay];

			cfg.RelayCtrlState = new bool[IO.MaxModule,MaxRelay,MaxRelay];

			RelayState 	= new ModuleRelayStateDef[IO.MaxModule,MaxRelay];
			
			_2dnFixProbe	= new _2dnFixProbes[IO.MaxModule, 5];
			_2dnFix	= new _2dnFixDef[IO.MaxModule,MaxRelayDevices];

			_2dnFixNetWorkDevice	= new _2dnFixNetWorkDeviceDef[IO.MaxModule,Max_2dnFixNetWorkDevice];
			Interface = new InterfaceDef[IO.MaxModule];

			// Every module starts as cc773_R10i8 with all slots Undef, so Exec keeps each relay
			// off until slots are configured.
			for(byte Mod = 0; Mod < IO.MaxModule; Mod++)
			{
				cfg.IOModuleType[Mod] = IO.ModuleTypeDef.cc773_R10i8;
				for(ff = 0; ff < MaxRelay; ff++) 
				{
					// These cycling defaults apply to every relay but take effect only once Cycle
					// is set.
					cfg.Tmr[Mod,ff].CycleInterval   = 336;
					cfg.Tmr[Mod,ff].CycleDuration   = 2;
					for(f = 0; f < MaxRelay; f++) 
					{
						cfg.RelayType[Mod,ff,f]  = RelayTypeDef.Undef;
						cfg.RelayFlag[Mod,ff,f] 	= 0x00;
						cfg.RelayIdx[Mod,ff,f] 	= 0x00;
						cfg.RelayIdxP[Mod,ff,f] 	= 0x00;
					}
				}
				
				// Sensor labels are one-based: index 0 gets "Sensor 1".
				for(ff = 0; ff < Max_2dnFixNetWorkDevice; ff++) _2dnFixNetWorkDevice[Mod,ff].comment = "Sensor "+(ff+1).ToString();

				for(ff = 0; ff < 5; ff++)
				{
					_2dnFixProbe[Mod,ff].comment = "";
					_2dnFixProbe[Mod,ff].ProbeOn = false;
				}

				Interface[Mod].Comment = "";

			}

			cfg.EnableAdvInstallIncBasicInstall = true;

			return true;
		}

		// ----------------------------------------------------------------------------
		public static Module.StatusDef Exec(DateTime dt)
		{
			bool s;
			int Mod;

			for(Mod = 0; Mod < IO.MaxModule; Mod++) 
			{
				for(int Rly = 0; Rly < MaxRelay; Rly++)
				{
					// Demanded state from the previous pass, kept so that edges below can start
					// the on or off delay.
					s = RelayState[Mod,Rly].OutputState;

					 // The on timer counts down only while demanded on and is cleared while
					 // demanded off; the off timer mirrors this. Both act on last pass's state,
					 // before the slots are re-evaluated.
					 if(RelayState[Mod,Rly].OutputState)
					 {
						if(RelayState[Mod,Rly].TmrOn > 0)RelayState[Mod,Rly].TmrOn --;
					 }
					else
					{
						RelayState[Mod,Rly].TmrOn = 0;
					}
					if(!RelayState[Mod,Rly].OutputState)
					{
						if(RelayState[Mod,Rly].TmrOff > 0)RelayState[Mod,Rly].TmrOff --;
					}
					else
					{
						RelayState[Mod,Rly].TmrOff = 0;

					}
					if(!DiagRelayControlExcludingTimers)
					{
						if(DiagRelayControlIncludingTimers)
						{
							RelayState[Mod,Rly].OutputState = RelayState[Mod,Rly].DiagReqOutputState;
						}
						else
						{
							// Starts demanded off and rebuilds both the state and the slot mask
							// from scratch on every pass.
							RelayState[Mod,Rly].OutputState = false;

							short setmask = 0x01;
							RelayState[Mod,Rly].OutputCtrlMask = 0;

							for(int Ctrl = 0; Ctrl < MaxRelay; Ctrl++) 
							{
								// RelayAdditions option needed
								// ***Seems right to disable user setup of relays at this time***
								if(RelayC1Ext.module.IsProductEnabled || Ctrl == 0)
								{
									// Slots run in ascending order, so enable and fail slots are
									// applied after every active slot and can override it. Without
									// the advanced relay product only slot 0 is evaluated.
									if(Ctrl < MAX_IO_OUTPUT_CTRL_ACT) // Active control values
									{
										if(ExecuteRelayCtrl(Mod,Rly,Ctrl))
										{
											RelayState[Mod,Rly].OutputState = true;
											RelayState[Mod,Rly].OutputCtrlMask |= setmask;
										}
									}
									else // Pass control values
									{
										// An Undef enable or fail slot is skipped, so an
										// unconfigured slot never blocks the relay.
										if(cfg.RelayType[Mod,Rly,Ctrl] != RelayTypeDef.Undef)
										{											
											if(Ctrl < (MAX_IO_OUTPUT_CTRL_ACT + MAX_IO_OUTPUT_CTRL_ENA))
											{
												// if any pass condition is not met then it must fail every move
												if(ExecuteRelayCtrl(Mod,Rly,Ctrl) == false)RelayState[Mod,Rly].OutputState = false;
												else RelayState[Mod,Rly].OutputCtrlMask |= setmask;
											}
											else // fail conditions - if any fail conditions are met then it must fail
											{
												if(ExecuteRelayCtrl(Mod,Rly,Ctrl) == true)
												{
													RelayState[Mod,Rly].OutputState = false;
													RelayState[Mod,Rly].OutputCtrlMask |= setmask;
												}
											}
										}
									}
									setmask <<= 1;
								}
							}
						}
						// set timers each cycle based on new relay state and configuration
						if(!s && RelayState[Mod,Rly].OutputState && RelayState[Mod,Rly].TmrOn == 0)
						{
							// A rising edge with no on delay pending loads TmrOn. For example,
							// TmrOn 2 loads 120, so OutputPTState follows after 120 further
							// passes, which is two minutes if Exec runs once a second.
							RelayState[Mod,Rly].TmrOn = cfg.Tmr[Mod,Rly].TmrOn * 60;
						}
						else if(s && !RelayState[Mod,Rly].OutputState && RelayState[Mod,Rly].TmrOff == 0)
						{
							// A falling edge loads the off delay the same way; until it expires,
							// OutputPTState keeps its last value.
							RelayState[Mod,Rly].TmrOff = cfg.Tmr[Mod,Rly].TmrOff * 60;
						}

						// assign physical state of relays depending on state of timers
						if(RelayState[Mod,Rly].OutputState && RelayState[Mod,Rly].TmrOn == 0) 
						{
							RelayState[Mod,Rly].OutputPTState = true;
							// Clears the cycle countdown while the relay is physically on.
							RelayState[Mod,Rly].TmrCycle = 0;
						}
						if(!RelayState[Mod,Rly].OutputState && RelayState[Mod,Rly].TmrOff  == 0) 
						{
							RelayState[Mod,Rly].OutputPTState = false;
						}
						// cycling relay ----------

						if(cfg.Tmr[Mod,Rly].Cycle)
						{
							// Cycling acts only while the relay is demanded off; while it is
							// demanded on, the interval countdown is reloaded so it starts afresh
							// after the relay goes off.
							if(!RelayState[Mod,Rly].OutputState)
							{
								// initialise cycling timer if it is zero
								if(RelayState[Mod,Rly].TmrCycle == 0)
								{
									RelayState[Mod,Rly].TmrCycle = cfg.Tmr[Mod,Rly].CycleInterval;
								}
								else
								{
									// Decrements only on calls whose time is exactly on the hour,
									// so CycleInterval counts hour boundaries.
									if(dt.Second == 0 && dt.Minute == 0)RelayState[Mod,Rly].TmrCycle --;
									if(RelayState[Mod,Rly].TmrCycle == 0)
									{
										// Reaching zero loads the run duration, scaled by 60 like
										// the on and off delays.
										RelayState[Mod,Rly].TmrCycleDuration = cfg.Tmr[Mod,Rly].CycleDuration * 60;
									}
								}
								if(RelayState[Mod,Rly].TmrCycleDuration > 0)
								{
									RelayState[Mod,Rly].TmrCycleDuration--;
									// Cycling forces the physical output on without changing
									// OutputState.
									RelayState[Mod,Rly].OutputPTState = true;
								}
							}
							else
							{
								RelayState[Mod,Rly].TmrCycle = cfg.Tmr[Mod,Rly].CycleInterval;
								RelayState[Mod,Rly].TmrCycleDuration = 0;
							}
						}

						// flushing relay ------------------------
						if(cfg.Tmr[Mod,Rly].FlushEnable)
						{
							// The flush start is matched only at second 0 of the configured hour
							// and minute. For example, 06:30 with FlushDuration 5 loads 300 at
							// 06:30:00.
							if(dt.Second == 0)
							{
								if(dt.Hour == cfg.Tmr[Mod,Rly].FlushStartHr 
								&& dt.Minute == cfg.Tmr[Mod,Rly].FlushStartMin) 
								{
									RelayState[Mod,Rly].TmrFlushTmrDuration = (cfg.Tmr[Mod,Rly].FlushDuration * 60);
								}
							}
							if(RelayState[Mod,Rly].TmrFlushTmrDuration > 0) 
							{
								RelayState[Mod,Rly].TmrFlushTmrDuration--;
								// Flushing overrides the delays and forces the physical output on
								// while its countdown runs.
								RelayState[Mod,Rly].OutputPTState = true;
							}
						}
					}

				}
			}
			// Runs after all relays. A ClOvH slot sets the override during the pass, and it is
			// cleared here once system cooling stops. Heating slots evaluated before a ClOvH slot
			// in the same pass see the value left from the previous pass.
			if(Env.IsSysCooling == false)Env.IsSysCoolingOverrideHeating = false;	// Allow clg override of heating by default

			return(module.status);
		}

		// ----------------------------------------------------------------------------
		public static bool IsDataWriteEnabled()
		{
			// Saving is allowed only with the advanced relay product or the file-save override.
			bool res = false;

			if(RelayC1Ext.module.IsProductEnabled || FileSaveOverride)
			{
				res = true;
			}
			return(res);
		}

		// ----------------------------------------------------------------------------
		// Check order of control - override on (ZnType != Undef) - ie not configured - do assume that the first in the list must be enabled at all times...
		// ----------------------------------------------------------------------------
		public static bool ExecuteRelayCtrl(int Mod, int Rly, int Ctrl)
		{
			bool res;
			int mz;

			// Any type not matched below, including Undef and Alarms, leaves the result false. The
			// result is also stored in RelayCtrlState before returning.
			res = false;

			switch(cfg.RelayType[Mod,Rly,Ctrl])
			{
				case RelayTypeDef.Undef: break; // default is for relay to remain off

				case RelayTypeDef.Zone:
					{
						// An out-of-range zone sub-type is written back as 0 (Ht), so the stored
						// configuration itself is corrected, not just this call.
						if(cfg.RelayFlag[Mod,Rly,Ctrl] >= RelayTypeZoneMax)cfg.RelayFlag[Mod,Rly,Ctrl] = 0; // correct index if error has occurred
				
						mz = cfg.RelayIdxP[Mod,Rly,Ctrl];
						// A zone index at or beyond Zone.MaxZones leaves the slot false.
						if(mz < Zone.MaxZones)
						{
							switch((RelayTypeZoneDef)cfg.RelayFlag[Mod,Rly,Ctrl]) // switch allows more than one state to turn on relay
							{
								case RelayTypeZoneDef.Ht:
									// Heating demand is ignored while cooling overrides heating.
									if(Zone.ZonePf[mz].zHt == true && Env.IsSysCoolingOverrideHeating == false)res = true;
								break;

								case RelayTypeZoneDef.Cl:
									if(Zone.ZonePf[mz].zCl == true)res = true;
								break;

								case RelayTypeZoneDef.F1:
									if(Zone.ZonePf[mz].zClF1 == true)res = true;
								break;
								case RelayTypeZoneDef.F2:
									if(Zone.ZonePf[mz].zClF2 == true)res = true;
								break;
								case RelayTypeZoneDef.F3:
									if(Zone.ZonePf[mz].zClF3 == true)res = true;
								break;

								case RelayTypeZoneDef.HC:
									if(Zone.ZonePf[mz].zHC == true)res = true;
								break;

								case RelayTypeZoneDef.Sch:
									if(Zone.ZonePf[mz].zSch == true)res = true;
								break;

								case RelayTypeZoneDef.RH:
									if(Zone.ZonePf[mz].zRH == true)res = true;
								break;

								case RelayTypeZoneDef.Ch1:
									if(Zone.ZonePf[mz].zSPCh1 == true)res = true;
								break;
								case RelayTypeZoneDef.Ch2:
									if(Zone.ZonePf[mz].zSPCh2 == true)res = true;
								break;

								case RelayTypeZoneDef.Diff:
									if(Zone.ZonePf[mz].zDiff == true)res = true;
								break;

							}
						}
					}

				break;

				case RelayTypeDef.System:
					{
						if(cfg.RelayFlag[Mod,Rly,Ctrl] >= RelayTypeSystemMax)cfg.RelayFlag[Mod,Rly,Ctrl] = 0; // correct index if error has occurred

						switch((RelayTypeSystemDef)cfg.RelayFlag[Mod,Rly,Ctrl])
						{
							case RelayTypeSystemDef.UfhHt:
								if(Env.IsSysUfhHeating == true && Env.IsSysCoolingOverrideHeating == false)res = true;	
							break;

							case RelayTypeSystemDef.RadHt:
								if(Env.IsSysRADHeating == true && Env.IsSysCoolingOverrideHeating == false)res = true;	
							break;
							
							case RelayTypeSystemDef.DhwHt:
								if(Env.IsSysDHWHeating == true)res = true;
							break;

							case RelayTypeSystemDef.SysEHt:
								if(Env.IsSysEUFHHeating == true && Env.IsSysCoolingOverrideHeating == false)res = true;	
 							break;

							case RelayTypeSystemDef.Boiler:
								// Boiler follows DHW heating regardless of the cooling override,
								// but follows space heating only when it is not overridden.
								if(Env.IsSysDHWHeating == true || (Env.IsSysHeating == true && Env.IsSysCoolingOverrideHeating == false))res = true;
							break;

							case RelayTypeSystemDef.P_MF:
								// True if any zone below max_zones is a UFH zone fed from this
								// relay's module and is calling for heat; later zones never clear
								// an earlier match.
								for(mz = 0; mz < Env.Dat.max_zones; mz++) 
								{
									if( Mod == Zone.ZonePf[mz].SrcZnIORef 				// match this relay module with source of UFH data - still indirect
									 && Zone.ZonePf[mz].Type == Lannevio.Zone.Type.UFH 		// must be UFH zone
									 && Zone.ZonePf[mz].zHt == true 					// check each zone
									 && Env.IsSysCoolingOverrideHeating == false)res = true;
								}
							break;

							case RelayTypeSystemDef.SysHt:
								if(Env.IsSysHeating == true && Env.IsSysCoolingOverrideHeating == false)res = true;
							break;

							case RelayTypeSystemDef.SysCl:
								if(Env.IsSysCooling == true)res = true;
							break;
							 
							case RelayTypeSystemDef.SysRH:
								if(Env.IsSysCooling == true)res = true;
							break;
							case RelayTypeSystemDef.ClOvH:
								if(Env.IsSysCooling == true) 
								{
									res = true;
									// Setting the override here suppresses heating slots evaluated
									// later in this pass, and in later passes, until Exec clears
									// it.
									Env.IsSysCoolingOverrideHeating = true;
								}
							break;

							case RelayTypeSystemDef.MtDet:
								if(Motion.IsMotionDetected == true)res = true;
							break;

						}
					}
				break;

				case RelayTypeDef.Relay:
				    // Follows another relay's physical output. Relays earlier in the Exec loop
				    // already hold this pass's value, and later ones still hold the previous
				    // pass's.
				    if(cfg.RelayIdx[Mod,Rly,Ctrl] < IO.MaxModule  
				        && cfg.RelayIdxP[Mod,Rly,Ctrl] < MaxRelay)
				    {
				        if(RelayState[cfg.RelayIdx[Mod,Rly,Ctrl],cfg.RelayIdxP[Mod,Rly,Ctrl]].OutputPTState == true)
				        {
				            res = true;
				        }
				    }
				break;

				case RelayTypeDef.Input:
				    // Reads a digital input; an out-of-range module or input index leaves the slot
				    // false.
				    if(cfg.RelayIdx[Mod,Rly,Ctrl] < IO.MaxModule  
				        && cfg.RelayIdxP[Mod,Rly,Ctrl] < IO.MaxProbeInput)
				    {
				        if(DigIn.InputActive[cfg.RelayIdx[Mod,Rly,Ctrl],cfg.RelayIdxP[Mod,Rly,Ctrl]] == true)
				        {
				            res = true;
				        }
				    }
				    break;

				case RelayTypeDef.AuxSr:
					// just define the comparison to set relay
					int aux = cfg.RelayIdx[Mod,Rly,Ctrl];
					int prm = cfg.RelayIdxP[Mod,Rly,Ctrl];		
					// Only sensor indices 0-7 are compared. prm picks one of two readings and one
					// of that reading's two setpoints, with a strict greater-than or less-than
					// test, so equal values give false.
					if(aux < ExSensor.MaxAuxSensor)
					{
						switch((ExSensor.ComparisonType)prm)
					    {
							case ExSensor.ComparisonType.TgtC1S1:
								res = ExSensor.T.Ch.T[aux,0] > ExSensor.cfg.sp[aux,0,0];
							break;
							case ExSensor.ComparisonType.TltC1S1:
								res = ExSensor.T.Ch.T[aux,0] < ExSensor.cfg.sp[aux,0,0];
							break;
							case ExSensor.ComparisonType.TgtC1S2:
								res = ExSensor.T.Ch.T[aux,0] > ExSensor.cfg.sp[aux,0,1];
							break;
							case ExSensor.ComparisonType.TltC1S2:
								res = ExSensor.T.Ch.T[aux,0] < ExSensor.cfg.sp[aux,0,1];
							break;
							case ExSensor.ComparisonType.TgtC2S1:
								res = ExSensor.T.Ch.T[aux,1] > ExSensor.cfg.sp[aux,1,0];
							break;
							case ExSensor.ComparisonType.TltC2S1:
								res = ExSensor.T.Ch.T[aux,1] < ExSensor.cfg.sp[aux,1,0];
							break;
							case ExSensor.ComparisonType.TgtC2S2:
								res = ExSensor.T.Ch.T[aux,1] > ExSensor.cfg.sp[aux,1,1];
							break;
							case ExSensor.ComparisonType.TltC2S2:
								res = ExSensor.T.Ch.T[aux,1] < ExSensor.cfg.sp[aux,1,1];
							break;
					    }
					}                  
					
				break;
				
			}
			cfg.RelayCtrlState[Mod,Rly,Ctrl] = res;
			return res;
		}

		// ----------------------------------------------------------------------------
		public static List<string> ListRelay()
		{
			List<string> items = new List<string>();

			// Always returns 16 one-based labels, "Rly #1" to "Rly #16".
			for(byte Rly = 0; Rly < MaxRelay; Rly++) 
			{
				items.Add("Rly #" + (Rly + 1).ToString());
			}
			return items;
		}
	}
}
