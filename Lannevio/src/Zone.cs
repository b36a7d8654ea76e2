/*
 * Holds the zone limit and the two zone enumerations, and exposes their member counts through
 * static properties that compute each count once and cache it in a static field.
 */
using System;
using Utils;

namespace Lannevio
{
    public class Zone
    {
        public const int MaxZones = 32;
        public enum Type
        {
            UFH,
            UPROBE,
            RAD,
            PROBE,
            DHW,
            SCHED,
            E_UFH,
            None,
            Heater
        }

        public enum SrcTypeDef
        {
            None,
            Probe,
            Dial,
            Digital,
            Zigbee,
            Sen,
        }

        static int maxType = 0;
        static int maxSrcTypes = 0;
        public static int MaxType
        {
            get
            {
                // Zero marks the count as not yet computed, so a zero result would be recomputed
                // on every read.
                if (maxType == 0)
                {
                    maxType = Enumeration.Length<Type>();
                }
                return maxType;
            }
        }
        public static int MaxSrcTypes
        {
            get
            {
                if (maxSrcTypes == 0)
                {
                    maxSrcTypes = Enumeration.Length<SrcTypeDef>();
                }
                return maxSrcTypes;
            }
        }
    }
}
