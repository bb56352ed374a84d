/*
 * Relays Android camera preview frames to a .NET event: each frame passed to OnPreviewFrame is
 * wrapped, together with its camera, in PreviewFrameEventArgs and raised as PreviewFrame.
 */
using System;
using Android.Hardware;

namespace RalreNor.AndroidHelpers.Listeners
{
    public class CameraListener : Java.Lang.Object, Camera.IPreviewCallback
    {
        public event PreviewFrameHandler PreviewFrame;

        public void OnPreviewFrame(byte[] data, Camera camera) {
            // With no subscribers the frame is dropped without error.
            if (PreviewFrame != null) { PreviewFrame(this, new PreviewFrameEventArgs(data, camera)); }
        }
    }

    public class PreviewFrameEventArgs : EventArgs
    {
        byte[] _data;
        Camera _camera;

        public byte[] Data { get { return _data; } }
        public Camera Camera { get { return _camera; } }

        public PreviewFrameEventArgs(byte[] data, Camera camera)
        {
            _data = data;
            _camera = camera;
        }
    }
}
