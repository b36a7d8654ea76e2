/*
 * Headless Avalonia tests that drive the cc300 windows and setup pages through TestApp's static
 * helpers, then check both the controls shown and the model held in CC300.dat. Each test first
 * resets the shared static state with Fresh or FreshWithController, whose argument matches the
 * number of zone rows the test later expects to see. Many tests call CC300.Init after a change to
 * prove the value survives a reload from the settings file. Dispatcher.UIThread.RunJobs follows
 * closes and clicks where queued UI work must finish before the asserts.
 */
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Xunit;
using static cc300.Tests.TestApp;

namespace cc300.Tests
{
    public class AppTests
    {
        /// <summary>
        /// Mode buttons are told apart by the ICC300 class, and their Tag is 100 times the row plus
        /// the mode. Row 0 acts on all zones, so Tag 100 + PreHeat is zone 2's PreHeat button.
        /// </summary>
        private static Button[] ModeButtons(Window win)
        {
            return All<Button>(win).Where(b => b.Classes.Contains("ICC300")).ToArray();
        }

        [AvaloniaFact]
        public void MainWindow_ShowsSidePanelModesTheControllersZonesAndUnregisteredStatus()
        {
            FreshWithController(5);
            MainWindow win = new MainWindow();
            win.Show();
            foreach (string name in new[] { "Register", "Plant Room", "Key", "Environment", "Network", "Zone Control" })
            {
                Assert.True(Button(win, name).IsVisible, name);
            }
            Assert.Equal(3, CC300.dat.sysEnv.ModesInUse());
            // 3 modes in use times 33 rows (one all-zones row plus 32 zone rows, matching the 32
            // Edit buttons) gives 99 buttons.
            Assert.Equal(3 * 33, ModeButtons(win).Length);
            Button[] edit = All<Button>(win).Where(b => (b.Content as string) == "Edit").ToArray();
            Assert.Equal(32, edit.Length);
            // All 32 Edit buttons exist, but only the controller's 5 zones show theirs.
            Assert.Equal(5, edit.Count(b => b.IsVisible));
            // The notice is polled with WaitFor rather than checked at once, since it may only
            // appear after Show returns.
            Assert.True(WaitFor(() => All<TextBlock>(win).Any(t => t.Text == "<Unregistered Application.>")));
            Assert.Contains(All<TextBlock>(win), t => t.Text == System.DateTime.Now.ToString("ddd, dd MMM yyyy"));
            Assert.False(SysEnv.IsRegistered);
        }

        [AvaloniaFact]
        public void Register_RefusesAWrongNumberAndText()
        {
            Fresh();
            Setup.Register page = new Setup.Register();
            TextBox[] boxes = All<TextBox>(page).ToArray();
            // The first box shows the machine's MAC address and the second takes the registration
            // code.
            Assert.Equal(SysEnv.GetMacAddress().ToString(), boxes[0].Text);
            boxes[1].Text = "1";
            // A number that is wrong gives "Invalid Code.", while text that is not a number gives
            // "Invalid Entry.".
            Click(Button(page, "Register"));
            Assert.Contains(All<TextBlock>(page), t => t.Text == "Invalid Code.");
            boxes[1].Text = "abc";
            Click(Button(page, "Register"));
            Assert.Contains(All<TextBlock>(page), t => t.Text == "Invalid Entry.");
            Assert.False(SysEnv.IsRegistered);
        }

        [AvaloniaFact]
        public void Key_ChecksThePasswordSavesANewKeyAndHidesSetup()
        {
            Fresh();
            Setup.Key page = new Setup.Key();
            TextBox[] boxes = All<TextBox>(page).ToArray();
            Button save = Button(page, "Save");
            boxes[0].Text = "wrong";
            Click(save);
            Assert.Contains(All<TextBlock>(page), t => t.Text == "Invalid Password");
            boxes[0].Text = "Password";
            All<CheckBox>(page).Single().IsChecked = true;
            Click(save);
            Assert.Contains(All<TextBlock>(page), t => t.Text == "'Enable Key' Saved.");
            // With the right password, a new key shorter than 8 characters is refused and the
            // stored key stays "Password". The 9-character key that follows is accepted.
            boxes[1].Text = "short";
            Click(save);
            Assert.Contains(All<TextBlock>(page), t => t.Text == "New Key must be at least 8 characters long.");
            Assert.Equal("Password", CC300.dat.sysEnv.dat.Key);
            boxes[1].Text = "Longer123";
            Click(save);
            Assert.Contains(All<TextBlock>(page), t => t.Text == "New Password and 'Enable Key' Saved.");

            // After a reload the new key is kept, and with the key enabled the main window hides
            // Environment and Network but still shows Key.
            CC300.Init();
            Assert.Equal("Longer123", CC300.dat.sysEnv.dat.Key);
            MainWindow win = new MainWindow();
            win.Show();
            Assert.True(Button(win, "Key").IsVisible);
            Assert.False(Button(win, "Environment").IsVisible);
            Assert.False(Button(win, "Network").IsVisible);
        }

