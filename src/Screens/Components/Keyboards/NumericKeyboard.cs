/*
 * Implements multi-tap entry for key IDs below 13, with letter groups from
 * Engine.Charset.ABCNumeric. A first press adds a key's first letter, and further presses of the
 * same key while the timer is enabled cycle its group by replacing that letter. The Elapsed
 * handler of the System.Timers.Timer, which runs on a thread-pool thread, closes the run and
 * resumes the game loop.
 */
using System;
using System.Linq;
using System.Timers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Components.Keyboards
{
    public class NumericKeyboard : GenericKeyboard 
    {
        /// <summary>
        /// Position in the current group; GetKeyIDLabel applies it to whichever key it is asked
        /// about.
        /// </summary>
        int pressedCharIndex = 0;
        /// <summary>
        /// Key of the open multi-tap run, or null when none is open.
        /// </summary>
        int? lastKeyID = null;

        Timer asyncTimer;

        public override void Initialize()
        {
            ResetLayout();
            asyncTimer = new Timer(900);
            asyncTimer.Elapsed += asyncTimer_Elapsed;
            asyncTimer.Enabled = false;
        }

        void asyncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lastKeyID = null;
            pressedCharIndex = 0;
            asyncTimer.Enabled = false;
            Container.SelectedSmall.Input_ShowCursorAgain();
            Engine.Game.ResumeGameLoop();
        }

        public override int GetLastActiveLettersCount()
        {
            if (lastKeyID != null)
                return Container.SelectedSmall.Input_ReturnLastCharLength();
            else
                return 0;
        }

        public override void ResetLayout()
        {
        }

        public override void LoadContent()
        {
        }

        public override void DeselectButtons()
        {
        }

        /// <summary>
        /// Closing the run means the next press adds a character instead of overwriting the one
        /// before the deleted one.
        /// </summary>
        public override void RemoveLastCharButtonPressed()
        {
            lastKeyID = null;
            pressedCharIndex = 0;
            asyncTimer.Enabled = false;

            if (Container.SelectedSmall.Input_IsEmpty())
                ShiftActive = true;
        }

        public string GetKeyIDLabel(int keyID)
        {
            if (keyID >= 13)
                return "";
            else
                return Engine.Charset.ABCNumeric[keyID].GroupOfLetters[pressedCharIndex];
        }

		public override string GetGroupKeyIDLabel(int keyID)
		{
			if (keyID >= 13)
				return "";
			else
			{
                return Engine.Charset.ABCNumeric[keyID].GroupOfLetters.Aggregate("", (current, letter) => current + letter);
			}
		}

        /// <summary>
        /// For a key with 4 letters, the first press adds letter 0 and starts the timer at 9000 ms.
        /// A repeat press while the timer is enabled moves to letter 1 and replaces the character,
        /// and after letter 3 it wraps to 0. Single-letter keys close any run instead.
        /// </summary>
        public void PressedKeyID(int keyID)
        {
            if (keyID >= 13)
                return;

            var layout = Engine.Charset.ABCNumeric;
            if(asyncTimer.Enabled && lastKeyID != null && keyID == (int)lastKeyID && layout[keyID].GroupOfLetters.Count > 1)
            {
                pressedCharIndex++;
                if (pressedCharIndex >= layout[keyID].GroupOfLetters.Count)
                    pressedCharIndex = 0;

                Container.SelectedSmall.Input_ChangeChar(layout[keyID].GroupOfLetters[pressedCharIndex]);
            }
            else
            {
                pressedCharIndex = 0;
                Container.SelectedSmall.Input_AddChar(layout[keyID].GroupOfLetters[pressedCharIndex]);
            }

            // This prevents that "1" won't have a cooldown
            if (layout[keyID].GroupOfLetters.Count > 1)
            {
                // A failure to start the timer is only logged, and lastKeyID is still set.
                try
                {
                    asyncTimer.Interval = 900 * 10;
                    asyncTimer.Start();
                }
                catch (Exception e)
                {
					AndroidHelpers.ExceptionLogger.LogException(e, false, true);
                }

                lastKeyID = keyID;
            }
            else
                PressedOutsideKeyboard();
        }

        public override void PressedOutsideKeyboard()
        {
            if (lastKeyID != null)
            {
                lastKeyID = null;
                asyncTimer.Enabled = false;
                ShiftActive = false;
                Container.PressKey();
            }
        }

        /// <summary>
        /// After release, the window shrinks from 9000 ms to 900 ms counted from the release.
        /// </summary>
        public override void ReleasedKey()
        {
            if (asyncTimer.Enabled && lastKeyID != null)
            {
                asyncTimer.Stop();
                asyncTimer.Interval = 900;
                asyncTimer.Start();
            }
        }

        public override void Draw(SpriteBatch spriteBatch, int keyPos)
        {
        }
    }
}
