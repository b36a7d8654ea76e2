/*
 * Builds a setup window that lists every CC200 entry in CC300.dat.cc200 as one editable row
 * holding a name, a serial port, a bus address and Ping, Add and Remove buttons. Each row control
 * carries its list index in Tag, and its handler writes straight into that entry's env.dat.
 * Refresh tears down and rebuilds all rows after any change to the list or to an entry's validated
 * state. Add checks that the port is set and unshared and that a name is given, then opens the
 * serial transport and marks the entry validated. Closing the window unhooks the receive events,
 * saves, and raises EvPropertiesPageClose.
 */
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Threading;
using Lannevio;

namespace cc300.Setup
{
    public partial class Network : Window
    {
        /// <summary>
        /// Shared status line for port enumeration errors, validation messages and ping results; it
        /// must exist before the first Refresh call, which writes to it.
        /// </summary>
        private TextBlock status;
        /// <summary>
        /// Holds one horizontal row per CC200 entry, in list order; Refresh clears and refills it.
        /// </summary>
        private StackPanel SP_Ports;

        public delegate void PropertiesPageClose();
        /// <summary>
        /// Raised from the Closing handler after CC300.Save, so listeners see the saved list.
        /// </summary>
        public event PropertiesPageClose EvPropertiesPageClose;
        /// <summary>
        /// Result of IsValidPort; a fresh instance reports an unassigned, unshared port.
        /// </summary>
        class ValidPort
        {
            public bool IsPortAssigned;
            public bool IsPortInUse;
            /// <summary>
            /// Index of the other entry that holds the same port; only meaningful when IsPortInUse
            /// is true.
            /// </summary>
            public int pAssignedIdx;
            public ValidPort()
            {
                IsPortAssigned = false;
                IsPortInUse = false;
                pAssignedIdx = 0;
            }
        }


        public Network()
        {
            InitializeComponent();

            Icon = Utils.UI.WinIcon();
            // Equal min and max sizes fix the window at 1450 by 300.
            MaxHeight = 300;
            MinHeight = 300;
            MaxWidth = 1450;
            MinWidth = 1450;

            Grid grid_base = this.FindControl<Grid>("BaseGrid");
            Utils.UI.GridBuild(grid_base, "Properties", Utils.UI.GridType.CC300, false, false, false, false, 0);
            int rmax = 80;
            int rRow = 3;
            int pcol = 6;



            // The New button sits at row 3, column 6; pcol then moves to 12 for the list, and the
            // separator image goes at column 11, just left of it.
            Button BtnNew = Utils.UI.Button(rRow, pcol, grid_base, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.Std, "New", 0, 140);
            BtnNew.Click += NewCC200_Click;
            pcol = pcol + 6;
            Image vlSeparation = Utils.UI.Image(rRow, pcol - 1, 30, 1, grid_base, Utils.UI.AssetSource("VerticalLineSetup.png"));
            vlSeparation.VerticalAlignment = VerticalAlignment.Top;
            vlSeparation.HorizontalAlignment = HorizontalAlignment.Left;

            //Container CC200
            SP_Ports = new StackPanel();

            SP_Ports.Orientation = Orientation.Vertical;
            Grid.SetColumn(SP_Ports, pcol);
            Grid.SetRow(SP_Ports, rRow);
            Grid.SetColumnSpan(SP_Ports, 30);
            // The list spans 80 rows and 30 columns from row 3, column 12.
            Grid.SetRowSpan(SP_Ports, rmax);
            grid_base.Children.Add(SP_Ports);
            // Created before Refresh, because Refresh writes status on every path, so the initial
            // text never stays on screen.
            status = Utils.UI.TextBlock(7, 2, grid_base, Utils.UI.GridType.Setup, Utils.UI.TxtType.Comment, "test", 2, 30, 300, 20, null);
            Refresh();
            this.Closing += Properties_Closing;
            this.Show();

        }

        private void Properties_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unhooks this window from every entry so the entries no longer call into a closed
            // window.
            foreach (cc300.CC200 cc200 in CC300.dat.cc200) cc200.modbusMasterRcvdEv -= Network_modbusMasterRcvdEv;
            // Row edits only change memory, so this save keeps names, ports and addresses typed
            // since the last Add or Remove.
            CC300.Save();
            if (EvPropertiesPageClose != null)
            {
                EvPropertiesPageClose();
            }
        }

