/*
 * Holds settings for eight auxiliary sensors with two channels each: an enable flag, display type
 * and channel, a per-channel value kept in T, and two setpoints per channel. Default rebuilds
 * every array at its fixed size with all setpoints at 20. DataIO streams them in a nested
 * per-sensor order. The list helpers produce 1-based labels for 0-based indices, which UI pickers
 * can use.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    public class ExSensor
    {
        public static Module module;
        public static T.TDef T;

        public const int MaxAuxSensor = 8;
        public const int MaxAuxSensorChannels = 2;

        public const int MaxAuxSensorSp = 2;

        public const int MaxAuxSp = 99;

        public enum DisplayTypeDef
        {
            Ext_Sensor = 0,
            Flow_Sensor,
            Ref_Sensor,
            Temperature
        };

        public enum DisplayChannelDef
        {
            Ch1_Air = 0,
            Ch2_Probe
        };

        /// <summary>
        /// Eight comparisons, one for each channel, setpoint and direction. The index is channel*4
        /// + setpoint*2 + (less-than ? 1 : 0), so TltC2S1 = 1*4 + 0*2 + 1 = 5.
        /// </summary>
        public enum ComparisonType
        {
            TgtC1S1 = 0,
            TltC1S1,
            TgtC1S2,
            TltC1S2,
            TgtC2S1,
            TltC2S1,
            TgtC2S2,
            TltC2S2
        };

        public static CfgDef cfg;

        /// <summary>
        /// Default must run here, because DataIO indexes cfg and T arrays that only Default
        /// allocates.
        /// </summary>
        public ExSensor() 
        {
            module = new Module(Module.Id.ExSensor, Default, DataIO, Exec, false, true,false);
            Default();
        }

        /// <summary>
        /// Recreates T with the sensor and channel counts, and sizes every cfg array by
        /// MaxAuxSensor. That gives 8*2*2 = 32 setpoints, each set to 20.
        /// </summary>
        public static bool Default()
        {
            T = new T.TDef(MaxAuxSensor,MaxAuxSensorChannels);
            cfg.Timeout = new int[MaxAuxSensor];
            cfg.sp = new int[MaxAuxSensor,MaxAuxSensorChannels,MaxAuxSensorSp];
            cfg.DisplayType = new DisplayTypeDef[MaxAuxSensor];
            cfg.DisplayChannel = new DisplayChannelDef[MaxAuxSensor];
            cfg.Enable = new bool[MaxAuxSensor];
            for (int i = 0; i < MaxAuxSensor; i++)
            {
                for (int j = 0; j < MaxAuxSensorChannels; j++)
                {
                    for (int k = 0; k < MaxAuxSensorSp; k++)
                    {
                        cfg.sp[i, j, k] = 20;
                    }
                }
            }
            
            return (true);
        }

        /// <summary>
        /// Layout per sensor is Enable, DisplayType, DisplayChannel, then for each channel its
        /// ChT10DegTw value followed by its two setpoints. Write starts from a 400-byte scratch
        /// buffer.
        /// </summary>
        public static byte[] DataIO(byte[] buf, Utils.DatIODirDef dir)
        {

            if (dir == Utils.DatIODirDef.Write)
                buf = new byte[400];
            int x = 0;

            for (int idx=0;idx<MaxAuxSensor;idx++)
            {
                Utils.File.BufIO(ref buf, ref x, dir, ref cfg.Enable[idx]);
                // The enum travels as one byte. The returned value is assigned back, so a read
                // updates the field.
                cfg.DisplayType[idx]=(DisplayTypeDef)Utils.File.BufIO(ref buf, ref x, dir, (byte)cfg.DisplayType[idx]);
                cfg.DisplayChannel[idx]=(DisplayChannelDef)Utils.File.BufIO(ref buf, ref x, dir, (byte)cfg.DisplayChannel[idx]);
                for (int j = 0; j < MaxAuxSensorChannels; j++)
                {
                    T.Ch.ChT10DegTw[idx, j] = Utils.File.BufIO(ref buf, ref x, dir, T.Ch.ChT10DegTw[idx, j]);
                    for (int k = 0; k < MaxAuxSensorSp; k++)
                    {
                        Utils.File.BufIO(ref buf, ref x, dir, ref cfg.sp[idx, j, k]);
                    }
                }
            }

            byte[] newBuf = new byte[x + 1];
            Array.Copy(buf, newBuf, newBuf.Length);
            return (newBuf);
        }

        public static Module.StatusDef Exec(DateTime dt)
        {
            return(module.status);
        }

        public bool IsDataWriteEnabled()
        {
            return(true);
        }
        /// <summary>
        /// Labels are 1-based, "Sr #1" to "Sr #8", for indices 0 to 7.
        /// </summary>
        public static List<string> ListAuxSr()
        {
            List<string> items = new List<string>();
            for (int i = 0; i < MaxAuxSensor; i++)
            {
                items.Add("Sr #" + (i + 1));
            }
            return (items);
        }

        public static List<string> ListAuxSrCh()
        {
            List<string> items = new List<string>();
            for (int i = 0; i < MaxAuxSensorChannels; i++)
            {
                items.Add("Ch #" + (i + 1));
            }
            return (items);
        }


        /// <summary>
        /// Labels follow ComparisonType's order exactly, so a selected list index casts straight to
        /// the enum.
        /// </summary>
        public static List<string> ListAuxSrSP()
        {
            List<string> items = new List<string>();
            items.Add("T>C1S1");
            items.Add("T<C1S1");
            items.Add("T>C1S2");
            items.Add("T<C1S2");
            items.Add("T>C2S1");
            items.Add("T<C2S1");
            items.Add("T>C2S2");
            items.Add("T<C2S2");
            return (items);
        }


        /// <summary>
        /// sp is indexed [sensor, channel, setpoint], and the other arrays are indexed by sensor.
        /// </summary>
        public struct CfgDef
        {
            public int[] Timeout;
            public int[,,] sp;
            public DisplayTypeDef[] DisplayType;
            public DisplayChannelDef[] DisplayChannel;
            public bool[,,] IsActive;
            public bool[] Enable;
        };
    }
}
