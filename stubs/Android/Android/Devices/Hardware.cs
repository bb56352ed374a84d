// Stand-in for Xamarin.Android's Android.Hardware and Android.Locations: camera, sensors and location as
// RalreNor calls them. There is no camera or sensor on these machines: the camera opens when the device
// setting camera=yes (the default) and its torch state is logged; sensors never report; locations come
// from the device setting location=lat,long[,accuracy].
using System;
using System.Collections.Generic;
using System.Globalization;
using AndroidStandIn;

namespace Android.Hardware
{
    public partial class Camera : Java.Lang.Object
    {
        Parameters parameters = new Parameters();
        string flashMode = Parameters.FlashModeOff;
        bool previewing;

        public interface IPreviewCallback
        {
            void OnPreviewFrame(byte[] data, Camera camera);
        }

        public static Camera Open()
        {
            if (Device.Setting("camera", "yes") != "yes")
                throw new Java.Lang.Throwable("Fail to connect to camera service");
            Device.Log("camera", "opened");
            return new Camera();
        }

        public Parameters GetParameters() => parameters;

        public void SetParameters(Parameters p)
        {
            if (p.FlashMode != flashMode)
                Device.Log("camera", "flash " + p.FlashMode);
            flashMode = p.FlashMode;
            parameters = p;
        }

        /// <summary>
        /// The texture is ignored in this stub, so no frames reach it; on Android this attaches the
        /// surface that the preview draws into.
        /// </summary>
        public void SetPreviewTexture(Android.Graphics.SurfaceTexture texture) { }

        public void StartPreview() { previewing = true; Device.Log("camera", "preview started"); }

        public void StopPreview() { if (previewing) Device.Log("camera", "preview stopped"); previewing = false; }

        /// <summary>Frees the camera: a torch that was on goes out with it.</summary>
        public void Release()
        {
            if (flashMode == Parameters.FlashModeTorch) Device.Log("camera", "flash " + Parameters.FlashModeOff);
            Device.Log("camera", "released");
        }

        public partial class Parameters : Java.Lang.Object
        {
            public const string FlashModeOff = "off";
            public const string FlashModeOn = "on";
            public const string FlashModeTorch = "torch";
            public string FlashMode { get; set; } = FlashModeOff;
        }

        public partial class Size : Java.Lang.Object
        {
            public Size(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public enum SensorType { Accelerometer = 1, MagneticField = 2, Gravity = 9, RotationVector = 11 }

    public enum SensorDelay { Fastest = 0, Game = 1, Ui = 2, Normal = 3 }

    public enum SensorStatus { Unreliable = 0, AccuracyLow = 1, AccuracyMedium = 2, AccuracyHigh = 3 }

    public partial class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type) { Type = type; }
        public SensorType Type { get; }
    }

    public partial class SensorEvent : Java.Lang.Object
    {
        public SensorEvent(Sensor sensor, IList<float> values) { Sensor = sensor; Values = values; }
        public Sensor Sensor { get; }
        public IList<float> Values { get; }
    }

    public interface ISensorEventListener
    {
        void OnAccuracyChanged(Sensor sensor, SensorStatus accuracy);
        void OnSensorChanged(SensorEvent e);
    }

    /// <summary>The sensors the device has (device setting sensors=accelerometer,... ; default: accelerometer).
    /// The host may feed events through <see cref="Emit"/>.</summary>
    public partial class SensorManager : Java.Lang.Object
    {
        readonly List<(ISensorEventListener Listener, Sensor Sensor)> listeners = new List<(ISensorEventListener, Sensor)>();

        public Sensor GetDefaultSensor(SensorType type) =>
            Array.Exists(Device.Setting("sensors", "accelerometer").Split(','), s => string.Equals(s.Trim(), type.ToString(), StringComparison.OrdinalIgnoreCase))
                ? new Sensor(type) : null;

        /// <summary>
        /// The rate is ignored, every call adds another entry and the result is always true;
        /// Android returns false when the sensor is null.
        /// </summary>
        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay rate)
        {
            lock (listeners) listeners.Add((listener, sensor));
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (listeners) listeners.RemoveAll(l => l.Listener == listener);
        }

        public void Emit(SensorType type, params float[] values)
        {
            List<(ISensorEventListener, Sensor)> targets;
            lock (listeners) targets = listeners.FindAll(l => l.Sensor.Type == type);
            foreach (var (listener, sensor) in targets) listener.OnSensorChanged(new SensorEvent(sensor, values));
        }

        public static bool GetRotationMatrixFromVector(float[] r, float[] rotationVector)
        {
            float q1 = rotationVector[0], q2 = rotationVector[1], q3 = rotationVector[2];
            float q0 = rotationVector.Length > 3 ? rotationVector[3] : (float)Math.Sqrt(Math.Max(0, 1 - q1 * q1 - q2 * q2 - q3 * q3));
            float sq1 = 2 * q1 * q1, sq2 = 2 * q2 * q2, sq3 = 2 * q3 * q3;
            float q1q2 = 2 * q1 * q2, q3q0 = 2 * q3 * q0, q1q3 = 2 * q1 * q3, q2q0 = 2 * q2 * q0, q2q3 = 2 * q2 * q3, q1q0 = 2 * q1 * q0;
            float[] m = { 1 - sq2 - sq3, q1q2 - q3q0, q1q3 + q2q0, q1q2 + q3q0, 1 - sq1 - sq3, q2q3 - q1q0, q1q3 - q2q0, q2q3 + q1q0, 1 - sq1 - sq2 };
            if (r.Length == 9) Array.Copy(m, r, 9);
            else if (r.Length == 16)
            {
                Array.Clear(r, 0, 16);
                for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) r[i * 4 + j] = m[i * 3 + j];
                r[15] = 1;
            }
            return true;
        }

        public static float[] GetOrientation(float[] r, float[] values)
        {
            bool big = r.Length == 16;
            float r1 = big ? r[1] : r[1], r4 = big ? r[5] : r[4], r6 = big ? r[8] : r[6], r7 = big ? r[9] : r[7], r8 = big ? r[10] : r[8];
            values[0] = (float)Math.Atan2(r1, r4);
            values[1] = (float)Math.Asin(-r7);
            values[2] = (float)Math.Atan2(-r6, r8);
            return values;
        }
    }
}

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public partial class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
        public long Time { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    /// <summary>Where the phone is: the device setting location=lat,long[,accuracy m] (none: no fix).
    /// Requested updates get that fix from the gps provider once, on the UI thread.</summary>
    public partial class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        readonly List<ILocationListener> listeners = new List<ILocationListener>();

        static Location Fix(string provider)
        {
            var parts = Device.Setting("location", "").Split(',');
            if (parts.Length < 2) return null;
            return new Location(provider)
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Accuracy = parts.Length > 2 ? float.Parse(parts[2], CultureInfo.InvariantCulture) : 20f,
                Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
        }

        /// <summary>
        /// Each call builds a new fix from the location setting, stamped with the current time,
        /// rather than returning the cached earlier fix as Android does.
        /// </summary>
        public Location GetLastKnownLocation(string provider) => Fix(provider);

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (listeners) if (!listeners.Contains(listener)) listeners.Add(listener);
            // Only the gps provider gets a fix here, and only one; minTime and minDistance are
            // ignored, whereas Android keeps reporting from the requested provider while updates
            // stay requested.
            var fix = provider == GpsProvider ? Fix(provider) : null;
            if (fix != null) UiThread.PostLater(() => { lock (listeners) if (!listeners.Contains(listener)) return; listener.OnLocationChanged(fix); });
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners) listeners.Remove(listener);
        }
    }
}
