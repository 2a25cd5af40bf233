/*
 * Reads a DHT11 or DHT22 sensor on _measurePin in an endless loop every two seconds. Each good
 * reading is kept as culture-formatted strings in shared static fields. Each failed read
 * increments _iErrCount.
 */
using System;
using System.Threading;
using Raspberry.IO.GeneralPurpose;
using Raspberry.IO.Components.Sensors.Temperature.Dht;

#pragma warning disable

namespace DHTLogger
{
    partial class MainClass
    {
        private static void ReadDHT22()
        {
            // The factory only picks the frame decoding. A DHT22 frame carries tenths with a sign
            // bit in byte 2, while a DHT11 frame carries whole and tenth bytes.
            ReadDHT(pin => new Dht22Connection(pin));
        }

        private static void ReadDHT11()
        {
            ReadDHT(pin => new Dht11Connection(pin));
        }

        // Endlos alle 2 Sekunden lesen, den letzten gültigen Wert für den Timer merken
        private static void ReadDHT(Func<GpioInputOutputBinaryPin, DhtConnection> connect)
        {
            var driver = GpioConnectionSettings.DefaultDriver;

            // Pin and connection are disposed only if an exception leaves the loop, since while
            // (true) never ends otherwise.
            using (var pin = driver.InOut(_measurePin))
            using (var dhtConnection = connect(pin))
                while (true)
                {
                    DhtData data = dhtConnection.GetData();

                    // null stands for no answer or a checksum mismatch; the strings from the last
                    // good reading then stay as they were.
                    if (data != null)
                    {
                        // ToString uses the current culture, so under LANG de_DE.UTF-8 a reading
                        // of 23.5 is printed as "23,5".
                        _strTempValue     = data.Temperature.DegreesCelsius.ToString();
                        _strHumidityValue = data.RelativeHumidity.Percent.ToString();
                        Console.WriteLine(_strDHT + ": Temperature " + _strTempValue + " C, Humidity " + _strHumidityValue + " %");
                    }
                    else
                    {
                        _iErrCount++;
                        Console.WriteLine(_strDHT + ": Read error, count " + _iErrCount);
                    }

                    // The pause also follows errors, so a silent sensor is polled at the same
                    // rate.
                    Thread.Sleep(2000);
                }
        }
    }
}
