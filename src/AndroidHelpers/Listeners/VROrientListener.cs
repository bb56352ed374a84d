/*
 * Turns device motion into a cursor position in -1..1 on both axes for a VR view, and detects
 * taps. InitializeSensorListener looks up four sensors; StartSensorReading registers one shared
 * MultiListenerImpl for each present sensor and starts SwPrecise, but does nothing without a
 * gravity sensor. The nested listener writes its results into Engine.Game.VRListener: yaw from the
 * rotation vector sets X relative to a centre captured from the first nonzero rotation reading,
 * gravity tilt sets Y, and a sharp accelerometer change confirms a button. Every sensor event also
 * marks the VR view for redraw.
 */
namespace RalreNor.AndroidHelpers.Listeners
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Android.Hardware;
    using Android.Runtime;

    using Microsoft.Xna.Framework;

    using RalreNor.Screens;

    public class VROrientListener
    {
        /// <summary>
        /// X comes from azimuth and Y from gravity Z, each clamped to -1..1.
        /// </summary>
        public Vector2 CursorPosCoef = Vector2.Zero;

        private SensorManager sensorManager;
        private Sensor gravitySensor;
        private Sensor rotationSensor;
        private Sensor accSensor;
        private Sensor magneticSensor;
        private ISensorEventListener listener;

        private bool enabled;

        /// <summary>
        /// Set even when no sensor was found.
        /// </summary>
        public bool IsInitialized;
        public float LastAzimuth;
        /// <summary>
        /// Azimuth in degrees that maps to cursor X of 0.
        /// </summary>
        public float AzimBaseAngle;
        /// <summary>
        /// Measures time since the last tap; recreated on each start and restarted after every tap,
        /// so taps within 250 ms are ignored.
        /// </summary>
        public Stopwatch SwPrecise;

        public void InitializeSensorListener()
        {
            sensorManager = (SensorManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService("sensor");
            gravitySensor = sensorManager.GetDefaultSensor(SensorType.Gravity);
            rotationSensor = sensorManager.GetDefaultSensor(SensorType.RotationVector);
            accSensor = sensorManager.GetDefaultSensor(SensorType.Accelerometer);
            magneticSensor = sensorManager.GetDefaultSensor(SensorType.MagneticField);
            // The listener exists only if a gravity or rotation sensor is present.
            if (gravitySensor != null || rotationSensor != null)
            {
                listener = new MultiListenerImpl();
            }
            this.IsInitialized = true;
        }

        public void CalibrateToCenter()
        {
            this.AzimBaseAngle = this.LastAzimuth;
        }
       
        public void StartSensorReading()
        {
            // A gravity sensor is required; with only a rotation sensor nothing is registered.
            if (gravitySensor == null)
            {
                return;
            }
            try
            {
                if (!enabled)
                {
                    if (gravitySensor != null)
                    {
                        sensorManager.RegisterListener(listener, gravitySensor, SensorDelay.Game);
                    }
                    if (rotationSensor != null)
                    {
                        sensorManager.RegisterListener(listener, rotationSensor, SensorDelay.Game);
                    }
                    if (accSensor != null)
                    {
                        sensorManager.RegisterListener(listener, accSensor, SensorDelay.Game);
                    }
                    if (magneticSensor != null)
                    {
                        // The magnetometer uses the fastest rate; the others use game rate.
                        sensorManager.RegisterListener(listener, magneticSensor, SensorDelay.Fastest);
                    }
                    enabled = true;
                    this.SwPrecise = new Stopwatch();
                    this.SwPrecise.Start();
                }
            }
            catch (Exception ex) { ExceptionLogger.LogException(ex, false, true); }
        }

        public void StopReading()
        {
            if (gravitySensor == null)
            {
                return;
            }
            try
            {
                if (enabled)
                {
                    sensorManager.UnregisterListener(listener);
                    enabled = false;
                    this.SwPrecise.Stop();
                }
            }
            catch (Exception ex) { ExceptionLogger.LogException(ex, false, true); }
        }

        public class MultiListenerImpl : Java.Lang.Object, ISensorEventListener
        {
            private float[] rotationVals = new float[3];
            private float[] rotationMatrix = new float[16];
            private float[] orientation = new float[3];

            private float[] accVals = new float[3];
            private float[] magneticVals = new float[3];

            public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
            {
            }

            /// <summary>
            /// Becomes true with the first nonzero rotation vector; taps are ignored until then.
            /// </summary>
            private bool calibrated = false;
            /// <summary>
            /// Size of the magnetometer window, evaluated as two halves of 20 samples.
            /// </summary>
            private const int MAGNETIC_COUNT = 40;

            List<float[]> magData = new List<float[]>();
            float[] offsets = new float[MAGNETIC_COUNT / 2];

            /// <summary>
            /// THRESHOLD applies to the change in the summed accelerometer components; WAIT_TAP_MS
            /// is the minimum gap between taps.
            /// </summary>
            const float THRESHOLD = 8;
            const float WAIT_TAP_MS = 250;

            private long lastElapsedTime;

            public void OnSensorChanged(SensorEvent e)
            {
                IList<float> list = e.Values;
                Vector3 values = new Vector3(list[0], list[1], list[2]);

                if (e.Sensor.Type == SensorType.Gravity)
                {
                    // Higher sensitivity shrinks the divisor, so tilt moves the cursor further.
                    // Example: sensitivity 50 gives divisor 6; Z of 3 gives 0.5, minus 0.3 is 0.2.
                    float up = values.Z / (10 - Engine.VRSensitivity * 0.8f / 10f);
                    up -= 0.3f;
                    up = Math.Min(1, up);
                    up = Math.Max(-1, up);

                    Engine.Game.VRListener.CursorPosCoef.Y = up;

                    Engine.Game.VRSampler.SampleValue();
                }

                if (e.Sensor.Type == SensorType.Accelerometer)
                {
                    // The first reading, while the stored values are all zero, is only stored.
                    if (accVals[0] == 0 && accVals[1] == 0 && accVals[2] == 0)
                    {
                        CopyValues(e.Values, accVals);
                    }
                    else
                    {
                        // Compares component sums, not vector length. Example: previous sum 9.8,
                        // new sum 20 gives 10.2, above 8, so a tap fires if calibrated and 250 ms
                        // have passed.
                        float accDiff = Math.Abs(e.Values[0] + e.Values[1] + e.Values[2] - accVals[0] - accVals[1] - accVals[2]);

                        CopyValues(e.Values, accVals);

                        if (accDiff > THRESHOLD && calibrated &&
                                    Engine.Game.VRListener.SwPrecise.ElapsedMilliseconds > WAIT_TAP_MS)
                        { 
                            Engine.Game.ConfirmButtonFromVR();
                            Engine.Game.VRListener.SwPrecise.Reset();
                            Engine.Game.VRListener.SwPrecise.Start();
                        }
                    }
                }

                if (e.Sensor.Type == SensorType.MagneticField)
                {
                    CopyValues(e.Values, this.magneticVals);
                    if (magneticVals[0] != 0 || magneticVals[1] != 0 || magneticVals[2] != 0)
                    {
                        // The oldest sample is dropped only when more than MAGNETIC_COUNT are
                        // stored, and evaluation runs only when exactly MAGNETIC_COUNT are held.
                        if (magData.Count > MAGNETIC_COUNT)
                        {
                            magData.RemoveAt(0);
                        }
                        magData.Add(magneticVals);

                        if (magData.Count == MAGNETIC_COUNT)
                        {
                            EvaluateCardboardButton();
                        }
                    }
                }

                if (e.Sensor.Type == SensorType.RotationVector)
                {
                    CopyValues(e.Values, rotationVals);

                    SensorManager.GetRotationMatrixFromVector(rotationMatrix, rotationVals);
                    SensorManager.GetOrientation(rotationMatrix, orientation);

                    // Azimuth from GetOrientation in radians, converted to degrees and wrapped
                    // into 0..360.
                    float az = RadianToDegree(orientation[0]);

                    if (az < 0)
                    {
                        az += 360;
                    }

                    if (az > 360)
                    {
                        az -= 360;
                    }

                    Engine.Game.VRListener.LastAzimuth = az;

                    // The centre is captured once, from the first nonzero rotation vector.
                    if (!calibrated)
                    {
                        if (rotationVals[0] != 0 || rotationVals[1] != 0 || rotationVals[2] != 0)
                        {
                            Engine.Game.VRListener.CalibrateToCenter();
                            calibrated = true;
                        }
                    }

                    // Sensitivity 50 gives limit 40 degrees either side of centre, 0 gives 57.5,
                    // 100 gives 22.5; higher sensitivity narrows the range.
                    float coef = -(Engine.VRSensitivity / 100f - 0.5f);

                    float limit = 40 + 35 * coef;

                    // Window edges around the centre, wrapped into 0..360 below.
                    float cinn = Engine.Game.VRListener.AzimBaseAngle - limit;
                    float cout = Engine.Game.VRListener.AzimBaseAngle + limit;

                    if (cinn < 0)
                    {
                        cinn += 360;
                    }

                    if (cinn > 360)
                    {
                        cinn -= 360;
                    }

                    if (cout < 0)
                    {
                        cout += 360;
                    }

                    if (cout > 360)
                    {
                        cout -= 360;
                    }

                    // Handles a window crossing 0. Example: base 10, limit 40 gives cinn 330 and
                    // cout 50, so cout becomes 410; az 5 is below 190 and becomes 365, giving cX
                    // (35/80)*2-1 = -0.125.
                    if (cout < cinn)
                    {
                        cout += 360;

                        if (az < (cinn + cout) / 2 - 180)
                        {
                            az += 360;
                        }
                    }

                    // Linear map from the window to -1..1, clamped for angles outside it.
                    float cX = (az - cinn) / (cout - cinn) * 2 - 1;

                    cX = Math.Min(1, cX);
                    cX = Math.Max(-1, cX);

                    Engine.Game.VRListener.CursorPosCoef.X = cX;

                    Engine.Game.VRSampler.SampleValue();
                }
                
                // Every event of any sensor type sets RefreshVRDraw; ResumeGameLoop is called only
                // when the flag was false.
                if (!Engine.RefreshVRDraw)
                {
                    Engine.Game.ResumeGameLoop();
                }

                Engine.RefreshVRDraw = true;
            }

            /// <summary>
            /// Splits the stored samples into two halves of 20 and, for each, takes the distances
            /// from the newest sample and their mean, maximum and minimum. The infinities keep Max
            /// and Min from throwing on an empty sequence.
            /// </summary>
            private void EvaluateCardboardButton()
            {
                float[] segMeans = new float[2];

                float[] limDown = new float[2];
                float[] limUp = new float[2];

                float[] baseLine = magData[this.magData.Count - 1];

                for (int i = 0; i < 2; i++)
                {
                    int start2 = 20 * i;

                    float[] offs2 = ComputeOffsets(start2, baseLine);

                    segMeans[i] = offs2.Sum() / offs2.Length;
                    limUp[i] = offs2.Concat(new[] { float.NegativeInfinity }).Max();
                    limDown[i] = offs2.Concat(new[] { float.PositiveInfinity }).Min();
                }

                var lastUp = limDown[0];
                var prevDown = limUp[1];

                if (lastUp < 30)
                {
                }
            }

            /// <summary>
            /// Writes into the shared offsets array and returns it, so each call overwrites the
            /// last result; EvaluateCardboardButton reads each result before the next call.
            /// </summary>
            private float[] ComputeOffsets(int segmentStart, float[] baseline)
            {
                for (int i = 0; i < this.offsets.Length; i++)
                {
                    var x = this.magData[segmentStart + i];

                    var diff = new[] { x[0] - baseline[0], x[1] - baseline[1], x[2] - baseline[2] };
                    var val = (float)Math.Sqrt(diff[0] * diff[0] + diff[1] * diff[1] + diff[2] * diff[2]);
                    this.offsets[i] = val;
                }

                return offsets;
            }

            /// <summary>
            /// Copies the first three values; the list must hold at least three.
            /// </summary>
            private void CopyValues(IList<float> list, float[] vals)
            {
                for (int i = 0; i < 3; i++)
                {
                    vals[i] = list[i];
                }
            }

            private float RadianToDegree(float angle)
            {
                return (float)(angle * (180.0 / Math.PI));
            }
        }
    }
}
