using System;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Xunit;
using static cc300.Tests.TestApp;

namespace cc300.Tests
{
    /// <summary>
    /// ApiClient's request reaches the forecast stand-in through http_proxy, set at the start of
    /// the test run.
    /// </summary>
    public class WeatherTests
    {
        private static async Task<ApiClient.WeatherPayload> Get(string temperature, string humidity)
        {
            Forecast.Temperature = temperature;
            Forecast.Humidity = humidity;
            return await ApiClient.WeatherGet();
        }

        [Fact]
        public async Task WeatherGet_CutsOutTheReadingsAndTheOffset()
        {
            CoreTests.NewModules();
            ApiClient.WeatherPayload p = await Get("18.3", "85.3");
            // The strings come back as sent and the numbers as whole degrees and percent; the
            // offset is 0 at 18.3, 3 at 27.4 and -4 at 12.3.
            Assert.Equal(("18.3", "85.3", 18, 85, 0, true), (p.TemperatureStr, p.HumidityStr, p.Temperature, p.Humidity, (int)p.Offset, p.IsValid));
            Assert.Equal(3, (await Get("27.4", "40.0")).Offset);
            Assert.Equal(-4, (await Get("12.3", "40.0")).Offset);
        }

        [Fact]
        public async Task WeatherGet_IsInvalidOnA404OrWithoutTheMarkers()
        {
            CoreTests.NewModules();
            ApiClient.Dat.Latitude = "";
            ApiClient.WeatherPayload p = await Get("18.3", "85.3");
            Assert.Equal(("?", "?", false), (p.TemperatureStr, p.HumidityStr, p.IsValid));
            ApiClient.Default();
            Assert.True((await Get("18.3", "85.3")).IsValid);
            // A null humidity leaves its marker out of the response.
            p = await Get("18.3", null);
            Assert.Equal(("?", false), (p.HumidityStr, p.IsValid));
        }

        [Fact]
        public void Heartbeat_StoresAPayloadOnlyWithTheProductAndTheLookupOn()
        {
            CoreTests.NewModules();
            Forecast.Temperature = "27.4";
            Forecast.Humidity = "61.0";
            DateTime halfPast = new DateTime(2026, 3, 2, 14, 30, 0);
            ApiClient.Dat.WeatherApiEnable = true;
            Modules.Run(halfPast);
            ApiClient.module.IsProductEnabled = true;
            ApiClient.Dat.WeatherApiEnable = false;
            Modules.Run(halfPast);
            // The sleep gives any request started in the background time to finish, so a false
            // IsValid means none was stored.
            Thread.Sleep(500);
            Assert.False(ApiClient.Weather.IsValid);

            ApiClient.Dat.WeatherApiEnable = true;
            // At 14:30:01 no lookup starts; at 15:00:00 one does.
            Modules.Run(halfPast.AddSeconds(1));
            Thread.Sleep(500);
            Assert.False(ApiClient.Weather.IsValid);
            Modules.Run(halfPast.AddMinutes(30));
            Assert.True(SpinWait.SpinUntil(() => ApiClient.Weather.IsValid, 4000));
            Assert.Equal((27, 61, 3), (ApiClient.OutsideTemperature, ApiClient.OutsideHumidity, ApiClient.Offset));
            Assert.True(ApiClient.IsOutsideTemperatureValid);
            ApiClient.Dat.WeatherApiEnable = false;
            // IsOutsideTemperatureValid also reads WeatherApiEnable: turning that off makes it
            // false while the stored payload is still valid.
            Assert.False(ApiClient.IsOutsideTemperatureValid);
        }
    }
}
