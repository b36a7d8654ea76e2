/*
 * Builds a window that edits the zones of one controller, selected by index into CC300.dat.cc200:
 * each zone's name, its reported type, and the I/O card, port and enable flag used for the
 * card-out and window-open digital inputs. The constructor lays out header labels on BaseGrid,
 * then creates one set of controls per zone slot, filled from that controller's zone data.
 * RefreshPage shows only the slots below the environment's zone count and rewrites the type text,
 * and it runs both at startup and whenever the controller's ping-complete event fires. Closing
 * copies every control back into the zone data, unsubscribes from the event, saves, and raises
 * EvPropertiesPageClose.
 */
using Avalonia.Controls;
using System.ComponentModel;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace cc300.Setup;
public class ZoneControl : Window
{
    public delegate void PropertiesPageClose();
    /// <summary>
    /// Raised at the end of Properties_Closing, after the edited zone data has been saved.
    /// </summary>
    public event PropertiesPageClose? EvPropertiesPageClose;

    /// <summary>
    /// Parallel arrays indexed by zone slot, each Core.Zone.MaxZones long, so index i in any of
    /// them refers to zone.dat[i].
    /// </summary>
    TextBlock[] Id;
    TextBox[] ZnLabel;
    TextBlock[] ZnType;
    ComboBox[] CardOutIO;
    ComboBox[] CardOutPort;
    CheckBox[] IsCardOutEnabled;
    ComboBox[] WindowOpenIO;
    ComboBox[] WindowOpenPort;
    CheckBox[] IsWindowOpenEnabled;
    /// <summary>
    /// Index of the controller being edited in CC300.dat.cc200; every read and write in this window
    /// goes through it.
    /// </summary>
    int ActiveCC200;
    /// <summary>
    /// Builds nothing: the arrays stay unassigned and the window is not shown.
    /// </summary>
    public ZoneControl() // this is just for the designer 
    {

    }
    public ZoneControl(int _ActiveCC200)
    {
        ActiveCC200 = _ActiveCC200;
        // Must run before FindControl below, because it loads the XAML that contains BaseGrid.
        InitializeComponent();
        Icon = Utils.UI.WinIcon();
        MaxHeight = 970;
        MinHeight = 400;
        MaxWidth = 1450;
        // Equal minimum and maximum width fix the window at 1450 wide, while its height may vary
        // between 400 and 970.
        MinWidth = 1450;
        Id = new TextBlock[Core.Zone.MaxZones];

        Avalonia.Controls.Grid baseGrid = this.FindControl<Grid>("BaseGrid");
        Utils.UI.GridBuild(baseGrid, "Card Out/ Window Open", Utils.UI.GridType.CC300);

        int xyStep = 6;

        Title = "Zone Control - " + CC300.dat.cc200[ActiveCC200].env.dat.name;
        int xOffset = 6;
        int yRow = 3;
        xOffset = 3; yRow = 3;//where the first item starts (0-based)
        // The second coordinate passed for each header is read back later with Grid.GetColumn, so
        // moving a header moves that field for every zone. Traced here it gives Zn 3, Name 5, Type
        // 18, Card Out and its IO 21, Port 27, En 33, Window Open and its IO 36, Port 42, En 48.
        TextBlock Header_Id = Utils.UI.TextBlock(xOffset, yRow, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "Zn");
        TextBlock Header_ZoneLabel = Utils.UI.TextBlock(xOffset, yRow = yRow + 2, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "Name");
        yRow = yRow + 13;
        TextBlock Header_ZoneType = Utils.UI.TextBlock(xOffset, yRow, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "Type");
        yRow = yRow + 3;
        TextBlock Header_CardOut = Utils.UI.TextBlock(xOffset, yRow, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "Card Out");
        TextBlock Header_CardOutIO = Utils.UI.TextBlock(xOffset + 1, yRow, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "IO");
        TextBlock Header_CardOutPort = Utils.UI.TextBlock(xOffset + 1, yRow = yRow + xyStep, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "Port");
        TextBlock Header_CardOutEn = Utils.UI.TextBlock(xOffset + 1, yRow = yRow + xyStep, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "En");

        yRow = yRow + 3;
        TextBlock Header_WindowOpen = Utils.UI.TextBlock(xOffset, yRow, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "Window Open");
        TextBlock Header_WindowOpenIO = Utils.UI.TextBlock(xOffset + 1, yRow, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "IO");
        TextBlock Header_WindowOpenPort = Utils.UI.TextBlock(xOffset + 1, yRow = yRow + xyStep, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "Port");
        TextBlock Header_WindowOpenEn = Utils.UI.TextBlock(xOffset + 1, yRow = yRow + xyStep, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "En");

        // After the Window Open En header the coordinate is 48, so the info texts start at 53.
        yRow = yRow + 5;
        xOffset = xOffset + 3;//move the info to the right

        TextBlock lblCardInOut = Utils.UI.TextBlock(xOffset, yRow, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "Card In/Out");
        TextBlock lblCardInOutInfo = Utils.UI.TextBlock(xOffset = xOffset + 2, yRow, baseGrid, Utils.UI.GridType.Setup, Utils.UI.TxtType.Txt,
"When the Digital Input is OPEN the Card is OUT. The set-point follow the programmed Card out set-point set in the environment.  " +
"When the Digital Input is CLOSED the Card is IN. The Set-point follows the schedule.", 8, 30, 380);
        xOffset = xOffset + 8;
        TextBlock lblWindowOpenClosed = Utils.UI.TextBlock(xOffset, yRow, baseGrid, new string[] { "ISetup", "IBase", "IHdr" }, "Window Open/Closed");
        TextBlock lblWindowOpenClosedInfo = Utils.UI.TextBlock(xOffset = xOffset + 2, yRow, baseGrid, Utils.UI.GridType.Setup, Utils.UI.TxtType.Txt,
"When the Digital Input is OPEN the Window is Open. The set-point follow the programmed Window Open set-point set in the environment. " +
"When the Digital Input is CLOSED the Window is Closed. The set-point follows the schedule set-point. Window Open taked precedence over all other states. The set-point follows the programmed Window Open Set-point set in the environment.", 14, 30, 380);

        Button btnGetZoneTypes = Utils.UI.Button(3, yRow + 14, baseGrid, Utils.UI.GridType.Setup, Utils.UI.CtrlWidth.Std, "Get Zone Types");

        // The click only requests an upload; new zone types appear on screen only when RefreshPage
        // runs again.
        btnGetZoneTypes.Click += GetZnTypes_Click;

        // Removed again in Properties_Closing.
        CC300.dat.cc200[ActiveCC200].pingCompleteEv += ZoneControl_pingCompleteEv;

        Id = new TextBlock[Core.Zone.MaxZones];
        ZnLabel = new TextBox[Core.Zone.MaxZones];
        ZnType = new TextBlock[Core.Zone.MaxZones];
        CardOutIO = new ComboBox[Core.Zone.MaxZones];
        CardOutPort = new ComboBox[Core.Zone.MaxZones];
        IsCardOutEnabled = new CheckBox[Core.Zone.MaxZones];
        WindowOpenIO = new ComboBox[Core.Zone.MaxZones];
        WindowOpenPort = new ComboBox[Core.Zone.MaxZones];
        IsWindowOpenEnabled = new CheckBox[Core.Zone.MaxZones];
        xOffset = 6;//where the first item starts (0-based)
        // Zone i sits at first coordinate 6 + 2i, so the third zone (i = 2) is placed at 10. Its
        // label shows i + 1, giving one-based zone numbers.
        for (int i = 0; i < Core.Zone.MaxZones; i++)
        {
            Id[i] = Utils.UI.TextBlock(xOffset + (i) * 2, Avalonia.Controls.Grid.GetColumn(Header_Id), baseGrid, new string[] { "ISetup", "IBase", "IStd" }, (i + 1).ToString());
            Id[i].HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            ZnLabel[i] = Utils.UI.TextBox(xOffset + (i) * 2, Avalonia.Controls.Grid.GetColumn(Header_ZoneLabel), baseGrid, new string[] { "ISetup", "IBase", "IStd" },
                CC300.dat.cc200[ActiveCC200].zone.dat[i].name,0,26);
            ZnType[i] = Utils.UI.TextBlock(xOffset + (i) * 2, Avalonia.Controls.Grid.GetColumn(Header_ZoneType), baseGrid, new string[] { "ISetup", "IBase", "IStd" },
                CC300.dat.cc200[ActiveCC200].zone.dat[i].type.ToString());
            // The item index in each combo is used directly as the stored value: SelectedIndex
            // here comes from IOCardIn, and Properties_Closing writes SelectedIndex back into it.
            CardOutIO[i] = Utils.UI.ComboBox(xOffset + (i) * 2, Avalonia.Controls.Grid.GetColumn(Header_CardOutIO), baseGrid, Utils.UI.ListIdx(Lannevio.IO.MaxIO, true, "I/O #"), Utils.UI.GridType.CC300, Utils.UI.CtrlWidth.Std
                , CC300.dat.cc200[ActiveCC200].zone.dat[i].IOCardIn);
            CardOutPort[i] = Utils.UI.ComboBox(xOffset + (i) * 2, Avalonia.Controls.Grid.GetColumn(Header_CardOutPort), baseGrid, Utils.UI.ListIdx(Lannevio.IO.MaxDI, true, "P #"), Utils.UI.GridType.CC300, Utils.UI.CtrlWidth.Std
                , CC300.dat.cc200[ActiveCC200].zone.dat[i].PortCardIn);
            IsCardOutEnabled[i] = Utils.UI.CheckBox(xOffset + (i) * 2, Avalonia.Controls.Grid.GetColumn(Header_CardOutEn), baseGrid, Utils.UI.GridType.Setup, " ",
                IsChecked: CC300.dat.cc200[ActiveCC200].zone.dat[i].IsCardOutEnabled);
            WindowOpenIO[i] = Utils.UI.ComboBox(xOffset + (i) * 2, Avalonia.Controls.Grid.GetColumn(Header_WindowOpenIO), baseGrid, Utils.UI.ListIdx(Lannevio.IO.MaxIO, true, "I/O #"), Utils.UI.GridType.CC300, Utils.UI.CtrlWidth.Std
                , CC300.dat.cc200[ActiveCC200].zone.dat[i].IOWindowOpen);
            WindowOpenPort[i] = Utils.UI.ComboBox(xOffset + (i) * 2, Avalonia.Controls.Grid.GetColumn(Header_WindowOpenPort), baseGrid, Utils.UI.ListIdx(Lannevio.IO.MaxDI, true, "P #"), Utils.UI.GridType.CC300, Utils.UI.CtrlWidth.Std
                , CC300.dat.cc200[ActiveCC200].zone.dat[i].PortWindowOpen);
            IsWindowOpenEnabled[i] = Utils.UI.CheckBox(xOffset + (i) * 2, Avalonia.Controls.Grid.GetColumn(Header_WindowOpenEn), baseGrid, Utils.UI.GridType.Setup, " ",
                IsChecked: CC300.dat.cc200[ActiveCC200].zone.dat[i].IsWindowOpenEnabled);
        }
        // Hides the slots beyond the environment's zone count before the window first appears.
        RefreshPage();
        Closing += Properties_Closing;
        Show();
    }
    /// <summary>
    /// Every control slot exists up to Core.Zone.MaxZones; only the slots below env.dat.MaxZones
    /// are shown. For example, with env.dat.MaxZones = 4 the slots 0 to 3 are visible and the rest
    /// are hidden. The type text is refreshed only for the visible slots.
    /// </summary>
    void RefreshPage()
    {
        for (int i = 0; i < Core.Zone.MaxZones; i++)
        {
            if (i < CC300.dat.cc200[ActiveCC200].env.dat.MaxZones)
            {
                Id[i].IsVisible = true;
                ZnLabel[i].IsVisible = true;
                ZnType[i].IsVisible = true;
                ZnType[i].Text = CC300.dat.cc200[ActiveCC200].zone.dat[i].type.ToString();
                CardOutIO[i].IsVisible = true;
                CardOutPort[i].IsVisible = true;
                IsCardOutEnabled[i].IsVisible = true;
                WindowOpenIO[i].IsVisible = true;
                WindowOpenPort[i].IsVisible = true;
                IsWindowOpenEnabled[i].IsVisible = true;
            }
            else
            {
                Id[i].IsVisible = false;
                ZnLabel[i].IsVisible = false;
                ZnType[i].IsVisible = false;
                CardOutIO[i].IsVisible = false;
                CardOutPort[i].IsVisible = false;
                IsCardOutEnabled[i].IsVisible = false;
                WindowOpenIO[i].IsVisible = false;
                WindowOpenPort[i].IsVisible = false;
                IsWindowOpenEnabled[i].IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Runs when the controller signals that a ping completed. RefreshPage touches Avalonia
    /// controls, so it is marshalled onto the UI thread rather than run on whichever thread raised
    /// the event.
    /// </summary>
    private async void ZoneControl_pingCompleteEv()
    {
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            RefreshPage();
        }, DispatcherPriority.Normal);

    }
    /// <summary>
    /// Asks the active controller to upload.
    /// </summary>
    private void GetZnTypes_Click(object? sender, RoutedEventArgs e)
    {
        CC300.dat.cc200[ActiveCC200].Upload();
    }

    /// <summary>
    /// Writes back all Core.Zone.MaxZones slots, including the hidden ones, so those keep whatever
    /// their controls held. A null text is stored as an empty name and an indeterminate check box
    /// as false.
    /// </summary>
    private void Properties_Closing(object? sender, CancelEventArgs e)
    {
        for (int i = 0; i < Core.Zone.MaxZones; i++)
        {
            CC300.dat.cc200[ActiveCC200].zone.dat[i].name = ZnLabel[i].Text ?? "";
            CC300.dat.cc200[ActiveCC200].zone.dat[i].IOCardIn = CardOutIO[i].SelectedIndex;
            CC300.dat.cc200[ActiveCC200].zone.dat[i].PortCardIn = CardOutPort[i].SelectedIndex;
            CC300.dat.cc200[ActiveCC200].zone.dat[i].IsCardOutEnabled = IsCardOutEnabled[i].IsChecked??false;
            CC300.dat.cc200[ActiveCC200].zone.dat[i].IOWindowOpen = WindowOpenIO[i].SelectedIndex;
            CC300.dat.cc200[ActiveCC200].zone.dat[i].PortWindowOpen = WindowOpenPort[i].SelectedIndex;
            CC300.dat.cc200[ActiveCC200].zone.dat[i].IsWindowOpenEnabled = IsWindowOpenEnabled[i].IsChecked ?? false;
        }

        // Detaches the ping handler so RefreshPage is no longer invoked for this closed window.
        CC300.dat.cc200[ActiveCC200].pingCompleteEv -= ZoneControl_pingCompleteEv;
        // Runs after the loop, so the saved data includes the edits just copied from the controls.
        CC300.Save();

        // Checked because the event may have no subscribers.
        if (EvPropertiesPageClose != null)
        {
            EvPropertiesPageClose();
        }
    }

    /// <summary>
    /// Loads the XAML when loadXaml is true, then binds BaseGrid to the named grid so the
    /// constructor can build the layout on it.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true, bool attachDevTools=true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        BaseGrid = this.FindControl<Grid>(nameof(BaseGrid));
    }
    /// <summary>
    /// Assigned in InitializeComponent; the constructor's layout is built on this grid.
    /// </summary>
    internal Grid BaseGrid;
}
