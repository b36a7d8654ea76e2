/*
 * Shows a fixed-size registration window with an identifier box filled from the machine's MAC
 * address, a box for a register code and a Register button. The button compares the entered number
 * with SysEnv.GenerateRegisterCode, stores it and saves on a match, and reports the outcome in a
 * comment line. Closing raises EvPropertiesPageClose.
 */
using System.IO.Ports;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Threading;
using Lannevio;
using System.Net.NetworkInformation;

namespace cc300.Setup
{
    public partial class Register : Window
    {
        private TextBox TestBoxRegisterCode;
        private TextBox TestBoxMAC;
        private TextBlock TestBoxComment;
        private PhysicalAddress phyAddress;

        public delegate void PropertiesPageClose();
        /// <summary>
        /// Raised from the Closing handler so listeners can react when the window closes.
        /// </summary>
        public event PropertiesPageClose EvPropertiesPageClose;


        public Register()
        {
            InitializeComponent();

            Icon = Utils.UI.WinIcon();
            // Equal min and max sizes fix the window at 660 by 400.
            MaxHeight = 400;
            MinHeight = 400;
            MaxWidth = 660;
            MinWidth = 660;

            Grid grid_base = this.FindControl<Grid>("BaseGrid");
            Utils.UI.GridBuildRet retBase = Utils.UI.GridBuild(grid_base, "Modes", Utils.UI.GridType.CC300, false, false, false, false, 0);

            int rhdr = 6;
            int rRow = rhdr + 12;
            int pcol = 6;
            int pStartCol = pcol;

            int rspace = 3;

            // Each pcol = pcol + rspace argument moves pcol on by 3 before the call, giving 9, 12,
            // 15 and 18 for the four controls; rRow is 18.
            pcol = 6; 
            Utils.UI.TextBlock(pcol = pcol + rspace, rhdr, grid_base, new string[] { "IBase", "ISetup", "IHdr" }, "Id");
            TestBoxRegisterCode = Utils.UI.TextBox(pcol, rRow, grid_base, new string[] { "IBase", "ISetup", "IStd" }, SysEnv.GetMacAddress().ToString());

            Utils.UI.TextBlock(pcol = pcol + rspace, rhdr, grid_base, new string[] { "IBase", "ISetup", "IHdr" }, "Regsiter Code"); 
            TestBoxRegisterCode = Utils.UI.TextBox(pcol, rRow, grid_base, new string[] { "IBase", "ISetup", "IStd" }, "");
            
            Button btnTest = Utils.UI.Button(pcol = pcol + rspace, rhdr + 1, grid_base, new string[] { "IBase", "ISetup", "IStd" }, "Register");
            btnTest.Click += Save_Click;

            TestBoxComment = Utils.UI.TextBlock(pcol = pcol + rspace, rhdr, grid_base, new string[] { "IBase", "ISetup", "IComment" }, "");

            
            this.Closing += Properties_Closing;
            this.Show();

        }

        private void Save_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {

            // The expected code is generated again on each click and compared with the entered
            // value.
            int code = SysEnv.GenerateRegisterCode();
            try
            {
                // int.Parse throws on empty, non-numeric or out-of-range text, which the catch
                // reports as an invalid entry.
                int enteredCode = int.Parse(TestBoxRegisterCode.Text);
                if (enteredCode == code)
                {
                    // The code is stored before CheckRegisteration runs and CC300.Save persists
                    // it.
                    CC300.dat.sysEnv.dat.RegisterCode = code;
                    SysEnv.CheckRegisteration();
                    CC300.Save();
                    TestBoxComment.Text = "Register Successfully.";
                }
                else
                {
                    TestBoxComment.Text = "Invalid Code.";
                }
            }
            catch
            {
                TestBoxComment.Text = "Invalid Entry.";
            }
        }

        private void Properties_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            double w = this.Width;
            double h = this.Height;
            if (EvPropertiesPageClose != null)
            {
                EvPropertiesPageClose();
            }
        }

    }
}