        private void NewCC200_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Adds an entry with the CC200 constructor's defaults; Refresh then gives it a row.
            CC300.dat.cc200.Add(new cc300.CC200());
            Refresh();
        }

        /// <summary>
        /// Rebuilds every row from the current list; each handler depends on the Tag indices set
        /// here matching list positions.
        /// </summary>
        private void Refresh()
        {

            SP_Ports.Children.Clear();
            List<string> Ports = new List<string>();
            try
            {
                // If enumeration throws, Ports stays empty and rows are still built with empty
                // port lists.
                string[] ports = System.IO.Ports.SerialPort.GetPortNames();
                if (ports.Length == 0)
                {
                    status.Text = "No ports available";
                }
                else
                {
                    status.Text = "";
                    for (int i = 0; i < ports.Length; i++) Ports.Add(ports[i]);
                }
            }
            catch (Exception e)
            {
                status.Text = "Err Get Port Name " + e.ToString();
            }

            for (int i = 0; i < CC300.dat.cc200.Count; i++)
            {
                // Removing before adding keeps exactly one subscription per entry however many
                // times Refresh runs, since removing an absent handler does nothing.
                CC300.dat.cc200[i].modbusMasterRcvdEv -= Network_modbusMasterRcvdEv;
                CC300.dat.cc200[i].modbusMasterRcvdEv += Network_modbusMasterRcvdEv;

                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;
                stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                stackPanel.Width = 600;
                stackPanel.Height = 40;

                TextBox Name = new TextBox();
                // The Tag index is how each handler finds its entry; it stays correct only because
                // every list change is followed by a Refresh.
                Name.Tag = i;
                Name.Text = CC300.dat.cc200[i].env.dat.name;
                // Name, port and Add are locked once an entry is validated, while Ping and Remove
                // are enabled only then; the address list is never locked.
                Name.IsEnabled = !CC300.dat.cc200[i].env.dat.IsValidated;
                Name.HorizontalAlignment = HorizontalAlignment.Left;
                Name.VerticalAlignment = VerticalAlignment.Top;
                Name.Width = 200;
                Name.Height = 30;
                Name.KeyUp += Name_KeyUp;
                stackPanel.Children.Add(Name);


                TextBlock tbSep = new TextBlock();
                tbSep.Width = 10; stackPanel.Children.Add(tbSep);

                ComboBox Port = new ComboBox();
                Port.Width = 120;
                Port.Height = 35;
                // All rows share the same Ports list as their items source.
                Port.ItemsSource = Ports;
                Port.Tag = i;

                // Selects the stored port if it is among the current names; otherwise the combo
                // box shows no selection.
                for (int j = 0; j < Ports.Count; j++)
                {
                    if (Ports[j] == CC300.dat.cc200[i].env.dat.port)
                    {
                        Port.SelectedIndex = j;
                    }
                }

                // Hooked after SelectedIndex is set, so the initial selection does not fire the
                // handler and write back to the entry.
                Port.SelectionChanged += Port_SelectionChanged;
                Port.IsEnabled = !CC300.dat.cc200[i].env.dat.IsValidated;
                stackPanel.Children.Add(Port);

                tbSep = new TextBlock();
                tbSep.Width = 10; stackPanel.Children.Add(tbSep);
                ComboBox Addr = new ComboBox();
                Addr.Width = 120;
                Addr.Height = 35;
                Addr.ItemsSource = Utils.UI.ListIdx(100, true, "#");
                Addr.Tag = i;
                // The stored address is used directly as the combo box index, and
                // Addr_SelectionChanged stores the index back.
                Addr.SelectedIndex = CC300.dat.cc200[i].env.dat.addr;
                Addr.SelectionChanged += Addr_SelectionChanged;
                stackPanel.Children.Add(Addr);

                tbSep = new TextBlock();
                tbSep.Width = 10; stackPanel.Children.Add(tbSep);

                Button Ping = new Button();
                Ping.Click += Ping_Click;
                Ping.Content = "Ping";
                Ping.Width = 70; Ping.Height = 30; Ping.Tag = i;
                Ping.IsEnabled = CC300.dat.cc200[i].env.dat.IsValidated;
                stackPanel.Children.Add(Ping);

                tbSep = new TextBlock();
                tbSep.Width = 10; stackPanel.Children.Add(tbSep);

                Button Add = new Button();
                Add.Click += Add_Click;
                Add.Content = "Add";
                Add.Width = 70; Add.Height = 30; Add.Tag = i;
                Add.IsEnabled = !CC300.dat.cc200[i].env.dat.IsValidated;
                stackPanel.Children.Add(Add);

                tbSep = new TextBlock();
                tbSep.Width = 10; stackPanel.Children.Add(tbSep);

                Button Remove = new Button();
                Remove.Click += Remove_Click;
                Remove.Content = "Remove";
                Remove.Width = 70; Remove.Height = 30; Remove.Tag = i;
                Remove.IsEnabled = CC300.dat.cc200[i].env.dat.IsValidated;
                stackPanel.Children.Add(Remove);

                tbSep = new TextBlock();
                tbSep.Width = 10; stackPanel.Children.Add(tbSep);


                SP_Ports.Children.Add(stackPanel);


            }
        }

        /// <summary>
        /// Runs the status update on the UI thread at Send priority, whichever thread raises the
        /// receive event.
        /// </summary>
        private async void Network_modbusMasterRcvdEv()
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                status.Text = "Ping Success";
            }, DispatcherPriority.Send);

        }

        private void Remove_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // Tag holds the list index set by the last Refresh.
            int idx = (int)btn.Tag;
            CC300.dat.cc200[idx].modbusMasterRcvdEv -= Network_modbusMasterRcvdEv;
            // The handler is detached and the transport closed before the entry leaves the list.
            CC300.dat.cc200[idx].modbusMaster.Close();

            // Later entries shift down one place; the Refresh below rebuilds the rows so their
            // Tags match again.
            CC300.dat.cc200.Remove(CC300.dat.cc200[(int)((Button)sender).Tag]);

            CC300.Save();
            Refresh();
        }

        private void Ping_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            status.Text = "";
            Button btn = (Button)sender;
            int idx = (int)btn.Tag;
            // Ping is sent only when the port is set and no other entry uses it.
            ValidPort pv = IsValidPort(idx);
            if (!pv.IsPortAssigned)
            {
                status.Text = "Port is undefined";
            }
            else if (pv.IsPortInUse)
            {
                status.Text = CC300.dat.cc200[idx].env.dat.port + "is already assigned to " + CC300.dat.cc200[pv.pAssignedIdx].env.dat.name;
            }
            else
            {
                CC300.dat.cc200[idx].Ping();
                status.Text = "Ping sent.";
            }
        }

        private void Name_KeyUp(object? sender, Avalonia.Input.KeyEventArgs? e)
        {
            var tb = (TextBox)sender;
            int idx = (int)tb.Tag;
            // Runs on every key release, so the entry's name follows the text box; it is saved
            // only on close, Add or Remove.
            CC300.dat.cc200[idx].env.dat.name = tb.Text;
        }

        private void Port_SelectionChanged(object? sender, SelectionChangedEventArgs? e)
        {
            var cb = (ComboBox)sender;
            int idx = (int)cb.Tag;
            // Stores the chosen port name as a string from the shared Ports list.
            CC300.dat.cc200[idx].env.dat.port = (string)cb.SelectedItem;
        }
        private void Addr_SelectionChanged(object? sender, SelectionChangedEventArgs? e)
        {
            var cb = (ComboBox)sender;
            int idx = (int)cb.Tag;
            CC300.dat.cc200[idx].env.dat.addr = cb.SelectedIndex;
        }

        private void Add_Click(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            int idx = (int)btn.Tag;
            ValidPort pv = IsValidPort(idx);
            if (!pv.IsPortAssigned)
            {
                status.Text = "Port is undefined";
            }
            else if (pv.IsPortInUse)
            {
                status.Text = CC300.dat.cc200[idx].env.dat.port + "is already assigned to " + CC300.dat.cc200[pv.pAssignedIdx].env.dat.name;
            }
            else if (CC300.dat.cc200[idx].env.dat.name.Length == 0)
            {
                status.Text = "Name is undefined";
            }
            else
            {
                // Marks the entry validated, configures the transport at 38400 baud, odd parity,
                // one stop bit and eight data bits on the chosen port, opens it and saves; Refresh
                // then locks the row's name and port.
                CC300.dat.cc200[idx].env.dat.IsValidated = true;
                CC300.dat.cc200[idx].modbusMaster.serialTransport.Refresh(SerialTransport.SerialPortHelper.BaudRateInit.BD38400,
                                SerialTransport.SerialPortHelper.ParityInit.O,
                                SerialTransport.SerialPortHelper.StopBitsInit.One,
                                SerialTransport.SerialPortHelper.DataBitsInit.Eight,
                                CC300.dat.cc200[idx].env.dat.port);
                CC300.dat.cc200[idx].modbusMaster.serialTransport.Open();


                CC300.Save();
                Refresh();
            }
        }

        /// <summary>
        /// Reports whether entry idx has a port and whether any other entry uses the same string.
        /// When several match, the last one found wins: with entries 0, 1 and 2 all on COM3, idx 0
        /// gives pAssignedIdx 2.
        /// </summary>
        private ValidPort IsValidPort(int idx)
        {
            ValidPort valid = new ValidPort();
            if (CC300.dat.cc200[idx].env.dat.port.Length == 0)
            {
                valid.IsPortAssigned = false;
            }
            else
            {
                valid.IsPortAssigned = true;
                for (int i = 0; i < CC300.dat.cc200.Count; i++)
                {
                    if (i != idx)
                    {
                        if (CC300.dat.cc200[idx].env.dat.port == CC300.dat.cc200[i].env.dat.port)
                        {
                            valid.IsPortInUse = true;
                            valid.pAssignedIdx = i;
                        }
                    }
                }
            }

            return valid;
        }

    }
}
