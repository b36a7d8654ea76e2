/*
 * Shows one editable column per zone (number, label text box and type combo box) for the CC200
 * unit at a given index, and uploads that unit's zone data in steps driven by its events.
 * Upload_Click starts by calling UploadZoneNumber. Each modbusMasterRcvdEv then sends one zone
 * label after another and finally the types, and the next pingCompleteEv marks the upload done.
 * Refresh redraws the columns from the unit's stored data after each step. On closing, the fields
 * are copied back, both handlers are removed, the data is saved and EvCC200PageClose is raised.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using System;
using Utils;
using Lannevio;
using System.ComponentModel;

namespace cc300.Setup
{
    public partial class CC200 : Window
    {
        /// <summary>
        /// Upload steps in order; in Done, receive events are ignored until Upload_Click resets the
        /// step to Zones.
        /// </summary>
        private enum SMUpload { Zones, Labels, Types, Done };
        private SMUpload smUpload = SMUpload.Zones;
        /// <summary>
        /// ZnIdx is the zone whose label was sent last during the Labels step; cc200Idx selects the
        /// unit in CC300.dat.cc200 for every read and write here.
        /// </summary>
        private int ZnIdx = 0, cc200Idx;
        public event PageClose EvCC200PageClose;
        /// <summary>
        /// Sized to Core.Zone.MaxZones so every possible column exists; Refresh hides the ones past
        /// the unit's own zone count.
        /// </summary>
        private TextBlock []ZnId;
        private TextBox []ZnLabel;
        private ComboBox[] ZnType;

        public CC200() { }
        public CC200(int CC200Idx)
        {
            // Stored first because Refresh and both event handlers index the unit with it.
            cc200Idx = CC200Idx;
            InitializeComponent();
            this.Icon = UI.WinIcon();
            MinHeight = 770;
            MinWidth = 580;

            Grid baseGrid = this.FindControl<Grid>("BaseGrid");
            UI.GridBuild(baseGrid, "Environment", UI.GridType.CC300, false, false, false, false, 0);

            ZnId = new TextBlock[Core.Zone.MaxZones];
            ZnLabel = new TextBox[Core.Zone.MaxZones];
            ZnType = new ComboBox[Core.Zone.MaxZones];

            // Removed again in CC200_Closing, so the unit stops calling this window once it
            // closes.
            CC300.dat.cc200[CC200Idx].modbusMasterRcvdEv += CC200_modbusMasterRcvdEv;
            CC300.dat.cc200[CC200Idx].pingCompleteEv += CC200_pingCompleteEv;

            Button buttonUpload = UI.Button(2, 6, baseGrid, new[] { "IBase", "ISetup", "IStd" }, "Upload");
            buttonUpload.Click += Upload_Click;

            // Labels sit three rows below the numbers and types twelve rows below the labels: with
            // y1 = 6 that gives rows 9 and 21.
            int y1 = 6;
            int y2 = y1 + 3;
            int y3 = y2 + 12;

            int x = 5;
            int width = 3;

            for (int i = 0; i < Core.Zone.MaxZones; i++)
            {
                // The first pass also places the row headers in column 5 and moves x on, so zone n
                // (counting from 1) lands in column 5 + 3n, e.g. zone 1 in column 8.
                if (i == 0)
                {
                    UI.TextBlock(x, y2, baseGrid, new[] { "IBase", "ISetup", "IHdr" }, "Label");
                    UI.TextBlock(x, y3, baseGrid, new[] { "IBase", "ISetup", "IHdr" }, "Type");
                    x = x + width;

                }
                ZnId[i] = UI.TextBlock(x, y1, baseGrid, new[] { "IBase", "ISetup", "IStd" }, (i + 1).ToString());

                ZnLabel[i] = UI.TextBox(x, y2, baseGrid, new[] { "IBase", "ISetup", "IStd" }, CC300.dat.cc200[CC200Idx].zone.dat[i].name);
                // The stored type's numeric value is used as the selected index, and CC200_Closing
                // casts the index back the same way.
                ZnType[i] = UI.ComboBox(x, y3, baseGrid, Enumeration.GetEnumList<Lannevio.Zone.Type>(), new[] { "IBase", "ISetup", "IStd" }, (int)CC300.dat.cc200[CC200Idx].zone.dat[i].type);
                ZnType[i].Height = 28;

                x = x + width;
            }

            this.Closing += CC200_Closing;

            // Queued before Show so columns beyond the unit's zone count get hidden.
            Refresh();
            this.Show();

            return;
        }
        /// <summary>
        /// Runs its work through the UI dispatcher because the unit's events also call it. Columns
        /// below env.dat.MaxZones are shown and reloaded from the stored names and types, which
        /// overwrites any unsaved edits there; the rest are hidden.
        /// </summary>
        private async void Refresh()
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                for (int i = 0; i < Core.Zone.MaxZones; i++)
                {
                    if (i < CC300.dat.cc200[cc200Idx].env.dat.MaxZones)
                    {
                        ZnId[i].IsVisible = true;
                        ZnLabel[i].IsVisible = true;
                        ZnLabel[i].Text = CC300.dat.cc200[cc200Idx].zone.dat[i].name;
                        ZnType[i].IsVisible = true;
                        ZnType[i].SelectedIndex = (int)CC300.dat.cc200[cc200Idx].zone.dat[i].type;
                    }
                    else
                    {
                        ZnId[i].IsVisible = false;
                        ZnLabel[i].IsVisible = false;
                        ZnType[i].IsVisible = false;

                    }

                }

            });
        }
        /// <summary>
        /// From Zones, the first reply sends label 0; in Labels, each reply sends the next label
        /// until ZnIdx + 1 reaches MaxZones, and then the types. With MaxZones 3, replies send
        /// labels 0, 1 and 2, then the types. Only pingCompleteEv ends the Types step.
        /// </summary>
        private void CC200_modbusMasterRcvdEv()
        {
            if (smUpload == SMUpload.Done)
            {
                return;
            }

            if (smUpload == SMUpload.Zones)
            {
                smUpload = SMUpload.Labels;
                CC300.dat.cc200[cc200Idx].UploadZoneLabel(ZnIdx = 0);
            }
            else if (smUpload == SMUpload.Labels)
            {
                if (ZnIdx + 1 < CC300.dat.cc200[cc200Idx].env.dat.MaxZones)
                {
                    ZnIdx++;
                    CC300.dat.cc200[cc200Idx].UploadZoneLabel(ZnIdx);

                }
                else
                {
                    smUpload = SMUpload.Types;
                    CC300.dat.cc200[cc200Idx].UploadZoneTypes();
                }

            }

            Refresh();

            return;
        }
        private void CC200_pingCompleteEv()
        {
            // the reply with the types ends the upload: the fields then keep the user's edits
            if (smUpload == SMUpload.Types)
            {
                smUpload = SMUpload.Done;
                Refresh();
            }
        }
        /// <summary>
        /// Restarts from Zones even while an upload is running; the first reply then starts the
        /// label uploads.
        /// </summary>
        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            if (CC300.dat.cc200[cc200Idx] != null)
            {
                smUpload = SMUpload.Zones;
                CC300.dat.cc200[cc200Idx].UploadZoneNumber();
            }

            return;
        }
        /// <summary>
        /// Every MaxZones column is written back, hidden ones included, before the handlers are
        /// removed and the data is saved.
        /// </summary>
        void CC200_Closing(object sender, CancelEventArgs e)
        {
            for (int i = 0; i < Core.Zone.MaxZones; i++)
            {
                CC300.dat.cc200[cc200Idx].zone.dat[i].name = ZnLabel[i].Text;
                CC300.dat.cc200[cc200Idx].zone.dat[i].type = (Lannevio.Zone.Type)ZnType[i].SelectedIndex;

            }

            CC300.dat.cc200[cc200Idx].modbusMasterRcvdEv -= CC200_modbusMasterRcvdEv;
            CC300.dat.cc200[cc200Idx].pingCompleteEv -= CC200_pingCompleteEv;
            CC300.Save();

            if (EvCC200PageClose != null)
                EvCC200PageClose();

            return;
        }

    }
}
