// Stand-in for the Xamarin.Android camera members RalreNor's camera screen uses: preview and picture sizes
// (device setting camera_sizes, default 1280x720,640x480), autofocus, and taking a picture.
// There is no lens here: a picture is a JPEG that SkiaSharp paints (a plain gradient), handed to the JPEG callback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AndroidStandIn;
using SkiaSharp;

namespace Android.Hardware
{
    public partial class Camera
    {
        public interface IAutoFocusCallback
        {
            void OnAutoFocus(bool success, Camera camera);
        }

        public interface IShutterCallback
        {
            void OnShutter();
        }

        public interface IPictureCallback
        {
            void OnPictureTaken(byte[] data, Camera camera);
        }

        public void AutoFocus(IAutoFocusCallback cb)
        {
            Device.Log("camera", "focus");
            if (cb != null) UiThread.PostLater(() => cb.OnAutoFocus(true, this));
        }

        /// <summary>Takes a picture of the picture size and stops the preview, as Android does.</summary>
        public void TakePicture(IShutterCallback shutter, IPictureCallback raw, IPictureCallback jpeg)
        {
            var size = parameters.PictureSize;
            byte[] data;
            using (var bitmap = new SKBitmap(size.Width, size.Height))
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, size.Height),
                new[] { new SKColor(90, 150, 220), new SKColor(60, 120, 60) }, SKShaderTileMode.Clamp) })
            {
                canvas.DrawRect(0, 0, size.Width, size.Height, paint);
                using var encoded = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
                data = encoded.ToArray();
            }
            previewing = false;
            Device.Log("camera", "picture taken " + size.Width + "x" + size.Height + (flashMode == Parameters.FlashModeOn ? " with flash" : ""));
            UiThread.PostLater(() =>
            {
                shutter?.OnShutter();
                jpeg?.OnPictureTaken(data, this);
            });
        }

        public partial class Parameters
        {
            static IList<Size> Sizes() => Device.Setting("camera_sizes", "1280x720,640x480").Split(',')
                .Select(s => s.Trim().Split('x')).Select(p => new Size(int.Parse(p[0], CultureInfo.InvariantCulture), int.Parse(p[1], CultureInfo.InvariantCulture))).ToList();

            Size previewSize, pictureSize;

            public IList<Size> SupportedPreviewSizes => Sizes();
            public IList<Size> SupportedPictureSizes => Sizes();
            public Size PreviewSize => previewSize ??= Sizes()[0];
            public Size PictureSize => pictureSize ??= Sizes()[0];

            public void SetPreviewSize(int width, int height) => previewSize = new Size(width, height);
            public void SetPictureSize(int width, int height) => pictureSize = new Size(width, height);
        }
    }
}
