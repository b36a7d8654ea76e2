/*
 * Builds and drives the main window of the controller front end. Build lays out a side panel that
 * lists the configured CC200 units next to the setup buttons, plus a grid with one row per zone
 * holding mode buttons, temperature, setpoint, state flags, a status button and the schedule text.
 * Every refresh reads zone data from CC300.dat.cc200 at the static ActiveCC200 index. An App
 * heartbeat, marshalled to the UI thread, calls CC300.Run and then re-reads zone properties and
 * the error line. Setup pages open one at a time under isLocked, and their close callbacks either
 * rerun Build or refresh only the parts their settings affect.
 */
using System;
using System.IO.Ports;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Lannevio;
using Avalonia.Layout;
using Avalonia.Media;
using System.ComponentModel;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Enums;
using Avalonia.Threading;
using cc300.Setup;

namespace cc300
{
	public class MainWindow : Window
	{
		/// <summary>
		/// Index into CC300.dat.cc200 of the unit shown in the zone grid. It is static, so it keeps
		/// its value across Build calls. Most handlers return early when it is not below the unit
		/// count, because a list shrunk by the Network page can leave it out of range.
		/// </summary>
		private static int ActiveCC200 = 0;

		private static int SP_CC200Width = 170;

		/// <summary>
		/// Static initializers run in textual order, so this reads 170 and yields 150, leaving a 10
		/// px margin on each side of the centred unit buttons; declaring it above SP_CC200Width
		/// would read 0 and give -20.
		/// </summary>
		private static int SP_CC200ControlsWidth = MainWindow.SP_CC200Width - 20;

		/// <summary>
		/// The per-zone control arrays below are all allocated in Build with Core.Zone.MaxZones
		/// entries, one per grid row, whatever zone count the active unit actually has.
		/// </summary>
		private TextBlock[]? Id;

		private TextBlock[]? Label;

		private StackPanel[]? spMode;

		/// <summary>
		/// Indexed by [zone, button position]. The second index counts only the mode profiles that
		/// are enabled, so it is not the profile index; the matching GMode button's Tag gives the
		/// profile.
		/// </summary>
		private Button[,]? Mode;

		private TextBlock[]? T;

		private TextBlock[]? SP;

		private TextBlock[]? StHt;

		/// <summary>
		/// StCl, StCardIn and StWindowOpen entries stay null when their mode profile is disabled,
		/// and every read of them sits behind the same IsEnabled check used when they are created.
		/// </summary>
		private TextBlock[]? StCl;

		private CheckBox[]? SrLockout;

		private TextBlock[]? StCardIn;

		private TextBlock[]? StWindowOpen;

		private Button[]? Status;

		private Button[]? ScheduleEdit;

		private TextBlock[]? Schedule;

		private StackPanel? SP_CC200;

		private TextBlock? TextBlockDate;

		private TextBlock? TextBlockTime;

		private ComboBox? MasterSchedule;

		private Button[]? GMode;

		private Button? ButtonRegister;

		private Button? ButtonKey;

		private Button? ButtonEnv;

		private Button? ButtonNetwork;

		private Button? ButtonZoneControl;

		private TextBlock? Label_StCl;

		private TextBlock? Label_SrLockout;

		private TextBlock? Label_StCard;

		private TextBlock? Label_StWindowOpen;

		private TextBlock? Label_ErrorMsg;

		/// <summary>
		/// Allows only one setup page to be open at a time: it is set when a page opens and cleared
		/// by that page's close callback.
		/// </summary>
		private bool isLocked = false;

		private bool isValidPassword = false;

		internal Grid? BaseGrid;

		public MainWindow()
		{
			// Must run before anything else, because the size lines just below and Build both read
			// CC300.dat.
			CC300.Init();
			this.InitializeComponent();
			base.Icon = Utils.UI.WinIcon();
			base.Width = CC300.dat.sysEnv.dat.MainPageWidth;
			base.Height = CC300.dat.sysEnv.dat.MainPageHeight;
			base.MinHeight = 1000.0;
			base.MinWidth = 1700.0;
			// Runs before Build because Build reads SysEnv.IsRegistered to decide whether to add
			// the Register button.
			SysEnv.CheckRegisteration();
			Build();
		}

