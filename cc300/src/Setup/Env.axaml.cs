/*
 * Builds a fixed-size window with one column per zone mode profile in CC300.dat.sysEnv. Each
 * column shows an enable check box, an icon, a set point, timer minutes and a description, and the
 * first column also has setpoint-off and setback pickers. The constructor loads the controls once
 * from the profiles, and nothing is written back while the window is open. Env_Closing copies each
 * control's state into the profiles, saves through CC300.Save and raises EvEnvPageClose.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using System;
using Utils;
using Core;
using Newtonsoft.Json;
using Lannevio;
using System.ComponentModel;

namespace cc300.Setup
{
    public partial class Env : Window
    {
        public event PageClose EvEnvPageClose;
        private CheckBox[] CheckBoxIsEnabled;
        private Image[] ModeButtonImg;
        private TextBlock[] LabelSP, Description, LabelTMin;
        private ComboBox[] SP, TMin;

        /// <summary>
        /// Single controls created only with the first column; on close their values go to profiles
        /// 0 and 1.
        /// </summary>
        private ComboBox SP_Off, SB;

        private ComboBox[] IOCardIN, PortCardIn, IOWindowOpen, PortWindowOpen;
        

        public Env()
        {
            InitializeComponent();
            this.Icon = UI.WinIcon();

            MaxHeight = 700;
            MinHeight = 700;
            MaxWidth = 1500;
            MinWidth = 1500;


            Grid baseGrid = this.FindControl<Grid>("BaseGrid");
            UI.GridBuild(baseGrid, "Environment", UI.GridType.CC300, false, false, false, false, 0);

            // Each row is an offset from the one before, so moving one shifts all below it: from
            // row 2 come Irow 10, row2 15, SBrow 19, TMinRow 25, IOrow 31, OProw 37, SBValrow 41
            // and Commentrow 47.
            int row = 2;
            int Irow = row + 8;
            int row2 = Irow + 5;
            int SBrow = row2 + 4;
            int TMinRow = SBrow + 6;
            int IOrow = TMinRow + 6;
            int OProw = IOrow + 6;
            int SBValrow = OProw + 4;
            int Commentrow = SBValrow + 6;

            int x = 5;
            int x2 = x;
            int width = 3;

            CheckBoxIsEnabled = new CheckBox[Zone.MaxMode];
            ModeButtonImg = new Image[Zone.MaxMode];
            LabelSP = new TextBlock[Zone.MaxMode];
            SP = new ComboBox[Zone.MaxMode];

            LabelTMin = new TextBlock[Zone.MaxMode];
            TMin = new ComboBox[Zone.MaxMode];
            
            Description = new TextBlock[Zone.MaxMode];

            for (int i = 0; i < Zone.MaxMode; i++)
            {

                // The first pass puts the headers in column 5, which moves the profile columns to
                // 8, 11, 14 and so on.
                if (i == 0)
                {
                    UI.TextBlock(x2, row, baseGrid, new[] { "IBase", "ISetup", "IHdr" }, "Mode");
                    UI.TextBlock(x2, Irow, baseGrid, new[] { "IBase", "ISetup", "IHdr" }, "Icon");
                    UI.TextBlock(x2, row2, baseGrid, new[] { "IBase", "ISetup", "IHdr" }, "Mode Properties");
                    UI.TextBlock(x2, Commentrow, baseGrid, new[] { "IBase", "ISetup", "IHdr" }, "Comments");
                    x2 = x2 + width;

                }

                CheckBoxIsEnabled[i] = UI.CheckBox(x2, row, baseGrid, UI.GridType.Setup, CC300.dat.sysEnv.dat.zoneModeProfiles[i].statelabel, 0, 0, 0, null,
                    CC300.dat.sysEnv.dat.zoneModeProfiles[i].IsEnabled);
                // Profile 0's check box is disabled, so its enabled flag keeps the value it was
                // loaded with.
                CheckBoxIsEnabled[i].IsEnabled = i != 0;

                ModeButtonImg[i] = UI.Image(x2, Irow, 2, 2, baseGrid, UI.AssetSource(CC300.dat.sysEnv.dat.zoneModeProfiles[i].ImageSrc), Stretch.None);                
                // The icon is shown only for profiles flagged IsMode; the timer label and picker
                // below follow IsTimer in the same way.
                ModeButtonImg[i].IsVisible = CC300.dat.sysEnv.dat.zoneModeProfiles[i].IsMode;
                
                LabelSP[i] = UI.TextBlock(x2, row2, baseGrid, new[] { "IBase", "ISetup", "IStd" }, CC300.dat.sysEnv.dat.zoneModeProfiles[i].labelSP);
                // The set-point picker is bounded by 0 and MaxSP; on close its selected index is
                // written back as SP.
                SP[i] = UI.ComboBoxNum(x2, SBrow, baseGrid, 0, CC300.dat.sysEnv.dat.MaxSP, true, UI.GridType.Setup, UI.CtrlWidth.Num, CC300.dat.sysEnv.dat.zoneModeProfiles[i].SP);

                // Only the first column carries SP OFF and Setback, both loaded from profile 0.
                if (i == 0)
                {
                    UI.TextBlock(x2, TMinRow, baseGrid, new[] { "IBase", "ISetup", "IStd" }, "SP OFF");
                    SP_Off = UI.ComboBoxNum(x2, IOrow, baseGrid, 0, CC300.dat.sysEnv.dat.MaxSP, true, UI.GridType.Setup, UI.CtrlWidth.Num, CC300.dat.sysEnv.dat.zoneModeProfiles[i].SP_OFF);

                    UI.TextBlock(x2, OProw, baseGrid, new[] { "IBase", "ISetup", "IStd" }, "Setback");
                    // The setback list is bounded by MinSB rather than MaxSP.
                    SB = UI.ComboBoxNum(x2, SBValrow, baseGrid, 0, CC300.dat.sysEnv.dat.MinSB, true, UI.GridType.Setup, UI.CtrlWidth.Num, CC300.dat.sysEnv.dat.zoneModeProfiles[i].SB);

                }

                LabelTMin[i] = UI.TextBlock(x2, TMinRow, baseGrid, new[] { "IBase", "ISetup", "IStd" }, CC300.dat.sysEnv.dat.zoneModeProfiles[i].labelTMins);
                LabelTMin[i].IsVisible = CC300.dat.sysEnv.dat.zoneModeProfiles[i].IsTimer;

                TMin[i] = UI.ComboBoxNum(x2, IOrow, baseGrid, 0, CC300.dat.sysEnv.dat.MaxSP, false, UI.GridType.Setup, UI.CtrlWidth.Num, CC300.dat.sysEnv.dat.zoneModeProfiles[i].TMins);
                TMin[i].IsVisible = CC300.dat.sysEnv.dat.zoneModeProfiles[i].IsTimer;

                Description[i] = UI.TextBlock(x2, Commentrow, baseGrid, new[] { "IBase", "ISetup", "IStd" }, CC300.dat.sysEnv.dat.zoneModeProfiles[i].description);

                Description[i].Width = 550;
                Description[i].Height = 60;
                x2 = x2 + width;
            }
            
            
            this.Closing += Env_Closing;
            this.Show();

            return;
        }
        /// <summary>
        /// Writes every profile's enabled flag, SP and TMins from its controls, hidden timer
        /// pickers included. The one SB and SP_OFF pair is copied into both profiles 0 and 1.
        /// Saving happens before EvEnvPageClose is raised, so the data is on disk before listeners
        /// react.
        /// </summary>
        void Env_Closing(object sender, CancelEventArgs e)
        {
            for (int i=0; i<Zone.MaxMode;i++)
            {
                CC300.dat.sysEnv.dat.zoneModeProfiles[i].IsEnabled = CheckBoxIsEnabled[i].IsChecked.Value;

                CC300.dat.sysEnv.dat.zoneModeProfiles[i].SP = this.SP[i].SelectedIndex;                
                CC300.dat.sysEnv.dat.zoneModeProfiles[i].TMins = this.TMin[i].SelectedIndex;
                if ((i == 0) || (i == 1))
                {
                    CC300.dat.sysEnv.dat.zoneModeProfiles[i].SB = this.SB.SelectedIndex;
                    CC300.dat.sysEnv.dat.zoneModeProfiles[i].SP_OFF = this.SP_Off.SelectedIndex;
                }
            }


            CC300.Save();

            if (EvEnvPageClose != null)
                EvEnvPageClose();

            return;
        }


    }
}
