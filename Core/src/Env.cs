/*
 * System-wide demand flags that relay control reads, and the number of zones in use.
 */
namespace Core
{
    public class Env
    {
        public static bool IsSysCooling;
        public static bool IsSysCoolingOverrideHeating;
        public static bool IsSysHeating;
        public static bool IsSysUfhHeating;
        public static bool IsSysRADHeating;
        public static bool IsSysDHWHeating;
        public static bool IsSysEUFHHeating;

        public struct DatDef
        {
            public int max_zones;
        }
        public static DatDef Dat = new DatDef { max_zones = Zone.MaxZones };
    }

    public class Motion
    {
        public static bool IsMotionDetected;
    }
}
