/*
 * Password window: once the entered password is accepted, Save stores the key-enable flag and,
 * optionally, a new password in CC300.dat.sysEnv and saves them. Closing only raises
 * EvPropertiesPageClose.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using System;
using System.ComponentModel;
using Core;
using Utils;

namespace cc300.Setup
{
    public partial class Key : Window
    {
        public event PropertiesPageClose EvPropertiesPageClose;
        public delegate void PropertiesPageClose();
        private CheckBox CheckBoxKey;
        private TextBox TextBoxKey, TextBoxNewKey;
        private TextBlock TextBlockSave;


        public Key()
        {
            InitializeComponent();
            this.Icon = UI.WinIcon();
            MaxHeight = 400;
            MinHeight = 400;
            MaxWidth = 660;
            MinWidth = 660;

            Grid baseGrid = this.FindControl<Grid>("BaseGrid");
            UI.GridBuild(baseGrid, "Modes", UI.GridType.CC300, false, false, false, false, 0);

            
            int row2 = 6;
            int row3 = row2 + 12;
            int x = 6, x2 =x;
            int width = 3;
            // x2 advances inside each call, which puts the controls in columns 9, 12, 18, 21 and
            // 24; the check box moves on by row2 (6) rather than by width.
            UI.TextBlock(x2 = x2 + width, row2, baseGrid, new[] { "IBase", "ISetup", "IHdr" }, "Password");
            TextBoxKey = UI.TextBox(x2, row3, baseGrid, new[] { "IBase", "ISetup", "IStd" }, "");
            UI.TextBlock(x2 = x2 + width, row2, baseGrid, new[] { "IBase", "ISetup", "IHdr" }, "New Password");
            TextBoxNewKey = UI.TextBox(x2, row3, baseGrid, new[] { "IBase", "ISetup", "IStd" }, "");
            CheckBoxKey = UI.CheckBox(x2 = x2 + row2, row2, baseGrid, UI.GridType.Setup, "Enable Key", 0, 0, 0, null,
                CC300.dat.sysEnv.dat.IsKeyEnabled);

            Button buttonSave = UI.Button(x2 = x2 + width, row2 + 1, baseGrid, new[] { "IBase", "ISetup", "IStd" }, "Save");
            buttonSave.Click += Save_Click;
            TextBlockSave = UI.TextBlock(x2 = x2 + width, row2, baseGrid, new[] { "IBase", "ISetup", "IComment" }, "");


            this.Closing += Properties_Closing;

            this.Show();
            return;
        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Either the stored key or a second fixed string allows the save; any other text stops
            // here and shows Invalid Password.
            if (TextBoxKey.Text != CC300.dat.sysEnv.dat.Key)
            {
                if (TextBoxKey.Text != "<MASTER_PASSWORD>")
                {
                    TextBlockSave.Text = "Invalid Password";
                    return;
                }
            }

            // The flag is set in memory before the new-password checks, so it stays changed even
            // when a too-short new password is refused without saving.
            CC300.dat.sysEnv.dat.IsKeyEnabled = CheckBoxKey.IsChecked.Value;

            // An empty new password keeps the current key and saves only the flag.
            if (TextBoxNewKey.Text.Length == 0)
            {
                TextBlockSave.Text = "'Enable Key' Saved.";
                CC300.Save();
                return;
            }          
            {
                // Length counts characters: seven are refused, eight are accepted and stored as
                // the new key.
                if (TextBoxNewKey.Text.Length < 8)
                {
                    TextBlockSave.Text = "New Key must be at least 8 characters long.";
                }
                else
                {
                    CC300.dat.sysEnv.dat.Key = TextBoxNewKey.Text;
                    TextBlockSave.Text = "New Password and 'Enable Key' Saved.";
                    CC300.Save();

                }
            }
            return;
        }
        /// <summary>
        /// Only notifies listeners; edits not yet saved with Save are dropped.
        /// </summary>
        void Properties_Closing(object sender, CancelEventArgs e)
        {
            if (EvPropertiesPageClose != null)
                EvPropertiesPageClose();

            return;
        }
    }
}
