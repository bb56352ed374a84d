using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AndroidStandIn;
using RalreNor.Helpers;
using Xunit;

namespace RalreNor.Tests
{
    [Collection("Device")]
    public class StorageAndCharsetTests
    {
        //what a new process of the app starts with: no settings object yet
        static void StartApp()
        {
            // Clearing the static settings object makes the next access read the saved settings
            // anew.
            typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Fact]
        public void SavedSettingsAreReadBackAfterRestart()
        {
            // A fresh temporary folder each run, so no settings from an earlier run are read back.
            Device.DataDir = Directory.CreateTempSubdirectory("ralrenor-settings").FullName;
            StartApp();
            IsoStorage.Save("Language_SettingsAdapter2", "ces");
            IsoStorage.Save("VRMode_reset", "true");
            // Saved and then removed, so the key must not reappear after the restart.
            IsoStorage.Remove("VRMode_reset");
            IsolatedStorageSettings.ApplicationSettings.Add("errors_count", 3);

            StartApp();

            Assert.Equal("ces", IsoStorage.Load("Language_SettingsAdapter2"));
            Assert.False(IsoStorage.Contains("VRMode_reset"));
            // Convert accepts the value whatever numeric or string type it comes back as after the
            // restart.
            Assert.Equal(3, Convert.ToInt32(IsolatedStorageSettings.ApplicationSettings["errors_count"]));
        }

        static CharsetHelper CharsetFor(string culture)
        {
            // The culture is set on the current thread before the helper is created.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);
            return new CharsetHelper();
        }

        [Fact]
        public void MultitapKeyCyclesThroughLettersAndAccentsOfTheLanguage()
        {
            var charset = CharsetFor("cs-CZ");

            Assert.Equal("cs", charset.LoadedCulture);
            Assert.Equal(new[] { "a", "b", "c", "á", "č" }, charset.ABCSmallButtons[2].GroupOfLetters);
            Assert.Equal(new[] { "P", "Q", "R", "S", "Ř", "Š" }, charset.ABCLargeButtons[7].GroupOfLetters);
            Assert.Equal("ABC", charset.ABCLargeButtons[2].Label);
            Assert.Contains("ů", Operations.GetDiaLetters(charset.SmallLetters));
            Assert.False(charset.HasABCAlternativeLayout);
        }

        [Fact]
        public void EnglishHasNoAccentLayoutAndDigitKeysDoNotCycle()
        {
            var charset = CharsetFor("en-US");

            Assert.Empty(Operations.GetDiaLetters(charset.SmallLetters));
            Assert.Equal(new[] { "w", "x", "y", "z" }, charset.ABCSmallButtons[9].GroupOfLetters);
            Assert.Equal(new[] { "0" }, charset.ABCNumeric[11].GroupOfLetters);
            Assert.Equal("5", charset.ABCNumeric[5].Label);
        }

        [Fact]
        public void CyrillicIsTheAlternativeLayoutWithTheWholeAlphabet()
        {
            var charset = CharsetFor("ru-RU");

            Assert.True(charset.HasABCAlternativeLayout);
            Assert.Equal("абвгдеёжзийклмнопрстуфхцчшщъыьэюя", string.Concat(Operations.GetLetters(charset.ABCAlternativeSmallButtons)));
            Assert.Equal("АБВГ", charset.ABCAlternativeLargeButtons[2].Label);
        }

        [Fact]
        public void BitmapPixelsBecomeTextureColoursWithPremultipliedAlpha()
        {
            var bitmap = Android.Graphics.Bitmap.CreateBitmap(1, 1, Android.Graphics.Bitmap.Config.Argb8888);
            bitmap.EraseColor(new Android.Graphics.Color(255, 0, 0, 128));

            var color = new Color((uint)GraphicsOperations.GetIntArrayValuesFromBitmap(bitmap)[0]);

            // Premultiplied red is 255 × 128 / 255 = 128; the range allows one step of rounding.
            Assert.InRange(color.R, 127, 129);
            Assert.Equal(new[] { 0, 0, 128 }, new int[] { color.G, color.B, color.A });
        }

        [Fact]
        public void SymbolsAreLoadedFromTheAsset()
        {
            // An activity is created only when none exists yet, as another test may have set one.
            if (Game.Activity == null)
                new AndroidGameActivity();
            var symbols = new SymbolsHelper();

            symbols.LoadFromXML();

            Assert.Equal(new[] { "、", "。", "？" }, symbols.GetSymbols().Take(3));
            Assert.Equal("？", symbols.GetSymbolsWithoutFirstTwo()[0]);
        }

        [Fact]
        public void ContentTexturesAreLoadedOnceAndRefilledAfterReset()
        {
            // The file is written beneath the Content folder of the test output, where the load
            // path points.
            string dir = Path.Combine(AppContext.BaseDirectory, "Content", "test_content");
            Directory.CreateDirectory(dir);
            var png = Android.Graphics.Bitmap.CreateBitmap(2, 1, Android.Graphics.Bitmap.Config.Argb8888);
            png.EraseColor(new Android.Graphics.Color(0, 0, 255, 255));
            using (var file = File.Create(Path.Combine(dir, "pic.png")))
                png.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, file);

            using (var game = new Game())
            {
                new GraphicsDeviceManager(game);
                ((IGraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
                var content = new ContentHelper(game.GraphicsDevice);

                Texture2D texture = content.Load("Content/test_content\\pic.png");
                // Paths differing only in separators must resolve to the same cached texture.
                Assert.Same(texture, content.Load("Content\\test_content\\pic.png"));

                // The texture is overwritten with red; the reload must refill the same object from
                // the blue file.
                texture.SetData(new[] { Color.Red, Color.Red });
                content.ReloadMyGraphicsContent();
                var data = new Color[2];
                texture.GetData(data);
                Assert.Equal(new[] { Color.Blue, Color.Blue }, data);
            }
        }
    }
}