		/// <summary>
		/// Builds the whole window from scratch and may run again later, from the CC200 and
		/// Environment page close callbacks, so it first clears the grid and detaches its handlers
		/// before creating the controls again.
		/// </summary>
		private void Build()
		{
			BaseGrid?.Children.Clear();
			Title = "cc300 - Rev " + GetType().Assembly.GetName().Version.ToString();
			// Detached while the control arrays are replaced and attached again at the end, so a
			// tick never reads half-built arrays and repeated builds leave a single subscription.
			App.EvHeartBeat -= App_EvHeartBeat;
			// Removing the handler before adding it keeps exactly one Closing subscription however
			// many times Build runs.
			Closing -= MainWindow_Closing;
			Closing += MainWindow_Closing;
			Utils.UI.GridBuild(BaseGrid, "", Utils.UI.GridType.CC300, false, false, false, false, 0);

			Image image = new Image();
			image.Stretch = Stretch.Fill;
			image.HorizontalAlignment = HorizontalAlignment.Left;
			image.Source = Utils.UI.AssetSource("BorderFade.png");
			// Spans 13 columns and 200 rows so the fade sits behind the whole left side as a
			// background.
			Grid.SetColumnSpan(image, 13);
			Grid.SetRowSpan(image, 200);
			Grid.SetColumn(image, 0);
			Grid.SetRow(image, 0);
			BaseGrid.Children.Add(image);
			StackPanel sidePanel = new StackPanel
			{
				Orientation = Orientation.Vertical,
				HorizontalAlignment = HorizontalAlignment.Center
			};
			Grid.SetColumn(sidePanel, 2);
			Grid.SetRow(sidePanel, 2);
			Grid.SetColumnSpan(sidePanel, 9);
			Grid.SetRowSpan(sidePanel, 40);
			sidePanel.Width = SP_CC200Width;
			BaseGrid.Children.Add(sidePanel);
			TextBlock spacer = new TextBlock();
			spacer.Height = 20.0;
			sidePanel.Children.Add(spacer);
			Image logo = new Image();
			logo.Stretch = Stretch.Fill;
			logo.HorizontalAlignment = HorizontalAlignment.Center;
			logo.Source = Utils.UI.AssetSource("LogoLannevioControls.png");
			logo.Width = 140.0;
			logo.Height = 40.0;
			sidePanel.Children.Add(logo);

			if (!SysEnv.IsRegistered)
			{
				TextBlock registerSpacer = new TextBlock();
				registerSpacer.Height = 10.0;
				sidePanel.Children.Add(registerSpacer);
				ButtonRegister = Utils.UI.Button(sidePanel, "Register", 0);
				ButtonRegister.Click += ButtonRegister_Click;
			}
			spacer = new TextBlock();
			spacer.Height = 40.0;
			sidePanel.Children.Add(spacer);
			// Fixed-height container that RefreshCC200s clears and fills with one button per unit.
			SP_CC200 = new StackPanel();
			SP_CC200.Orientation = Orientation.Vertical;
			SP_CC200.Width = SP_CC200Width;
			SP_CC200.Height = 300.0;
			sidePanel.Children.Add(SP_CC200);
			StackPanel setupPanel = new StackPanel();
			setupPanel.Width = SP_CC200Width;
			setupPanel.Orientation = Orientation.Vertical;
			setupPanel.HorizontalAlignment = HorizontalAlignment.Center;
			sidePanel.Children.Add(setupPanel);
			ButtonKey = Utils.UI.Button(setupPanel, "Key", 0);
			ButtonKey.Click += ButtonKey_Click;
			spacer = new TextBlock();
			spacer.Height = 10.0;
			setupPanel.Children.Add(spacer);
			ButtonEnv = Utils.UI.Button(setupPanel, "Environment", 0);
			ButtonEnv.Click += ButtonEnvironment_Click;
			spacer = new TextBlock();
			spacer.Height = 10.0;
			setupPanel.Children.Add(spacer);
			ButtonNetwork = Utils.UI.Button(setupPanel, "Network", 0);
			ButtonNetwork.Click += ButtonNetwork_Click;
			spacer = new TextBlock();
			spacer.Height = 40.0;
			sidePanel.Children.Add(spacer);
			// The heartbeat rewrites these two each tick.
			TextBlockDate = Utils.UI.TextBlock(sidePanel, "Date", Utils.UI.GridType.Setup, Utils.UI.TxtType.Txt, 200, 20, TextWrapping.Wrap);
			TextBlockTime = Utils.UI.TextBlock(sidePanel, "Time", Utils.UI.GridType.Setup, Utils.UI.TxtType.Txt, 200, 20, TextWrapping.Wrap);

			// Header columns are laid out left to right from 13. Zn lands at 15, Name at 17 and
			// Mode at 29; with 4 modes in use T lands at 29+1+8=38, SP at 41 and Ht at 44. Row
			// controls reuse these positions through Grid.GetColumn(header).
			int row = 6;
			int column = 3;
			column += 10;
			TextBlock headerZn = Utils.UI.TextBlock(row, column += 2, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "Zn", 2, 30, 0, 0, 16);
			TextBlock headerName = Utils.UI.TextBlock(row, column += 2, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "Name", 2, 30, 0, 0, 16);
			TextBlock headerMode = Utils.UI.TextBlock(row, column += 12, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "Mode", 2, 30, 0, 0, 16);
			// Each mode button takes two grid columns, so the T column moves right as more modes
			// are in use.
			column += 1 + CC300.dat.sysEnv.ModesInUse() * 2;
			TextBlock headerT = Utils.UI.TextBlock(row, column, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "T", 2, 30, 0, 0, 16);
			TextBlock headerSP = Utils.UI.TextBlock(row, column += 3, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "SP", 2, 30, 0, 0, 16);
			TextBlock headerHt = Utils.UI.TextBlock(row, column += 3, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "Ht", 2, 30, 0, 0, 16);
			// Optional columns advance the column only when their profile is enabled, so a
			// disabled one leaves no gap and its header field stays null.
			if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleHC].IsEnabled)
			{
				Label_StCl = Utils.UI.TextBlock(row, column += 3, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "Cl", 2, 30, 0, 0, 16);
			}
			Label_SrLockout = Utils.UI.TextBlock(row, column += 3, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "SrLk", 2, 30, 0, 0, 16);
			if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.CardOut].IsEnabled)
			{
				Label_StCard = Utils.UI.TextBlock(row, column += 3, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "Card", 2, 30, 0, 0, 16);
			}
			if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.WindowOpen].IsEnabled)
			{
				Label_StWindowOpen = Utils.UI.TextBlock(row, column += 3, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "Window", 2, 30, 0, 0, 16);
			}
			TextBlock headerStatus = Utils.UI.TextBlock(row, column += 4, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "Status", 2, 30, 0, 0, 16);
			TextBlock headerSchedule = Utils.UI.TextBlock(row, column += 3, BaseGrid, new string[3] { "ISetup", "IBase", "IHdr" }, "Schedule", 2, 30, 0, 0, 16);

			// Sized by ModesInUse, but filled once for each profile that is both IsMode and
			// IsEnabled, so the two counts must agree for every slot to be filled and in range.
			GMode = new Button[CC300.dat.sysEnv.ModesInUse()];
			StackPanel modePanel = new StackPanel
			{
				Orientation = Orientation.Horizontal,
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Left
			};
			// The global mode buttons sit in grid row 3, above the header row and in line with the
			// per-zone mode column.
			Grid.SetColumn(modePanel, Grid.GetColumn(headerMode));
			Grid.SetRow(modePanel, 3);
			modePanel.Height = 40.0;
			modePanel.Width = 200.0;
			BaseGrid.Children.Add(modePanel);
			int buttonIdx = 0;
			for (int i = 0; i < Zone.MaxMode; i++)
			{
				if (CC300.dat.sysEnv.dat.zoneModeProfiles[i].IsMode && CC300.dat.sysEnv.dat.zoneModeProfiles[i].IsEnabled)
				{
					GMode[buttonIdx] = Utils.UI.ImageButton(CC300.dat.sysEnv.dat.zoneModeProfiles[i].ImageSrc, Utils.UI.GridType.Setup, i, 24, 24);
					// The Tag holds the profile index; GMode_Click and RefreshModeButton read it
					// to map a button position back to its profile.
					GMode[buttonIdx].Tag = i;
					GMode[buttonIdx].Click += GMode_Click;
					modePanel.Children.Add(GMode[buttonIdx]);
					buttonIdx++;
				}
			}
			// Zone rows start at grid row 8 and each zone takes two rows, so zone index 3 sits at
			// row 14.
			row += 2;
			Id = new TextBlock[Core.Zone.MaxZones];
			Label = new TextBlock[Core.Zone.MaxZones];
			spMode = new StackPanel[Core.Zone.MaxZones];
			Mode = new Button[Core.Zone.MaxZones, CC300.dat.sysEnv.ModesInUse()];
			T = new TextBlock[Core.Zone.MaxZones];
			SP = new TextBlock[Core.Zone.MaxZones];
			StHt = new TextBlock[Core.Zone.MaxZones];
			StCl = new TextBlock[Core.Zone.MaxZones];
			SrLockout = new CheckBox[Core.Zone.MaxZones];
			StCardIn = new TextBlock[Core.Zone.MaxZones];
			StWindowOpen = new TextBlock[Core.Zone.MaxZones];
			Schedule = new TextBlock[Core.Zone.MaxZones];
			ScheduleEdit = new Button[Core.Zone.MaxZones];
			Status = new Button[Core.Zone.MaxZones];
			// Controls are built for every MaxZones slot; RefreshZoneProperties hides the rows
			// past the active unit's own zone count.
			for (int zn = 0; zn < Core.Zone.MaxZones; zn++)
			{
				Utils.UI.TextBlock(ref Id[zn], (row + zn * 2), Grid.GetColumn(headerZn), BaseGrid, new string[3] { "ISetup", "IBase", "IStd" });
				Id[zn].HorizontalAlignment = HorizontalAlignment.Left;
				Utils.UI.TextBlock(ref Label[zn], (row + zn * 2), Grid.GetColumn(headerName), BaseGrid, new string[3] { "ISetup", "IBase", "IStd" });
				spMode[zn] = new StackPanel
				{
					Orientation = Orientation.Horizontal,
					VerticalAlignment = VerticalAlignment.Center,
					HorizontalAlignment = HorizontalAlignment.Left
				};
				Grid.SetColumn(spMode[zn], Grid.GetColumn(headerMode));

				Grid.SetRow(spMode[zn], (row + zn * 2));
				spMode[zn].Height = 40.0;
				spMode[zn].Width = 200.0;
				BaseGrid.Children.Add(spMode[zn]);
				int modeButtonIdx = 0;
				for (int modeIdx = 0; modeIdx < Zone.MaxMode; modeIdx++)
				{
					if (CC300.dat.sysEnv.dat.zoneModeProfiles[modeIdx].IsMode && CC300.dat.sysEnv.dat.zoneModeProfiles[modeIdx].IsEnabled)
					{
						// The tag packs zone and profile as zone*100+profile, so zone 3 with
						// profile 5 gives 305. Mode_Click splits it again, which works only while
						// Zone.MaxMode stays at or below 100.
						Mode[zn, modeButtonIdx] = Utils.UI.ImageButton(CC300.dat.sysEnv.dat.zoneModeProfiles[modeIdx].ImageSrc, Utils.UI.GridType.Setup, ((zn * 100) + modeIdx), 24, 24);
						Mode[zn, modeButtonIdx].Click += Mode_Click;
						spMode[zn].Children.Add(Mode[zn, modeButtonIdx]);
						modeButtonIdx++;
					}
				}
				Utils.UI.TextBlock(ref T[zn], (row + zn * 2), Grid.GetColumn(headerT), BaseGrid, new string[3] { "ISetup", "IBase", "IStd" });
				Utils.UI.TextBlock(ref SP[zn], (row + zn * 2), Grid.GetColumn(headerSP), BaseGrid, new string[3] { "ISetup", "IBase", "IStd" });
				Utils.UI.TextBlock(ref StHt[zn], (row + zn * 2), Grid.GetColumn(headerHt), BaseGrid, new string[3] { "ISetup", "IBase", "IStd" });
				if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleHC].IsEnabled)
				{
					StCl[zn] = Utils.UI.TextBlock((row + zn * 2), Grid.GetColumn(Label_StCl), BaseGrid, new string[3] { "ISetup", "IBase", "IStd" }, "", 2, 30, 0, 0, 16);
				}
				// SrLockout_Tapped reads this check box's Tag as the zone index.
				SrLockout[zn] = Utils.UI.CheckBox((row + zn * 2), Grid.GetColumn(Label_SrLockout), BaseGrid, Utils.UI.GridType.Setup,
					" ", zn, 0, 0, null, false);
				SrLockout[zn].Tapped += SrLockout_Tapped;
				if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.CardOut].IsEnabled)
				{
					StCardIn[zn] = Utils.UI.TextBlock((row + zn * 2), Grid.GetColumn(Label_StCard), BaseGrid, new string[3] { "ISetup", "IBase", "IStd" }, "", 2, 30, 0, 0, 16);
				}
				if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.WindowOpen].IsEnabled)
				{
					StWindowOpen[zn] = Utils.UI.TextBlock((row + zn * 2), Grid.GetColumn(Label_StWindowOpen), BaseGrid, new string[3] { "ISetup", "IBase", "IStd" }, "", 2, 30, 0, 0, 16);
				}
				// Status_Click reads the Tag as the zone index, and RefreshZoneProperties changes
				// the "!" caption on every refresh.
				Status[zn] = Utils.UI.Button((row + zn * 2), Grid.GetColumn(headerStatus), BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.Short, "!", zn, 40, null);
				Status[zn].Height = 28.0;
				Status[zn].HorizontalAlignment = HorizontalAlignment.Left;
				Status[zn].Click += Status_Click;
				ScheduleEdit[zn] = Utils.UI.Button((row + zn * 2), Grid.GetColumn(headerSchedule), BaseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.Short, "Edit", zn, 40, null);
				ScheduleEdit[zn].Height = 28.0;
				ScheduleEdit[zn].HorizontalAlignment = HorizontalAlignment.Left;
				ScheduleEdit[zn].Click += ScheduleEdit_Click;
				// The schedule summary sits three columns right of the Edit button and is wide
				// enough for several slots on one line.
				Utils.UI.TextBlock(ref Schedule[zn], (row + zn * 2), (Grid.GetColumn(headerSchedule) + 3), BaseGrid, new string[3] { "ISetup", "IBase", "IStd" });
				Schedule[zn].Width = 800.0;

				Schedule[zn].Height = 18.0;
			}
			// The list comes from the seasons enum and the selected item is ActiveSeason cast to
			// int; the handler casts SelectedIndex back, so enum values must run from 0 in list
			// order.
			MasterSchedule = Utils.UI.ComboBox(2, Grid.GetColumn(headerSchedule), BaseGrid, Utils.Enumeration.GetEnumList<ZoneSchedule.seasons>(), Utils.UI.GridType.CC300, Utils.UI.CtrlWidth.Std, (int)CC300.dat.sysEnv.dat.ActiveSeason, false, null, 0, 0);
			MasterSchedule.SelectionChanged += MasterSchedule_SelectionChanged;
			ButtonZoneControl = Utils.UI.Button(2, Grid.GetColumn(headerSchedule) + 12, BaseGrid, Utils.UI.GridType.CC300, Utils.UI.CtrlWidth.Std, "Zone Control", 0, 0, null);
			ButtonZoneControl.Click += ButtonZoneControl_Click;
			Label_ErrorMsg = Utils.UI.TextBlock(1, Grid.GetColumn(headerZn), BaseGrid, new string[3] { "IBase", "ISetup", "IErr" }, "", 2, 30, 0, 0, 16);
			// Unit buttons and port availability come first, then zone data and schedules, then
			// schedule setpoints; the heartbeat is attached last so its first tick sees finished
			// controls.
			RefreshCC200s();
			RefreshPage();
			CC300.RefreshScheduleSP();
			App.EvHeartBeat += App_EvHeartBeat;
		}

		/// <summary>
		/// The heartbeat may be raised off the UI thread, so all work is posted to the dispatcher.
		/// Error precedence is: unregistered, then no units, then a missing COM port, then
		/// unhealthy Modbus traffic, and only then a cleared line.
		/// </summary>
		private async void App_EvHeartBeat()
		{
			await Dispatcher.UIThread.InvokeAsync((Action)delegate
			{
				TextBlockDate.Text = DateTime.Now.ToString("ddd, dd MMM yyyy");
				TextBlockTime.Text = DateTime.Now.ToString("h:mm:ss tt");
				// Runs inside the UI-thread delegate, before the zone display below is read.
				CC300.Run();
				// While unregistered, RefreshZoneProperties is skipped, so the zone rows keep
				// their last values.
				if (!SysEnv.IsRegistered)
				{
					Label_ErrorMsg.Text = "<Unregistered Application.>";

				}
				else
				{
					RefreshZoneProperties();
					if (CC300.dat.cc200.Count == 0)
					{
						Label_ErrorMsg.Text = "<Uninitialized System>";
					}
					else
					{
						// When the index is out of range, the previous message is left as it is.
						if (ActiveCC200 < CC300.dat.cc200.Count)
						{
							if (!CC300.dat.cc200[ActiveCC200].IsComPortAvailable)
							{
								Label_ErrorMsg.Text = "<Com Port Error>";
							}
							else if (!CC300.dat.cc200[ActiveCC200].modbusMaster.IsCommHealthy)
							{
								Label_ErrorMsg.Text = " <Tx Rx Error>";
							}
							else
							{
								Label_ErrorMsg.Text = "";
							}
						}
					}
				}
			}, DispatcherPriority.Normal);
		}

		/// <summary>
		/// Saves the window size that the constructor restores on the next start.
		/// </summary>
		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			CC300.dat.sysEnv.dat.MainPageWidth = Width;
			CC300.dat.sysEnv.dat.MainPageHeight = Height;
			CC300.Save();
		}

		/// <summary>
		/// Message precedence is: low probe error, high probe error, a running timer, then the lock
		/// state for ErrNone. Any other state, such as ErrComms, shows an empty message.
		/// </summary>
		private void Status_Click(object? sender, RoutedEventArgs? e)
		{
			if (ActiveCC200 >= CC300.dat.cc200.Count) return;
			int zoneIdx = (int)((Button)sender).Tag;
			string message = "";
			string title = "Status Zone " + (zoneIdx + 1);
			if (CC300.dat.cc200[ActiveCC200].zone.dat[zoneIdx].tState == Zone.TState.ErrInvalidLo)
			{
				message = "Temperature Probe Input Error. There may be a short at the probe input.";
			}
			else if (CC300.dat.cc200[ActiveCC200].zone.dat[zoneIdx].tState == Zone.TState.ErrInvalidHi)
			{
				message = "Temperature Probe Input Error. The temperature probe may be disconnected.";
			}
			else if (CC300.dat.cc200[ActiveCC200].zone.dat[zoneIdx].Tmr > 0)
			{
				// Splits Tmr into whole hours and remaining minutes, so 135 shows as 2 Hrs 15
				// Mins.
				int hours = CC300.dat.cc200[ActiveCC200].zone.dat[zoneIdx].Tmr / 60;
				int minutes = CC300.dat.cc200[ActiveCC200].zone.dat[zoneIdx].Tmr - hours * 60;
				message = "Time remaining: " + hours + " Hrs " + minutes + " Mins.                                            ";
			}
			else if (CC300.dat.cc200[ActiveCC200].zone.dat[zoneIdx].tState == Zone.TState.ErrNone)
			{
				if (CC300.dat.cc200[ActiveCC200].zone.dat[zoneIdx].IsSensorLockout)
				{
					message = "No Error Detected. Sensor is Locked.";
				}
				else
				{
					message = "No Error Detected.  Sensor is Unlocked. ";
				}
			}
			IMsBox<ButtonResult> msgBox = MessageBoxManager.GetMessageBoxStandard(title, message);
			// Not awaited, so the handler returns while the box is still open.
			msgBox.ShowAsync();
		}

		/// <summary>
		/// Saves the chosen season at once and redraws only the schedule text for the new season.
		/// </summary>
		private void MasterSchedule_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CC300.dat.sysEnv.dat.ActiveSeason = (ZoneSchedule.seasons)((ComboBox)sender).SelectedIndex;
			CC300.Save();
			RefreshSchedules();
		}

		/// <summary>
		/// Copies the check state into the zone model and saves it.
		/// </summary>
		private void SrLockout_Tapped(object sender, RoutedEventArgs e)
		{
			if (ActiveCC200 >= CC300.dat.cc200.Count) return;
			int zoneIdx = (int)((CheckBox)sender).Tag;
			CC300.dat.cc200[ActiveCC200].zone.dat[zoneIdx].IsSensorLockout = (bool)SrLockout[zoneIdx].IsChecked;
			CC300.Save();
		}

		/// <summary>
		/// Decodes the packed tag, so 305 gives zone 3 and profile 5, then sets that zone's mode
		/// and re-highlights its row. Nothing is saved here.
		/// </summary>
		private void Mode_Click(object sender, RoutedEventArgs e)
		{
			if (ActiveCC200 >= CC300.dat.cc200.Count) return;
			int tag = (int)((Button)sender).Tag;
			int zoneIdx = tag / 100;
			int profileIdx = tag - zoneIdx * 100;
			CC300.dat.cc200[ActiveCC200].zone.dat[zoneIdx].mode = CC300.dat.sysEnv.dat.zoneModeProfiles[profileIdx].mode;
			RefreshModeButton(zoneIdx);
		}

		/// <summary>
		/// Applies the profile's mode to every MaxZones slot of the active unit, including slots
		/// past its zone count.
		/// </summary>
		private void GMode_Click(object sender, RoutedEventArgs e)
		{
			if (ActiveCC200 >= CC300.dat.cc200.Count) return;
			int profileIdx = (int)((Button)sender).Tag;
			for (int i = 0; i < Core.Zone.MaxZones; i++)
			{
				CC300.dat.cc200[ActiveCC200].zone.dat[i].mode = CC300.dat.sysEnv.dat.zoneModeProfiles[profileIdx].mode;
				RefreshModeButton(i);
			}
		}

		/// <summary>
		/// Opens the setup page for the unit in the button's Tag. Its close callback rebuilds the
		/// window and unlocks it.
		/// </summary>
		private void ViewCC200_DoubleTapped(object sender, RoutedEventArgs e)
		{
			if (!isLocked)
			{
				isLocked = true;
				int cc200Idx = (int)((Button)sender).Tag;
				cc300.Setup.CC200 page = new cc300.Setup.CC200(cc200Idx);
				page.EvCC200PageClose += CC200_DoubleTappedClose;
			}
		}

		private void CC200_DoubleTappedClose()
		{
			Build();
			RefreshPage();
			isLocked = false;
		}

		/// <summary>
		/// Switching units redraws the zone rows and schedules from the new index.
		/// </summary>
		private void ViewCC200_Click(object sender, RoutedEventArgs e)
		{
			ActiveCC200 = (int)((Button)sender).Tag;
			RefreshPage();
			// recolour in place: a rebuilt button would never see the second click of a double-click
			foreach (Button button in System.Linq.Enumerable.OfType<Button>(SP_CC200.Children))
				button.Foreground = new SolidColorBrush((int)button.Tag == ActiveCC200 ? Colors.OrangeRed : Colors.Black, 1.0);
		}
		
		/// <summary>
		/// Shares KeyPageClose with the Key page, so closing either one only refreshes the page.
		/// </summary>
		private void ButtonRegister_Click(object sender, RoutedEventArgs e)
		{
			if (!isLocked)
			{
				isLocked = true;
				cc300.Setup.Register page = new cc300.Setup.Register();
				page.EvPropertiesPageClose += KeyPageClose;
			}
		}

		private void ButtonKey_Click(object sender, RoutedEventArgs e)
		{
			if (!isLocked)
			{
				isLocked = true;
				cc300.Setup.Key page = new cc300.Setup.Key();
				page.EvPropertiesPageClose += KeyPageClose;
			}
		}

		/// <summary>
		/// RefreshPage reapplies RefreshControlButtons, whose Env and Network visibility depends on
		/// the key settings.
		/// </summary>
		private void KeyPageClose()
		{
			isLocked = false;
			RefreshPage();
			CC300.RefreshScheduleSP();  
		}

		private void ButtonEnvironment_Click(object sender, RoutedEventArgs e)
		{
			if (!isLocked)
			{
				isLocked = true;
				Setup.Env page = new Setup.Env();
				page.EvEnvPageClose += Environment_PageClose;	 
			}
		}

		/// <summary>
		/// Build must run again because the column layout, mode buttons and array sizes all come
		/// from the sysEnv mode profiles that this page edits.
		/// </summary>
		private void Environment_PageClose()
		{
			Build();
			RefreshPage();
			CC300.RefreshScheduleSP(); 
			isLocked = false; 
		}


		private void ButtonNetwork_Click(object sender, RoutedEventArgs e)
		{
			if (!isLocked)
			{
				isLocked = true;
				cc300.Setup.Network page = new cc300.Setup.Network();
				page.EvPropertiesPageClose += NetworkPageClose;
			}
		}

		/// <summary>
		/// Lists the units again and rechecks their ports, without rebuilding the zone grid.
		/// </summary>
		private void NetworkPageClose()
		{
			isLocked = false;
			RefreshCC200s();
			RefreshPage();
			CC300.RefreshScheduleSP();
		}

		/// <summary>
		/// Any exception from indexing the unit or opening the page is swallowed. isLocked is set
		/// only after the page is created, so a failure leaves the window unlocked.
		/// </summary>
		private void ButtonZoneControl_Click(object sender, RoutedEventArgs e)
		{
			if (!isLocked)
			{
				try
				{
					if (CC300.dat.cc200[ActiveCC200] != null)
					{
						ZoneControl page = new ZoneControl(ActiveCC200);
						page.EvPropertiesPageClose += ZoneControlPageClose;
						isLocked = true; 
					}
				}
				catch
				{
				}
			}
		}

		private void ZoneControlPageClose()
		{
			isLocked = false;
		}

		/// <summary>
		/// Not gated by isLocked; opens the editor for this zone of the active unit in the current
		/// season.
		/// </summary>
		private void ScheduleEdit_Click(object sender, RoutedEventArgs e)
		{
			if (ActiveCC200 >= CC300.dat.cc200.Count) return;
			int zoneIdx = (int)((Button)sender).Tag;
			cc300.Schedule.Edit page = new cc300.Schedule.Edit(ActiveCC200, zoneIdx, CC300.dat.sysEnv.dat.ActiveSeason);
			page.EvScheduleEditPageClose += Win_EvScheduleEditPageClose;
		}

		private void Win_EvScheduleEditPageClose()
		{
			RefreshSchedules();
		}

		/// <summary>
		/// Zone rows first, then schedule text, then setup button visibility.
		/// </summary>
		private void RefreshPage()
		{
			RefreshZoneProperties();
			RefreshSchedules();
			RefreshControlButtons();
		}

		/// <summary>
		/// Fills rows below the active unit's zone count and blanks or hides the rest; nothing
		/// happens when ActiveCC200 is out of range.
		/// </summary>
		private void RefreshZoneProperties()
		{
			if (ActiveCC200 >= CC300.dat.cc200.Count)
			{
				return;
			}
			for (int i = 0; i < Core.Zone.MaxZones; i++)
			{
				if (i < CC300.dat.cc200[ActiveCC200].env.dat.MaxZones)
				{
					Id[i].Text = (i + 1).ToString();
					Label[i].Text = CC300.dat.cc200[ActiveCC200].zone.dat[i].name;
					spMode[i].IsVisible = true;
					RefreshModeButton(i);
					if (CC300.dat.cc200[ActiveCC200].zone.dat[i].tState == Zone.TState.ErrNone)
					{
						T[i].Text = CC300.dat.cc200[ActiveCC200].zone.dat[i].T.ToString() + "°C";
					}
					else
					{
						// Error markers replace the reading; any other non-ErrNone state leaves
						// the previous text in place.
						if (CC300.dat.cc200[ActiveCC200].zone.dat[i].tState == Zone.TState.ErrComms)
						{
							T[i].Text = "~~";
						}
						else if (CC300.dat.cc200[ActiveCC200].zone.dat[i].tState == Zone.TState.ErrInvalidHi)
						{
							T[i].Text = ">|";
						}
						else if (CC300.dat.cc200[ActiveCC200].zone.dat[i].tState == Zone.TState.ErrInvalidLo)
						{
							T[i].Text = "|<";
						}
					}
					SP[i].Text = CC300.dat.cc200[ActiveCC200].zone.dat[i].SPActive + "°C";
					if (CC300.dat.cc200[ActiveCC200].zone.dat[i].SrcType == Lannevio.Zone.SrcTypeDef.Sen)
					{
						SrLockout[i].IsChecked = CC300.dat.cc200[ActiveCC200].zone.dat[i].IsSensorLockout;
						SrLockout[i].IsVisible = true; 
					}
					else
					{
						// Non-sensor zones are written back as locked and their check box is
						// hidden, so the model changes here as well as the display.
						CC300.dat.cc200[ActiveCC200].zone.dat[i].IsSensorLockout = true;
						SrLockout[i].IsVisible = false;
					}
					// The setpoint is black only for a locked zone in ScheduleH mode; every other
					// case shows it in red.
					if (CC300.dat.cc200[ActiveCC200].zone.dat[i].mode == Zone.Modes.ScheduleH)
					{
						if (!CC300.dat.cc200[ActiveCC200].zone.dat[i].IsSensorLockout)
						{
							SP[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
						}
						else
						{
							SP[i].Foreground = new SolidColorBrush(Colors.Black, 1.0);
						}
					}
					else
					{
						SP[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
					}
					if (CC300.dat.cc200[ActiveCC200].zone.dat[i].IsHt)
					{
						StHt[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
						StHt[i].Text = "Ht";
					}
					else
					{
						StHt[i].Foreground = new SolidColorBrush(Colors.Black, 1.0);
						StHt[i].Text = "--";
					}
					if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleHC].IsEnabled)
					{
						if (CC300.dat.cc200[ActiveCC200].zone.dat[i].IsAC)
						{
							StCl[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
							StCl[i].Text = "Cl";
						}
						else
						{
							StCl[i].Foreground = new SolidColorBrush(Colors.Black, 1.0);
							StCl[i].Text = "--";
						}
					}
					if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.CardOut].IsEnabled)
					{
						if (CC300.dat.cc200[ActiveCC200].zone.dat[i].IsCardOutEnabled)
						{
							if (CC300.dat.cc200[ActiveCC200].zone.dat[i].IsCardOut)
							{
								StCardIn[i].Text = "Out";
							}
							else
							{
								StCardIn[i].Text = "In";
							}
						}
						else
						{
							StCardIn[i].Text = "";
						}
					}
					if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.WindowOpen].IsEnabled)
					{
						if (CC300.dat.cc200[ActiveCC200].zone.dat[i].IsWindowOpenEnabled)
						{
							if (CC300.dat.cc200[ActiveCC200].zone.dat[i].IsWindowOpen)
							{
								StWindowOpen[i].Foreground = new SolidColorBrush(Colors.Red, 1.0);
								StWindowOpen[i].Text = "Open";
							}
							else
							{
								StWindowOpen[i].Foreground = new SolidColorBrush(Colors.Black, 1.0);
								StWindowOpen[i].Text = "Closed";
							}
						}
						else
						{
							StWindowOpen[i].Text = "";
						}
					}
					ScheduleEdit[i].IsVisible = true;
					Status[i].IsVisible = true;
					// Status precedence is: probe error, then a running timer, then the tick mark.
					if (CC300.dat.cc200[ActiveCC200].zone.dat[i].tState != Zone.TState.ErrNone)
					{
						Status[i].Foreground = new SolidColorBrush(Colors.Orange, 1.0);
						Status[i].Content = "Err";
					}
					else if (CC300.dat.cc200[ActiveCC200].zone.dat[i].Tmr > 0)
					{
						Status[i].Foreground = new SolidColorBrush(Colors.Orange, 1.0);
						Status[i].Content = "T";
					}
					else
					{
						Status[i].Foreground = new SolidColorBrush(Colors.White, 1.0);
						Status[i].Content = "√";
					}
				}
				else
				{
					Id[i].Text = "";
					Label[i].Text = "";
					T[i].Text = "";
					SP[i].Text = "";
					spMode[i].IsVisible = false;
					StHt[i].Text = "";
					SrLockout[i].IsVisible = false;
					if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleHC].IsEnabled)
					{
						StCl[i].Text = "";
					}
					if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.CardOut].IsEnabled)
					{
						StCardIn[i].Text = "";
					}
					if (CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.WindowOpen].IsEnabled)
					{
						StWindowOpen[i].Text = "";
					}
					ScheduleEdit[i].IsVisible = false;
					Schedule[i].Text = "";
					Status[i].IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Marks each unit's port as available when its name exactly matches a serial port the
		/// system reports, then recreates one spacer and one button per unit, each tagged with its
		/// list index.
		/// </summary>
		private void RefreshCC200s()
		{
			string[] portNames = SerialPort.GetPortNames();
			SP_CC200?.Children.Clear(); 
			for (int i = 0; i < CC300.dat.cc200.Count; i++)
			{
				// Cleared first so that a port removed since the last check reads as unavailable.
				CC300.dat.cc200[i].IsComPortAvailable = false;
				for (int j = 0; j < portNames.Length; j++)
				{
					if (portNames[j] == CC300.dat.cc200[i].env.dat.port)
					{
						CC300.dat.cc200[i].IsComPortAvailable = true;
					}
				}
				TextBlock spacer = new TextBlock();
				spacer.Height = 10.0;
				SP_CC200?.Children.Add(spacer);
				Button button = new Button();
				button.Click += ViewCC200_Click;
				button.DoubleTapped += ViewCC200_DoubleTapped;
				button.Content = CC300.dat.cc200[i].env.dat.name;
				button.Width = SP_CC200ControlsWidth;
				button.Height = 30.0;
				button.HorizontalAlignment = HorizontalAlignment.Center;
				button.Tag = i;
				if (ActiveCC200 == i)
				{
					button.Foreground = new SolidColorBrush(Colors.OrangeRed, 1.0);
				}
				else
				{
					button.Foreground = new SolidColorBrush(Colors.Black, 1.0);
				}
				SP_CC200?.Children.Add(button);
			}
		}

		private void RefreshCC200Systems_Click(object sender, RoutedEventArgs e)
		{
			ActiveCC200 = (int)((Button)sender).Tag;
			RefreshPage();
		}

		/// <summary>
		/// Button position i in a zone row matches GMode[i], because both loops in Build apply the
		/// same filter in the same order. This method does no range check on ActiveCC200; its
		/// callers do.
		/// </summary>
		private void RefreshModeButton(int ZnIdx)
		{
			for (int i = 0; i < CC300.dat.sysEnv.ModesInUse(); i++)
			{
				int profileIdx = (int)GMode[i].Tag;
				if (CC300.dat.cc200[ActiveCC200].zone.dat[ZnIdx].mode == CC300.dat.sysEnv.dat.zoneModeProfiles[profileIdx].mode)
				{
					Mode[ZnIdx, i].Background = new SolidColorBrush(Colors.Navy, 1.0);
				}
				else
				{
					Mode[ZnIdx, i].Background = new SolidColorBrush(Colors.Transparent, 1.0);
				}
			}
		}

		/// <summary>
		/// Builds one line per zone for the active season. A slot with Sp 21 running from 6:30 to
		/// 8:00 renders as "21°C: 06:30 to 08:00/ ", and the D2 format pads each value to two
		/// digits.
		/// </summary>
		private void RefreshSchedules()
		{
			int season = (int)CC300.dat.sysEnv.dat.ActiveSeason;
			if (ActiveCC200 >= CC300.dat.cc200.Count)
			{
				return;
			}
			for (int zoneIdx = 0; zoneIdx < Core.Zone.MaxZones; zoneIdx++)
			{
				if (zoneIdx < CC300.dat.cc200[ActiveCC200].env.dat.MaxZones)
				{
					string text = "";
					if (CC300.dat.cc200[ActiveCC200].Schedule.znTimeSlots[season, zoneIdx].Count == 0)
					{
						text = "No Schedule";
					}
					else
					{
						for (int i = 0; i < CC300.dat.cc200[ActiveCC200].Schedule.znTimeSlots[season, zoneIdx].Count; i++)
						{
							text = text
								+ CC300.dat.cc200[ActiveCC200].Schedule.znTimeSlots[season, zoneIdx].slot[i].Sp.ToString("D2")
								+ "°C: "
								+ CC300.dat.cc200[ActiveCC200].Schedule.znTimeSlots[season, zoneIdx].slot[i].SHr.ToString("D2")
								+ ":"
								+ CC300.dat.cc200[ActiveCC200].Schedule.znTimeSlots[season, zoneIdx].slot[i].SMn.ToString("D2")
								+ " to "
								+ CC300.dat.cc200[ActiveCC200].Schedule.znTimeSlots[season, zoneIdx].slot[i].EHr.ToString("D2")
								+ ":"
								+ CC300.dat.cc200[ActiveCC200].Schedule.znTimeSlots[season, zoneIdx].slot[i].EMn.ToString("D2")
								+ "/ ";
						}
					}
					Schedule[zoneIdx].Text = text;
				}
			}
		}

		/// <summary>
		/// Environment and Network are hidden while the key is enabled, unless isValidPassword is
		/// set.
		/// </summary>
		private void RefreshControlButtons()
		{
			ButtonEnv.IsVisible = !CC300.dat.sysEnv.dat.IsKeyEnabled || isValidPassword;
			ButtonNetwork.IsVisible = !CC300.dat.sysEnv.dat.IsKeyEnabled || isValidPassword;
		}

		/// <summary>
		/// Build depends on BaseGrid, which is only found after the XAML has loaded.
		/// </summary>
		public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
		{
			if (loadXaml)
			{
				AvaloniaXamlLoader.Load(this);
			}
			BaseGrid = this.FindControl<Grid>("BaseGrid");
		}
	}
}
