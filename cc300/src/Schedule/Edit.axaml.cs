/*
 * Opens a window for editing one zone's time slots for one season of one controller; the
 * constructor builds it and shows it at once. A slot-count picker decides how many slot rows
 * Refresh shows, and each row has set-point, start and end pickers. When the window closes,
 * Edit_Closing copies every row back into the stored slots, calls CC300.Save, sets
 * IsRefreshScheduleSp and raises EvScheduleEditPageClose.
 */
using Avalonia.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using Utils;

namespace cc300.Schedule
{
    public partial class Edit : Window
    {
        public event Setup.PageClose EvScheduleEditPageClose;
        private readonly int cc200Idx, zoneIdx, season;
        private ComboBox Slots;
        private TextBlock[] SlotLabel;
        private ComboBox[] SP, SHr, SMn, EHr, EMn;

        public Edit(int _cc200Idx, int _zoneIdx, ZoneSchedule.seasons _season)
        {
            cc200Idx = _cc200Idx;
            zoneIdx = _zoneIdx;
            // The season is kept as its int value because it indexes the first dimension of
            // znTimeSlots.
            season = (int)_season;
            InitializeComponent();
            Icon = UI.WinIcon();
            MinHeight = 480;
            MinWidth = 760;

            SysEnv.Dat sys = CC300.dat.sysEnv.dat;
            // ZnTimeSlots and Slot are classes, so this is the stored schedule object itself,
            // which Edit_Closing later writes into.
            ZoneSchedule.ZnTimeSlots slots = CC300.dat.cc200[cc200Idx].Schedule.znTimeSlots[season, zoneIdx];
            UI.GridBuild(BaseGrid, "Schedule", UI.GridType.CC300, false, false, false, false, 0);
            // For zoneIdx 2 in Winter the title reads "Schedule - Zone 3 - Winter", because zones
            // are shown counting from 1.
            Title = "Schedule - Zone " + (zoneIdx + 1) + " - " + _season;
            UI.TextBlock(3, 2, BaseGrid, new[] { "IBase", "ISetup", "IHdr" },
                "Zone " + (zoneIdx + 1) + ": " + CC300.dat.cc200[cc200Idx].zone.dat[zoneIdx].name + " (" + _season + ")");
            UI.TextBlock(6, 2, BaseGrid, new[] { "IBase", "ISetup", "IStd" }, "Slots");
            Slots = UI.ComboBox(6, 6, BaseGrid, UI.ListIdx(ZoneSchedule.TimeSlotMax + 1, false, "", ""), new[] { "IBase", "ISetup", "IShort" }, slots.Count);
            // Changing the slot count only shows or hides rows; nothing is stored until the window
            // closes.
            Slots.SelectionChanged += (s, e) => Refresh();

            int row = 10;
            UI.TextBlock(row, 6, BaseGrid, new[] { "IBase", "ISetup", "IHdr" }, "SP");
            UI.TextBlock(row, 12, BaseGrid, new[] { "IBase", "ISetup", "IHdr" }, "Start");
            UI.TextBlock(row, 24, BaseGrid, new[] { "IBase", "ISetup", "IHdr" }, "End");
            List<string> listSP = UI.ListSP(sys.MaxSP + 1, sys.MinSP);
            SlotLabel = new TextBlock[ZoneSchedule.TimeSlotMax];
            SP = new ComboBox[ZoneSchedule.TimeSlotMax];
            SHr = new ComboBox[ZoneSchedule.TimeSlotMax];
            SMn = new ComboBox[ZoneSchedule.TimeSlotMax];
            EHr = new ComboBox[ZoneSchedule.TimeSlotMax];
            EMn = new ComboBox[ZoneSchedule.TimeSlotMax];
            // All TimeSlotMax rows are built at once, three grid rows apart, with slot 1 at row 13
            // and slot 5 at row 25, so Refresh only has to toggle visibility.
            for (int i = 0; i < ZoneSchedule.TimeSlotMax; i++)
            {
                row += 3;
                ZoneSchedule.ZnTimeSlots.Slot slot = slots.slot[i];
                SlotLabel[i] = UI.TextBlock(row, 2, BaseGrid, new[] { "IBase", "ISetup", "IStd" }, "Slot " + (i + 1));
                // The set-point list starts at MinSP, so the stored value is passed less MinSP.
                // With MinSP 5, a Sp of 20 is passed as 15, and Edit_Closing adds the 5 back to
                // the selected index.
                SP[i] = UI.ComboBox(row, 6, BaseGrid, listSP, new[] { "IBase", "ISetup", "IShort" }, slot.Sp - sys.MinSP);
                SHr[i] = UI.ComboBox(row, 12, BaseGrid, UI.Hrs(), new[] { "IBase", "ISetup", "IShort" }, slot.SHr);
                SMn[i] = UI.ComboBox(row, 17, BaseGrid, UI.Mins(), new[] { "IBase", "ISetup", "IShort" }, slot.SMn);
                EHr[i] = UI.ComboBox(row, 24, BaseGrid, UI.Hrs(), new[] { "IBase", "ISetup", "IShort" }, slot.EHr);
                EMn[i] = UI.ComboBox(row, 29, BaseGrid, UI.Mins(), new[] { "IBase", "ISetup", "IShort" }, slot.EMn);
            }
            Refresh();
            Closing += Edit_Closing;
            Show();
        }

        private void Refresh()
        {
            // Rows whose index is below the selected count are shown. A count of 2 shows slots 1
            // and 2 and hides slots 3 to 5; with no selection (index -1) every row is hidden.
            for (int i = 0; i < ZoneSchedule.TimeSlotMax; i++)
            {
                bool isVisible = i < Slots.SelectedIndex;
                SlotLabel[i].IsVisible = isVisible;
                SP[i].IsVisible = isVisible;
                SHr[i].IsVisible = isVisible;
                SMn[i].IsVisible = isVisible;
                EHr[i].IsVisible = isVisible;
                EMn[i].IsVisible = isVisible;
            }
        }

        private void Edit_Closing(object sender, CancelEventArgs e)
        {
            ZoneSchedule.ZnTimeSlots slots = CC300.dat.cc200[cc200Idx].Schedule.znTimeSlots[season, zoneIdx];
            slots.Count = Slots.SelectedIndex;
            // Every row is written back, hidden ones too, so a hidden slot keeps whatever its
            // pickers held, which is the loaded value unless it was changed before being hidden.
            for (int i = 0; i < ZoneSchedule.TimeSlotMax; i++)
            {
                slots.slot[i].Sp = SP[i].SelectedIndex + CC300.dat.sysEnv.dat.MinSP;
                slots.slot[i].SHr = SHr[i].SelectedIndex;
                slots.slot[i].SMn = SMn[i].SelectedIndex;
                slots.slot[i].EHr = EHr[i].SelectedIndex;
                slots.slot[i].EMn = EMn[i].SelectedIndex;
            }
            CC300.Save();
            CC300.dat.cc200[cc200Idx].IsRefreshScheduleSp = true;
            EvScheduleEditPageClose?.Invoke();
        }
    }
}
