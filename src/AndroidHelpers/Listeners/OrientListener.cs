/*
 * Turns accelerometer readings into one of four screen orientations and reports changes through a
 * callback. InitializeSensorListener finds the accelerometer and creates the nested listener;
 * StartSensorReading and StopReading register and unregister it, and do nothing when no
 * accelerometer exists. The current orientation and callback are static, so they are shared by all
 * instances and written by the nested listener. A new orientation is accepted only once the tilt
 * angle passes 18 degrees beyond the current orientation's sector, so the result does not flicker
 * near sector edges.
 */
using System;
using System.Collections.Generic;

using Android.Hardware;
using Android.Runtime;
using RalreNor.Screens;

namespace RalreNor.AndroidHelpers.Listeners
{
    public class OrientListener
    {


        static int lastOrientation = -1;
        /// <summary>
        /// Starts as Portrait and changes only when a reading passes the hysteresis check in
        /// OnSensorChanged.
        /// </summary>
        static OrientType lastOrientType = OrientType.Portrait;

        SensorManager sensorManager;
        Sensor sensor;
        ISensorEventListener sensorEventListener;
        bool enabled;
        /// <summary>
        /// Static so the nested listener, which holds no reference to its owner, can call it.
        /// </summary>
        static OrientationMethodHandler orientationChangedMethod= null;

        /// <summary>
        /// Degrees a reading must go past the current sector's edge before the orientation
        /// switches.
        /// </summary>
        private const int
            ANGLE_THRESHOLD = 18;


        public void InitializeSensorListener(OrientationMethodHandler orientationChanged)
        {
            orientationChangedMethod = orientationChanged;
            // Must run before StartSensorReading; sensor stays null on devices without an
            // accelerometer.
            sensorManager = (SensorManager)Microsoft.Xna.Framework.Game.Activity.GetSystemService("sensor");
            sensor = sensorManager.GetDefaultSensor(SensorType.Accelerometer);
            if (sensor != null)
            {
                sensorEventListener = new SensorEventListenerImpl();
            }
        }

        public void StartSensorReading()
        {
            if (sensor == null) { return; }
            try
            {
                if (!enabled)
                {
                    sensorManager.RegisterListener(sensorEventListener, sensor, SensorDelay.Ui);
                    enabled = true;
                }
            }
            catch (Exception ex) { ExceptionLogger.LogException(ex, false, true); }
        }

        public void StopReading()
        {
            if (sensor == null)
            {
                return;
            }
            try
            {
                if (enabled)
                {
                    sensorManager.UnregisterListener(sensorEventListener);
                    enabled = false;
                }
            }
            catch (Exception ex) { ExceptionLogger.LogException(ex, false, true); }
        }

        public OrientType GetActualOrientation()
        {
            return lastOrientType;
        }

        public class SensorEventListenerImpl : Java.Lang.Object, ISensorEventListener
        {
            public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
            {
            }

            const int
                DATA_X = 0,
                DATA_Y = 1,
                DATA_Z = 2;

            public void OnSensorChanged(SensorEvent e)
            {
                // Readings are ignored while the message box is active, so orientation cannot
                // change beneath it.
                if (Container.MsgBox.IsActive()) { return; }

                
                IList<float> values = e.Values;
                float x = -values[DATA_X];
                float y = -values[DATA_Y];
                float z = -values[DATA_Z];

                // Skips readings with the device nearly flat, when the horizontal part is less
                // than half of z. Example: x=1, y=1, z=3 gives 8 < 9, so it is skipped.
                if ((x * x + y * y) * 4 < z * z) { return; }

                float toDegree = 57.29578f;
                // Angle of the in-plane gravity vector in degrees; 57.29578 is 180/π.
                float azimuth = (float)Math.Atan2(-y,x) * toDegree;



                // Rotated by 90 and wrapped into 0..359 by the loops below; example: azimuth -30
                // gives 120.
                int szog = 90 - (int)Math.Round(azimuth);

                while (szog >= 360)
                {
                    szog = szog - 360;
                }
                while (szog < 0)
                {
                    szog = szog + 360;
                }
                OrientType neworientation = GetOrientationFromAngle(szog);


                // The sector edges are widened by the threshold. Portrait spans 315..45, so min
                // becomes -45 and angles of 180 or more are shifted negative: 300 becomes -60,
                // inside -63, staying Portrait; 295 becomes -65 and switches to LeftLandscape.
                if (neworientation != lastOrientType)
                {
                    float szog2 = szog;
                    int maxangle = GetMaxAngle(lastOrientType);
                    int minangle = GetMinAngle(lastOrientType);
                    if (minangle > maxangle) { minangle -= 360; }

                    if (lastOrientType == OrientType.Portrait && szog2 >= 180)
                    {
                        szog2 -= 360;
                    }

                    if (szog2 > (maxangle + ANGLE_THRESHOLD) || szog2 < (minangle - ANGLE_THRESHOLD))
                    {
                        lastOrientType = neworientation;
                        if (orientationChangedMethod != null)
                        {
                            orientationChangedMethod(neworientation);
                        }
                    }
                }
            }

            /// <summary>
            /// Upper edge in degrees of each orientation's sector; Portrait wraps past 0.
            /// </summary>
            private int GetMaxAngle(OrientType lastOrientType)
            {
                if (lastOrientType == OrientType.RightLandscape) { return 135; }
                if (lastOrientType == OrientType.UpsideDown) { return 225; }
                if (lastOrientType == OrientType.LeftLandscape) { return 315; }
                return 45;
            }

            /// <summary>
            /// Lower edge in degrees of each sector; Portrait's 315 is larger than its upper edge,
            /// handled in OnSensorChanged.
            /// </summary>
            private int GetMinAngle(OrientType lastOrientType)
            {
                if (lastOrientType == OrientType.RightLandscape) { return 45; }
                if (lastOrientType == OrientType.UpsideDown) { return 135; }
                if (lastOrientType == OrientType.LeftLandscape) { return 225; }
                return 315;
            }
            /// <summary>
            /// Four 90 degree sectors centred on 0, 90, 180 and 270; an angle on a boundary belongs
            /// to the higher sector.
            /// </summary>
            private OrientType GetOrientationFromAngle(float angle)
            {
                if (angle >= 45 && angle < 135)
                {
                    return OrientType.RightLandscape;
                }
                else if (angle >= 135 && angle < 225)
                {
                    return OrientType.UpsideDown;
                }
                else if (angle >= 225 && angle < 315)
                {
                    return OrientType.LeftLandscape;

                }
                else
                {
                    return OrientType.Portrait;
                }
            }
        }

        public enum OrientType
        {
            Portrait,
            LeftLandscape,
            RightLandscape,
            UpsideDown
        }
    }
}
