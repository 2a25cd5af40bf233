/*
 * Runs DHTLogger.exe as its own mono process, feeding sensor frames through DHT_FRAMES, and checks
 * which SetValueFloat calls reach IpsServer. From the expected calls, 42514 receives humidity and
 * 57407 temperature.
 */
using Xunit;

namespace DHTLogger.Tests
{
    public class LoggerTests
    {
        private const string Ids = " user@user pw 42514 57407";

        [Fact]
        public void Dht22CountsBadChecksumAndSendsLastGoodReading()
        {
            string port;
            using (var ips = MonoProcess.StartIps(out port))
            using (var logger = new MonoProcess("DHTLogger.exe", "P1Pin7 DHT22 127.0.0.1 " + port + Ids, frames: "02 8C 01 5F EF\n01 F4 80 65 DA\n"))
            {
                Assert.True(ips.WaitFor("SetValueFloat(42514,50)", 30), ips.Output + logger.Output);
                Assert.Contains("SetValueFloat(57407,-10.1)", ips.Output);
                Assert.Contains("DHT22: Read error, count 1", logger.Output);
                Assert.Contains("Return IPS_Request: True", logger.Output);
            }
        }

        [Fact]
        public void Dht11OnGermanSystemSendsPointDecimals()
        {
            string port;
            using (var ips = MonoProcess.StartIps(out port))
            using (var logger = new MonoProcess("DHTLogger.exe", "P1Pin7 DHT11 127.0.0.1 " + port + Ids, frames: "28 00 17 05 44\n", lang: "de_DE.UTF-8"))
            {
                Assert.True(ips.WaitFor("SetValueFloat(42514,40)", 30), ips.Output + logger.Output);
                Assert.Contains("SetValueFloat(57407,23.5)", ips.Output);
                Assert.Contains("Temperature 23,5", logger.Output);
            }
        }

        [Fact]
        public void UnreachableIpsIsReportedAndLoggingGoesOn()
        {
            // Nothing listens on a port from FreePort, so every request fails. Without DHT_FRAMES
            // the pin returns null, so every read fails as well.
            using (var logger = new MonoProcess("DHTLogger.exe", "P1Pin7 DHT22 127.0.0.1 " + MonoProcess.FreePort() + Ids))
            {
                // Two fault lines in a row show that the process goes on after a failed request.
                Assert.True(logger.WaitFor("Return IPS_Request: IPS Comm. Fault\nReturn IPS_Request: IPS Comm. Fault", 30), logger.Output);
                Assert.Contains("DHT22: Read error, count", logger.Output);
                Assert.False(logger.Process.HasExited);
            }
        }

        [Fact]
        public void IpsErrorForTemperatureStillSendsHumidity()
        {
            string port;
            using (var ips = MonoProcess.StartIps(out port))
            using (var logger = new MonoProcess("DHTLogger.exe", "P1Pin7 DHT22 127.0.0.1 " + port + " user@user pw 42514 99999"))
            {
                Assert.True(ips.WaitFor("SetValueFloat(42514,99.0)", 30), ips.Output + logger.Output);
                // The empty return for the rejected temperature call is followed by True for
                // humidity, so one error does not skip the next send.
                Assert.True(logger.WaitFor("Return IPS_Request: \nReturn IPS_Request: True", 10), logger.Output);
            }
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            using (var logger = new MonoProcess("DHTLogger.exe", ""))
            {
                Assert.True(logger.Process.WaitForExit(20000));
                logger.Process.WaitForExit();   // wartet, bis die Ausgabe ganz gelesen ist
                Assert.StartsWith("Usage: mono DHTLogger.exe [PIN]", logger.Output);
            }
        }
    }
}
