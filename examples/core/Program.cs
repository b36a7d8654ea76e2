/*
 * Plays the part of the controller's own program for the Core library: it creates the modules,
 * sets relay 1 of I/O module 1 to follow zone 1's heat demand with a 1-minute on delay, calls for
 * heat in zone 1 and runs the modules once a second on a simulated clock until the relay's
 * physical output turns on. Then it writes ApiClient's settings through DataIO, resets them and
 * reads them back. With the argument "weather" it also prints ApiClient.WeatherGet()'s payload
 * (set http_proxy to reach the forecast stand-in). No product option is turned on.
 */
using System;
using Core;
using Utils;

class Program
{
    static void Main(string[] args)
    {
        new AnaIn(); new DigIn(); new ExSensor(); new Relay(); new RelayC1Ext(); new RhDewPt();
        new DHWPriority(); new Differential(); new Cooling(); new VRF(); new CentralManager(); new ApiClient();

        Relay.cfg.RelayType[0, 0, 0] = Relay.RelayTypeDef.Zone;
        Relay.cfg.RelayFlag[0, 0, 0] = (byte)Relay.RelayTypeZoneDef.Ht;
        Relay.cfg.RelayIdxP[0, 0, 0] = 0;
        Relay.cfg.Tmr[0, 0].TmrOn = 1;
        Zone.ZonePf[0].zHt = true;

        DateTime start = new DateTime(2026, 1, 5, 6, 0, 0);
        for (int second = 0; second <= 120; second++)
        {
            Modules.Run(start.AddSeconds(second));
            if (Relay.RelayState[0, 0].OutputPTState)
            {
                Console.WriteLine("relay 1 of I/O module 1 turned on at second " + second);
                break;
            }
        }

        ApiClient.Dat.Latitude = "53.270668";
        ApiClient.Dat.Longitude = "-9.056791";
        ApiClient.Dat.WeatherTempRef = 21;
        ApiClient.Dat.WeatherTempDiff = 3;
        ApiClient.Dat.WeatherApiEnable = true;
        string written = Settings();
        byte[] buf = ApiClient.DataIO(null, DatIODirDef.Write);
        ApiClient.Default();
        Console.WriteLine("after reset:   " + Settings());
        ApiClient.DataIO(buf, DatIODirDef.Read);
        Console.WriteLine("written:       " + written);
        Console.WriteLine("read back:     " + Settings() + (Settings() == written ? " (equal)" : " (DIFFERENT)"));

        if (args.Length > 0 && args[0] == "weather")
        {
            ApiClient.Default();
            ApiClient.WeatherPayload p = ApiClient.WeatherGet().Result;
            Console.WriteLine("weather: temperature \"" + p.TemperatureStr + "\" humidity \"" + p.HumidityStr + "\" -> "
                              + p.Temperature + " C, " + p.Humidity + " %, offset " + p.Offset + ", valid " + p.IsValid);
        }
    }

    static string Settings()
    {
        return "lat " + ApiClient.Dat.Latitude + ", long " + ApiClient.Dat.Longitude + ", ref " + ApiClient.Dat.WeatherTempRef
               + ", diff " + ApiClient.Dat.WeatherTempDiff + ", enable " + ApiClient.Dat.WeatherApiEnable;
    }
}