        [AvaloniaFact]
        public void Environment_ChangesApplyOnCloseAndAddTheModeColumn()
        {
            FreshWithController(4);
            MainWindow win = new MainWindow();
            win.Show();
            Click(Button(win, "Environment"));
            Setup.Env env = Last<Setup.Env>();
            Assert.Equal(14, All<CheckBox>(env).Count());
            All<CheckBox>(env).Single(c => (c.Content as string) == "On 1 Hour").IsChecked = true;
            // Combos whose first item does not end in °C are the non-temperature lists, and the
            // one at index OnTMins is On-for-minutes' time. It starts at 20.
            ComboBox onT = All<ComboBox>(env).Where(c => !((string)c.Items[0]).EndsWith("°C")).ElementAt((int)Zone.Modes.OnTMins);
            Assert.Equal("20", ((string)onT.SelectedItem).Trim());
            onT.SelectedIndex = 25;
            string picked = ((string)onT.SelectedItem).Trim();
            // Changes take effect on close, and RunJobs lets the close handling finish before the
            // profiles are read.
            env.Close();
            Dispatcher.UIThread.RunJobs();

            SysEnv.ZoneModeProfile schedule = CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.ScheduleH];
            Assert.True(CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.On1Hr].IsEnabled);
            // The Schedule profile keeps 21, 18 and 4, so only the edited profiles change.
            Assert.Equal((21, 18, 4), (schedule.SP, schedule.SP_OFF, schedule.SB));
            Assert.Equal(picked, CC300.dat.sysEnv.dat.zoneModeProfiles[(int)Zone.Modes.OnTMins].TMins.ToString());
            // Enabling On 1 Hour raises the modes in use from 3 to 4, adding a column: 4 times 33
            // gives 132.
            Assert.Equal(4 * 33, ModeButtons(win).Length);
        }

        [AvaloniaFact]
        public void ZoneControl_SavesCardOutAndWindowOpenAcrossARestart()
        {
            FreshWithController(3);
            MainWindow win = new MainWindow();
            win.Show();
            Click(Button(win, "Zone Control"));
            Setup.ZoneControl page = Last<Setup.ZoneControl>();
            // There are two check boxes per zone row (card out, window open) and four combos. In
            // each row, combo 1 is the card-in port and combo 2 the window-open input. Index 5 is
            // zone 3's window-open box and index 10 is its window-open combo.
            CheckBox[] enables = All<CheckBox>(page).ToArray();
            ComboBox[] combos = All<ComboBox>(page).ToArray();
            enables[0].IsChecked = true;
            // A combo's index equals the stored value: index 3 gives PortCardIn 3, and later index
            // 5 gives IOWindowOpen 5.
            combos[1].SelectedIndex = 3;
            enables[2 * 2 + 1].IsChecked = true;
            combos[2 * 4 + 2].SelectedIndex = 5;
            // No RunJobs follows this close, so the reload below relies on the save having
            // happened within Close.
            page.Close();

            CC300.Init();
            Zone.Dat[] zones = CC300.dat.cc200[0].zone.dat;
            Assert.True(zones[0].IsCardOutEnabled);
            Assert.Equal(3, zones[0].PortCardIn);
            Assert.True(zones[2].IsWindowOpenEnabled);
            Assert.Equal(5, zones[2].IOWindowOpen);
            // Zone 2 was not touched, so its card out stays off.
            Assert.False(zones[1].IsCardOutEnabled);
        }

        [AvaloniaFact]
        public void ZoneRows_ModeButtonsSensorLockAndStatus()
        {
            // with no controller yet, the rows' buttons are there but do nothing
            Fresh();
            MainWindow empty = new MainWindow();
            empty.Show();
            // These clicks on the all-zones row, zone 2's PreHeat and "!" only have to go through
            // without an exception.
            Click(ModeButtons(empty).First(b => (int)b.Tag == (int)Zone.Modes.ScheduleH));
            Click(ModeButtons(empty).First(b => (int)b.Tag == 100 + (int)Zone.Modes.PreHeat));
            Click(Button(empty, "!"));
            empty.Close();

            CC200 cc200 = FreshWithController(3);
            // Zone 1 is given a sensor source and saved before the window opens, so the window is
            // built from it.
            cc200.zone.dat[0].SrcType = Lannevio.Zone.SrcTypeDef.Sen;
            CC300.Save();
            MainWindow win = new MainWindow();
            win.Show();
            Zone.Dat[] zones = CC300.dat.cc200[0].zone.dat;

            Button preHeatZone2 = ModeButtons(win).Single(b => (int)b.Tag == 100 + (int)Zone.Modes.PreHeat);
            Click(preHeatZone2);
            Assert.Equal(Zone.Modes.PreHeat, zones[1].mode);
            // PreHeat starts zone 2's timer at 20 and marks its button navy.
            Assert.Equal(20, zones[1].Tmr);
            Assert.Equal(Colors.Navy, ((SolidColorBrush)preHeatZone2.Background).Color);
            // One controller run gives zone 2 an active set point of 20 and zone 1 one of 15.
            CC300.dat.cc200[0].Run();
            Assert.Equal(20, zones[1].SPActive);
            Assert.Equal(15, zones[0].SPActive);

            // The all-zones ScheduleH button puts every zone in ScheduleH and clears zone 2's
            // timer back to 0.
            Click(ModeButtons(win).First(b => (int)b.Tag == (int)Zone.Modes.ScheduleH));
            Assert.All(zones, z => Assert.Equal(Zone.Modes.ScheduleH, z.mode));
            Assert.Equal(0, zones[1].Tmr);

            // The first visible ticked box is taken as zone 1's sensor lock. It is clicked with
            // real pointer events at (6, 6) inside it, not by setting IsChecked, so the change
            // comes through the same input path as a user's click.
            CheckBox lockZone1 = All<CheckBox>(win).First(c => c.IsVisible && c.IsChecked == true);
            Point p = lockZone1.TranslatePoint(new Point(6, 6), win).Value;
            win.MouseDown(p, MouseButton.Left);
            win.MouseUp(p, MouseButton.Left);
            Dispatcher.UIThread.RunJobs();
            Assert.False(zones[0].IsSensorLockout);

            // The √ button opens zone 1's status window, whose text must report the sensor as
            // unlocked.
            Click(All<Button>(win).First(b => (b.Content as string) == "√"));
            Assert.True(WaitFor(() => Opened.Any(w => w.Title == "Status Zone 1")));
            Window box = Opened.Last(w => w.Title == "Status Zone 1");
            Assert.Contains(Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(box).OfType<TextBox>(),
                t => (t.Text ?? "").Contains("Sensor is Unlocked."));
        }

        [AvaloniaFact]
        public void Settings_AnUnreadableFileIsKeptAsideAndAFailedSaveIsShown()
        {
            Fresh();
            string file = Model.Path.Get() + "cc300.Dat";
            // An empty settings file still leaves Init with a usable CC300.dat.
            File.WriteAllText(file, "");
            CC300.Init();
            Assert.NotNull(CC300.dat);
            // Cut-off JSON makes Init open a cc300 message window, and after the next Save the
            // unreadable text is found kept in cc300.Dat.bad.
            File.WriteAllText(file, "{\"sysEnv\":");
            CC300.Init();
            Assert.True(WaitFor(() => Opened.Any(w => w.Title == "cc300")));
            CC300.Save();
            Assert.Equal("{\"sysEnv\":", File.ReadAllText(file + ".bad"));

            // A directory in the file's place makes Save fail. Opened is cleared first so the
            // earlier message cannot satisfy the wait, and finally removes the directory so later
            // tests can write the file.
            File.Delete(file);
            Directory.CreateDirectory(file);
            Opened.Clear();
            try
            {
                CC300.Save();
                Assert.True(WaitFor(() => Opened.Any(w => w.Title == "cc300")));
            }
            finally
            {
                Directory.Delete(file);
            }
        }

        [AvaloniaFact]
        public void MainWindow_SeasonListSwitchesTheScheduleAndClosingSavesTheSize()
        {
            CC200 cc200 = FreshWithController(2);
            // Summer gets one slot for zone 1 (23°C, 07:00 to 09:15) and none for zone 2. The
            // season in use at the start shows two 20°C slots from 00:00 to 00:00.
            ZoneSchedule.ZnTimeSlots summer = cc200.Schedule.znTimeSlots[(int)ZoneSchedule.seasons.Summer, 0];
            summer.Count = 1;
            summer.slot[0].Sp = 23;
            summer.slot[0].SHr = 7;
            summer.slot[0].EHr = 9;
            summer.slot[0].EMn = 15;
            cc200.Schedule.znTimeSlots[(int)ZoneSchedule.seasons.Summer, 1].Count = 0;
            CC300.Save();
            MainWindow win = new MainWindow();
            win.Show();
            Assert.Contains(All<TextBlock>(win), t => t.Text == "20°C: 00:00 to 00:00/ 20°C: 00:00 to 00:00/ ");

            // Picking Summer sets ActiveSeason and redraws the rows: zone 1 shows its slot and
            // zone 2 shows "No Schedule".
            All<ComboBox>(win).Single(c => c.Items.Contains("Summer")).SelectedIndex = (int)ZoneSchedule.seasons.Summer;
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(ZoneSchedule.seasons.Summer, CC300.dat.sysEnv.dat.ActiveSeason);
            Assert.Contains(All<TextBlock>(win), t => t.Text == "23°C: 07:00 to 09:15/ ");
            Assert.Contains(All<TextBlock>(win), t => t.Text == "No Schedule");

            // Closing stores the window width, and after a reload both the width of 1800 and
            // Summer are kept; a new window selects Summer again.
            win.Width = 1800;
            win.Close();
            CC300.Init();
            Assert.Equal(1800, CC300.dat.sysEnv.dat.MainPageWidth);
            Assert.Equal(ZoneSchedule.seasons.Summer, CC300.dat.sysEnv.dat.ActiveSeason);
            MainWindow restarted = new MainWindow();
            restarted.Show();
            Assert.Equal("Summer", All<ComboBox>(restarted).Single(c => c.Items.Contains("Summer")).SelectedItem);
            restarted.Close();
        }

        [AvaloniaFact]
        public void ScheduleEdit_SavesSlotsAndTheControllerTakesTheirSetPoint()
        {
            FreshWithController(3);
            MainWindow win = new MainWindow();
            win.Show();
            CC200 cc200 = CC300.dat.cc200[0];
            // Zone 3 is put in ScheduleH so the run below takes its set point from the schedule.
            cc200.zone.dat[2].mode = Zone.Modes.ScheduleH;
            Click(All<Button>(win).Where(b => (b.Content as string) == "Edit").ElementAt(2));
            Schedule.Edit edit = Last<Schedule.Edit>();
            ComboBox[] combos = All<ComboBox>(edit).ToArray();
            // Combo 0 sets the slot count, so index 2 gives two slots. Each slot then has five
            // combos (set point, start hour, start minute, end hour, end minute), and an index
            // equals its value.
            combos[0].SelectedIndex = 2;
            int[] first = { 21, 0, 0, 23, 59 }, second = { 18, 17, 0, 22, 30 };
            for (int i = 0; i < 5; i++)
            {
                combos[1 + i].SelectedIndex = first[i];
                combos[6 + i].SelectedIndex = second[i];
            }
            edit.Close();
            Dispatcher.UIThread.RunJobs();

            // The edit is stored under the Winter season, for zone index 2.
            ZoneSchedule.ZnTimeSlots slots = cc200.Schedule.znTimeSlots[(int)ZoneSchedule.seasons.Winter, 2];
            Assert.Equal(2, slots.Count);
            Assert.Equal((18, 17, 0, 22, 30), (slots.slot[1].Sp, slots.slot[1].SHr, slots.slot[1].SMn, slots.slot[1].EHr, slots.slot[1].EMn));
            Assert.Contains(All<TextBlock>(win), t => t.Text == "21°C: 00:00 to 23:59/ 18°C: 17:00 to 22:30/ ");
            cc200.Run();
            System.TimeOnly now = System.TimeOnly.FromDateTime(System.DateTime.Now);
            // The result depends on the wall clock: between 17:00 and 22:30 inclusive the second
            // slot wins with 18, otherwise it is 21. For example, 18:00 gives 18 and 08:00 gives
            // 21.
            int expected = now >= new System.TimeOnly(17, 0) && now <= new System.TimeOnly(22, 30) ? 18 : 21;
            Assert.Equal(expected, cc200.zone.dat[2].SPActive);

            // The reload shows the first slot's 21°C was written to the settings file.
            CC300.Init();
            Assert.Equal(21, CC300.dat.cc200[0].Schedule.znTimeSlots[(int)ZoneSchedule.seasons.Winter, 2].slot[0].Sp);
        }
    }
}
