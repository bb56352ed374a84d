/*
 * Plays twelve keypad tones plus a click and a camera sound through one SoundPool. Each sound is
 * loaded on first use, or all of them are loaded at once on a background worker. Every play method
 * returns early when Engine.SoundActive is off and logs exceptions instead of throwing. The loaded
 * flags record only that Load was issued for a sound, so later play calls skip loading it again.
 * OnDestroy releases the pool and ends the manager's use.
 */
using Android.Content;
using Android.Media;
using System;
using System.ComponentModel;

namespace RalreNor.Helpers
{
    public class KeySoundManager
    {
        /// <summary>
        /// At most 4 streams play at once, on the music stream; the last argument is the
        /// sample-rate converter quality.
        /// </summary>
        private SoundPool player = new SoundPool(4, Stream.Music, 0);

        /// <summary>
        /// One SoundPool ID per keypad key, at the slot computed in PlayKeypadSound.
        /// </summary>
        private int[] soundIDs = new int[12];

        private bool[] loaded = new bool[12];

        private int clickID;

        private int cameraID;

        private bool clickLoaded;

        private bool cameraLoaded;

        public KeySoundManager()
        {
            for (int i = 0; i < loaded.Length; i++)
            {
                loaded[i] = false;
            }
        }

        /// <summary>
        /// Maps grid column x and row y to a slot, three slots per row: x = 1, y = 2 gives 7.
        /// Coordinates outside the 3 by 4 grid index past the arrays, and that exception is logged.
        /// </summary>
        public void PlayKeypadSound(int x, int y)
        {
            if (!Engine.SoundActive)
            {
                return;
            }
            int i = x + y * 3;
            try
            {
                if (!loaded[i])
                {
                    LoadKeypadSound(i);
                }
                // Plays at full left and right volume, priority 0, no loop and normal rate;
                // SoundPool loads asynchronously, so a sound loaded just before may not be ready
                // for this first play.
                player.Play(soundIDs[i], 1f, 1f, 0, 0, 1f);
            }
            catch (Exception ex)
            {
                RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Starts a BackgroundWorker that issues all loads off the calling thread and returns at
        /// once.
        /// </summary>
        public void LoadSoundsOnBackground()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(LoadSoundsOnBackgroundBG);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Loads click and camera first, then all twelve keypad slots; LoadKeypadSound does not
        /// check the loaded flags, so slots already loaded are loaded again.
        /// </summary>
        private void LoadSoundsOnBackgroundBG(object sender, DoWorkEventArgs e)
        {
            LoadClickSound();
            LoadCameraSound();
            for (int i = 0; i < 12; i++)
            {
                LoadKeypadSound(i);
            }
        }

        /// <summary>
        /// Picks a fixed raw resource ID for slot i and marks the slot loaded afterwards.
        /// </summary>
        private void LoadKeypadSound(int i)
        {
            Context context = Microsoft.Xna.Framework.Game.Activity.ApplicationContext;
            if (i == 0)
            {
                soundIDs[i] = player.Load(context, 2130903042, 1);
            }
            if (i == 1)
            {
                soundIDs[i] = player.Load(context, 2130903043, 1);
            }
            if (i == 2)
            {
                soundIDs[i] = player.Load(context, 2130903044, 1);
            }
            if (i == 3)
            {
                soundIDs[i] = player.Load(context, 2130903045, 1);
            }
            if (i == 4)
            {
                soundIDs[i] = player.Load(context, 2130903046, 1);
            }
            if (i == 5)
            {
                soundIDs[i] = player.Load(context, 2130903047, 1);
            }
            if (i == 6)
            {
                soundIDs[i] = player.Load(context, 2130903048, 1);
            }
            if (i == 7)
            {
                soundIDs[i] = player.Load(context, 2130903049, 1);
            }
            if (i == 8)
            {
                soundIDs[i] = player.Load(context, 2130903050, 1);
            }
            if (i == 9)
            {
                soundIDs[i] = player.Load(context, 2130903052, 1);
            }
            if (i == 10)
            {
                soundIDs[i] = player.Load(context, 2130903041, 1);
            }
            if (i == 11)
            {
                soundIDs[i] = player.Load(context, 2130903051, 1);
            }
            loaded[i] = true;
        }

        public void PlayClick()
        {
            if (!Engine.SoundActive)
            {
                return;
            }
            try
            {
                // Loads the click sound only on the first call; later calls go straight to Play.
                LoadClickSound();
                player.Play(clickID, 1f, 1f, 0, 0, 1f);
            }
            catch (Exception ex)
            {
                RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
            }
        }

        public void PlayCameraSound()
        {
            if (!Engine.SoundActive)
            {
                return;
            }
            try
            {
                LoadCameraSound();
                player.Play(cameraID, 1f, 1f, 0, 0, 1f);
            }
            catch (Exception ex)
            {
                RalreNor.AndroidHelpers.ExceptionLogger.LogException(ex);
            }
        }

        private void LoadClickSound()
        {
            if (!clickLoaded)
            {
                Context context = Microsoft.Xna.Framework.Game.Activity.ApplicationContext;
                clickID = player.Load(context, 2130903054, 1);
                clickLoaded = true;
            }
        }

        private void LoadCameraSound()
        {
            if (!cameraLoaded)
            {
                Context context = Microsoft.Xna.Framework.Game.Activity.ApplicationContext;
                cameraID = player.Load(context, 2130903040, 1);
                cameraLoaded = true;
            }
        }

        /// <summary>
        /// Releases the pool's native resources and drops the reference; later play calls then hit
        /// a null reference, which their catch blocks log.
        /// </summary>
        public void OnDestroy()
        {
            player.Release();
            player = null;
        }
    }
}
