// Stand-in for the packages Raspberry.IO.GeneralPurpose and Raspberry.IO.Components (served by no registry here)
// and for the DHT sensor on the GPIO pin: only what DHTLogger calls. Each read of the sensor is answered with the
// next line of the file named by DHT_FRAMES (five bytes in hex, e.g. "02 8C 01 5F EE"); after the last line the
// last one is repeated; no variable or no file means no answer. The DHT connections decode the frames for real.
using System;
using System.IO;
using System.Linq;

namespace Raspberry.IO.GeneralPurpose
{
    // Die GPIO Pins der Steckerleiste P1
    public enum ConnectorPin
    {
        P1Pin3 = 3, P1Pin5 = 5, P1Pin7 = 7, P1Pin8 = 8, P1Pin10 = 10, P1Pin11 = 11, P1Pin12 = 12, P1Pin13 = 13,
        P1Pin15 = 15, P1Pin16 = 16, P1Pin18 = 18, P1Pin19 = 19, P1Pin21 = 21, P1Pin22 = 22, P1Pin23 = 23, P1Pin24 = 24,
        P1Pin26 = 26, P1Pin27 = 27, P1Pin28 = 28, P1Pin29 = 29, P1Pin31 = 31, P1Pin32 = 32, P1Pin33 = 33, P1Pin35 = 35,
        P1Pin36 = 36, P1Pin37 = 37, P1Pin38 = 38, P1Pin40 = 40
    }

    public static class GpioConnectionSettings
    {
        public static GpioConnectionDriver DefaultDriver
        {
            get { return new GpioConnectionDriver(); }
        }
    }

    public class GpioConnectionDriver
    {
        public GpioInputOutputBinaryPin InOut(ConnectorPin pin)
        {
            return new GpioInputOutputBinaryPin();
        }
    }

    // Der Sensor am Pin: liefert je Lesung die nächste Zeile aus DHT_FRAMES
    public class GpioInputOutputBinaryPin : IDisposable
    {
        private readonly string[] frames;
        private int next;

        public GpioInputOutputBinaryPin()
        {
            string path = Environment.GetEnvironmentVariable("DHT_FRAMES");
            frames = path != null && File.Exists(path)
                ? File.ReadAllLines(path).Where(line => line.Trim() != "").ToArray()
                : new string[0];
        }

        public byte[] ReadFrame()
        {
            if (frames.Length == 0)
                return null;
            string frame = frames[Math.Min(next++, frames.Length - 1)];
            return frame.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(b => Convert.ToByte(b, 16)).ToArray();
        }

        public void Dispose()
        {
        }
    }
}

namespace Raspberry.IO.Components.Sensors.Temperature.Dht
{
    using Raspberry.IO.GeneralPurpose;
    using UnitsNet;

    public class DhtData
    {
        public UnitsNet.Temperature Temperature { get; set; }
        public Ratio RelativeHumidity { get; set; }
    }

    public abstract class DhtConnection : IDisposable
    {
        private readonly GpioInputOutputBinaryPin pin;

        protected DhtConnection(GpioInputOutputBinaryPin pin)
        {
            this.pin = pin;
        }

        // null, wenn der Sensor nicht antwortet oder die Prüfsumme nicht stimmt
        public DhtData GetData()
        {
            byte[] b = pin.ReadFrame();
            if (b == null || ((b[0] + b[1] + b[2] + b[3]) & 0xFF) != b[4])
                return null;
            return Decode(b);
        }

        protected abstract DhtData Decode(byte[] b);

        public void Dispose()
        {
        }
    }

    public class Dht22Connection : DhtConnection
    {
        public Dht22Connection(GpioInputOutputBinaryPin pin) : base(pin)
        {
        }

        protected override DhtData Decode(byte[] b)
        {
            double temperature = ((b[2] & 0x7F) * 256 + b[3]) / 10.0;
            return new DhtData
            {
                RelativeHumidity = Ratio.FromPercent((b[0] * 256 + b[1]) / 10.0),
                Temperature = UnitsNet.Temperature.FromDegreesCelsius((b[2] & 0x80) != 0 ? -temperature : temperature)
            };
        }
    }

    public class Dht11Connection : DhtConnection
    {
        public Dht11Connection(GpioInputOutputBinaryPin pin) : base(pin)
        {
        }

        protected override DhtData Decode(byte[] b)
        {
            return new DhtData
            {
                RelativeHumidity = Ratio.FromPercent(b[0] + b[1] / 10.0),
                Temperature = UnitsNet.Temperature.FromDegreesCelsius(b[2] + b[3] / 10.0)
            };
        }
    }
}
