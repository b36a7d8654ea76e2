/*
 * The all-zones mode and the active schedule season.
 */
namespace Core
{
    /// <summary>
    /// Mode is read by Zone.Mode_All_Init. Season has the same members, in the same order, as
    /// cc300's seasons enum.
    /// </summary>
    public class ZoneSchedule
    {
        public enum ModeDef
        {
            Normal,
            AllHeatingON,
            AllHeatingOff,
            AllHeatingDHWOff
        }

        public enum SeasonDef
        {
            Winter,
            Summer,
            Economy,
            Party,
            Vacation,
            Custom
        }

        public static ModeDef Mode = ModeDef.Normal;
        public static SeasonDef Season = SeasonDef.Winter;
    }
}
