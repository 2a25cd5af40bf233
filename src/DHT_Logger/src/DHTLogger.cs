/*
 * Parses eight command-line arguments into static settings, starts a 10-second timer, and then
 * runs the DHT22 or DHT11 reading routine chosen by the second argument. On each tick, the timer
 * sends whatever _strTempValue and _strHumidityValue hold to the IPS server as two SetValueFloat
 * calls through IPS_JSONRPC. These static fields are the only link between the reading code on the
 * main thread and the timer callback.
 */
using System;
using Raspberry.IO.GeneralPurpose;
using System.Threading;
using UnitsNet;
using Raspberry.IO.Components.Sensors.Temperature.Dht;
using Raspberry.IO.Components.Sensors.Temperature;
using System.Timers;

#pragma warning disable

namespace DHTLogger
{
    partial class MainClass
    {
        /// <summary>
        /// Set once in Main by parsing the first argument as a ConnectorPin member name.
        /// </summary>
        private static ConnectorPin _measurePin;
        /// <summary>
        /// Read by timer_Elapsed on every tick, so "99.0" is what gets sent until something assigns
        /// a reading.
        /// </summary>
        private static string _strTempValue = "99.0";
        private static string _strHumidityValue = "99.0";
        private static int _iErrCount = 0;
        private static string _strPinName = "P1Pin7";               // Eingabe in Kommandozeile
        private static string _strDHT     = "DHT22";                // Eingabe in Kommandozeile
	    private static string _IPSIP      = "192.168.x.100";        // Eingabe in Kommandozeile
	    private static string _IPSPORT    = "3777";                 // Eingabe in Kommandozeile
	    private static string _IPSUser    = "user@user";            // Eingabe in Kommandozeile
	    private static string _IPSPass    = "pw";                   // Eingabe in Kommandozeile
        private static string _strIdHumidity = "42514";             // Eingabe in Kommandozeile
        private static string _strIdTemp = "57407";                 // Eingabe in Kommandozeile

        public static void Main (string[] args)
        {
            // The arguments must come in this order: pin, sensor type, IP, port, user, password,
            // humidity id, temperature id. Any other count prints usage and exits without starting
            // the timer.
            if (args.Length != 8)
            {
                PrintUsage();
                return;
            }
      
            _strPinName = args[0];
            _strDHT     = args[1];
	        _IPSIP      = args[2];
	        _IPSPORT    = args[3];
	        _IPSUser    = args[4];
	        _IPSPass    = args[5];
            _strIdHumidity = args[6];
            _strIdTemp  = args[7];

            System.Timers.Timer timer = new System.Timers.Timer();
            // 10000 ms, so one pair of requests every ten seconds.
            timer.Interval = 10000;   // All 10 sec.
            // Elapsed is raised on a thread-pool thread, so timer_Elapsed reads the static value
            // strings while the reading routine runs on the main thread.
            timer.Elapsed += timer_Elapsed;
            timer.Enabled = true;

            // Initialize our chosen sensor
            _measurePin = (ConnectorPin)Enum.Parse(typeof(ConnectorPin), _strPinName);

            // Enum.Parse above throws for any name that is not a ConnectorPin member, ending the
            // program before any reading. Any type argument other than exactly "DHT22" selects
            // ReadDHT11.
            if (_measurePin.ToString() != null)
            {
                timer.Start();

                // Read
                if (_strDHT == "DHT22")
                    ReadDHT22();
                else
                    ReadDHT11();
            }
        }

        private static void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            string strVal_Temp  = "";
            string strVal_Humid = "";

            // A decimal comma becomes a dot, e.g. "23,4" becomes "23.4", so the value forms a
            // valid JSON number in the params array.
            if (_strTempValue.Contains(","))
                strVal_Temp = _strTempValue.Replace(",", ".");
            else
                strVal_Temp = _strTempValue;

            if (_strHumidityValue.Contains(","))
                strVal_Humid = _strHumidityValue.Replace(",", ".");
            else
                strVal_Humid = _strHumidityValue;

            IPS_JSONRPC ips = new IPS_JSONRPC();
            // The params string is "id,value", e.g. "57407,23.4". Temperature is posted first and
            // humidity second, as separate requests. Each printed return is either the server's
            // result or "IPS Comm. Fault".
            Console.WriteLine("Return IPS_Request: " + ips.IPS_Request(_IPSIP, _IPSPORT, _IPSUser, _IPSPass, "SetValueFloat", _strIdTemp + "," + strVal_Temp, false));
            Console.WriteLine("Return IPS_Request: " + ips.IPS_Request(_IPSIP, _IPSPORT, _IPSUser, _IPSPass, "SetValueFloat", _strIdHumidity + "," + strVal_Humid, false));
        }

        private static void PrintUsage()
        {
            // The bracket order here matches the order in which Main assigns args[0] to args[7].
            Console.WriteLine("Usage: mono DHTLogger.exe [PIN] [TYPE DHT] [IPS IP] [IPS PORT] [IPS User] [IPS Password] [IPS ID Humidity] [IPS ID Temp]");
            Console.WriteLine("I.e.: sudo mono DHTLogger.exe P1Pin7 DHT22 192.168.99.251 3777 user@user 0815 75416 79531");
            Console.WriteLine();
        }
    }
}
