/*
 * Holds the settings of one controller link, filled once through Env's constructor into dat: name,
 * serial port name, address, validation flag, season and a zone count.
 */
namespace cc300
{
    public class Env
    {
        public Dat dat;

        public Env(string _name, string _port, int _addr, bool _IsValidated)
        {
            dat = new Dat(_name, _port, _addr, _IsValidated);
        }

        public class Dat
        {
            public string name;
            public string port;
            public int addr;
            public bool IsValidated;
            public ZoneSchedule.seasons season;

            int maxZones = Core.Zone.MaxZones;
            public int MaxZones 
            {
                get { return maxZones; }
                set 
                {
                    // A value above Core.Zone.MaxZones (32) is ignored and the old count is kept,
                    // so setting 40 leaves 32. Zero and negative values are accepted.
                    if (value <= Core.Zone.MaxZones)
                    {
                        maxZones = value;
                    }
                }
            }

            public Dat(string _name, string _port, int _addr, bool _IsValidated)
            {
                season = ZoneSchedule.seasons.Winter;
                name = _name;
                port = _port;
                addr = _addr;
                IsValidated = _IsValidated;
            }
        }
    }
}
