using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Hardware;
using Android.Provider;
using RalreNor.Helpers;

namespace RalreNor.AndroidHelpers.Callbacks
{
    /// <summary>
    /// The camera behind the camera screen: preview, focus, flash, and the photo saved to DCIM/Camera,
    /// where the gallery finds it through the media store.
    /// </summary>
    public class CamSurfaceHolder : Java.Lang.Object, Camera.IPictureCallback
    {
        private const string FLASH_SETTING = "camera_flash_on";

        private Camera camera;

        /// <summary>
        /// Opens the camera and sets the preview size whose shape is closest to the view (width x height, portrait).
        /// </summary>
        /// <returns>the preview size (Width is its long side)</returns>
        public Camera.Size InitializeCameraPreview(int width, int height)
        {
            if (camera == null)
                camera = Camera.Open();

            Camera.Parameters parameters = camera.GetParameters();
            float viewRatio = (float)height / width;
            Camera.Size previewSize = parameters.SupportedPreviewSizes
                .OrderBy(s => Math.Abs((float)s.Width / s.Height - viewRatio)).ThenByDescending(s => s.Width).First();
            Camera.Size pictureSize = parameters.SupportedPictureSizes.OrderByDescending(s => s.Width * s.Height).First();
            parameters.SetPreviewSize(previewSize.Width, previewSize.Height);
            parameters.SetPictureSize(pictureSize.Width, pictureSize.Height);
            if (AndroidPhoneUtils.HasCameraFlash())
                parameters.FlashMode = IsoStorage.Load(FLASH_SETTING) == "false" ? Camera.Parameters.FlashModeOff : Camera.Parameters.FlashModeOn;
            camera.SetParameters(parameters);

            return previewSize;
        }

        public void StartPreview()
        {
            camera.StartPreview();
        }

        public void StopCameraPreview()
        {
            if (camera == null)
                return;

            camera.StopPreview();
            camera.Release();
            camera = null;
        }

        public void Focus()
        {
            camera.AutoFocus(null);
        }

        public void SetFlashMode(bool flashActive)
        {
            IsoStorage.Save(FLASH_SETTING, flashActive ? "true" : "false");

            Camera.Parameters parameters = camera.GetParameters();
            parameters.FlashMode = flashActive ? Camera.Parameters.FlashModeOn : Camera.Parameters.FlashModeOff;
            camera.SetParameters(parameters);
        }

        public void TakeAndSavePhoto()
        {
            camera.TakePicture(null, null, this);
        }

        /// <summary>
        /// The JPEG of the photo: saved as DCIM/Camera/IMG_date_time.jpg and added to the media store; the preview goes on.
        /// </summary>
        public void OnPictureTaken(byte[] data, Camera cam)
        {
            DateTime now = DateTime.Now;
            string folder = Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDcim).AbsolutePath, "Camera");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "IMG_" + now.ToString("yyyyMMdd_HHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".jpg");
            File.WriteAllBytes(path, data);

            ContentValues values = new ContentValues();
            values.Put(MediaStore.Images.Media.InterfaceConsts.Data, path);
            values.Put(MediaStore.Images.Media.InterfaceConsts.DateAdded, new DateTimeOffset(now).ToUnixTimeSeconds());
            values.Put(MediaStore.Images.Media.InterfaceConsts.DateTaken, new DateTimeOffset(now).ToUnixTimeMilliseconds());
            Android.App.Application.Context.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);

            Activity1.CamBlackView.Alpha = 0;
            cam.StartPreview();
        }
    }
}
