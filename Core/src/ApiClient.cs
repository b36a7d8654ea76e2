/*
 * Fetches the outside temperature and humidity from a public forecast service, turns them into an
 * offset from a comfort band, and keeps persistent settings for the lookup. The constructor
 * registers the module, resets settings and subscribes to a 30-minute heartbeat. On each
 * heartbeat, when both the product and the lookup are enabled, WeatherGet downloads and cuts up
 * the response text. The whole result is then swapped into Weather. All readers of the current
 * values go through the same lock, so they always see the fields of one payload together.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Utils;


namespace Core
{
    public class ApiClient
    {
        /// <summary>
        /// One weather reading. A new payload shows "?" and is marked invalid, so callers see
        /// placeholders until a parse has fully completed.
        /// </summary>
        public class WeatherPayload
        {
            public string TemperatureStr { get; set; }
            public string HumidityStr { get; set; }
            public int Temperature { get; set; }
            public int Humidity { get; set; }
            public sbyte Offset { get; set; }
            public bool IsValid { get; set; }

            public WeatherPayload()
            {
                TemperatureStr = "?";
                HumidityStr = "?";
                IsValid = false;
            }

        }

        public static Module module;

        public static WeatherPayload _Weather;
        /// <summary>
        /// The getter and setter both take locker, and the setter swaps the whole payload object.
        /// The derived properties below therefore never mix fields from two different readings.
        /// </summary>
        public static WeatherPayload Weather
        {
            get { 
                lock (locker) 
                { return (_Weather); } 
            }
            set { 
                
                lock (locker)
                { _Weather = value; } 
            }
        }

        /// <summary>
        /// Returns whatever the last stored payload holds, which is 0 or "?" if that payload is
        /// invalid. Check IsOutsideTemperatureValid before trusting the value.
        /// </summary>
        public static int OutsideTemperature
        {
            get {
                lock (locker)
                { return (_Weather.Temperature); }
            }
        }
        
        public static int OutsideHumidity
        {
            get {
                lock (locker)
                { return (_Weather.Humidity); }
            }
        }
        public static string OutsideTemperatureStr
        {
            get { 
                lock (locker)
                { return (_Weather.TemperatureStr); }
            }
        }
        
        public static string OutsideHumidityStr
        {
            get { 
                lock (locker)
                { return (_Weather.HumidityStr); }
            }
        }

        public static int Offset
        {
            get { 
                lock (locker)
                { return (_Weather.Offset); }
            }
        }

        /// <summary>
        /// True only when the product is enabled, weather lookup is enabled and the last payload
        /// parsed fully. Turning WeatherApiEnable off makes the reading invalid at once, without
        /// clearing it.
        /// </summary>
        public static bool IsOutsideTemperatureValid
        {
            get
            {
                lock (locker)
                {
                    if (module.IsProductEnabled && Dat.WeatherApiEnable)
                    { if (_Weather.IsValid) return (true); }
                    return (false);
                }
            }
        }

        /// <summary>
        /// WeatherTempRef and WeatherTempDiff define the dead band from Ref-Diff to Ref+Diff that
        /// WeatherGet uses to compute Offset.
        /// </summary>
        public struct DatDef
        {
            public string Latitude;
            public string Longitude;
            public int WeatherTempRef;
            public int WeatherTempDiff;
            public bool WeatherApiEnable;
        }
        public static DatDef Dat;

        private static Module.StatusDef status = Module.StatusDef.Uninitialized;
        private static readonly object locker = new object();

        static HttpClient client;
        /// <summary>
        /// Set while a fetch is in flight, so a second heartbeat or direct call does not start an
        /// overlapping request.
        /// </summary>
        static bool processing;

        /// <summary>
        /// The order matters: the payload and Dat must exist before the heartbeat handler can read
        /// them. One HttpClient is created here and reused for every request.
        /// </summary>
        public ApiClient()
        {
            module = new Module(Module.Id.ApiClient, Default, DataIO, null, true, false, false, "Api Client(CC200-M-API-CL)");
            _Weather = new WeatherPayload();
            Default();

            client = new HttpClient();
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            Modules.EvHeartbeat30Min += Modules_EvHeartbeat30Min;
        }


        /// <summary>
        /// Replaces Dat with a fresh struct, so WeatherApiEnable goes back to false and lookup is
        /// off until it is enabled and saved.
        /// </summary>
        public static bool Default()
        {
            Dat = new DatDef();
            Dat.Latitude = "52.354279";
            Dat.Longitude = "-7.695040";
            Dat.WeatherTempRef = 20;
            Dat.WeatherTempDiff = 4;
            return (true);
        }

        /// <summary>
        /// Each BufIO call moves one field in the fixed order below and advances x. Reading and
        /// writing must keep the same sequence, or stored data is read into the wrong fields.
        /// </summary>
        public static byte[] DataIO(byte[] buf, DatIODirDef dir)
        {
            int x;
            byte[] newBuf;
            if (dir == DatIODirDef.Write)
            {
                // On write, a 200-byte scratch buffer is allocated; the fields are filled in and
                // then trimmed.
                x = 200;
                buf = new byte[x];
            }
            x = 0;
            File.BufIO(ref buf, ref x, dir, ref Dat.Latitude);
            File.BufIO(ref buf, ref x, dir, ref Dat.Longitude);
            File.BufIO(ref buf, ref x, dir, ref Dat.WeatherApiEnable);
            File.BufIO(ref buf, ref x, dir, ref Dat.WeatherTempRef);
            File.BufIO(ref buf, ref x, dir, ref Dat.WeatherTempDiff);
            // Copies the first x+1 bytes, so the result is the packed fields plus one spare byte.
            newBuf = new byte[x + 1];
            Array.Copy(buf, newBuf, newBuf.Length);
            return newBuf;
        }

        public static bool IsDataWriteEnabled()
        {
            return (module.IsProductEnabled);
        }

        /// <summary>
        /// Does no periodic work; weather updates are driven only by the heartbeat.
        /// </summary>
        public static Module.StatusDef Exec(DateTime dt)
        {

            return module.status;
        }

        /// <summary>
        /// This is async void, so the caller does not await it. The awaited payload is published
        /// through Weather under the lock.
        /// </summary>
        private async void Modules_EvHeartbeat30Min()
        {
            if(module.IsProductEnabled && Dat.WeatherApiEnable) Weather = await WeatherGet();
        }


        public WeatherPayload payload
        {
            set { _payload = value; }
            get { return _payload; }
        }

        private WeatherPayload _payload;

        /// <summary>
        /// Any failure returns a payload still marked invalid with "?" strings. This includes a
        /// non-success status, a missing marker or a parse error. If a fetch is already running, a
        /// fresh invalid payload is returned at once without a request.
        /// </summary>
        public static async Task<WeatherPayload> WeatherGet()
        {
            WeatherPayload Payload = new WeatherPayload();
            if (!processing)
            {
                try
                {
                    processing = true;
                    
                    using (HttpResponseMessage response = await client.GetAsync("http://metwdb-openaccess.ichec.ie/metno-wdb2ts/locationforecast?lat=" + Dat.Latitude + ";long=" + Dat.Longitude))
                    {
                        if (response.IsSuccessStatusCode)
                        {
                            string Weather = await response.Content.ReadAsStringAsync();
                            // Only the text before the first "<symbol id=" is searched. The
                            // temperature is the first value="..." found between "<temperature id"
                            // and "<windDirection". If any marker is missing, IndexOf gives -1,
                            // Substring throws, and the catch leaves the payload invalid.
                            int idx = Weather.IndexOf("<symbol id=");
                            string WeatherSub = Weather.Substring(0, idx);
                            idx = WeatherSub.IndexOf("<temperature id");
                            string Substr = WeatherSub.Substring(idx);
                            idx = Substr.IndexOf("<windDirection");
                            Substr = Substr.Substring(0, idx);
                            idx = Substr.IndexOf("value=\"");
                            Substr = Substr.Substring(idx);
                            Substr = Substr.Substring("value=\"".Length);
                            idx = Substr.IndexOf("\"");
                            Payload.TemperatureStr = Substr.Substring(0, idx);

                            
                            // Humidity is taken the same way, from the first value="..." between
                            // "<humidity value" and "<pressure ".
                            idx = WeatherSub.IndexOf("<humidity value");
                            Substr = WeatherSub.Substring(idx);
                            idx = Substr.IndexOf("<pressure ");
                            Substr = Substr.Substring(0, idx);
                            idx = Substr.IndexOf("value=\"");
                            Substr = Substr.Substring(idx);
                            Substr = Substr.Substring("value=\"".Length);
                            idx = Substr.IndexOf("\"");
                            Payload.HumidityStr = Substr.Substring(0, idx);
                            // Drops the last two characters before parsing as an integer. For
                            // example, "85.3" becomes "85" and gives 85.
                            Payload.Humidity = Int32.Parse(Payload.HumidityStr.Substring(0,Payload.HumidityStr.Length-2));
                            // Parses the whole reading as a double, whatever the machine's culture,
                            // and rounds with Math.Round's default to-even rule. So 12.5 gives 12
                            // and 13.5 gives 14.
                            double t = Double.Parse(Payload.TemperatureStr, System.Globalization.CultureInfo.InvariantCulture);
                            Payload.Temperature = (int)Math.Round(t);

                            // With Ref 20 and Diff 4, the band is 16 to 24. A temperature of 27
                            // gives Offset 3, 13 gives 13-16 = -3, and 18 gives 0.
                            if (Payload.Temperature > (Dat.WeatherTempRef + Dat.WeatherTempDiff))
                                Payload.Offset = (sbyte)(Payload.Temperature - (Dat.WeatherTempRef + Dat.WeatherTempDiff));
                            else if (Payload.Temperature < (Dat.WeatherTempRef - Dat.WeatherTempDiff))
                                Payload.Offset = (sbyte)(Payload.Temperature - (Dat.WeatherTempRef - Dat.WeatherTempDiff));
                            else Payload.Offset = 0;

                            // Set only after every parse step has succeeded, so a partly filled
                            // payload is never valid.
                            Payload.IsValid = true;
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    // Cleared in finally, so a failed or thrown request never blocks later
                    // fetches.
                    processing = false;
                }
            }
            return (Payload);
        }

    }
}
