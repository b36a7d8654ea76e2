/*
 * Builds Avalonia controls in code and places them into a Grid of small fixed-size cells or into a
 * StackPanel, tagging each one with style classes chosen from a screen kind (GridType) and a size
 * hint. The baseGrid, GridBuild, WinUserControl and Sheet members first lay out a grid's row and
 * column definitions, background, header, divider line and Exit/Help image buttons. The
 * single-control factories then drop controls into numbered cells of that grid. The nested button
 * and comboBox classes wrap a native control, style it directly, and forward its click or
 * selection events through their own events. The list helpers (ListIdx, ListSP, Hrs and others)
 * produce the string lists that feed the combo boxes.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using SkiaSharp;
using System.Reflection;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;

namespace Utils
{
    public class UI
    {
        /// <summary>
        /// Screen kind used throughout to pick style classes, label colours, grid geometry,
        /// background and Exit/Help placement; User is usually the white-text variant and Setup the
        /// black-text one, while CC300 takes its own branch in some helpers and shares a branch
        /// with User or Setup in others.
        /// </summary>
        public enum GridType { User, Setup, CC300 }
        /// <summary>
        /// Maps to a style class in the TextBlock factories: Hrd gives IHdr, Comment gives
        /// IComment, and both Txt and Space give IStd.
        /// </summary>
        public enum TxtType { Hrd, Txt, Comment, Space }
        /// <summary>
        /// Size hint turned into a width class, which differs by factory: Button understands Short,
        /// Wide and L1, the ComboBox factories understand Short, Wide and Num, and every other
        /// value falls back to the standard width class.
        /// </summary>
        public enum CtrlWidth { Std, Short, Wide, Num, L1, L2, L3 }
        public enum BackLightControl { OFF, ON }
        private enum ImageButtonType { Std, Lg }

        /// <summary>
        /// Hour labels where the index is the hour of the day, so time[0] is "12am" and time[13] is
        /// "1pm"; Hrs() returns a fresh list with the same 24 entries.
        /// </summary>
        public static string[] time = new string[] { "12am", "1am", "2am", "3am", "4am", "5am", "6am", "7am", "8am", "9am", "10am", "11am", "12pm", "1pm", "2pm", "3pm", "4pm", "5pm", "6pm", "7pm", "8pm", "9pm", "10pm", "11pm" };


        private static int BacklightTimerCntr = 0;
        private static BackLightControl BackLightControlState;

        public static bool Backlight(BackLightControl ctrl) 
        { 
            bool rt = false;
            return rt;
        }

        /// <summary>
        /// Places a control in column 2 of the given row; see the four-argument overload for the
        /// spans and alignment applied.
        /// </summary>
        public static void Block(Control Ctrl, int row,Grid BaseGrid)
        {
            Block(Ctrl, row, 2, BaseGrid);
        }
        /// <summary>
        /// Gives the control a block of 30 columns by 5 rows starting at (row, col), anchored
        /// top-left so it keeps its own size inside that block instead of stretching to fill it.
        /// </summary>
        public static void Block(Control Ctrl, int row,int col,Grid BaseGrid)
        {
            Grid.SetRow(Ctrl, row);
            Grid.SetColumn(Ctrl, col);
            Grid.SetColumnSpan(Ctrl, 30);
            Grid.SetRowSpan(Ctrl, 5);
            Ctrl.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            Ctrl.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            BaseGrid.Children.Add(Ctrl);
        }

        /// <summary>
        /// Creates a grid- or panel-hosted button whose look comes entirely from style classes.
        /// Width overrides the class width only when positive, and Tag defaults to 0 so click
        /// handlers can always unbox an int.
        /// </summary>
        public static Button Button(int row, int col, Grid BaseGrid, GridType gridType = GridType.Setup, CtrlWidth ctrlWidth = CtrlWidth.Std, string content = "", int Tag = 0, int Width = 0, StackPanel stackPanel = null)
        {
            Button Ctrl = new Button();
            List<string> s = new List<string>();
            s.Add("IBase");
            // The screen kind class: CC300 reuses the Setup class, User gets IUser, and Setup gets
            // ISetup, so only User differs visually here.
            if (gridType == GridType.CC300) s.Add("ISetup");
            else if (gridType == GridType.User)
                s.Add("IUser");
            else
                s.Add("ISetup");
            // The width class: for example, User with CtrlWidth.Short yields the classes IBase,
            // IUser and IWidthShort, while Num, L2 and L3 fall through to IWidthStd.
            if (ctrlWidth == CtrlWidth.Short) s.Add("IWidthShort");
            else if (ctrlWidth == CtrlWidth.Wide) s.Add("IWidthWide");
            else if (ctrlWidth == CtrlWidth.L1) s.Add("IWidthL1");
            else s.Add("IWidthStd");
            // Replace clears any classes already on the control before adding these, so the list
            // built above is the button's complete class set.
            Ctrl.Classes.Replace(s);
            Ctrl.Content = content;
            Ctrl.Tag = Tag;
            if (Width > 0)
            {
                Ctrl.Width = Width;
            }
            // A supplied StackPanel takes priority: the button is appended there, and row, col and
            // BaseGrid are ignored, so BaseGrid may be null in that case.
            if (stackPanel == null)
            {
                Grid.SetRow(Ctrl, row);
                Grid.SetColumn(Ctrl, col);
                BaseGrid.Children.Add(Ctrl);
            }
            else
            {
                stackPanel.Children.Add(Ctrl);
            }

            return Ctrl;
        }
        /// <summary>
        /// The caller supplies the full class list. Width is applied only when non-zero, and the
        /// button is always added to BaseGrid.
        /// </summary>
        public static Button Button(int row, int col, Grid BaseGrid, string[] CSSParms, string content = "", int Width = 0, int Tag = 0)
        {
            Button Ctrl = new Button();
            Button(ref Ctrl, CSSParms, content);
            Grid.SetRow(Ctrl, row);
            Grid.SetColumn(Ctrl, col);
            Ctrl.Tag = Tag;
            if (Width != 0)
            {
                Ctrl.Width = Width;
            }
            BaseGrid.Children.Add(Ctrl);
            return Ctrl;
        }
        /// <summary>
        /// Replaces the caller's variable with a newly built button (see the two-argument
        /// overload), positions it and adds it to the grid, so the reference the caller held before
        /// the call is no longer the one shown.
        /// </summary>
        public static void Button(ref Button Ctrl, int row, int col, Grid BaseGrid, string[] CSSParms, string content)
        {
            Button(ref Ctrl, CSSParms, content);
            Grid.SetRow(Ctrl, row);
            Grid.SetColumn(Ctrl, col);
            BaseGrid.Children.Add(Ctrl);
        }
        public static void Button(ref Button Ctrl, int row, int col, Grid BaseGrid, string[] CSSParms)
        {
            Button(ref Ctrl, row, col, BaseGrid, CSSParms, "");
        }
        /// <summary>
        /// Always assigns a brand-new Button to Ctrl, even when the caller passed an existing
        /// instance; the classes and text are then set on the new one.
        /// </summary>
        public static void Button(ref Button Ctrl, string[] CSSParms, string content)
        {
            Ctrl = new Button();
            Ctrl.Classes.Replace(CSSParms);
            Ctrl.Content = content;
        }
        /// <summary>
        /// width = stackpanel width - 20
        /// height = 30
        /// </summary>
        /// <param name="stackpanel"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static Button Button(StackPanel stackpanel, string content, int Tag = 0)
        {
            Button ctrl = new Button();
            ctrl.Classes.Replace(new string[] { "IBase", "ISetup", "IStd" });
            ctrl.Content = content;
            // If the panel was never given an explicit Width, its Width is NaN, so the subtraction
            // also yields NaN and the button sizes itself automatically.
            ctrl.Width = stackpanel.Width - 20;
            ctrl.Height = 30;
            ctrl.Tag = Tag;
            stackpanel.Children.Add(ctrl);
            return ctrl;
        }
        /// <summary>
        /// Same fixed style classes and 30-pixel height as the previous overload, but with an
        /// explicit width instead of one derived from the panel.
        /// </summary>
        public static Button Button(StackPanel stackpanel, int width, string content, int Tag = 0)
        {
            Button ctrl = new Button();
            ctrl.Classes.Replace(new string[] { "IBase", "ISetup", "IStd" });
            ctrl.Content = content;
            ctrl.Width = width;
            ctrl.Height = 30;
            ctrl.Tag = Tag;
            stackpanel.Children.Add(ctrl);
            return ctrl;
        }

        /// <summary>
        /// Builds a check box with the IBase, screen kind and IStd classes. Width and Height are
        /// applied only when positive, and the initial check state comes from IsChecked.
        /// </summary>
        public static CheckBox CheckBox(int row, int col, Grid BaseGrid, GridType gridType = GridType.Setup, string Content = " ", int Tag = 0, int Width = 0, int Height = 0, StackPanel stackPanel = null, bool IsChecked = false)
        {
            CheckBox Ctrl = new CheckBox();
            List<string> s = new List<string>();
            s.Add("IBase");
            // Only User changes the class here: both Setup and CC300 receive ISetup.
            if (gridType == GridType.User)
                s.Add("IUser");
            else
                s.Add("ISetup");
            s.Add("IStd");
            Ctrl.Classes.Replace(s);
            Ctrl.Content = Content;
            Ctrl.Tag = Tag;
            Ctrl.IsChecked = IsChecked;
            if (Width > 0)
            {
                Ctrl.Width = Width;
            }
            if (Height > 0)
            {
                Ctrl.Height = Height;
            }

            // As with the other factories, a supplied StackPanel wins and the grid coordinates are
            // ignored.
            if (stackPanel == null)
            {
                Grid.SetRow(Ctrl, row);
                Grid.SetColumn(Ctrl, col);
                BaseGrid.Children.Add(Ctrl);
            }
            else
            {
                stackPanel.Children.Add(Ctrl);
            }
            return Ctrl;
        }

        /// <summary>
        /// Builds a combo box over DataList. DataList must be non-null because its Count is read to
        /// validate idx. IsWide takes no part in the result.
        /// </summary>
        public static ComboBox ComboBox(int row, int col, Grid BaseGrid, List<string> DataList, GridType gridType = GridType.Setup, CtrlWidth ctrlWidth = CtrlWidth.Std, int idx = 0, bool IsWide = false, StackPanel stackPanel = null, int Width = 0, int Height = 0)
        {
            ComboBox Ctrl = new ComboBox();
            List<string> s = new List<string>();
            // CC300 gets only the ICC300 class, with no IBase and no width class, so its entire
            // look must come from that one style.
            if (gridType == GridType.CC300)
            {
                s.Add("ICC300");
            }
            else
            {
                if (gridType == GridType.User)
                    s.Add("IUser");
                else
                    s.Add("ISetup");
                if (ctrlWidth == CtrlWidth.Short) s.Add("IWidthShort");
                else if (ctrlWidth == CtrlWidth.Wide) s.Add("IWidthWide");
                else if (ctrlWidth == CtrlWidth.Num) s.Add("IWidthNum");
                else s.Add("IWidthStd");
            }
            Ctrl.Classes.Replace(s);
            Ctrl.ItemsSource = DataList;
            // Out-of-range indexes select the first entry: with three items, idx 5 selects index
            // 0. An empty list also gets SelectedIndex 0, which selects nothing.
            if (idx < DataList.Count)
            {
                Ctrl.SelectedIndex = idx;
            }
            else
            {
                Ctrl.SelectedIndex = 0;
            }
            if (Width > 0)
            {
                Ctrl.Width = Width;
            }
            if (Height > 0)
            {
                Ctrl.Height = Height;
            }
            if (stackPanel == null)
            {
                Grid.SetRow(Ctrl, row);
                Grid.SetColumn(Ctrl, col);
                BaseGrid.Children.Add(Ctrl);
            }
            else
            {
                stackPanel.Children.Add(Ctrl);
            }
            return Ctrl;
        }
        /// <summary>
        /// The classes come only from CSSParms. A null DataList is accepted and leaves the combo
        /// empty with no selection set; otherwise idx is clamped the same way as in the factory
        /// above.
        /// </summary>
        public static ComboBox ComboBox(int row, int col, Grid BaseGrid, List<string> DataList, string[] CSSParms, int idx = 0, GridType gridType = GridType.Setup, CtrlWidth ctrlWidth = CtrlWidth.Std, int Height = 0, int Width = 0, int Tag = 0)
        {
            ComboBox Ctrl = new ComboBox();
            Ctrl.Classes.Replace(CSSParms);
            if (DataList != null)
            {
                Ctrl.ItemsSource = DataList;
                if (idx < DataList.Count)
                {
                    Ctrl.SelectedIndex = idx;
                }
                else
                {
                    Ctrl.SelectedIndex = 0;
                }
            }
            Grid.SetRow(Ctrl, row);
            Grid.SetColumn(Ctrl, col);
            List<string> s = new List<string>();
            if (gridType == GridType.CC300)
            {
                s.Add("ICC300");
            }
            else
            {
                if (gridType == GridType.User)
                    s.Add("IUser");
                else
                    s.Add("ISetup");
                if (ctrlWidth == CtrlWidth.Short) s.Add("IWidthShort");
                else if (ctrlWidth == CtrlWidth.Wide) s.Add("IWidthWide");
                else if (ctrlWidth == CtrlWidth.Num) s.Add("IWidthNum");
                else s.Add("IWidthStd");
            }
            if (Width > 0)
            {
                Ctrl.Width = Width;
            }
            if (Height > 0)
            {
                Ctrl.Height = Height;
            }
            Ctrl.Tag = Tag;
            BaseGrid.Children.Add(Ctrl);
            return Ctrl;
        }
        /// <summary>
        /// Reuses Ctrl if it is non-null (see the two-argument overload), replaces its classes,
        /// positions it and adds it to the grid. A control that already has a parent would be
        /// rejected by Avalonia when added again.
        /// </summary>
        public static ComboBox ComboBox(ref ComboBox Ctrl, int row, int col, Grid BaseGrid, string[] CSSParms)
        {
            ComboBox(ref Ctrl, CSSParms);
            Grid.SetRow(Ctrl, row);
            Grid.SetColumn(Ctrl, col);
            BaseGrid.Children.Add(Ctrl);
            return Ctrl;
        }
        /// <summary>
        /// Creates the combo only when the caller's variable is null, so an existing instance keeps
        /// its items, selection and handlers and only its classes change.
        /// </summary>
        public static void ComboBox(ref ComboBox Ctrl, string[] CSSParms)
        {
            if (Ctrl == null)
            {
                Ctrl = new ComboBox();
            }
            Ctrl.Classes.Replace(CSSParms);
        }
        /// <summary>
        /// Places the combo first, then binds the list and selection. DataList must be non-null for
        /// the Count check.
        /// </summary>
        public static void ComboBox(ref ComboBox Ctrl, int row, int col, Grid BaseGrid, List<string> DataList, string[] CSSParms, int idx = 0)
        {
            UI.ComboBox(ref Ctrl, row, col, BaseGrid, CSSParms);
            Ctrl.ItemsSource = DataList;
            if (idx < DataList.Count)
            {
                Ctrl.SelectedIndex = idx;
            }
            else
            {
                Ctrl.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Resets the selection to 0 before swapping ItemsSource, then validates the caller's index
        /// against the new list. The index is written back through ref, so a stale index of 7
        /// against a 4-item list becomes 0 in both the control and the caller's variable.
        /// </summary>
        public static void ComboBoxRefresh(ref ComboBox Ctrl, List<string> DataList, ref int idx)
        {
            Ctrl.SelectedIndex = 0;
            Ctrl.ItemsSource = DataList;
            if (idx >= DataList.Count) idx = 0;
            Ctrl.SelectedIndex = idx;
        }
        /// <summary>
        /// Byte-index twin of the refresh above, with the same reset, swap and clamp order; the
        /// corrected index is written back to the caller's byte.
        /// </summary>
        public static void ComboBoxRefresh(ref Avalonia.Controls.ComboBox Ctrl, List<string> DataList, ref byte idx)
        {
            Ctrl.SelectedIndex = 0;
            Ctrl.ItemsSource = DataList;
            if (idx >= DataList.Count) idx = 0;
            Ctrl.SelectedIndex = idx;
        }
        /// <summary>
        /// Builds a numeric combo. When isSP is true, the entries are whole degrees from min up to
        /// max minus one; otherwise they are ListIdx numbers starting at 0. idx is a value rather
        /// than a position, so it is shifted by min to find the entry. IsWide takes no part in the
        /// result.
        /// </summary>
        public static ComboBox ComboBoxNum(int row, int col, Grid BaseGrid, int min, int max, bool isSP = true, GridType gridType = GridType.Setup, CtrlWidth ctrlWidth = CtrlWidth.Std, int idx = 0, bool IsWide = false, int Width = 0)
        {
            ComboBox Ctrl = new ComboBox();
            List<string> s = new List<string>();
            s.Add("IBase");
            if (gridType == GridType.User)
                s.Add("IUser");
            else
                s.Add("ISetup");
            if (ctrlWidth == CtrlWidth.Short) s.Add("IWidthShort");
            else if (ctrlWidth == CtrlWidth.Wide) s.Add("IWidthWide");
            else if (ctrlWidth == CtrlWidth.Num) s.Add("IWidthNum");
            else s.Add("IWidthStd");
            Ctrl.Classes.Replace(s);
            List<string> item;
            // ListSP takes Max first, then Min. For min 10 and max 30 it yields "10°C" through
            // "29°C", which is 20 entries.
            if (isSP)
            {
                item = ListSP(max, min);
            }
            else
            {
                item = ListIdx(max, false, "", "");
            }
            Ctrl.ItemsSource = item;
            // Converts the value to a position. With min 10, idx 21 gives position 11, which is
            // "21°C". A value at or beyond max falls back to position 0. In the non-isSP branch
            // the list starts at 0, yet min is still subtracted.
            int i = idx - min;
            if (i < item.Count)
            {
                Ctrl.SelectedIndex = i;
            }
            else
            {
                Ctrl.SelectedIndex = 0;
            }
            if (Width > 0)
            {
                Ctrl.Width = Width;
            }
            Grid.SetRow(Ctrl, row);
            Grid.SetColumn(Ctrl, col);
            BaseGrid.Children.Add(Ctrl);
            return Ctrl;
        }
        /// <summary>
        /// Builds entries 0 to Max inclusive through the Min/Max overload, then selects Idx
        /// directly as a position. With Min fixed at 0, position and value coincide.
        /// </summary>
        public static void ComboBox(ref ComboBox Ctrl, int row, int col, Grid BaseGrid, int Max, string[] CSSParms, int Idx = 0)
        {
            UI.ComboBox(ref Ctrl, row, col, BaseGrid, 0, Max, CSSParms);
            Ctrl.SelectedIndex = Idx;
        }
        /// <summary>
        /// Produces Max minus Min plus 1 plain numeric strings, with Min and Max both included, and
        /// starts with the first one selected.
        /// </summary>
        public static void ComboBox(ref ComboBox Ctrl, int row, int col, Grid BaseGrid, int Min, int Max, string[] CSSParms)
        {
            List<String> item = new List<String>();
            for (int i = Min; i <= Max; i++) item.Add(i.ToString());
            UI.ComboBox(ref Ctrl, row, col, BaseGrid, item, CSSParms, 0);
        }
        /// <summary>
        /// Like the overload above, but each entry gets a space and StrAppend, and idx is a value
        /// in the range. For Min 5, Max 10 and idx 7, the list is "5 x" through "10 x" and position
        /// 2 is selected.
        /// </summary>
        public static void ComboBox(ref ComboBox Ctrl, int row, int col, Grid BaseGrid, int Min, int Max, string[] CSSParms, string StrAppend = "", int idx = 0)
        {
            List<String> item = new List<String>();
            for (int i = Min; i <= Max; i++) item.Add(i.ToString() + " " + StrAppend);
            UI.ComboBox(ref Ctrl, row, col, BaseGrid, item, CSSParms, 0);
            // Values outside Min to Max select the first entry. The Count guard keeps an empty
            // range (Min greater than Max) from receiving a selection.
            if (idx >= Min && idx <= Max)
            {
                Ctrl.SelectedIndex = idx - Min;
            }
            else
            {
                if (item.Count > 0) Ctrl.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Refills with the labels "#1 " through "#max ", so position 0 is "#1". An index equal to
        /// or beyond max is reset to 0 and written back through ref.
        /// </summary>
        public static void ComboBoxRefresh(ref ComboBox Ctrl, int max, ref int idx)
        {
            Ctrl.SelectedIndex = 0;
            Ctrl.ItemsSource = UI.ListIdx(max, true, "#", "");
            if (idx >= max) idx = 0;
            Ctrl.SelectedIndex = idx;
        }

        /// <summary>
        /// Creates a top-aligned image. Rows, columns and spans apply only when it goes into the
        /// grid; when it goes into a StackPanel they are ignored. With a null bitmap the image has
        /// no source until one is assigned later.
        /// </summary>
        public static Avalonia.Controls.Image Image(int row, int col,int rowspan,int colspan, Grid BaseGrid, Bitmap bitmap = null, Stretch stretch = Stretch.None, StackPanel stackPanel = null)
        {
            Avalonia.Controls.Image Ctrl = new Avalonia.Controls.Image();
            Ctrl.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            Ctrl.Stretch = stretch;
            if (bitmap != null)
            {
                Ctrl.Source = bitmap;
            }
            if (stackPanel == null)
            {
                Grid.SetRow(Ctrl, row);
                Grid.SetColumn(Ctrl, col);
                Grid.SetRowSpan(Ctrl, rowspan);
                Grid.SetColumnSpan(Ctrl, colspan);
                BaseGrid.Children.Add(Ctrl);
            }
            else
            {
                stackPanel.Children.Add(Ctrl);
            }
            return Ctrl;
        }
        /// <param name="AssetReference">Exmaple: "source/BaseScreen.png" </param>
        public static Bitmap AssetSource(string AssetReference)
        {
            // Builds the resource URI by appending the reference to a fixed prefix, so
            // "BaseScreen.png" becomes "resm:cc300.Assets.BaseScreen.png". The asset is loaded and
            // decoded on every call, with no caching.
            Bitmap s = new Avalonia.Media.Imaging.Bitmap(AssetLoader.Open(new Uri("resm:cc300.Assets." + AssetReference)));
            return s;
        }
        /// <summary>
        /// Exports the plot to image in Avalonia format.
        /// </summary>
        /// <param name="plt"></param>
        /// <returns></returns>
        public static Bitmap PlotToBitmap(ScottPlot.Plot plt, int width = 800, int height = 600)
        {
            // Renders the plot to PNG bytes at the requested pixel size, then decodes those bytes
            // into an Avalonia bitmap. The bitmap is constructed before the memory stream is
            // disposed at the end of the using block.
            using (var memory = new System.IO.MemoryStream(plt.GetImageBytes(width, height, ScottPlot.ImageFormat.Png)))
            {
                Avalonia.Media.Imaging.Bitmap bitmapimage = new Avalonia.Media.Imaging.Bitmap(memory);
                return bitmapimage;
            }
        }

     
        /// <summary>
        /// converts sdt image[Syste.drawing.image]to avalonia [Avalonia.Media.Imaging.Bitmap]
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static Bitmap ConvertToAvaloniaBitmap(System.Drawing.Image bitmap)
        {
            // A null image gives a null result instead of an exception.
            if (bitmap == null) return null;
            // Copies the input into a new System.Drawing bitmap so that the caller's image is
            // never locked, and so the input can be any Image subtype.
            System.Drawing.Bitmap source = new System.Drawing.Bitmap(bitmap);
            System.Drawing.Imaging.BitmapData data = source.LockBits(new System.Drawing.Rectangle(0, 0, source.Width, source.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // Requests 32-bit ARGB when locking. In little-endian memory that pixel layout is B,
            // G, R, A, which matches Bgra8888; the Unpremul alpha format matches the straight
            // alpha of Format32bppArgb. The stride is passed through so padded rows are read
            // correctly.
            Bitmap result = new Avalonia.Media.Imaging.Bitmap(Avalonia.Platform.PixelFormat.Bgra8888, AlphaFormat.Unpremul, data.Scan0, new Avalonia.PixelSize(data.Width, data.Height), new Avalonia.Vector(96, 96), data.Stride);
            // The pixels are unlocked and the source disposed only after the Avalonia bitmap has
            // been constructed from the locked pointer, so the construction must stay before these
            // two calls.
            source.UnlockBits(data);
            source.Dispose();
            return result;
        }

        /// <summary>
        /// Builds an icon button with up to two caption lines underneath, stacked in a vertical
        /// panel that is placed in the grid. Only the Button is returned, so later changes to its
        /// IsVisible do not hide the captions; to hide everything, the parent panel has to be
        /// reached through the button's Parent.
        /// </summary>
        public static Button ImageButton(int row, int col, Grid BaseGrid, string Name = "", string Source = "", string LabelLine1 = "", string LabelLine2 = "", GridType gridType = GridType.Setup, int Tag = 0, int Width = 55, bool IsVisible = true)
        {
            StackPanel panel = new StackPanel();
            panel.IsVisible = IsVisible;
            Grid.SetRow(panel, row);
            Grid.SetColumn(panel, col);
            panel.Orientation = Avalonia.Layout.Orientation.Vertical;
            panel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            panel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            // The panel spans 7 rows by 4 columns, which in this layout gives room for a 55-pixel
            // icon plus two caption lines. The panel is centred in that block.
            Grid.SetRowSpan(panel, 7);
            Grid.SetColumnSpan(panel, 4);


            Button button = new Button();
            button.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            // A transparent background and border leave only the image visible, so the icon asset
            // itself is the button's entire face.
            button.Background = new SolidColorBrush(Avalonia.Media.Colors.Transparent);
            button.BorderBrush = new SolidColorBrush(Avalonia.Media.Colors.Transparent);
            button.Name = Name;
            button.Tag = Tag;
            Avalonia.Controls.Image image = new Avalonia.Controls.Image();
            image.Source = AssetSource(Source);
            image.Width = Width;
            button.Content = image;
            Grid.SetRow(button, row);
            Grid.SetColumn(button, col);

            panel.Children.Add(button);
            // An empty caption string adds no TextBlock, so one-line and no-caption buttons take
            // less vertical space in the panel.
            if (LabelLine1.Length > 0)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = LabelLine1;
                textBlock.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                textBlock.FontFamily = new Avalonia.Media.FontFamily("Times New Roman");
                textBlock.FontSize = 12;
                // Setup draws black captions for its light background; every other kind, including
                // CC300, draws white captions.
                if (gridType == GridType.Setup)
                {
                    textBlock.Foreground = new SolidColorBrush(Avalonia.Media.Colors.Black);
                }
                else
                {
                    textBlock.Foreground = new SolidColorBrush(Avalonia.Media.Colors.White);
                }
                textBlock.IsVisible = IsVisible;
                panel.Children.Add(textBlock);
            }
            if (LabelLine2.Length > 0)
            {
                TextBlock textBlock = new TextBlock();
                textBlock.Text = LabelLine2;
                textBlock.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                textBlock.FontFamily = new Avalonia.Media.FontFamily("Times New Roman");
                textBlock.FontSize = 12;
                if (gridType == GridType.Setup)
                {
                    textBlock.Foreground = new SolidColorBrush(Avalonia.Media.Colors.Black);
                }
                else
                {
                    textBlock.Foreground = new SolidColorBrush(Avalonia.Media.Colors.White);
                }
                textBlock.IsVisible = IsVisible;
                panel.Children.Add(textBlock);
            }
            // The panel, not the button, becomes the grid child, and the row and column settings
            // on the panel are the ones that take effect.
            BaseGrid.Children.Add(panel);

            // The returned button can have its Click handler attached; its Name and Tag come from
            // the arguments so that one handler can tell several image buttons apart.
            return button;
        }
        /// <summary>
        /// Builds an ICC300-styled button holding an asset image but does not place it anywhere, so
        /// the caller must add it to a container. A Height or Width of 0 leaves that image
        /// dimension automatic.
        /// </summary>
        public static Button ImageButton(string Source, GridType gridType = GridType.Setup, int Tag = 0, int Height = 0, int Width = 0)
        {
            StackPanel picPanel = new StackPanel();
            Avalonia.Controls.Image ctrl = new Avalonia.Controls.Image();
            ctrl.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            ctrl.Source = AssetSource(Source);
            if (Height != 0)
            {
                ctrl.Height = Height;
            }
            if (Width != 0)
            {
                ctrl.Width = Width;
            }
            Grid.SetRowSpan(picPanel, 2);
            picPanel.Children.Add(ctrl);
            Button btn = new Button();
            // This button uses only the ICC300 class, so the gridType argument does not affect its
            // appearance.
            btn.Classes.Replace(new string[] { "ICC300" });
            btn.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            btn.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            btn.VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center;
            btn.Content = picPanel;
            btn.Tag = Tag;
            return btn;
        }

        /// <summary>
        /// Appends a radio button to a panel, with idx stored in Tag so a shared Checked handler
        /// can tell the options apart.
        /// </summary>
        public static RadioButton RadioButton(int idx, StackPanel BaseStackPanel, string[] CSSParms, string label)
        {
            RadioButton Ctrl = new RadioButton();
            Ctrl.Classes.Replace(CSSParms);
            Ctrl.Content = label;
            Ctrl.Tag = idx;
            BaseStackPanel.Children.Add(Ctrl);
            return Ctrl;
        }
        /// <summary>
        /// Grid-placed radio button, top-aligned in its cell, with the caller's Tag.
        /// </summary>
        public static RadioButton RadioButton(int row, int col,Grid BaseGrid, string[] CSSParms, string label, int Tag)
        {
            RadioButton Ctrl = new RadioButton();
            Grid.SetRow(Ctrl, row);
            Grid.SetColumn(Ctrl, col);
            Ctrl.Classes.Replace(CSSParms);
            Ctrl.Content = label;
            Ctrl.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            Ctrl.Tag = Tag;
            BaseGrid.Children.Add(Ctrl);
            return Ctrl;
        }

        /// <summary>
        /// Base grid operations
        /// </summary>
        /// <param name="Height"></param>
        /// <param name="Width"></param>
        /// <param name="BaseGrid"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        public static StackPanel StackPanel(int Height, int Width, Grid BaseGrid = null, Avalonia.Layout.Orientation _orientation = Avalonia.Layout.Orientation.Vertical,int row = 0,int col = 0)
        {
            // Builds a fixed-size panel anchored top-left. It is added to BaseGrid at (row, col)
            // only when a grid is supplied; otherwise the caller places it.
            StackPanel stackPanel = new StackPanel();
            stackPanel.Width = Width;
            stackPanel.Height = Height;
            stackPanel.Orientation = _orientation;
            stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            stackPanel.VerticalAlignment = VerticalAlignment.Top;

            if (BaseGrid != null)
            {
                Grid.SetRow(stackPanel, row);
                Grid.SetColumn(stackPanel, col);
                BaseGrid.Children.Add(stackPanel);
            }
            return stackPanel; 
        }

        /// <summary>
        /// setup a stackpanel hoizontal oriented with two rows of data labels in cloum one and data result in column 2
        /// </summary>
        /// <param name="dataList"></param>
        /// <param name="Height"></param>
        /// <param name="Width"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="BaseGrid"></param>
        /// <returns></returns>

        public static StackPanel StackPanelDataList(List<DataPt> dataList, int Height = 300, int Width = 800, int row = 6, int col = 2, Grid BaseGrid = null)
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Width = Width;
            stackPanel.Height = Height;
            stackPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;
            stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
            stackPanel.VerticalAlignment = VerticalAlignment.Top;
            // An empty list returns an empty, unattached panel, and it is not added to BaseGrid
            // even when one is given.
            if (dataList.Count > 0)
            {
                // Splits the width into equal label and value columns; the default Width of 800
                // gives two 400-pixel vertical panels side by side.
                StackPanel labelStackPanel = StackPanel(Height, Width / 2, null,Avalonia.Layout.Orientation.Vertical,0,0);
                StackPanel dataStackPanel = StackPanel(Height, Width / 2, null, Avalonia.Layout.Orientation.Vertical, 0, 0);
                stackPanel.Children.Add(labelStackPanel);
                stackPanel.Children.Add(dataStackPanel);
                // Each DataPt adds one TextBlock to each column in the same order, so the label at
                // index i sits in the same stacking position as its value.
                for (int i = 0; i < dataList.Count; i++)
                {
                    TextBlock label = new TextBlock();
                    label.Classes.Replace(new string[] { "IBase", "IUser", "IStd" });
                    label.Text = dataList[i].label;
                    labelStackPanel.Children.Add(label);

                    TextBlock data = new TextBlock();
                    data.Classes.Replace(new string[] { "IBase", "IUser", "IStd" });
                    data.Text = dataList[i].data;
                    dataStackPanel.Children.Add(data);
                }
                // Only a non-empty list reaches this point, so grid placement happens only after
                // both columns are filled.
                if (BaseGrid != null)
                {
                    Grid.SetRow(stackPanel, row);
                    Grid.SetColumn(stackPanel, col);
                    BaseGrid.Children.Add(stackPanel);
                }
            }
            return stackPanel;
        }
  
        /// <summary>
        /// Builds a wrapping text block styled by screen kind and text kind. A null or default text
        /// shows "??". rowspan and colspan apply only when it is placed in the grid, and Width and
        /// Height only when positive.
        /// </summary>
        public static TextBlock TextBlock(int row, int col, Grid BaseGrid, GridType gridType = GridType.Setup, TxtType txtType = TxtType.Txt, string text = "??", int rowspan = 2, int colspan = 30, int _width = 0, int _height = 0, StackPanel stackPanel = null, bool _isVisible = true)
        {
            TextBlock Ctrl = new TextBlock();
            Ctrl.IsVisible = _isVisible;
            List<string> s = new List<string>();
            s.Add("IBase");
            if (gridType == GridType.User) s.Add("IUser");
            else s.Add("ISetup");
            if (txtType == TxtType.Hrd) s.Add("IHdr");
            else if (txtType == TxtType.Comment) s.Add("IComment");
            else s.Add("IStd");
            Ctrl.Classes.Replace(s);
            // A null text becomes "??", the same as the default argument, so a missing value is
            // visible on screen rather than blank.
            if (text == null)
            {
                Ctrl.Text = "??";
            }
            else
            {
                Ctrl.Text = text;
            }

            if (_width > 0)
            {
                Ctrl.Width = _width;
            }
            if (_height > 0)
            {
                Ctrl.Height = _height;
            }

            Ctrl.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
            // As in the other factories, a supplied StackPanel overrides the grid placement and
            // spans.
            if (stackPanel == null)
            {
                Grid.SetRow(Ctrl, row);
                Grid.SetRowSpan(Ctrl, rowspan);
                Grid.SetColumn(Ctrl, col);
                Grid.SetColumnSpan(Ctrl, colspan);
                BaseGrid.Children.Add(Ctrl);
            }
            else
            {
                stackPanel.Children.Add(Ctrl);
            }
            return Ctrl;
        }
        /// <summary>
        /// Takes the classes from CSSParms and sets FontSize as a local value. In Avalonia a local
        /// value outranks style setters, so the 16-pixel default overrides any font size from those
        /// classes. Here a null text becomes an empty string.
        /// </summary>
        public static TextBlock TextBlock(int row, int col, Grid BaseGrid, string[] CSSParms, string text = "", int rowspan = 2, int colspan = 30, int Width = 0, int Height = 0, int Fontsize = 16)
        {
            TextBlock Ctrl = new TextBlock();
            if (text == null)
            {
                Ctrl.Text = "";
            }
            else
            {
                Ctrl.Text = text;
            }
            Ctrl.Classes.Replace(CSSParms);
            Ctrl.FontSize = Fontsize;
            Grid.SetRow(Ctrl, row);
            Grid.SetRowSpan(Ctrl, rowspan);
            Grid.SetColumn(Ctrl, col);
            Grid.SetColumnSpan(Ctrl, colspan);

            if (Width > 0)
            {
                Ctrl.Width = Width;
            }
            if (Height > 0)
            {
                Ctrl.Height = Height;
            }

            Ctrl.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
            BaseGrid.Children.Add(Ctrl);
            return Ctrl;
        }
        /// <summary>
        /// Always replaces the caller's variable with a new wrapping TextBlock. A null text shows
        /// "??" in this overload, unlike the grid overload above, which shows an empty string.
        /// </summary>
        public static void TextBlock(ref TextBlock Ctrl, string[] CSSParms, string text)
        {
            Ctrl = new TextBlock();
            if (text == null)
            {
                Ctrl.Text = "??";
            }
            else
            {
                Ctrl.Text = text;
            }
            Ctrl.Classes.Replace(CSSParms);
            Ctrl.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
        }
        /// <summary>
        /// Creates the text block and sets its grid row and column but does not add it to any grid;
        /// the caller does that.
        /// </summary>
        public static void TextBlock(ref TextBlock Ctrl, int row, int col, string[] CSSParms, string text)
        {
            TextBlock(ref Ctrl, CSSParms, text);
            Grid.SetRow(Ctrl, row);
            Grid.SetColumn(Ctrl, col);
        }
        /// <summary>
        /// Builds a new text block through the overloads above and adds it to BaseGrid. The
        /// caller's earlier instance, if any, is replaced rather than reused.
        /// </summary>
        public static void TextBlock(ref TextBlock Ctrl, int row, int col, Grid BaseGrid, string[] CSSParms, string text)
        {
            if (Ctrl == null)
            {
                Ctrl = new TextBlock();
            }
            TextBlock(ref Ctrl, row, col, CSSParms, text);
            BaseGrid.Children.Add(Ctrl);
        }
        public static void TextBlock(ref TextBlock Ctrl, int row, int col, Grid BaseGrid, string[] CSSParms)
        {
            TextBlock(ref Ctrl, row, col, BaseGrid, CSSParms, "");
        }
        /// <summary>
        /// Appends a text block with a fixed size, 200 by 20 by default, to a panel. Text taller
        /// than the height is clipped by layout even when wrapping is on. Here a null text is
        /// assigned unchanged.
        /// </summary>
        public static TextBlock TextBlock(StackPanel stackPanel, string text, GridType gridType = GridType.User,TxtType txtType = TxtType.Txt, int Width = 200, int Height = 20, Avalonia.Media.TextWrapping Wrap = Avalonia.Media.TextWrapping.Wrap)
        {
            TextBlock Ctrl = new TextBlock();
            List<string> s = new List<string>();
            s.Add("IBase");
            if (gridType == GridType.User) s.Add("IUser");
            else s.Add("ISetup");
            if (txtType == TxtType.Hrd) s.Add("IHdr");
            else if (txtType == TxtType.Comment) s.Add("IComment");
            else s.Add("IStd");
            Ctrl.Classes.Replace(s);
            Ctrl.Text = text;
            Ctrl.Width = Width;
            Ctrl.Height = Height;
            Ctrl.TextWrapping = Wrap;
            stackPanel.Children.Add(Ctrl);
            return Ctrl;
        }

        /// <summary>
        /// Builds a top-left-aligned text box with its classes from CSSParms and an explicit font
        /// size and height. A null text shows "??".
        /// </summary>
        public static TextBox TextBox(int row, int col, Grid BaseGrid, string[] CSSParms, string text = "", int Tag = 0, int Height = 30, int Width = 0, int Fontsize = 16)
        {
            TextBox Ctrl = new TextBox();
            Ctrl.Tag = Tag;
            if (text == null)
            {
                Ctrl.Text = "??";
            }
            else
            {
                Ctrl.Text = text;
            }
            Ctrl.Classes.Replace(CSSParms);
            Ctrl.FontSize = Fontsize;
            Ctrl.HorizontalAlignment = HorizontalAlignment.Left;
            Ctrl.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetRow(Ctrl, row);
            Grid.SetColumn(Ctrl, col);
            // A Width of 0 means "use 200 pixels" rather than automatic width, so a text box is
            // never sized to its content.
            if (Width == 0)
            {
                Ctrl.Width = 200;
            }
            else
            {
                Ctrl.Width = Width;
            }

            Ctrl.Height = Height;
            BaseGrid.Children.Add(Ctrl);
            return Ctrl;

        }

        /// <summary>
        /// Returns a new list on each call, so callers may modify it. Position n is hour n, so 0 is
        /// "12am" and 23 is "11pm".
        /// </summary>
        public static List<string> Hrs()
        {
            List<string> list = new List<string>();
            list.Add("12am");
            list.Add("1am");
            list.Add("2am");
            list.Add("3am");
            list.Add("4am");
            list.Add("5am");
            list.Add("6am");
            list.Add("7am");
            list.Add("8am");
            list.Add("9am");
            list.Add("10am");
            list.Add("11am");
            list.Add("12pm");
            list.Add("1pm");
            list.Add("2pm");
            list.Add("3pm");
            list.Add("4pm");
            list.Add("5pm");
            list.Add("6pm");
            list.Add("7pm");
            list.Add("8pm");
            list.Add("9pm");
            list.Add("10pm");
            list.Add("11pm");
            return list;
        }
        /// <summary>
        /// Hour counts from 0, with a space before the suffix. The default of 8 yields "0 Hrs"
        /// through "7 Hrs".
        /// </summary>
        public static List<string> HrsNumber(int HrsMax = 8)
        {
            return ListIdx(HrsMax, false, "", "Hrs");
        }
        /// <summary>
        /// Minute counts from 0, so the default of 60 yields "0 min" through "59 min".
        /// </summary>
        public static List<string> Mins(int MinsMax = 60)
        {
            return ListIdx(MinsMax, false, "", "min");
        }
        /// <summary>
        /// Labels are 1-based: ZnMax 3 gives "Zones #1", "Zones #2", "Zones #3". Zero or a negative
        /// value gives an empty list.
        /// </summary>
        public static List<string> ListZone(int ZnMax)
        {
            List<string> list = new List<string>();
            for (int i = 0; i < ZnMax; i++)
            {
                list.Add("Zones #" + (i + 1).ToString());
            }
            return list;
        }
        /// <summary>
        /// Four fixed groups of eight zones each, where position n covers zones 8n+1 through 8n+8.
        /// </summary>
        public static List<string> ListZoneBlocks()
        {
            List<string> list = new List<string>();
            list.Add("Zones #1-8");
            list.Add("Zones #9-16");
            list.Add("Zones #17-24");
            list.Add("Zones #25-32");
            return list;
        }
        /// <summary>
        /// Produces Max labels of the form prefix, number, space, postfix. IsZeroRef shifts the
        /// numbers up by one, so ListIdx(3, true, "#", "") gives "#1 ", "#2 ", "#3 ", while the
        /// defaults number from 0.
        /// </summary>
        public static List<string> ListIdx(int Max, bool IsZeroRef = false, string prefix = "#", string postfix = "")
        {
            int rf = 0;
            if (IsZeroRef) rf = 1;
            List<string> list = new List<string>();
            for (int i = 0; i < Max; i++)
            {
                // The space is always added, even when postfix is empty, so the labels end with a
                // trailing space; ListGetIdx lookups must match that exactly.
                list.Add(prefix + (i + rf).ToString() + " " + postfix);
            }
            return list;
        }
        /// <summary>
        /// Returns the position of the last exact match. A string that is not found also returns 0,
        /// so "not found" cannot be told apart from a match at position 0.
        /// </summary>
        public static int ListGetIdx(List<string> list, string Str)
        {
            int rt = 0;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].ToString() == Str)
                {
                    rt = i;
                }
            }
            return rt;
        }
        /// <summary>
        /// Min is inclusive and Max is exclusive, and the argument order is Max first: ListSP(25,
        /// 18) gives "18°C" through "24°C".
        /// </summary>
        public static List<string> ListSP(int Max, int Min)
        {
            List<string> list = new List<string>();
            for (int i = Min; i < Max; i++)
            {
                list.Add(i.ToString() + "°C");
            }
            return list;
        }

        /// <summary>
        /// Twelve month names with January at position 0, so a 1-based month number must be
        /// decremented before it is used as a combo index.
        /// </summary>
        public static List<string> ListMonthsofYear(bool IsShortLabel = true)
        {
            List<string> list = new List<string>();
            if (IsShortLabel)
            {
                list.Add("Jan");
                list.Add("Feb");
                list.Add("Mar");
                list.Add("Apr");
                list.Add("May");
                list.Add("Jun");
                list.Add("Jul");
                list.Add("Aug");
                list.Add("Sep");
                list.Add("Oct");
                list.Add("Nov");
                list.Add("Dec");
            }
            else
            {
                list.Add("January");
                list.Add("Feburary");
                list.Add("March");
                list.Add("April");
                list.Add("May");
                list.Add("June");
                list.Add("July");
                list.Add("August"); 
                list.Add("September");
                list.Add("October");
                list.Add("November");
                list.Add("December");
            }
            return list;
        }

        /// <summary>
        /// Builds the standard grid skeleton for a screen kind: pixel row and column definitions,
        /// an asset background for Setup and User, and an optional header at row 2, column 2.
        /// Passing an existing grid adds these to it instead of creating a new one.
        /// </summary>
        public static Grid baseGrid(Grid grid = null, GridType gridType = GridType.Setup, string Header = "")
        {
            // A null argument gets a fresh grid, which makes the returned grid the only reference
            // the caller has to it.
            if (grid == null)
            {
                grid = new Grid();
            }
            if (gridType == GridType.Setup)
            {
                // Setup geometry: a thin margin row and column, a few narrower header rows, then
                // uniform 20-pixel body rows and 17-pixel columns, ending with a narrow right
                // margin column. All sizes are absolute pixels.
                double[] row = { 3, 7, 14, 14, 14, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, };
                for (int i = 0; i < row.Length; i++)
                {
                    // Insert at position i places these definitions ahead of any the grid already
                    // had, so reusing a populated grid shifts its existing rows and columns to
                    // higher indexes.
                    grid.RowDefinitions.Insert(i, new RowDefinition(new GridLength(row[i])));
                }
                double[] col = { 3, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 5 };
                for (int i = 0; i < col.Length; i++)
                {
                    grid.ColumnDefinitions.Insert(i, new ColumnDefinition(new GridLength(col[i])));
                }
            }
            else if (gridType == GridType.User)
            {
                double[] row = { 3, 7, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 8 };
                for (int i = 0; i < row.Length; i++)
                {
                    grid.RowDefinitions.Insert(i, new RowDefinition(new GridLength(row[i])));
                }
                double[] col = { 10, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 5 };
                for (int i = 0; i < col.Length; i++)
                {
                    grid.ColumnDefinitions.Insert(i, new ColumnDefinition(new GridLength(col[i])));
                }
            }
            else
            {
                double[] row = { 3, 7, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14 };
                for (int i = 0; i < row.Length; i++)
                {
                    grid.RowDefinitions.Insert(i, new RowDefinition(new GridLength(row[i])));
                }
                double[] col = { 10, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17, 17 };
                for (int i = 0; i < col.Length; i++)
                {
                    grid.ColumnDefinitions.Insert(i, new ColumnDefinition(new GridLength(col[i])));
                }
            }
            // Only Setup and User get a background image; CC300 is left with the grid's default
            // background.
            if (gridType == GridType.Setup)
            {
                grid.Background = new ImageBrush(AssetSource("BaseScreen.png"));
            }
            else if (gridType == GridType.User)
            {
                grid.Background = new ImageBrush(AssetSource("Home0.jpg"));
            }

            // The header is added only for non-empty text, and never for CC300. It uses the
            // IHdrWin class and spans 2 rows by 30 columns.
            if (Header.Length > 0)
            {
                if (gridType == GridType.Setup)
                {
                    UI.TextBlock(2, 2, grid, new string[] { "IBase", "ISetup", "IHdrWin" }, Header, 2, 30, 0, 0, 16);
                }
                else if (gridType == GridType.User)
                {
                    UI.TextBlock(2, 2, grid, new string[] { "IBase", "IUser", "IHdrWin" }, Header, 2, 30, 0, 0, 16);
                }
            }
            return grid;
        }

        /// <summary>
        /// Title-block data for Sheet: SheetName feeds the title and the "Sheet:" line, ClientName
        /// the "Project:" line, and Reference the reference line.
        /// </summary>
        public class Info
        { 
            public string SheetName; 
            public string ClientName; 
            public string Reference; 
            public Info(string sheetname = "", string clientname = "", string reference = "")
            { 
                SheetName = sheetname;
                ClientName = clientname;
                Reference = reference; 
            } 
        }

        public static void InitWin(Window thiWin)
        {

        }

        /// <summary>
        /// Sets up a caller's grid as a full screen: the cell layout (unless IsGridSet),
        /// background, header, horizontal divider and the optional Exit and Help image buttons. It
        /// returns those three controls so the caller can wire handlers or move the divider.
        /// </summary>
        public static GridBuildRet GridBuild(Grid BaseGrid, string Header = "Header", GridType gridType = GridType.Setup, bool IsDivLine = true, bool IsExit = true, bool IsHelp = false, bool IsGridSet = false, int _DivLineRow = 0)
        {
            // IsGridSet true skips the definitions, for grids that already carry rows and columns;
            // running this twice without it would stack a second set of definitions in front of
            // the first.
            if (!IsGridSet)
            {
                if (gridType == GridType.CC300)
                {
                    double[] row = { 5, 9, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14, 14 };
                    for (int i = 0; i < row.Length; i++)
                    {
                        BaseGrid.RowDefinitions.Insert(i, new RowDefinition(new GridLength(row[i])));
                    }
                    double[] col = { 10, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20, 20 };
                    for (int i = 0; i < col.Length; i++)
                    {
                        BaseGrid.ColumnDefinitions.Insert(i, new ColumnDefinition(new GridLength(col[i])));
                    }
                }
                else
                {
                    // Non-CC300 rows are 3 + 9 + 17×3 + 21×25 + 4 = 592 pixels across 31 rows,
                    // fitting inside the fixed 600-pixel height set below.
                    BaseGrid.RowDefinitions.Insert(0, new RowDefinition(new GridLength(3)));
                    BaseGrid.RowDefinitions.Insert(1, new RowDefinition(new GridLength(9)));
                    BaseGrid.RowDefinitions.Insert(2, new RowDefinition(new GridLength(17)));
                    BaseGrid.RowDefinitions.Insert(3, new RowDefinition(new GridLength(17)));
                    BaseGrid.RowDefinitions.Insert(4, new RowDefinition(new GridLength(17)));
                    for (int i = 0; i < 25; i++)
                    {
                        BaseGrid.RowDefinitions.Insert(i + 5, new RowDefinition(new GridLength(21)));
                    }
                    BaseGrid.RowDefinitions.Insert(30, new RowDefinition(new GridLength(4)));

                    // Columns are 5 + 22×46 + 7 = 1024 pixels across 48 columns, exactly the fixed
                    // grid width set below.
                    BaseGrid.ColumnDefinitions.Insert(0, new ColumnDefinition(new GridLength(5)));
                    for (int i = 0; i < 46; i++)
                    {
                        BaseGrid.ColumnDefinitions.Insert(i + 1, new ColumnDefinition(new GridLength(22)));
                    }

                    BaseGrid.ColumnDefinitions.Insert(47, new ColumnDefinition(new GridLength(7)));

                    // Width and Height are pinned by setting the minimum and maximum to the same
                    // value, so the cell indexes above always map to the same pixel positions
                    // whatever the window size.
                    BaseGrid.Width = 1024;
                    BaseGrid.MaxWidth = 1024;
                    BaseGrid.MinWidth = 1024;

                    BaseGrid.Height = 600;
                    BaseGrid.MaxHeight = 600;
                    BaseGrid.MinHeight = 600;
                }


            }
            // Unlike baseGrid, Setup gets a plain white background here; User gets the Home0
            // image, and CC300 gets no background.
            if (gridType == GridType.Setup)
            {
                BaseGrid.Background = new SolidColorBrush(Colors.White);
            }
            else if (gridType == GridType.User)
            {
                BaseGrid.Background = new ImageBrush(AssetSource("Home0.jpg"));
            }

            // The header is added even when its text is empty, because there is no length check
            // here, and it is never added for CC300.
            if (gridType == GridType.Setup)
            {
                UI.TextBlock(2, 2, BaseGrid, new string[] { "IBase", "ISetup", "IHdrWin" }, Header, 2, 30, 0, 0, 16);
            }
            else if (gridType == GridType.User)
            {
                UI.TextBlock(2, 2, BaseGrid, new string[] { "IBase", "IUser", "IHdrWin" }, Header, 2, 30, 0, 0, 16);
            }

            Image img_divLine = new Avalonia.Controls.Image();
            // The divider defaults to row 25 for every screen kind; only the image asset differs,
            // black for Setup and CC300 and the other asset for User.
            int rw = 25;
            if (gridType == GridType.Setup || gridType == GridType.CC300)
            {
                rw = 25;
                img_divLine.Source = AssetSource("LineHorizontalBlack.png");
                Grid.SetColumn(img_divLine, 3);
                Grid.SetColumnSpan(img_divLine, 42);
                Grid.SetRowSpan(img_divLine, 1);
                BaseGrid.Children.Add(img_divLine);
            }
            else
            {
                rw = 25;
                img_divLine.Source = AssetSource("LineHorizontal.png");
                Grid.SetColumn(img_divLine, 3);
                Grid.SetColumnSpan(img_divLine, 42);
                Grid.SetRowSpan(img_divLine, 1);
                BaseGrid.Children.Add(img_divLine);
            }
            // A positive _DivLineRow moves the divider; 0 or a negative value keeps row 25.
            if (_DivLineRow > 0)
            {
                rw = _DivLineRow;
            }
            Grid.SetRow(img_divLine, rw);

            // The divider is always added to the grid; IsDivLine only sets its initial visibility,
            // so the caller can show it later through the returned object.
            img_divLine.IsVisible = IsDivLine;

            // When IsExit is false the returned exit is a fresh Button that is not on screen, so
            // callers can attach handlers unconditionally without null checks. Help follows the
            // same rule.
            Button _exit = new Button();
            if (IsExit)
            {
                if (gridType == GridType.Setup)
                {
                    _exit = UI.ImageButton(26, 41, BaseGrid, "Exit", "IconExit.png", "Exit", "", UI.GridType.Setup, 0, 55);
                }
                else
                {
                    _exit = UI.ImageButton(26, 41, BaseGrid, "Exit", "IconExit.png", "Exit", "", UI.GridType.User, 0, 55);
                }
            }

            Button _help = new Button();


            if (IsHelp)
            {
                if (gridType == GridType.Setup)
                {
                    _help = UI.ImageButton(26, 37, BaseGrid, "Help", "IconStdItemHelp.png", "Help", "", UI.GridType.Setup, 0, 55);
                }
                else
                {
                    _help = UI.ImageButton(26, 37, BaseGrid, "Help", "IconStdItemHelp.png", "Help", "", UI.GridType.User, 0, 55);
                }
            }

            return new GridBuildRet(img_divLine,_exit,_help);
        }
        /// <summary>
        /// Holds the divider, Exit and Help controls produced by GridBuild. The constructor
        /// overwrites all three field initialisers, so the fields hold exactly what GridBuild
        /// passed in.
        /// </summary>
        public class GridBuildRet
        {
            public Button exit = new Button();
            public Button help = new Button();
            public Image divLine = new Image();
            public GridBuildRet(Image _divLine, Button _exit, Button _help)
            {
                exit = _exit;
                help = _help;
                divLine = _divLine;
            }
        }

        /// <summary>
        ///  Creates the main Window Icon. Should be added after Window Initialized and Show()==true
        /// </summary>
        /// <returns>Avalonia.Controls.WindowIcon</returns>
        public static WindowIcon WinIcon()
        {
            var assembly_name = Assembly.GetExecutingAssembly().GetName().Name;
            Bitmap bitmap = new Avalonia.Media.Imaging.Bitmap(AssetLoader.Open(new Uri($"avares://{assembly_name}/Assets/favicon.ico")));
            return new Avalonia.Controls.WindowIcon(bitmap);
        }


        /// <summary>
        /// Adds UserControl setup for the Screen to the base grid.
        /// </summary>
        /// <param name="BaseGrid"></param>
        /// <param name="ctrl"></param>
        public static void ScreenBuild(Grid BaseGrid, Control ctrl)
        {
            // Puts the hosted control at the top-left cell spanning 38 rows and 52 columns;
            // Avalonia clamps spans larger than the grid, so the control covers the whole grid.
            // Code inside the control can reach its host grid through Tag.
            ctrl.Tag = BaseGrid;  /// Setup in this way to minimize modification 
            Grid.SetRow(ctrl, 0);
            Grid.SetRowSpan(ctrl, 38);
            Grid.SetColumn(ctrl, 0);
            Grid.SetColumnSpan(ctrl, 52);
            BaseGrid.Children.Add(ctrl);

        }
        /// <summary>
        /// Fixed placement for zone controls: starting at row 26, column 22, with a block of 30
        /// columns by 6 rows, top-left aligned so the control keeps its natural size.
        /// </summary>
        public static void ZoneCtrls(Control Ctrl, Grid BaseGrid)
        {
            Grid.SetRow(Ctrl, 26);
            Grid.SetColumn(Ctrl, 22);
            Grid.SetColumnSpan(Ctrl, 30);
            Grid.SetRowSpan(Ctrl, 6);
            Ctrl.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            Ctrl.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            BaseGrid.Children.Add(Ctrl);
        }

        /// <summary>
        /// button user control
        /// for consistency and ease of use
        /// </summary>
        public class button : UserControl
        {
            public enum ButtonWidth { Std, Short, Wide, Num }
            public enum ButtonColor { Blue, Orange, Purple }
            /// <summary>
            /// The real on-screen control. It is added directly to the grid passed to the
            /// constructor, while this UserControl itself is never given content or placed, so it
            /// serves only as a handle.
            /// </summary>
            private Button Ctrl;
            public delegate void ClickDelegate(Button sender);
            /// <summary>
            /// Forwards the inner button's click with the button as sender; handlers are raised
            /// only when the grid constructor was used.
            /// </summary>
            public event ClickDelegate Click;

            private int _height = 32;

            /// <summary>
            /// Leaves Ctrl null, so IsVisible and Tag would throw until an instance is made through
            /// the grid constructor.
            /// </summary>
            public button() { }

            /// <summary>
            /// Creates the inner button with directly set colours, fonts and sizes instead of style
            /// classes. A null grid still creates the button with its Tag and content but leaves it
            /// unstyled, unplaced and with no click forwarding.
            /// </summary>
            public button(Grid _grid, int row, int col, ButtonWidth buttonWidth = ButtonWidth.Std, string content = "", int Width = 0, ButtonColor Color = ButtonColor.Blue, object Tag = null)
            {
                Ctrl = new Button();
                Ctrl.Tag = Tag;
                Ctrl.Content = content;
                

                // All styling, sizing and the click subscription happen only inside this branch,
                // so they exist only for buttons that are placed in a grid.
                if (_grid != null)
                {
                    Grid.SetRow(Ctrl, row);
                    Grid.SetColumnSpan(Ctrl, 30);
                    Grid.SetColumn(Ctrl, col);
                    Grid.SetRowSpan(Ctrl, 2);
                    _grid.Children.Add(Ctrl);
                    Ctrl.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
                    Ctrl.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                    Ctrl.VerticalContentAlignment = VerticalAlignment.Center;
                    Ctrl.FontSize = 16;
                    Ctrl.Foreground = new SolidColorBrush(Avalonia.Media.Colors.White);
                    Ctrl.FontFamily = new Avalonia.Media.FontFamily("Times New Roman");
                    if (Color == ButtonColor.Orange)
                    {
                        Ctrl.Background = new SolidColorBrush(Avalonia.Media.Colors.Orange);
                    }
                    else if (Color == ButtonColor.Purple)
                    {
                        Ctrl.Background = new SolidColorBrush(Avalonia.Media.Colors.Purple);
                    }
                    else
                    {
                        Ctrl.Background = new SolidColorBrush(Avalonia.Media.Colors.Blue);
                    }
                    Ctrl.Height = _height;
                    // An explicit positive Width wins; otherwise the width comes from the size
                    // hint: Short 80, Wide 140, Num 65 and Std 120 pixels.
                    if (Width > 0)
                    {
                        Ctrl.Width = Width;
                    }
                    else
                    {
                        if (buttonWidth == ButtonWidth.Short) Ctrl.Width = 80;
                        else if (buttonWidth == ButtonWidth.Wide) Ctrl.Width = 140;
                        else if (buttonWidth == ButtonWidth.Num) Ctrl.Width = 65;
                        else Ctrl.Width = 120;
                    }
                    Ctrl.Tag = Tag;
                    // The subscription goes through Ctrl_Click, which passes the inner Button
                    // rather than the routed event arguments.
                    Ctrl.Click += Ctrl_Click;
                }
            }

            /// <summary>
            /// Raises Click only when a handler is attached, so a click with no subscribers does
            /// nothing.
            /// </summary>
            private void Ctrl_Click(object sender, RoutedEventArgs e)
            {
                if (Click != null)
                {
                    Click(Ctrl);
                }
            }

            /// <summary>
            /// Declared without override, this hides UserControl.IsVisible and is used only through
            /// a reference typed as this class. It shows or hides the inner button. Tag below hides
            /// the base Tag the same way.
            /// </summary>
            public bool IsVisible
            {
                get { return Ctrl.IsVisible; }
                set
                {
                    Ctrl.IsVisible = value;
                }
            }
            public object Tag
            {
                get { return Ctrl.Tag; }
                set
                {
                    Ctrl.Tag = value;
                }
            }
        }

        /// <summary>
        /// comboBox user control
        /// placement either grid control or stackpanel header
        /// </summary>
        public class comboBox : UserControl
        {
            /// <summary>
            /// Inside this class these nested enums take precedence over UI.TxtType and
            /// UI.CtrlWidth, so the constructor's txtType and ctrlWidth arguments use
            /// comboBox.TxtType and comboBox.CtrlWidth.
            /// </summary>
            public enum ComboBoxType { Grid, StackPanel }
            public enum TxtType { Hrd, Txt, Comment, Space }
            public enum CtrlWidth { Std, Short, Wide, Num, L1, L2, L3 }

            /// <summary>
            /// Handlers receive the native combo, its raw 0-based position, and the text of the
            /// selected item; the position is not shifted by the ItemsBuild minimum.
            /// </summary>
            public delegate void SelectionChangedDelegate(ComboBox sender, int Idx, string item);
            public event SelectionChangedDelegate selectionChanged;
            public event SelectionChangedDelegate selectionChanged2;

            /// <summary>
            /// Holds the header text and the combos when a header is given; without a header it is
            /// never placed on screen.
            /// </summary>
            StackPanel stackPanel;
            ComboBox Ctrl;
            ComboBox Ctrl2;

            /// <summary>
            /// _gridType and _height are read by the Items setters when building entries, so both
            /// must be set before any list is assigned.
            /// </summary>
            private GridType _gridType = GridType.User;
            private int _height = 35;
            private List<string> _dataList = new List<string>();
            /// <summary>
            /// Offsets set by ItemsBuild and ItemsBuildCtrl2 that convert between values and
            /// positions in the SelectedIndex and SelectedIndex2 properties.
            /// </summary>
            private int _Max = 0;
            private int _Min = 0;
            private string _Header = "";

            private int _Max2 = 0;
            private int _Min2 = 0;
            private List<string> _dataList2 = new List<string>();

            public comboBox() { }
            /// <summary>
            /// Builds one combo, or two side by side when dataList2 is given, optionally under a
            /// bold header. All colours, fonts and sizes are set directly rather than through
            /// classes. Without a header only the first combo is placed in the grid; with one, both
            /// go into the header panel.
            /// </summary>
            public comboBox(Grid baseGrid = null, int row = 0, int col = 0, List<string> dataList = null, int Idx = 0,
                GridType gridType = GridType.User, 
                TxtType txtType = TxtType.Txt, 
                CtrlWidth ctrlWidth = CtrlWidth.Std,
                int Width = 0,
                int Height = 35,
                object Tag = null,
                string Header = "",
                int HeaderWidth = 220,
                List<string> dataList2 = null, int Idx2 = 0, int Tag2 = 0,
                bool IsVerticalOrientation = true,
                bool IsVisible = true,
                int Fontsize = 16)
            {
                _gridType = gridType;
                // Stored first because the Items setter gives every generated ComboBoxItem this
                // height.
                _height = Height;

                stackPanel = new StackPanel();
                stackPanel.IsVisible = IsVisible;
                Ctrl = new ComboBox();
                Ctrl.Height = _height;
                // Width must be set before Items is assigned, because each generated item copies
                // Ctrl.Width. The defaults are Short 90, Wide 140, and 65 for everything else.
                if (Width > 0)
                {
                    Ctrl.Width = Width;
                }
                else
                {
                    if (ctrlWidth == CtrlWidth.Short) Ctrl.Width = 90;
                    else if (ctrlWidth == CtrlWidth.Wide) Ctrl.Width = 140;
                    else if (ctrlWidth == CtrlWidth.Num) Ctrl.Width = 65;
                    else Ctrl.Width = 65;
                }
               
                // Assigning Items wraps every string in a ComboBoxItem. A null list leaves the
                // combo empty and skips the selection below.
                _dataList = dataList;
                Items = dataList;

               
                if (dataList != null)
                {
                    if (Idx < dataList.Count)
                    {
                        Ctrl.SelectedIndex = Idx;
                    }
                    else
                    {
                        Ctrl.SelectedIndex = 0;
                    }
                }
                
                Ctrl.Tag = Tag;
                Ctrl.VerticalAlignment = VerticalAlignment.Top;
                Ctrl.VerticalContentAlignment = VerticalAlignment.Top;
                Ctrl.HorizontalAlignment = HorizontalAlignment.Left;

                Ctrl.FontSize = Fontsize;
                Ctrl.FontFamily = new Avalonia.Media.FontFamily("Times New Roman");
                if (gridType == GridType.User)
                {
                    Ctrl.Foreground = new SolidColorBrush(Avalonia.Media.Colors.White);
                }
                else
                {
                    Ctrl.Foreground = new SolidColorBrush(Avalonia.Media.Colors.Black);
                }
                // Tapping enlarges every entry to 45 pixels for easier touch selection; a
                // selection change shrinks them back to _height.
                Ctrl.Tapped += Ctrl_Tapped;
                Ctrl.SelectionChanged += Ctrl_SelectionChanged;
                
                // The second combo shares the first combo's size hint, colours and tap behaviour,
                // but keeps its own list, Tag and selection event.
                if (dataList2 != null)
                {
                    Ctrl2 = new ComboBox();
                    Ctrl2.Height = _height;
                    if (Width > 0)
                    {
                        Ctrl2.Width = Width;
                    }
                    else
                    {

                        if (ctrlWidth == CtrlWidth.Short) Ctrl2.Width = 90;
                        else if (ctrlWidth == CtrlWidth.Wide) Ctrl2.Width = 140;
                        else if (ctrlWidth == CtrlWidth.Num) Ctrl2.Width = 65;
                        else Ctrl2.Width = 65;
                    }
                    _dataList2 = dataList2;
                    Items2 = dataList2;
                    if (Idx2 < dataList2.Count)
                    {
                        Ctrl2.SelectedIndex = Idx2;
                    }
                    else
                    {
                        Ctrl2.SelectedIndex = 0;
                    }
                    Ctrl2.Tag = Tag2;
                    Ctrl2.VerticalAlignment = VerticalAlignment.Top;
                    Ctrl2.VerticalContentAlignment = VerticalAlignment.Top;
                    Ctrl2.HorizontalAlignment = HorizontalAlignment.Left;

                    Ctrl2.FontSize = Fontsize;
                    Ctrl2.FontFamily = new Avalonia.Media.FontFamily("Times New Roman");
                    if (gridType == GridType.User)
                    {
                        Ctrl2.Foreground = new SolidColorBrush(Avalonia.Media.Colors.White);
                    }
                    else
                    {
                        Ctrl2.Foreground = new SolidColorBrush(Avalonia.Media.Colors.Black);
                    }
                    Ctrl2.Tapped += Ctrl_Tapped;
                    Ctrl2.SelectionChanged += Ctrl2_SelectionChanged;
                }

                TextBlock textBlock = new TextBlock();
                textBlock.Width = HeaderWidth;
                textBlock.Text = Header;
                textBlock.FontFamily = new Avalonia.Media.FontFamily("Times New Roman");
                textBlock.FontSize = 16;
                textBlock.FontWeight = FontWeight.Bold;
                if (_gridType == GridType.User)
                {
                    textBlock.Foreground = new SolidColorBrush(Avalonia.Media.Colors.White);
                }
                else
                {
                    textBlock.Foreground = new SolidColorBrush(Avalonia.Media.Colors.Black);
                }

                _Header = Header;
                // A non-empty header requires a non-null baseGrid, because the panel is added to
                // it unconditionally; the panel is fixed at HeaderWidth + 5 pixels wide and 300
                // high.
                if (Header.Length > 0)
                {
                    stackPanel.Width = HeaderWidth + 5;
                    stackPanel.Height = 300;
                    Grid.SetRow(stackPanel, row);
                    Grid.SetColumn(stackPanel, col);
                    Grid.SetRowSpan(stackPanel, 20);
                    Grid.SetColumnSpan(stackPanel, 30);
                    if (IsVerticalOrientation)
                    {
                        stackPanel.Orientation = Avalonia.Layout.Orientation.Vertical;
                    }
                    else
                    {
                        stackPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;
                    }
                    stackPanel.HorizontalAlignment = HorizontalAlignment.Left;
                    stackPanel.VerticalAlignment = VerticalAlignment.Top;
                    baseGrid.Children.Add(stackPanel);
                    StackPanel sp = new StackPanel();
                    sp.Orientation = Avalonia.Layout.Orientation.Horizontal;
                    sp.HorizontalAlignment = HorizontalAlignment.Left;
                    sp.VerticalAlignment = VerticalAlignment.Top;
                    stackPanel.Width = stackPanel.Width;


                    // The combos sit in a horizontal row below the header text, with a 10-pixel
                    // blank TextBlock as a gap before the second combo.
                    sp.Children.Add(Ctrl);
                    if (Ctrl2 != null)
                    {
                        TextBlock tb = new TextBlock();
                        tb.Width = 10;
                        tb.Text = " ";
                        sp.Children.Add(tb);
                        sp.Children.Add(Ctrl2);
                    }

                    stackPanel.Children.Add(textBlock);
                    stackPanel.Children.Add(sp);
                }
                else
                {

                    // Without a header, only the first combo is placed in the grid, spanning 30
                    // columns by 2 rows; the second combo and the panel stay unplaced.
                    if (baseGrid != null)
                    {
                        Grid.SetRow(Ctrl, row);
                        Grid.SetColumnSpan(Ctrl, 30);
                        Grid.SetColumn(Ctrl, col);
                        Grid.SetRowSpan(Ctrl, 2);
                        baseGrid.Children.Add(Ctrl);
                    }

                }
               
            }
            /// <summary>
            /// Each item is cast to ComboBoxItem, which holds because the Items setters always fill
            /// ItemsSource with ComboBoxItem objects.
            /// </summary>
            private void Ctrl_Tapped(object sender, RoutedEventArgs e)
            {
                ComboBox cb = (ComboBox)sender;
               
                foreach (ComboBoxItem ctrl in cb.Items)
                {
                    ctrl.Height = 45;
                }
            }
           
            /// <summary>
            /// Restores the normal item height after a tap has enlarged it. It finds the selected
            /// item's text by walking the items to SelectedIndex, then raises selectionChanged.
            /// When nothing is selected (index -1) the text stays an empty string.
            /// </summary>
            private void Ctrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                if (_dataList != null)
                {
                    ComboBox cb = (ComboBox)sender;
                    foreach (ComboBoxItem ctrl in cb.Items)
                    {
                        ctrl.Height = _height;
                    }
                    int i = 0;
                    string str = "";
                    // A walk over the items rather than direct indexing, because Items is only an
                    // enumerable; the match is the item at the same position as SelectedIndex.
                    foreach (ComboBoxItem ctrl in cb.Items)
                    {

                        if (Ctrl.SelectedIndex == i)
                        {
                            str = (string)ctrl.Content;
                        }
                        i++;
                    }

                    // The index passed is the raw position: after ItemsBuild(30, 10), choosing
                    // "15" reports 5, while the SelectedIndex property returns 15.
                    if (selectionChanged != null)
                    {
                        selectionChanged(Ctrl, Ctrl.SelectedIndex, str);
                    }
                }
            }
            /// <summary>
            /// Mirror of the first handler for the second combo: it resets heights, finds the
            /// selected text, and raises selectionChanged2 with the raw position.
            /// </summary>
            private void Ctrl2_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                if (_dataList2 != null)
                {
                    ComboBox cb = (ComboBox)sender;
                    foreach (ComboBoxItem ctrl in cb.Items)
                    {
                        ctrl.Height = _height;
                    }
                    int i = 0;
                    string str = "";
                    foreach (ComboBoxItem ctrl in cb.Items)
                    {

                        if (Ctrl2.SelectedIndex == i)
                        {
                            str = (string)ctrl.Content;
                        }
                        i++;
                    }

                    if (selectionChanged2 != null)
                    {
                        selectionChanged2(Ctrl2, Ctrl2.SelectedIndex, str);
                    }
                }
            }

            /// <summary>
            /// The setter casts to List&lt;string&gt;, so any other collection type throws. A null
            /// value is stored but leaves the current entries in place. The getter returns the
            /// generated ComboBoxItem objects, not the strings.
            /// </summary>
            public System.Collections.IEnumerable Items
            {
                get { return Ctrl.Items; }
                set
                {
                    // The list is remembered so that the selection handler's null check reflects
                    // whether entries were ever supplied.
                    _dataList = (List<string>)value;
                    if (_dataList != null)
                    {
                        List<ComboBoxItem> items = new List<ComboBoxItem>();
                        for (int i = 0; i < _dataList.Count; i++)
                        {
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center;
                            cbi.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                            cbi.Name = "cbi" + i.ToString();
                            cbi.Content = _dataList[i];
                            cbi.Height = _height;
                            cbi.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                            cbi.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                            if (_gridType == GridType.User)
                            {
                                cbi.Foreground = new SolidColorBrush(Avalonia.Media.Colors.White);
                                cbi.Background = new SolidColorBrush(Avalonia.Media.Colors.DarkBlue);
                                // The entry width copies the combo's current Width, so changing
                                // Width later leaves existing entries at the old width until the
                                // list is reassigned.
                                cbi.Width = Ctrl.Width;
                            }
                            else
                            {
                                cbi.Foreground = new SolidColorBrush(Avalonia.Media.Colors.Black);
                                cbi.Background = new SolidColorBrush(Avalonia.Media.Colors.Transparent);
                                cbi.Width = Ctrl.Width;
                            }
                            items.Add(cbi);
                        }
                        Ctrl.ItemsSource = items;
                    }
                }
            }
            /// <summary>
            /// Same wrapping as Items, for the second combo, but entry widths still copy the first
            /// combo's Width; in the constructor both combos get the same width, so the two match.
            /// </summary>
            public System.Collections.IEnumerable Items2
            {
                get { return Ctrl2.Items; }
                set
                {
                    _dataList2 = (List<string>)value;
                    if (_dataList2 != null)
                    {
                        List<ComboBoxItem> items = new List<ComboBoxItem>();
                        for (int i = 0; i < _dataList2.Count; i++)
                        {
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Center;
                            cbi.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                            cbi.Name = "cbi" + i.ToString();
                            cbi.Content = _dataList2[i];
                            cbi.Height = _height;
                            cbi.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
                            cbi.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                            if (_gridType == GridType.User)
                            {
                                cbi.Foreground = new SolidColorBrush(Avalonia.Media.Colors.White);
                                cbi.Background = new SolidColorBrush(Avalonia.Media.Colors.DarkBlue);
                                cbi.Width = Ctrl.Width;
                            }
                            else
                            {
                                cbi.Foreground = new SolidColorBrush(Avalonia.Media.Colors.Black);
                                cbi.Background = new SolidColorBrush(Avalonia.Media.Colors.Transparent);
                                cbi.Width = Ctrl.Width;
                            }
                            items.Add(cbi);
                        }
                        Ctrl2.ItemsSource = items;
                    }
                }
            }
       


            /// <summary>
            /// Works in values rather than positions: the getter adds _Min and the setter subtracts
            /// it. With _Min 10, setting 15 selects position 5, and reading with no selection
            /// returns 9.
            /// </summary>
            public int SelectedIndex
            {
                get { return Ctrl.SelectedIndex + _Min; }
                set
                {
                    // Values below _Min are ignored and leave the current selection unchanged,
                    // rather than reaching the control as a negative index.
                    if ((value - _Min) >= 0)
                    {
                        Ctrl.SelectedIndex = (value - _Min);
                    }

                }
            }

            public int SelectedIndex2
            {
                get { return Ctrl2.SelectedIndex + _Min2; }
                set
                {
                    if ((value - _Min2) >= 0)
                    {
                        Ctrl2.SelectedIndex = (value - _Min2);
                    }

                }
            }
            /// <summary>
            /// Walks to the selected position and returns that entry's text; "Err" is returned when
            /// nothing is selected or the index is past the end.
            /// </summary>
            public string SelectedItem
            {
                get
                {
                    int s = 0;
                    foreach (ComboBoxItem ctrl in Ctrl.Items)
                    {
                        if (s == Ctrl.SelectedIndex)
                        {
                            return (string)((ComboBoxItem)ctrl).Content;
                        }
                        s++;
                    }
                    return "Err";
                }
            }

            /// <summary>
            /// With a header the whole panel (header text and combos) is shown or hidden; without
            /// one only the first combo is, since that is the only control placed on screen.
            /// </summary>
            public bool IsVisible
            {
                get
                {
                    if (_Header.Length > 0)
                    {
                        return stackPanel.IsVisible;
                    }
                    else
                    {
                        return Ctrl.IsVisible;
                    }
                }
                set
                {
                    if (_Header.Length > 0)
                    {
                        stackPanel.IsVisible = value;
                    }
                    else
                    {
                        Ctrl.IsVisible = value;
                    }
                }
            }
            public object Tag
            {
                get
                {
                    return Ctrl.Tag;
                }
                set
                {
                    Ctrl.Tag = value;
                }
            }

            /// <summary>
            /// Fills the first combo with Min to Max inclusive, decorated with PreText and
            /// PostText, and records Min so that SelectedIndex works in values. ItemsBuild(5, 1,
            /// "#") gives "#1" through "#5". If Max is not greater than Min, nothing changes.
            /// </summary>
            public void ItemsBuild(int Max, int Min = 0, string PreText = "", string PostText = "", int Idx = 0)
            {
                List<string> str = new List<string>();
                if (Max > Min)
                {
                    for (int i = 0; i <= (Max - Min); i++)
                    {
                        str.Add(PreText + (i + Min).ToString() + PostText);
                    }
                    Items = str;
                    _Max = Max;
                    _Min = Min;
                    // _Min is set just above, before this selection, so the value-to-position
                    // conversion uses the new range. An Idx below Min selects Min, the first
                    // entry.
                    if (Idx < Min)
                    {
                        this.SelectedIndex = Min;
                    }
                    else
                    {
                        this.SelectedIndex = Idx;
                    }
                }
            }
            /// <summary>
            /// Same as ItemsBuild but for the second combo, using _Min2 and SelectedIndex2; the
            /// second combo must exist, that is, dataList2 must have been passed to the
            /// constructor.
            /// </summary>
            public void ItemsBuildCtrl2(int Max, int Min = 0, string PreText = "", string PostText = "", int Idx = 0)
            {
                List<string> str = new List<string>();
                if (Max > Min)
                {
                    for (int i = 0; i <= (Max - Min); i++)
                    {
                        str.Add(PreText + (i + Min).ToString() + PostText);
                    }
                    Items2 = str;
                    _Max2 = Max;
                    _Min2 = Min;
                    if (Idx < Min)
                    {
                        this.SelectedIndex2 = Min;
                    }
                    else
                    {
                        this.SelectedIndex2 = Idx;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a complete screen (grid skeleton, divider, Exit and Help) inside an 800 by 480
        /// UserControl and adds that UserControl to the caller's grid. This instance is not itself
        /// placed on screen, so the caller works through BaseGrid.
        /// </summary>
        public class WinUserControl : UserControl
        {
            private Grid baseGrid;
            private Grid grid;
            /// <summary>
            /// Returns the inner screen grid created here, not the grid passed to the constructor,
            /// so controls the caller adds through it land inside the hosted screen.
            /// </summary>
            public Grid BaseGrid { get { return grid; } }
            public WinUserControl(Grid BaseGrid, string Header = "Header", GridType gridType = GridType.Setup, bool IsDivLine = true, bool IsExit = true, bool IsHelp = false, int _DivLineRow = 0)
            {
                baseGrid = BaseGrid;
                // baseGrid supplies the rows, columns, background and header, so the divider and
                // buttons below use that layout's row numbers.
                grid = UI.baseGrid(null, gridType, Header);

                Image img_divLine = new Avalonia.Controls.Image();

                // Unlike GridBuild, the divider is added only when requested. It defaults to row
                // 21 for Setup and CC300 and row 28 for other kinds, and a positive _DivLineRow
                // overrides either.
                if (IsDivLine)
                {
                    int rw;
                    if (gridType == GridType.Setup || gridType == GridType.CC300)
                    {
                        rw = 21;
                        img_divLine.Source = AssetSource("LineHorizontalBlack.png");
                        Grid.SetColumn(img_divLine, 3);
                        Grid.SetColumnSpan(img_divLine, 42);
                        Grid.SetRowSpan(img_divLine, 1);
                        grid.Children.Add(img_divLine);
                    }
                    else
                    {
                        rw = 28;
                        img_divLine.Source = AssetSource("LineHorizontal.png");
                        Grid.SetColumn(img_divLine, 3);
                        Grid.SetColumnSpan(img_divLine, 42);
                        Grid.SetRowSpan(img_divLine, 1);
                        grid.Children.Add(img_divLine);
                    }
                    if (_DivLineRow > 0)
                    {
                        rw = _DivLineRow;
                    }
                    Grid.SetRow(img_divLine, rw);

                }


                // Exit sits at column 41 and Help at column 37: row 22 for Setup, and row 29 for
                // User and CC300. When an option is off, the placeholder Button is not on screen,
                // and neither button is exposed outside the constructor.
                Button _exit = new Button();
                if (IsExit)
                {
                    if (gridType == GridType.Setup)
                    {
                        _exit = UI.ImageButton(22, 41, grid, "Exit", "IconExit.png", "Exit", "", UI.GridType.Setup, 0, 55);
                    }
                    else
                    {
                        _exit = UI.ImageButton(29, 41, grid, "Exit", "IconExit.png", "Exit", "", UI.GridType.User, 0, 55);
                    }
                }

                Button _help = new Button();


                if (IsHelp)
                {
                    if (gridType == GridType.Setup)
                    {
                        _help = UI.ImageButton(22, 37, grid, "Help", "IconStdItemHelp.png", "Help", "", UI.GridType.Setup, 0, 55);
                    }
                    else
                    {
                        _help = UI.ImageButton(29, 37, grid, "Help", "IconStdItemHelp.png", "Help", "", UI.GridType.User, 0, 55);
                    }
                }

                // The wrapper holds the screen grid as its content and again in Tag. It spans 36
                // rows by 50 columns from the top-left of the caller's grid.
                UserControl userControl = new UserControl();
                userControl.Height = 480;
                userControl.Width = 800;
                userControl.Content = grid;
                userControl.Tag = grid;
                Grid.SetRow(userControl, 0);
                Grid.SetRowSpan(userControl, 36);
                Grid.SetColumn(userControl, 0);
                Grid.SetColumnSpan(userControl, 50);
                baseGrid.Children.Add(userControl);
            }
        }

        /// <summary>
        /// Opens a fixed-size window holding a grid of uniform cells, with a title and an info
        /// block written into it. The window and grid are exposed so callers can add content after
        /// construction.
        /// </summary>
        public class Sheet
        {
            public enum SheetType { Sheet, Data }
            private Grid _grid;  /// setup grid for a4 sheet
            public Grid grid { get { return _grid; } }
            private Window _window;
            public Window window { get { return _window; } }
            /// <summary>
            /// A Sheet is 1400 by 1000 pixels with an A4 background image; a Data sheet is 1024 by
            /// 600 with no background. rowInfoBlock is the row just above the info lines.
            /// </summary>
            public Sheet(UI.Info info, SheetType sheetType = SheetType.Sheet, int rowHeight = 20, int colWidth = 20, int rowInfoBlock = 46)
            {


                int Width = 1400;
                int Height = 1000;

                if (sheetType != SheetType.Sheet)
                {
                    Width = 1024;
                    Height = 600;
                }
                // Cell counts use integer division: 1400/20 gives 70 columns and 1000/20 gives 50
                // rows for a Sheet, while 1024/20 gives 51 columns for a Data sheet, leaving a
                // 4-pixel strip at the right.
                int cols = Width / colWidth;
                int rows = Height / rowHeight;

                _grid = new Grid();
                for (int i = 0; i < rows; i++)
                {
                    grid.RowDefinitions.Insert(i, new RowDefinition(new GridLength(rowHeight)));
                }

                for (int i = 0; i < cols; i++)
                {
                    grid.ColumnDefinitions.Insert(i, new ColumnDefinition(new GridLength(colWidth)));
                }

                grid.Width = Width;
                grid.MaxWidth = Width;
                grid.MinWidth = Width;

                grid.Height = Height;
                grid.MaxHeight = Height;
                grid.MinHeight = Height;



                // Only the Sheet type gets the A4 background image; Data sheets keep the default
                // background.
                if (sheetType == SheetType.Sheet)
                {
                    grid.Background = new ImageBrush(UI.AssetSource("SheetA4.png"));
                }

                _window = new Window();
                window.Width = Width;
                window.MaxWidth = Width;
                window.MinWidth = Width;

                window.Height = Height;
                window.MaxHeight = Height;
                window.MinHeight = Height;

                window.Content = _grid;

                // The window is shown before the text blocks are added; controls added to its grid
                // afterwards still appear, because the grid is already the window's content.
                window.Show();

                UI.TextBlock(1, 2, grid, new string[] { "IBase", "ISetup", "IHdrWin" }, info.SheetName, 2, 30, 0, 0, 16);
                // The info lines use pre-increment, so with the default of 46 the first line goes
                // in row 47 and the second in row 48.
                int Row = rowInfoBlock;

                int col1 = 2;
                int col2 = 48;
                int col3 = 60;

                // The left info column at grid column 48 holds the sheet name and project; the
                // right column at 60 holds the reference and date.
                UI.TextBlock(++Row, col2, grid, new string[] { "IBase", "ISetup", "IStd" }, "Sheet: " + info.SheetName, 2, 30, 0, 0, 16);
                UI.TextBlock(++Row, col2, grid, new string[] { "IBase", "ISetup", "IStd" }, "Project: " + info.ClientName, 2, 30, 0, 0, 16);
              
                
                // Resets the row so that the right-hand column starts on the same rows, 47 and 48,
                // as the left-hand one.
                Row = rowInfoBlock;

                UI.TextBlock(++Row, col3, grid, new string[] { "IBase", "ISetup", "IStd" }, "Refernece: " + info.Reference, 2, 30, 0, 0, 16);
                UI.TextBlock(++Row, col3, grid, new string[] { "IBase", "ISetup", "IStd" }, "Date: " + DateTime.Now.ToShortDateString(), 2, 30, 0, 0, 16);
            }
        }

        /// <summary>
        /// A label/value pair displayed by StackPanelDataList as one row; the parameterless
        /// constructor sets both to empty strings so the text blocks never receive null.
        /// </summary>
        public class DataPt
        {
            public string label;
            public string data;
            public DataPt() { label = ""; data = ""; }
            public DataPt(string _label, string _data)
            {
                label = _label;
                data = _data;
            }
        }
    }
}
