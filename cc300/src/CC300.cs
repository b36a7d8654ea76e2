/*
 * Holds the whole application state in one static Dat: system settings plus the list of
 * controllers. It loads and saves that state as JSON in a file named cc300.Dat, and drives every
 * controller's Run and schedule refresh. Init must run before anything reads CC300.dat.
 */
using cc300.Model;
using MsBox.Avalonia;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace cc300
{
    public class CC300
    {
        public static Dat dat;

        /// <summary>
        /// CC200.Run is async void, so its exceptions do not reach this catch. The catch covers the
        /// list access itself, such as a null dat.
        /// </summary>
        public static void Run()
        {
            try
            {
                for(int i=0; i<CC300.dat.cc200.Count; i++)
                {
                    if (dat.cc200[i] != null)
                    {
                        dat.cc200[i].Run();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Applies the same season and current hour:minute to every controller at once, outside
        /// their own 60-call refresh.
        /// </summary>
        public static void RefreshScheduleSP()
        {
            DateTime dt = DateTime.Now;
            for (int i = 0; i < dat.cc200.Count; i++)
            {
                dat.cc200[i].RefreshScheduleSetPoints((int)CC300.dat.sysEnv.dat.ActiveSeason, new TimeOnly(dt.Hour, dt.Minute));
            }
        }


        public static void Init()
        {
            // A default Dat is set before Load because deserializing a CC200 runs its
            // parameterless constructor. That constructor reads CC300.dat.sysEnv.
            dat = new Dat();
            Load();
        }

        /// <summary>
        /// Serializes everything reachable from dat, including each controller's public fields, and
        /// replaces the file. A failure only shows a message, and the previous file may then be
        /// partly overwritten.
        /// </summary>
        public static void Save()
        {
            try
            {
                string jsonString = JsonConvert.SerializeObject(dat);
                using (StreamWriter sw = new StreamWriter(Model.Path.Get() + "cc300.Dat"))
                {
                    sw.Write(jsonString);
                }
            }
            catch (Exception ex)
            {
                MessageBoxManager.GetMessageBoxStandard("cc300", "The settings were not saved. " + ex.Message).ShowAsync();
            }
        }

        /// <summary>
        /// A missing file keeps the defaults from Init silently. Any other failure keeps them and
        /// tells the user why.
        /// </summary>
        public static void Load()
        {
            try
            {
                string jsonString;
                using (StreamReader sr = new StreamReader(Model.Path.Get() + "cc300.Dat"))
                {
                    jsonString = sr.ReadToEnd();
                }
                // JSON that deserializes to null, such as the literal null, keeps the current
                // defaults rather than clearing dat.
                dat = JsonConvert.DeserializeObject<Dat>(jsonString) ?? dat;
            }
            catch (FileNotFoundException)
            {
            }
            catch (Exception ex)
            {
                // a file that cannot be parsed is kept aside, as the next Save writes over it
                if (ex is JsonException) File.Copy(Model.Path.Get() + "cc300.Dat", Model.Path.Get() + "cc300.Dat.bad", true);
                MessageBoxManager.GetMessageBoxStandard("cc300", "The settings could not be read and start from their defaults"
                    + (ex is JsonException ? "; the file is kept as cc300.Dat.bad" : "") + ". " + ex.Message).ShowAsync();
            }
        }

        public class Dat
        { 
            public SysEnv sysEnv;
            public List<CC200> cc200;

            public Dat()
            {
                sysEnv = new SysEnv();
                cc200 = new List<CC200>();
            }
        }
    }
}
