/*
 * Implements a 12-key multitap and flick keyboard for Japanese kana, ABC and number layouts. It is
 * drawn as a grid of three columns by five rows, with a candidate strip above it. A touch passes
 * through TouchPressed, TouchMoved, TouchConfirmed and TouchReleased: a tap inserts the first
 * letter of a key's group, further taps on the same key cycle through the group, and a drag picks
 * a letter by its direction. Letters not yet committed are kept in activeLetters, which mirrors
 * the end of the text field on Container.SelectedSmall and is emptied by ConfirmActiveLetters. A
 * 900 ms timer closes the cycling window, and two WordCandidates instances show the collapsed and
 * expanded candidate lists, switched by animCandidate.
 */
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens.Small.EditableScreens;
using RalreNor.Screens.Small.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using RalreNor.Screens.Components.Keyboards.Japan.Dakuten;

namespace RalreNor.Screens.Components.Keyboards.Japan
{
    /// <summary>
    /// ShiftActive, SelectedLayout and Container are not declared in this class and come from
    /// GenericKeyboard. Key numbers used throughout are row * 3 + column: 0-11 are letter keys, 12
    /// changes layout, 13 is space or conversion, and 14 is enter.
    /// </summary>
    public class JapanMultitapKeyboard : GenericKeyboard
    {
        /// <summary>
        /// Holds the layout collection and the selected index into it; LoadKeyboardLayout reads
        /// both to set layout and layoutScreen.
        /// </summary>
        private JapanLayoutHelper layoutHelper = new JapanLayoutHelper();
        private JapanMultitapLayout layout;
        /// <summary>
        /// Either the BigScreen or the SmallScreen group list of the current layout, chosen by
        /// ShiftActive, and indexed by key number for keys 0-11.
        /// </summary>
        private List<ABCLetterGroup> layoutScreen;

        /// <summary>
        /// Number of 51-pixel lines that fit between the candidate caption and the bottom of the
        /// screen, computed once in Initialize.
        /// </summary>
        private int largeLinesCount;

        /// <summary>
        /// All three arrays are indexed [column, row] and are rebuilt on every Draw by
        /// UpdateButtonRectangles; btnRectangles is used for drawing idle keys.
        /// </summary>
        private Rectangle[,] btnRectangles;
        /// <summary>
        /// Used only for hit-testing in TouchPressed and TouchConfirmed; it starts 2 pixels wider
        /// and taller than the drawn key so the gaps between keys still register.
        /// </summary>
        private Rectangle[,] touchRectangles;
        /// <summary>
        /// Same size as btnRectangles but moved 2 pixels down, which gives the pressed key its
        /// sunken look.
        /// </summary>
        private Rectangle[,] pressedRectangles;
        /// <summary>
        /// Column and row of the key under the finger, or null when the touch began outside the
        /// keys or has ended.
        /// </summary>
        private Point? pressedPoint;

        /// <summary>
        /// Static, so every instance shares one copy; LoadContent must run before Draw or the
        /// static draw helpers use them.
        /// </summary>
        private static Texture2D txButton;
        private static Texture2D txPressedButton;
        private static Texture2D txDarkButton;
        private static Texture2D txSpace;
        private static Texture2D txSpacePressed;
        private static Texture2D txFlick;

        /// <summary>
        /// Position in the pending key's letter group of the letter currently shown in the field;
        /// it wraps to 0 in ChangeActiveLetter.
        /// </summary>
        private int selectionIndex;

        /// <summary>
        /// Collapsed candidate strip shown while animCandidate is in SmallScreen.
        /// </summary>
        private WordCandidates wordCandidates = new WordCandidates();
        /// <summary>
        /// Expanded candidate list shown in BigScreen and drawn partly during the expand and
        /// collapse animation.
        /// </summary>
        private WordCandidates largeCandidates = new WordCandidates();

        private EmojiHelper emojiHelper = new EmojiHelper();
        private SymbolsHelper symbolsHelper = new SymbolsHelper();

        /// <summary>
        /// Drives the expand and collapse of the candidate list; its State (SmallScreen, Animating,
        /// BigScreen) decides which candidate list receives touches and is drawn.
        /// </summary>
        private Animator animCandidate = new Animator(ANIM_TIME);
        /// <summary>
        /// smallCoef and bigCoef are the squared animation progress and its squared complement,
        /// recomputed each Update.
        /// </summary>
        private float smallCoef = 1f;
        private float bigCoef;

        /// <summary>
        /// Background rectangle that covers everything from just below the hide line to the bottom
        /// of the screen while the expanded list is visible.
        /// </summary>
        private Rectangle bgRect;
        /// <summary>
        /// Alpha and progress used to fade the background and the extra candidate lines during the
        /// animation.
        /// </summary>
        private float animCoef;
        /// <summary>
        /// Area just above the keyboard; its Y is the lower bound of the region that counts as a
        /// tap on the text area in GetClickedOnTop.
        /// </summary>
        private Rectangle candidatesHideRect;
        /// <summary>
        /// Letters inserted into the text field but not yet confirmed, one entry per inserted
        /// string, in the same order as the end of the field. Its Count is how many characters are
        /// removed when a candidate replaces them.
        /// </summary>
        private List<string> activeLetters = new List<string>();

        /// <summary>
        /// Key number of the pending multitap key, or -1 when no key is pending so the next tap
        /// inserts a new letter.
        /// </summary>
        private int lastPressedIndex = -1;

        /// <summary>
        /// How many candidate lines (0, 1 or 2) the collapsed strip may show, chosen in Initialize
        /// from the free screen height.
        /// </summary>
        private int maxSmallCandidatesCount;

        /// <summary>
        /// True when candidates exist but the collapsed strip has no room for them, so the screen's
        /// top button is switched to ExpandKeyboard.
        /// </summary>
        private bool canBeExpandedByTopBanner;
        /// <summary>
        /// Set in TouchPressed for touches above the keyboard; TouchConfirmed and ClickedEvent then
        /// act on it, and ClickedEvent clears it.
        /// </summary>
        private bool clickedOnTop;

        /// <summary>
        /// Affects only colours: the enter key and the candidate highlight; it is cleared whenever
        /// emoji or symbol candidates are shown.
        /// </summary>
        private bool isChinese;

        /// <summary>
        /// NextButtonWillConfirm means a conversion candidate is in the field, so the next letter
        /// key confirms it first and backspace restores the letters saved in lastActiveWord.
        /// </summary>
        private ConversionType conversionType = ConversionType.Normal;
        /// <summary>
        /// Set when the collapsed strip consumed a touch; ConfirmClick reports it once and clears
        /// it.
        /// </summary>
        private bool candidateWasPressed;

        /// <summary>
        /// Lines currently used by the collapsed strip; 0 means no candidates are visible (see
        /// CandidatesDisplayed).
        /// </summary>
        private int linesCount;

        /// <summary>
        /// Shift state at the moment the pending ABC letter was inserted; it makes cycled letters
        /// and the key label upper-case even though ShiftActive is reset right after the insert.
        /// </summary>
        private bool lastInsertedShift;
        private bool isEmojiKeyboard;
        private bool isEUEmojiKeyboard;

        /// <summary>
        /// Start position of the current touch in base coordinates; TouchMoved measures flick
        /// distance from it.
        /// </summary>
        private Vector2 startBasePos;
        /// <summary>
        /// True once a drag has moved the pending letter to another group member; it stops the
        /// multitap timer from starting on release.
        /// </summary>
        private bool flickLetterChanged;

        private const float ANIM_TIME = 280f;
        private float flickAlpha;
        private const float ANIM_SHOW_FLICK = 1;
        /// <summary>
        /// Index of the group letter highlighted in the flick overlay; DrawLetter colours this one
        /// yellow.
        /// </summary>
        private int activeFlickLetterIndex;
        private Animator showFlickAnim = new Animator(ANIM_SHOW_FLICK);
        /// <summary>
        /// Delay passed to the speech listener before it reads out a flicked or cycled letter.
        /// </summary>
        private const int WAIT_TIME_FLICK = 350;

        /// <summary>
        /// Delay passed to the speech listener before it reads out a chosen candidate.
        /// </summary>
        private const int WAIT_TIME_CANDIDATE = 600;
        private bool isCandidatePressed;

        /// <summary>
        /// Alpha used for the inactive labels on the layout-change and enter keys.
        /// </summary>
        private const float GRAY_ALPHA = 0.3f;
        /// <summary>
        /// Alpha used for unavailable diacritic marks and for the inactive half of the space key.
        /// </summary>
        private const float GRAY_LIGHTBTN = 0.4f;

        /// <summary>
        /// Lookup tables that map a kana to its voiced, semi-voiced or small form; one set is used
        /// for hiragana and one for katakana.
        /// </summary>
        private IDakuten dakutenHiragana = new DakutenHiragana();
        private IDakuten dakutenKatakana = new DakutenKatakana();
        /// <summary>
        /// Number of space presses in the current conversion; 0 means no conversion has started,
        /// and after each press it points at the next candidate to apply.
        /// </summary>
        private int chineseSelectedIndex = 0;
        private List<string> chineseCandidates;

        /// <summary>
        /// Letters saved when a conversion starts, so backspace in NextButtonWillConfirm mode can
        /// restore them.
        /// </summary>
        private List<string> lastActiveWord = new List<string>();

        private bool isSymbolsKeyboard;
        /// <summary>
        /// Set after key 11 inserts in a kana layout, so the next letter key confirms that symbol
        /// before inserting.
        /// </summary>
        private bool lastCharWasSymbol;

        /// <summary>
        /// Pixel shift applied both to the hide line in Initialize and to the hide height in
        /// UpdateScrollableText.
        /// </summary>
        private int HEIGHT_CORRECTION = 8;

        /// <summary>
        /// Must run before any touch or Draw call: it loads the layout, allocates the rectangle
        /// arrays, positions both candidate lists and creates the multitap timer.
        /// </summary>
        public override void Initialize()
        {
            layoutHelper.InitializeLayoutCollection();
            LoadKeyboardLayout();

            // The arrays stay null when the loaded screen has no groups; every touch and draw
            // method indexes them without a check.
            if (layoutScreen.Count > 0)
            {
                this.btnRectangles = new Rectangle[this.layout.Width, 5];
                this.touchRectangles = new Rectangle[this.layout.Width, 5];
                this.pressedRectangles = new Rectangle[this.layout.Width, 5];
            }

            int HIDE_CANDIDATES_HEIGHT = 100;
            // With a base height of 800 this gives 800 - 317 - 14 + 2 + 8 = 479, the line just
            // above the keys.
            int hideRectY = Engine.GetBaseHeight() - 317 - 14 + 2 + HEIGHT_CORRECTION;
            int parentHeight = 316;
            // The candidate lists are placed 100 pixels above the hide line; for the 800 example,
            // the caption starts at 379.
            int captionHeight = hideRectY - HIDE_CANDIDATES_HEIGHT;
            var parentBasePos = new Vector2(2, captionHeight);

            this.wordCandidates.Init(parentHeight, parentBasePos, true);
            wordCandidates.SetEvents(CandidatePressed, MakeLargeButtonPressed, MakeSmallButtonPressed);
            this.largeCandidates.Init(parentHeight, parentBasePos, true);
            this.largeCandidates.SetEvents(CandidatePressed, MakeLargeButtonPressed, MakeSmallButtonPressed, MakeChangeScreenLargePressed,MakeChangeScreenSmallPressed);

            // For the 800 example, (800 - 379) / 51 = 8.25, so 8 lines.
            this.largeLinesCount = (int)Math.Floor((Engine.GetBaseHeight() - parentBasePos.Y) / 51.0f);

            // For the 800 example this is (0, 480, 320, 320), reaching exactly to the bottom edge.
            bgRect = Rect.Get(0, hideRectY + 1, 320, Engine.GetBaseHeight() - hideRectY - 1);

            FontParam candidateFont = new FontParam(FontHelper.Type.SmallItem, false, false, 0);

            // Threshold is 1.35 times the height of one line of candidate text, minus one pixel.
            // The strip gets the largest line count (2, then 1) that still leaves more free height
            // than this. With a base height of 800, GetContentHeight(2) is 313, which already
            // passes for ordinary font sizes.
            float maxCookieHeightForSmallHiding = Engine.Fonts.GetBaseStringSize(candidateFont, "ABC").Y * 1.35f - 1;
            if (GetContentHeight(2) > maxCookieHeightForSmallHiding)
            {
                maxSmallCandidatesCount = 2;
            }
            else if (GetContentHeight(1) > maxCookieHeightForSmallHiding)
            {
                maxSmallCandidatesCount = 1;
            }
            else
            {
                maxSmallCandidatesCount = 0;
            }

            // The field initializers create these animators too; they are rebuilt here so a second
            // Initialize starts from a fresh, collapsed state.
            this.animCandidate = new Animator(ANIM_TIME);
            animCandidate.State = Animator.StateType.SmallScreen;
            emojiHelper.LoadEmojisFromXML();
            symbolsHelper.LoadFromXML();

            this.showFlickAnim = new Animator(ANIM_SHOW_FLICK);
            showFlickAnim.State = Animator.StateType.SmallScreen;

            // Interval is in milliseconds; the timer is created disabled and only
            // StartWaitingForPressedIndex runs it.
            asyncTimer = new System.Timers.Timer(900);
            asyncTimer.Elapsed += asyncTimer_Elapsed;
            asyncTimer.Enabled = false;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this closes the multitap
        /// window off the game thread and then wakes the game loop so the highlight change is
        /// redrawn.
        /// </summary>
        private void asyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            EndWaitingForPressedIndex();
            Engine.Game.ResumeGameLoop();
        }

        System.Timers.Timer asyncTimer;
        private bool waitForPressedIndex;
        List<string> lastSmallCandidatesList;

        /// <summary>
        /// Stopping before setting the interval and starting again makes each tap restart the full
        /// 900 ms window instead of continuing a previous count.
        /// </summary>
        private void StartWaitingForPressedIndex()
        {
            asyncTimer.Enabled = true;
            asyncTimer.Stop();
            asyncTimer.Interval = 900.0;
            asyncTimer.Start();
            Container.SelectedSmall.Input_SetLastLetterBackgroundHighlighted(true);
        }

        /// <summary>
        /// After this the next tap on the same key inserts a new letter instead of cycling, because
        /// lastPressedIndex no longer matches.
        /// </summary>
        private void EndWaitingForPressedIndex()
        {
            asyncTimer.Enabled = false;
            lastPressedIndex = -1;
            Container.SelectedSmall.Input_SetLastLetterBackgroundHighlighted(false);
        }

        /// <summary>
        /// Free height above the keyboard once the given number of 55-pixel candidate lines and a
        /// 60-pixel footer are taken away; for a base height of 800 and 2 lines, 800 - 317 - 110 -
        /// 60 = 313.
        /// </summary>
        private float GetContentHeight(int linesCount)
        {
            float linesHeight = linesCount * 55.0f;
            float footerHeight = 60;
            return Engine.GetBaseHeight() - 317 - linesHeight - footerHeight;
        }

        /// <summary>
        /// Called after every change to ShiftActive or to the selected layout so that layoutScreen
        /// matches them.
        /// </summary>
        public override void LoadKeyboardLayout()
        {
            layout = layoutHelper.LayoutCollection[layoutHelper.SelectedLayout];

            this.SelectedLayout = layout.Type;

            this.layoutScreen = this.layout.BigScreen;
            if (!ShiftActive)
            {
                this.layoutScreen = this.layout.SmallScreen;
            }
        }

        /// <summary>
        /// Pending letters are confirmed and an expanded list is collapsed before switching. If no
        /// layout in the collection has the requested type, SelectedLayout is still set but the
        /// helper index and the loaded layout stay as they were.
        /// </summary>
        public override void SetKeyboardLayout(LayoutType layoutType)
        {

            if (activeLetters.Count > 0)
            {
                ConfirmActiveLetters();
                HideCandidates();
            }
            if (animCandidate.State == Animator.StateType.BigScreen)
            {
                MakeSmallButtonPressed();
            }
            SelectedLayout = layoutType;
            for (int i = 0; i < layoutHelper.LayoutCollection.Count; i++)
            {
                if (layoutHelper.LayoutCollection[i].Type == layoutType)
                {
                    layoutHelper.SelectedLayout = i;
                    LoadKeyboardLayout();
                    return;
                }
            }
        }

        /// <summary>
        /// Each texture is loaded into the shared static field; both candidate lists load their own
        /// content too.
        /// </summary>
        public override void LoadContent()
        {
            JapanMultitapKeyboard.txButton = Engine.Sprites.LoadTexture("dialer-button", ref JapanMultitapKeyboard.txButton);
            JapanMultitapKeyboard.txPressedButton = Engine.Sprites.LoadTexture("dialer-pressed", ref JapanMultitapKeyboard.txPressedButton);
            txDarkButton = Engine.Sprites.LoadTexture("dialer-dark", ref txDarkButton);
            txSpace = Engine.Sprites.LoadTexture("key_space", ref txSpace);
            txSpacePressed = Engine.Sprites.LoadTexture("key_space_pressed", ref txSpacePressed);
            txFlick= Engine.Sprites.LoadTexture("flick_circle", ref txFlick);

            wordCandidates.LoadContent();
            largeCandidates.LoadContent();
        }

        /// <summary>
        /// Ends the multitap window first so the key under the finger no longer counts as pending.
        /// </summary>
        public override void RemoveLastCharButtonPressed()
        {
            EndWaitingForPressedIndex();
            // Undo of a conversion: the candidate characters are removed from the field and the
            // letters saved in lastActiveWord are added back as pending letters.
            if (conversionType == ConversionType.NextButtonWillConfirm)
            {
                conversionType = ConversionType.Normal;
                chineseSelectedIndex = 0;
                Container.SelectedSmall.Input_SetHighlightMode(Screen.HighlightType.Yellow);
                isChinese = false;
                for (int i = 0; i < activeLetters.Count; i++)
                {
                    Container.SelectedSmall.Input_RemoveLastChar();
                }
                activeLetters.Clear();

                for (int i = 0; i < lastActiveWord.Count; i++)
                {
                    string key = (string)lastActiveWord[i];
                    Container.SelectedSmall.Input_AddChar(key);
                    activeLetters.Add(key);

                }

                PredictOrHideCandidates();
            }
            else
            {
                // In this branch only the pending list is shortened; the field itself is not
                // edited here. The candidate update runs before the last entry is removed.
                if (activeLetters.Count == 0)
                {
                    HideCandidates();
                }
                else if (activeLetters.Count > 0)
                {
                    PredictOrHideCandidates();
                    activeLetters.RemoveAt(activeLetters.Count - 1);
                }
            }

            if (activeLetters.Count == 0)
            {
                Container.SelectedSmall.Input_ShowCursorAgain();
            }
            // Shift turns on after deleting back to an empty field or to the end of a sentence,
            // and off otherwise.
            ShiftActive = Container.SelectedSmall.Input_IsEndOfSentence() || Container.SelectedSmall.Input_IsEmpty();
            LoadKeyboardLayout();
            UpdateScrollableText();
        }

        /// <summary>
        /// Only hiragana has prediction; every other layout just drops the candidates.
        /// </summary>
        private void PredictOrHideCandidates()
        {
            if (layout.Type == LayoutType.JapanHiragana)
            {
                PredictCandidates();
            }
            else
            {
                HideCandidates();
            }
        }

        /// <summary>
        /// Same split as PredictOrHideCandidates, but non-hiragana layouts keep their candidates
        /// and only refresh the text area.
        /// </summary>
        private void PredictCandidatesOrUpdate()
        {
            if (layout.Type == LayoutType.JapanHiragana)
            {
                PredictCandidates();
            }
            else
            {
                UpdateScrollableText();
            }
        }

        public override void DeselectButtons()
        {
        }

        /// <summary>
        /// Order matters: the layout is reloaded before LoadShiftState reads the field, and pending
        /// letters are confirmed before the candidates are cleared.
        /// </summary>
        public override void ResetLayout()
        {
            // reinitialize keyboard
            this.layoutHelper.InitializeLayoutCollection();
            this.LoadKeyboardLayout();

            this.LoadShiftState();
            ConfirmActiveLetters();
            HideCandidates();
        }

        /// <summary>
        /// Can only turn shift on, never off. A sentence end also clears lastInsertedShift so the
        /// next ABC cycle is not upper-cased.
        /// </summary>
        private void LoadShiftState()
        {
            if (Container.SelectedSmall == null)
            {
                return;
            }

			if (Container.SelectedSmall.Input_IsEndOfSentence())
            {
                ShiftActive = true;
                lastInsertedShift = false;
            }

			if (Container.SelectedSmall.Input_IsEmpty())
            {
                ShiftActive = true;
            }
            LoadKeyboardLayout();
        }

        /// <summary>
        /// Touches above the keyboard, then the candidate lists, take priority over the keys; a hit
        /// on a candidate or anything while the expanded list is open leaves pressedPoint null.
        /// </summary>
        public void TouchPressed(Vector2 touch)
        {
            Vector2 basePos = touch / Engine.Scale;
            clickedOnTop = GetClickedOnTop(basePos);

            if (clickedOnTop)
            {
                return;
            }

            string newSearch = "";
            if (animCandidate.State == Animator.StateType.SmallScreen)
            {
                newSearch = this.wordCandidates.TouchPressed(touch);
            }
            else if (animCandidate.State == Animator.StateType.BigScreen)
            {
                newSearch = this.largeCandidates.TouchPressed(touch);
            }

            if (!string.IsNullOrEmpty(newSearch))
            {
                return;
            }


            if (animCandidate.State == Animator.StateType.BigScreen)
            {
                return;
            }

            this.pressedPoint = null;
            // Rows are scanned from the top, columns left to right, and the first rectangle that
            // contains the point wins.
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < this.layout.Width; j++)
                {
                    if (touchRectangles[j,i].Contains(basePos))
                    {
                        pressedPoint = new Point(j, i);
                        this.startBasePos = basePos;
                        flickLetterChanged = false;
                        // Disabling the timer keeps the pending key alive while the finger is
                        // down, so a second tap or a flick can still change it.
                        this.asyncTimer.Enabled = false;
                        // Number keys have no letter groups to flick, so the overlay is only
                        // started for other layouts.
                        if (layout.Type != LayoutType.Numbers)
                        {
                            showFlickAnim.Reset();
                            showFlickAnim.AnimationType = Animator.AnimType.None;
                            showFlickAnim.State = Animator.StateType.BigScreen;
                            this.flickAlpha = 1;
                            this.activeFlickLetterIndex = 0;

                            AndroidHelpers.Listeners.TTS.ResetLastSpeakWord();
                        }
                        return;
                    }
                }
            }
        }

        

        /// <summary>
        /// Chooses a letter of the pending key's group by drag direction: 0 centre, 1 left, 2 up, 3
        /// right, 4 down. It works on lastPressedIndex, the key last inserted, and does nothing
        /// while no key is pending.
        /// </summary>
        public void TouchMoved(Vector2 touch)
        {
            if (this.pressedPoint == null)
            {
                return;
            }

            if (this.lastPressedIndex == -1)
            {
                return;
            }

            Vector2 basePos = touch / Engine.Scale;

            float difX = basePos.X - startBasePos.X;
            float difY = basePos.Y - startBasePos.Y;

            // On edge keys a finger cannot travel 35 pixels outward, so once a flick has started,
            // reaching within 30 pixels of the screen edge with little vertical drift selects the
            // outer letter instead.
            if (flickLetterChanged)
            {
                if (lastPressedIndex == 2 || lastPressedIndex == 5 || lastPressedIndex == 8 || lastPressedIndex == 11)
                {
                    if (320 - basePos.X < 30 && Math.Abs(difY) < 35)
                    {
                        ChangeActiveLetter(3, (int)this.lastPressedIndex, true);
                        return;
                    }
                }

                if (lastPressedIndex == 0 || lastPressedIndex == 3 || lastPressedIndex == 6 || lastPressedIndex == 9)
                {
                    if (basePos.X < 30 && Math.Abs(difY) < 35)
                    {
                        ChangeActiveLetter(1, (int)this.lastPressedIndex, true);
                        return;
                    }
                }
            }
            

            // A horizontal move past 35 pixels is checked against the vertical move. Example: difX
            // 40 and difY 50 picks down (4), difY -50 picks up (2), and difY 10 picks right (3).
            if (difX > 35)
            {
                if (difY > difX)
                {
                    ChangeActiveLetter(4, (int)this.lastPressedIndex, true);
                    return;
                }
                if (-difY > difX)
                {
                    ChangeActiveLetter(2, (int)this.lastPressedIndex, true);
                    return;
                }
                ChangeActiveLetter(3, (int)this.lastPressedIndex, true);
                return;
            }

            if (difX < -35)
            {
                if (difY > -difX)
                {
                    ChangeActiveLetter(4, (int)this.lastPressedIndex, true);
                    return;
                }
                if (-difY > -difX)
                {
                    ChangeActiveLetter(2, (int)this.lastPressedIndex, true);
                    return;
                }

                ChangeActiveLetter(1, (int)this.lastPressedIndex, true);
                return;
            }

            // Reached only when the horizontal move is within 35 pixels, so a mostly vertical drag
            // picks up or down.
            if (difY > 35)
            {
                ChangeActiveLetter(4, (int)this.lastPressedIndex, true);
                return;
            }

            if (difY < -35)
            {
                ChangeActiveLetter(2, (int)this.lastPressedIndex, true);
                return;
            }

            // Dragging back into the dead zone after a flick restores the centre letter.
            if (flickLetterChanged)
            {
                ChangeActiveLetter(0, (int)this.lastPressedIndex);
            }
        }

        /// <summary>
        /// Returns true only when the touch was taken by the text area, a candidate or the emoji
        /// key. Letter and function keys return false after handling, and so do releases outside
        /// the key that was pressed.
        /// </summary>
        public bool TouchConfirmed(Vector2 touch)
        {
            Vector2 basePos = touch / Engine.Scale;

            if (clickedOnTop)
            {
                // Same test as GetClickedOnTop, repeated so that a release outside that band falls
                // through to the candidates and keys.
                if (basePos.Y < candidatesHideRect.Y && basePos.Y > 50)
                {
                    return true;
                }
            }

            switch (animCandidate.State)
            {
                case Animator.StateType.SmallScreen:
                    if (this.wordCandidates.TouchConfirmed(touch))
                    {
                        candidateWasPressed = true;
                        return true;
                    }
                    break;
                case Animator.StateType.BigScreen:
                    return this.largeCandidates.TouchConfirmed(touch);
                default:
                    break;
            }

            if (this.pressedPoint == null)
            {
                return false;
            }

            int x = pressedPoint.Value.X;
            int y = pressedPoint.Value.Y;

            // The release must stay inside the pressed key, otherwise the tap is dropped.
            if (this.touchRectangles[x, y].Contains(basePos))
            {
                // Example: column 1 in row 2 gives 2 * 3 + 1 = 7.
                int lastIndex = y * 3 + x;
                if (lastIndex < 12)
                {
                    // A conversion result still in the field is committed before this key acts.
                    if (conversionType == ConversionType.NextButtonWillConfirm)
                    {
                        ConfirmActiveLetters();
                        conversionType = JapanMultitapKeyboard.ConversionType.Normal;
                        chineseSelectedIndex = 0;
                    }

                    // In ABC key 11 is shift: it toggles case, resets cycling and commits pending
                    // letters without inserting anything.
                    if (lastIndex == 11 && this.layout.Type == LayoutType.ABC)
                    {
                        ShiftActive = !ShiftActive;
                        LoadKeyboardLayout();
                        selectionIndex = 0;
                        ConfirmActiveLetters();
                    }
                    else
                    {

                        // Key 9 shows emoji in ABC and numbers, and in kana layouts swaps the last
                        // pending kana for its next diacritic form. It returns before the multitap
                        // logic, so it never starts a cycling window.
                        if (lastIndex == 9)//emoji button
                        {
                            if (layout.Type == LayoutType.ABC || layout.Type == LayoutType.Numbers)
                            {
                                if (activeLetters.Count > 0)
                                {
                                    ConfirmActiveLetters();
                                }
                                PredictJapanEmojiCandidates();
                            }
                            else if (layout.Type == LayoutType.JapanHiragana || layout.Type == LayoutType.JapanKatakana)
                            {
                                if (activeLetters.Count > 0)
                                {
                                    string letter = activeLetters[activeLetters.Count - 1];
                                    string nextLetterString = "";
                                    if (layout.Type == LayoutType.JapanHiragana)
                                    {
                                        nextLetterString = GetNextDakutenCharacter(letter, dakutenHiragana);
                                    }
                                    else if (layout.Type == LayoutType.JapanKatakana)
                                    {
                                        nextLetterString = GetNextDakutenCharacter(letter, dakutenKatakana);
                                    }

                                    if (!String.IsNullOrEmpty(nextLetterString))
                                    {
                                        ChangeActiveLetterToString(nextLetterString);

                                        PredictCandidatesOrUpdate();
                                    }


                                }

                            }

                            Container.PressKey();
                            return true;
                        }

                        // A different key than the pending one: insert its first letter as a new
                        // pending letter.
                        if (this.lastPressedIndex != lastIndex)
                        {
                            // Only hiragana keeps earlier pending letters, since they form the
                            // reading that prediction works on; other layouts commit each letter
                            // once another key is used.
                            if (layout.Type != LayoutType.JapanHiragana)
                            {
                                if (activeLetters.Count > 0)
                                {
                                    ConfirmActiveLetters();
                                }
                            }

                            // Key 11 in kana layouts is punctuation; anything pending is committed
                            // before it, and the flag makes the next different key commit the
                            // punctuation.
                            if (lastIndex == 11 && (layout.Type == LayoutType.JapanHiragana || layout.Type == LayoutType.JapanKatakana))
                            {
                                ConfirmActiveLetters();
                                lastCharWasSymbol = true;
                            }
                            else
                            {
                                if (lastCharWasSymbol)
                                {
                                    ConfirmActiveLetters();
                                    lastCharWasSymbol = false;
                                }
                            }

                            lastInsertedShift = ShiftActive;
                            selectionIndex = 0;
                            string ins = layoutScreen[lastIndex].GroupOfLetters[selectionIndex];
                            Container.SelectedSmall.Input_AddChar(ins);
                            activeLetters.Add(ins);
                            lastPressedIndex = lastIndex;
                            Container.SelectedSmall.Input_SetLastLetterBackgroundHighlighted(true);
                            // Shift applies to one inserted letter only; lastInsertedShift keeps
                            // the case for further taps on this key.
                            ShiftActive = false;
                            LoadKeyboardLayout();
                        }
                        else
                        {
                            // The same key again: move to the next letter of the group.
                            int one = 0;
                            //jedna vecicka navic kvuli dakuten
                            if (layout.Type == LayoutType.JapanHiragana || layout.Type == LayoutType.JapanKatakana)
                            {
                                // On key 7 in kana layouts, index 0 goes to 2 and index 2 goes to
                                // 4, skipping one group member in each case.
                                if (lastIndex == 7)
                                {
                                    if (selectionIndex == 0 || selectionIndex == 2)
                                    {
                                        one = 1;
                                    }
                                }
                            }

                            ChangeActiveLetter( selectionIndex + 1 + one , lastIndex);
                        }

                        // Tells TouchReleased to start the multitap timer, unless a flick took
                        // place.
                        waitForPressedIndex = true;
                    }
                    AndroidHelpers.Listeners.TTS.TouchPressed(layoutScreen[lastIndex].GroupOfLetters[selectionIndex], true);

                    // Digits never stay pending; each one is committed straight away.
                    if (layout.Type == LayoutType.Numbers)
                    {
                        ConfirmActiveLetters();
                    }

                    PredictCandidatesOrUpdate();
                    // Punctuation in kana layouts also opens the symbol candidate list.
                    if (lastIndex == 11)
                    {
                        if (layout.Type == LayoutType.JapanHiragana || layout.Type == LayoutType.JapanKatakana)
                        {
                            PredictSymbolsCandidates();
                        }
                    }


                }
                else if (lastIndex == 12)
                {
                    ChangeLayoutPressed();
                }
                else if (lastIndex == 13)
                {
                    SpaceHenkanPressed();
                }
                else if (lastIndex == 14)//ENTER
                {
                    EnterButtonPressed();
                }

                Container.PressKey();
            }

            return false;
        }

        /// <summary>
        /// The four tables are checked in order and a later match overwrites an earlier one, so the
        /// last table that has the letter decides. Returns an empty string when no table has it,
        /// which callers treat as no change.
        /// </summary>
        private string GetNextDakutenCharacter(string input, IDakuten dak)
        {
            string returnVal = "";

            if (dak.BothDakutenHandakuten.ContainsKey(input))
            {
                returnVal = dak.BothDakutenHandakuten[input];
            }
            if (dak.SmallLetters.ContainsKey(input))
            {
                returnVal = dak.SmallLetters[input];
            }
            if (dak.Dakuten.ContainsKey(input))
            {
                returnVal = dak.Dakuten[input];
            }
            if (dak.SmallAndDakuten.ContainsKey(input))
            {
                returnVal = dak.SmallAndDakuten[input];
            }
            return returnVal;
        }

        /// <summary>
        /// Indexes past the end of the group wrap to 0; example: a group of 5 at index 4 goes to 5,
        /// then wraps to 0. letterChanged marks a drag, but it only counts as a flick when the
        /// group has more than one letter.
        /// </summary>
        private void ChangeActiveLetter( int newSelectionIndex, int layoutScrIndex, bool letterChanged=false)
        {
            int layoutItemsCount = layoutScreen[layoutScrIndex].GroupOfLetters.Count;
            this.selectionIndex = newSelectionIndex;
            if (selectionIndex >= layoutItemsCount)
            {
                selectionIndex = 0;
            }

            if (letterChanged)
            {
                if (flickLetterChanged == false)
                {
                    if (layoutItemsCount > 1)
                    {
                        flickLetterChanged = true;
                    }
                }
            }

            activeFlickLetterIndex = selectionIndex;

            string str = layoutScreen[layoutScrIndex].GroupOfLetters[selectionIndex];
            // The upper-case form is used only when the letter was inserted with shift and is
            // still the pending key.
            if (this.layout.Type == LayoutType.ABC)
            {
                if (lastInsertedShift)
                {
                    if (lastPressedIndex == layoutScrIndex)
                    {
                        str = layoutScreen[layoutScrIndex].GroupOfLetters[selectionIndex].ToUpper();
                    }
                }
            }

            ChangeActiveLetterToString(str);
        }

        /// <summary>
        /// Needs at least one pending letter, because it overwrites the last entry of activeLetters
        /// along with the last character of the field.
        /// </summary>
        private void ChangeActiveLetterToString(string str)
        {
            Container.SelectedSmall.Input_ChangeChar(str);
            activeLetters[activeLetters.Count - 1] = str;
            AndroidHelpers.Listeners.TTS.StartWaitingToSpeakWord(str, WAIT_TIME_FLICK);
        }

        /// <summary>
        /// The band between y 50 and the top of the hide rectangle counts as a tap on the text
        /// area.
        /// </summary>
        private bool GetClickedOnTop(Vector2 basePos)
        {
            return basePos.Y < this.candidatesHideRect.Y && basePos.Y > 50;
        }

        /// <summary>
        /// Reads and clears the flag in one call, so it returns false exactly once after a
        /// candidate in the collapsed strip was confirmed.
        /// </summary>
        public bool ConfirmClick()
        {
            bool returnVal = !candidateWasPressed;

            candidateWasPressed = false;


            return returnVal;
        }

        /// <summary>
        /// A tap on the text area commits pending letters, collapses an expanded list and turns
        /// shift off.
        /// </summary>
        public void ClickedEvent()
        {
            if (clickedOnTop)
            {
                if (animCandidate.State == Animator.StateType.BigScreen)
                {
                    MakeSmallButtonPressed();
                }
                ConfirmActiveLetters();
                ShiftActive = false;
                LoadKeyboardLayout();
                clickedOnTop = false;
            }
        }

        public override int GetLastActiveLettersCount()
        {
            return activeLetters.Count;
        }


        private void ChangeLayoutPressed()
        {
            ConfirmActiveLetters();
            // Steps to the next layout and wraps around; example: with four layouts, index 3 goes
            // to 0.
            this.layoutHelper.SelectedLayout = (this.layoutHelper.SelectedLayout + 1) % this.layoutHelper.LayoutCollection.Count;
            this.LoadKeyboardLayout();
            HideCandidates();
        }

        public LayoutType GetDisplayedLayout()
        {
            return layout.Type;
        }

        /// <summary>
        /// While converting, each press applies the next candidate, starting at 0, and sets
        /// NextButtonWillConfirm. Without conversion it commits pending letters and types a space.
        /// </summary>
        private void SpaceHenkanPressed()
        {
            if (IsConvertToHenkanButtonDisplayed())
            {
                // Candidates are fetched only on the first press of a conversion and then reused
                // for later presses.
                if (chineseSelectedIndex == 0)
                {
                    chineseCandidates = PredictCandidates(true);
                }
                int index = chineseSelectedIndex;

                // Nothing is applied once the index runs past the end of the candidate list.
                if (chineseCandidates.Count > index)
                {
                    if (chineseSelectedIndex == 0)
                    {
                        lastActiveWord = new List<string>();
                        // All pending letters except the last one are saved for a later undo by
                        // backspace.
                        for (int i = 0; i < activeLetters.Count - 1; i++)
                        {
                            lastActiveWord.Add(activeLetters[i]);
                        }
                    }
                    ChooseCandidate(chineseCandidates, index);
                    conversionType = ConversionType.NextButtonWillConfirm;
                    chineseSelectedIndex++;
                }
                

            }
            else
            {
				if (activeLetters.Count > 0)
                {
                    ConfirmActiveLetters();
                }

                Container.SelectedSmall.Input_AddChar(" ");
                // Shift is set from the sentence state after the space, so the first letter of a
                // new sentence is capitalized.
                this.ShiftActive = Container.SelectedSmall.Input_IsEndOfSentence();
                this.LoadKeyboardLayout();
            }
            UpdateScrollableText();
        }

        /// <summary>
        /// Each UTF-16 char of the candidate becomes its own pending entry, so the result stays
        /// unconfirmed and a later replacement removes exactly that many characters.
        /// </summary>
        private void ChooseCandidate(List<string> candidates, int index)
        {
            EndWaitingForPressedIndex();
            for (int i = 0; i < activeLetters.Count; i++)
            {
                Container.SelectedSmall.Input_RemoveLastChar();
            }
            activeLetters.Clear();



            for (int i = 0; i < candidates[index].Length; i++)
            {
                string ch = candidates[index][i].ToString();

                Container.SelectedSmall.Input_AddChar(ch);
                activeLetters.Add(ch);
            }


        }

        /// <summary>
        /// The conversion label is active only in hiragana with pending letters, and when isChinese
        /// is set, only after a conversion has begun.
        /// </summary>
        private bool IsConvertToHenkanButtonDisplayed()
        {
            return this.layout.Type == LayoutType.JapanHiragana && activeLetters.Count > 0 && (!isChinese || chineseSelectedIndex > 0);
        }

        /// <summary>
        /// Enter with pending letters only commits them; with none it clears the candidates. In
        /// both cases the shift state is re-read.
        /// </summary>
        private void EnterButtonPressed()
        {
            if (activeLetters.Count > 0)
            {
                ConfirmActiveLetters();
            }
            else
            {
                HideCandidates();
            }
            LoadShiftState();
        }

        /// <summary>
        /// Does nothing when there are no pending letters; otherwise it ends the multitap window,
        /// empties the list and refreshes candidates for the committed text.
        /// </summary>
        private void ConfirmActiveLetters()
        {
            if (activeLetters.Count > 0)
            {
                EndWaitingForPressedIndex();
                activeLetters.Clear();
                Container.SelectedSmall.Input_ShowCursorAgain();

                PredictCandidatesOrUpdate();
            }
        }

        /// <summary>
        /// Deletes the pending letters from the field (stopping early if the field empties), then
        /// types the chosen word character by character. Emoji choices get a separating space when
        /// the field is non-empty and not at a sentence end.
        /// </summary>
        private void CandidatePressed(string word)
        {
            for (int i = 0; i < activeLetters.Count; i++)
            {
                if (!Container.SelectedSmall.Input_IsEmpty())
                {
                    Container.SelectedSmall.Input_RemoveLastChar();
                }
            }
            if (this.isEmojiKeyboard || this.isEUEmojiKeyboard)
            {
                if (!Container.SelectedSmall.Input_IsEndOfSentence() && !Container.SelectedSmall.Input_IsEmpty())
                {
                    Container.SelectedSmall.Input_AddChar(" ");
                }
            }
            foreach (char ch in word)
            {
                Container.SelectedSmall.Input_AddChar(ch.ToString());
            }
            // Read in TouchReleased, which collapses an expanded list and refreshes candidates
            // once the finger lifts.
            this.isCandidatePressed = true;
            EndWaitingForPressedIndex();
            activeLetters.Clear();
            Container.SelectedSmall.Input_ShowCursorAgain();
            UpdateScrollableText();
            AndroidHelpers.Listeners.TTS.StartWaitingToSpeakWord(word, WAIT_TIME_CANDIDATE);
        }

        /// <summary>
        /// Emoji from key 9 use the tiny text style in both lists, while symbols and the other
        /// emoji set use the normal style.
        /// </summary>
        private void PredictJapanEmojiCandidates()
        {
            this.isChinese = false;
            Container.SelectedSmall.Input_SetHighlightMode(Screen.HighlightType.Yellow);
            this.isEmojiKeyboard = true;
            List<string> emojis = emojiHelper.GetEmojis();
            wordCandidates.SetTinyText();
            largeCandidates.SetTinyText();
            this.SetWordCandidates(emojis);
        }

        private void PredictSymbolsCandidates()
        {
            this.isChinese = false;
            Container.SelectedSmall.Input_SetHighlightMode(Screen.HighlightType.Yellow);
            this.isSymbolsKeyboard = true;
            List<string> symbols = symbolsHelper.GetSymbols();
            wordCandidates.SetText();
            largeCandidates.SetText();
            this.SetWordCandidates(symbols);
        }

        private void PredictEUEmojiCandidates()
        {
            this.isChinese = false;
            Container.SelectedSmall.Input_SetHighlightMode(Screen.HighlightType.Yellow);
            this.isEUEmojiKeyboard = true;
            List<string> emojis = emojiHelper.GetEmojis_EU();
            wordCandidates.SetText();
            largeCandidates.SetText();
            this.SetWordCandidates(emojis);
        }

        /// <summary>
        /// Returns a new empty list, so callers that look up candidates by index find none.
        /// </summary>
        private List<string> PredictCandidates(bool convertToChinese = false)
        {
            return new List<string>();
        }

        /// <summary>
        /// The collapsed strip reports how many lines it used. When it shows none and the layout
        /// allows no small lines, the expand button appears, but only if there is more than one
        /// candidate.
        /// </summary>
        private void SetWordCandidates(List<string> candidates)
        {
            this.linesCount = wordCandidates.SetCandidates(candidates, maxSmallCandidatesCount);
            if (this.linesCount == 0 && maxSmallCandidatesCount == 0)
            {
                if (candidates.Count > 1)
                {
                    this.ShowTopExpandButton();
                    this.canBeExpandedByTopBanner = true;
                }
                else
                {
                    this.HideTopExpandButton();
                    this.canBeExpandedByTopBanner = false;
                }
            }

            UpdateScrollableText();
        }

        /// <summary>
        /// When both conditions apply, the later SetHideRect call wins, so an empty strip always
        /// overrides the hide height set for write screens.
        /// </summary>
        private void UpdateScrollableText()
        {
            if (Container.SelectedSmall is WriteMessageScreen)
            {
                var sc = Container.SelectedSmall as WriteMessageScreen;
                sc.SetContactButtonVisibility();
            }

            if (Container.SelectedSmall is GenericWriteTextScreen)
            {
                // Example: 2 small lines give 2 * 55 - 8 = 102 pixels.
                float hideHeight = maxSmallCandidatesCount * 55 - HEIGHT_CORRECTION;
                SetHideRect(hideHeight);
            }

            if (linesCount == 0)
            {
                
                if (Engine.ShowContactButtonOnJapaneseScreen())
                {
                    // With the contact button shown, 56 pixels are reserved for it but left
                    // uncovered.
                    float cookieButtonHeight =56;
                    SetHideRect(cookieButtonHeight, false);
                }
                else
                {
                    SetHideRect(0);
                }
                
            }

            GenericWriteTextScreen screen = Container.SelectedSmall as GenericWriteTextScreen;
            if (screen != null)
            {
                screen.ScrollText.AutoScrollToCursor();
            }
        }

        /// <summary>
        /// Limits the scrolling text to y 60 through the hide line and moves candidatesHideRect
        /// just above the keyboard. Example with base height 800 and hideHeight 102: hideRectY is
        /// 381, and the rectangle becomes (0, 375, 320, 108).
        /// </summary>
        private void SetHideRect(float hideHeight,bool coverByBlackBackground = true)
        {
            float captionYStart = 60;

            float hideRectY = Engine.GetBaseHeight() - 317 - hideHeight;

            if (Container.SelectedSmall is GenericWriteTextScreen)
            {
                (Container.SelectedSmall as GenericWriteTextScreen).ScrollText.SetStartAndEnd(captionYStart, hideRectY);
            }

            // A height of -6 makes the rectangle's height 0, so nothing is painted over the text
            // while the hide line still moves.
            if (coverByBlackBackground == false)
            {
                hideHeight = -6;
            }
            candidatesHideRect = Rect.Get(0, hideRectY - 6, 320, hideHeight + 6);
        }

        /// <summary>
        /// Clearing also resets the emoji and symbol flags and puts back any top button saved by
        /// ShowTopExpandButton.
        /// </summary>
        private void HideCandidates()
        {
            this.wordCandidates.Clear();
            this.largeCandidates.Clear();

            this.linesCount = 0;
            UpdateScrollableText();

            HideTopExpandButton();

            this.canBeExpandedByTopBanner = false;
            this.isEmojiKeyboard = false;
            this.isEUEmojiKeyboard = false;
            this.isSymbolsKeyboard = false;
        }

        /// <summary>
        /// Any other top button is kept in SmallTopButton2 so HideTopExpandButton can restore it.
        /// </summary>
        private void ShowTopExpandButton()
        {
            Screen screen = Container.SelectedSmall;
            if (screen.SmallTopButton != Screen.SmallTopButtonType.NoButton && screen.SmallTopButton != Screen.SmallTopButtonType.ExpandKeyboard)
            {
                screen.SmallTopButton2 = screen.SmallTopButton;
            }

            screen.SmallTopButton = Screen.SmallTopButtonType.ExpandKeyboard;
        }

        /// <summary>
        /// Restores the saved top button, or leaves no button when none was saved.
        /// </summary>
        private void HideTopExpandButton()
        {
            Screen screen = Container.SelectedSmall;
            if (screen != null)
            {
                screen.SmallTopButton = Screen.SmallTopButtonType.NoButton;
                if (screen.SmallTopButton2 != Screen.SmallTopButtonType.NoButton)
                {
                    screen.SmallTopButton = screen.SmallTopButton2;
                    screen.SmallTopButton2 = Screen.SmallTopButtonType.NoButton;
                }
            }

        }

        /// <summary>
        /// Only starts expanding from the collapsed state, which prevents a second tap from
        /// restarting an animation already running.
        /// </summary>
        public void PressedExpandKeyboardButton()
        {
            if (animCandidate.State == Animator.StateType.SmallScreen)
            {
                this.MakeLargeButtonPressed();
                HideTopExpandButton();
            }
        }

        

        private void MakeLargeButtonPressed()
        {
            this.animCandidate.Reset();
            this.animCandidate.AnimationType = Animator.AnimType.Showing;
            this.animCandidate.State = Animator.StateType.Animating;
        }

        /// <summary>
        /// Collapsing starts from the fully expanded state; the expand button returns if it was
        /// there before expanding.
        /// </summary>
        private void MakeSmallButtonPressed()
        {
            this.animCandidate.ResetToFullState();
            this.animCandidate.AnimationType = Animator.AnimType.Hiding;
            this.animCandidate.State = Animator.StateType.Animating;
            if (canBeExpandedByTopBanner)
            {
                ShowTopExpandButton();
            }
        }

        private void MakeChangeScreenSmallPressed()
        {
        }

        private void MakeChangeScreenLargePressed()
        {
        }

        /// <summary>
        /// Order matters: the multitap timer starts before TouchDeactivated clears pressedPoint. A
        /// flick ends the cycling window immediately, because the dragged letter is final.
        /// </summary>
        public void TouchReleased(Vector2 touch)
        {
            if (animCandidate.State == Animator.StateType.BigScreen)
            {
                if (this.isCandidatePressed == true)
                {
                    this.MakeSmallButtonPressed();
                }
            }

            // waitForPressedIndex is set by TouchConfirmed for letter keys and is cleared here
            // after a single use.
            if (this.waitForPressedIndex)
            {
                if (!this.flickLetterChanged)
                {
                    this.StartWaitingForPressedIndex();    
                }
                this.waitForPressedIndex = false;
            }

            wordCandidates.TouchReleased(touch);
            largeCandidates.TouchReleased(touch);
            TouchDeactivated();

            if (flickLetterChanged)
            {
                EndWaitingForPressedIndex();
                PredictCandidatesOrUpdate();
            }

            if (this.isCandidatePressed)
            {
                this.PredictCandidates();
                this.isCandidatePressed = false;
            }

            AndroidHelpers.Listeners.TTS.CancelWaitingToSpeakWord();
        }

        public void TouchDeactivated()
        {
            wordCandidates.TouchDeactivated();
            largeCandidates.TouchDeactivated();
            this.pressedPoint = null;
        }

        /// <summary>
        /// Showing uses 1 - (1 - c)^2 and hiding uses c^2; example at c = 0.5: 0.75 while expanding
        /// and 0.25 while collapsing.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            this.animCandidate.Update(gameTime);
            this.smallCoef = (float)Math.Pow(1 - this.animCandidate.AnimCoef, 2.0);
            this.bigCoef = (float)Math.Pow(this.animCandidate.AnimCoef, 2.0);
            if (this.animCandidate.AnimationType == Animator.AnimType.Showing)
            {
                this.animCoef = 1 - smallCoef;
            }
            else
            {
                this.animCoef = bigCoef;
            }

            bool last_active = flickLetterChanged || candidateWasPressed;
            AndroidHelpers.Listeners.TTS.UpdateWaitingToSpeakWord(gameTime,last_active);

            // Requests more frames only while an animation is running.
            if ((this.animCandidate.State == Animator.StateType.Animating) || (showFlickAnim.State == Animator.StateType.Animating))
            {
                Engine.RefreshUpdate = true;
                Engine.RefreshDraw = true;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Rectangles are rebuilt from keyPos before drawing, so touch tests use the positions from
        /// the last frame drawn.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch,int keyPos)
        {
            if (Container.anim.State == Animator.StateType.BigScreen)
            {
                return;
            }
            this.UpdateButtonRectangles(keyPos);

            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < this.layout.Width; j++)
                {
                    // Same numbering as TouchConfirmed, row * 3 + column.
                    int num = i * 3 + j;
                    
                    if (pressedPoint != null && (pressedPoint.Value.X == j && pressedPoint.Value.Y == i))
                    {
                        DrawButton(spriteBatch, this.pressedRectangles[j, i], true, num);
                    }
                    else
                    {
                        DrawButton(spriteBatch, this.btnRectangles[j, i], false, num);
                    }
                }
            }

            if (animCandidate.State == Animator.StateType.SmallScreen)
            {
                if (Container.anim.State == Animator.StateType.SmallScreen)
                {
                    Container.DrawBackroundOnRectangle(spriteBatch, candidatesHideRect, 1f, 0);
                }
                bool highlyPredictActivated = activeLetters.Count > 0 && isChinese;
                this.wordCandidates.Draw(spriteBatch, false, highlyPredictActivated, this.chineseSelectedIndex - 1, true);
            }
            else if (animCandidate.State == Animator.StateType.BigScreen)
            {
                Container.DrawBackroundOnRectangle(spriteBatch, bgRect, 1f, 0);
                this.largeCandidates.Draw(spriteBatch, false, false, 0, false);
            }
            else if (animCandidate.State == Animator.StateType.Animating)
            {
                Container.DrawBackroundOnRectangle(spriteBatch, bgRect, animCoef, 0);
                if ( animCandidate.AnimationType == Animator.AnimType.Showing)
                {
                    this.largeCandidates.DrawFirstTwoLines(spriteBatch);
                }
                else
                {
                    this.wordCandidates.Draw(spriteBatch, false, false, 0, false);
                }
                
                this.largeCandidates.DrawOtherLines(spriteBatch,2,this.animCoef);
            }

            if (this.pressedPoint != null)
            {
                int x = pressedPoint.Value.X;
                int y = pressedPoint.Value.Y;
                int index = y * 3 + x;

                if (this.showFlickAnim.State != Animator.StateType.SmallScreen)
                {
                    // Key 9 and the function keys 12-14 get no flick overlay.
                    if ((index >= 0 && index <= 8) || (index == 10 || index == 11))
                    {
                        Rectangle pressedRect = pressedRectangles[x,y ];
                        // Centres the 132 by 132 circle on the pressed key.
                        var basePos1 = new Vector2(pressedRect.X + (pressedRect.Width / 2) - (132 / 2), pressedRect.Y + (pressedRect.Height / 2) - (132 / 2) );
                        Engine.Sprites.Draw(spriteBatch, ref txFlick, basePos1, flickAlpha);


                        Color color;
                        Vector2 basePos;

                        GetBasePosAndColor(pressedRect, true, out color, out basePos);

                        // Outer letters on edge columns sit at 40 pixels instead of 48 so they
                        // stay on screen; the edge test uses lastPressedIndex, like TouchMoved.
                        int margin1 = 48;
                        int margin2 = 60-20;

                        DrawLetter(spriteBatch, index, 0, basePos + new Vector2(0,0));
                        if ( layoutScreen[index].GroupOfLetters.Count > 1)
                        {
                            if (lastPressedIndex == 0 || lastPressedIndex == 3 || lastPressedIndex == 6 || lastPressedIndex == 9)
                            {
                                DrawLetter(spriteBatch, index, 1, basePos + new Vector2(-margin2,0));
                            }
                            else
                            {
                            DrawLetter(spriteBatch, index,1, basePos + new Vector2(-margin1, 0));
                            
                            }
                        }
                        if (layoutScreen[index].GroupOfLetters.Count > 2)
                        {
                            DrawLetter(spriteBatch, index, 2, basePos + new Vector2(0, -margin1));
                        }
                        if (layoutScreen[index].GroupOfLetters.Count > 3)
                        {

                            if (lastPressedIndex == 2 || lastPressedIndex == 5 || lastPressedIndex == 8 || lastPressedIndex == 11)
                            {
                                DrawLetter(spriteBatch, index, 3, basePos + new Vector2(margin2, 0));
                            }
                            else
                            {
                            DrawLetter(spriteBatch, index,3, basePos + new Vector2(margin1, 0));
                            
                            }
                        }
                        if (layoutScreen[index].GroupOfLetters.Count > 4)
                        {
                            DrawLetter(spriteBatch, index,4, basePos + new Vector2(0, margin1));
                        }
                    }



                    
                }
            }
        }
        /// <summary>
        /// Applies the same ABC upper-case rule as ChangeActiveLetter, and highlights the letter
        /// that a flick currently selects.
        /// </summary>
        private void DrawLetter(SpriteBatch spriteBatch, int index, int letterIndex, Vector2 basePos)
        {
            string letter = layoutScreen[index].GroupOfLetters[letterIndex];
            if (this.layout.Type == LayoutType.ABC)
            {
                if (lastInsertedShift)
                {
                    if (lastPressedIndex == index)
                    {
                        letter = layoutScreen[index].GroupOfLetters[letterIndex].ToUpper();
                    }
                }
            }

            Color color = Engine.GetInverseFontColor();
            
            if (activeFlickLetterIndex == letterIndex)
            {
                color = Engine.GetInverseYellowColor();
            }

            Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), letter, basePos, 1, 0, color, Vector2.One);
        }

        /// <summary>
        /// Draws the background, then the label chosen by key number and layout; keys 9, 11 and
        /// 12-14 have dedicated drawing routines and return early.
        /// </summary>
        private void DrawButton(SpriteBatch spriteBatch, Rectangle rect, bool pressedState, int index)
        {
            DrawButtonBackground(spriteBatch, rect, pressedState, index);

            Color fontColor;
            Vector2 basePos;

            GetBasePosAndColor(rect, pressedState, out fontColor, out basePos);

            // An active shift key is pressed-looking, so its label uses the inverse colour.
            if (this.layout.Type == LayoutType.ABC)
            {
                if (index == 11)
                {
                    if (this.ShiftActive)
                    {
                        fontColor = Engine.GetInverseFontColor();
                    }
                }
            }

            if (index < 12)
            {
                if (layout.Type == LayoutType.JapanHiragana || layout.Type == LayoutType.JapanKatakana)
                {
                    if (index == 11)
                    {
                        DrawDotCommaButton(spriteBatch, basePos, pressedState, fontColor);
                        return;
                    }
                }

                if (layout.Type == LayoutType.JapanHiragana || layout.Type == LayoutType.JapanKatakana)
                {
                    if (index == 9)
                    {
                        DrawDiacriticsButton(spriteBatch, basePos, pressedState, fontColor);
                        return;
                    }
                }

                // Small labels are drawn at 0.7 and ABC letter keys at 0.8 of that; example: a
                // small ABC label ends at 0.56.
                Vector2 fontSize = Vector2.One;
                if (layoutScreen[index].IsSmallLabel == true)
                {
                    fontSize = new Vector2(0.7f);
                }

                if (layout.Type == LayoutType.ABC)
                {
                    if (index != 9 && index != 11)
                    {
                        fontSize = fontSize * 0.8f;
                    }
                }

                string drawTarget = layoutScreen[index].Label;
                if (layout.Type == LayoutType.ABC)
                {
                    if (lastInsertedShift)
                    {
                        if (lastPressedIndex == index)
                        {
                            drawTarget = layoutScreen[index].Label.ToUpper();
                        }
                    }
                }

                Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), drawTarget, basePos, 1, 0, fontColor, fontSize);

                if (layout.Type == LayoutType.JapanHiragana || layout.Type == LayoutType.JapanKatakana)
                {
                    // Key 10 in kana layouts also shows a small extra mark above and right of its
                    // label, offset by the height of one kana.
                    if (index == 10)
                    {
                        string prohlaska = "ー";

                        float offset = Engine.Fonts.GetBaseStringSize(new FontParam(FontHelper.Type.SmallItem, false, false, 0), "あ").Y;

                        Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), prohlaska, basePos + new Vector2(offset/2 ,-offset*1.08f), 1, 0, fontColor, fontSize*0.75f);
                    }
                }
            }
            else
            {
                if (index == 12)
                {
                    DrawChangeLayoutButton(spriteBatch, basePos, pressedState, fontColor);
                    return;
                }
                else if (index == 13)
                {
                    if (layout.Type == LayoutType.JapanHiragana)
                    {
                        DrawSpaceHenkanButton(spriteBatch, basePos, pressedState, fontColor, this.IsConvertToHenkanButtonDisplayed());
                        return;
                    }
                    DrawSimpleSpaceButton( spriteBatch, basePos, pressedState, fontColor);
                    return;
                }
                else if (index == 14)
                {
                    DrawEnterButton(spriteBatch, basePos, pressedState, fontColor, activeLetters.Count,isChinese);
                    return;

                }
            }
        }

        /// <summary>
        /// The text anchor sits 20 pixels below the key centre, and 7 more with large fonts.
        /// Pressed keys use the inverse font colour.
        /// </summary>
        public static void GetBasePosAndColor(Rectangle rect, bool pressedState, out Color color, out Vector2 basePos)
        {
            basePos = new Vector2(rect.X + (rect.Width / 2.0f), rect.Y + (rect.Height / 2.0f) + 20);

            if (Engine.LargeFontActive)
            {
                basePos = basePos + new Vector2(0,7);
            }

            color = Engine.GetFontColor();
            if (pressedState)
            {
                color = Engine.GetInverseFontColor();
            }
            
        }

        /// <summary>
        /// Layout-change (12) and enter (14) get the dark key, and an active ABC shift key looks
        /// pressed even when it is not touched.
        /// </summary>
        private void DrawButtonBackground(SpriteBatch spriteBatch, Rectangle rect, bool pressedState, int index)
        {
            bool isGray = false;
            if (index == 12 || index == 14)
            {
                isGray = true;
            }

            if (pressedState == false)
            {
                if (layout.Type == LayoutType.ABC)
                {
                    if (index == 11)
                    {
                        if (ShiftActive)
                        {
                            GenericKeyboard.DrawButtonByRectangleHeight(spriteBatch, ref txPressedButton, rect, 1, 61);

                            return;
                        }
                    }
                }
                if (isGray)
                {
                    GenericKeyboard.DrawButtonByRectangleHeight(spriteBatch, ref txDarkButton, rect, 1, 61);
                    return;
                }

                GenericKeyboard.DrawButtonByRectangleHeight(spriteBatch, ref txButton, rect, 1, 61);
                return;
            }

            GenericKeyboard.DrawButtonByRectangleHeight(spriteBatch, ref txPressedButton,  rect, 1, 61);
        }

        /// <summary>
        /// The four marks are packed by half their widths; each step to the right adds half the
        /// preceding mark's width, and the third and fourth steps sit closer still.
        /// </summary>
        private void DrawDotCommaButton(SpriteBatch spriteBatch, Vector2 basePos, bool pressedState, Color color)
        {
            string p1 = "、";
            string p2 = "。";
            string p3 = "？";
            string p4 = "！";
            FontParam font = new FontParam(FontHelper.Type.SmallItem, false, false, 0);
            Vector2 size1 = Engine.Fonts.GetBaseStringSize(font, p1) * new Vector2(0.5f,1);
            Vector2 size2 = Engine.Fonts.GetBaseStringSize(font, p2) * new Vector2(0.5f, 1);
            Vector2 size3 = Engine.Fonts.GetBaseStringSize(font, p3) * new Vector2(0.5f, 1);
            Vector2 size4 = Engine.Fonts.GetBaseStringSize(font, p4) * new Vector2(0.5f, 1);

            float horMargin = 2;
            Vector2 basePosTr = basePos - new Vector2( (size1 + size2 + size3 +size4).X/2 , Engine.Fonts.GetBaseStringSize(font,"あ").Y) + new Vector2(horMargin,-8);
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p1, basePosTr, 1, 0, color);
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p2, basePosTr + new Vector2(size1.X,0), 1, 0, color);
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p3, basePosTr + new Vector2(size1.X + size2.X /2, 0), 1, 0, color);
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p4, basePosTr + new Vector2(size1.X + size2.X / 2 + size3.X, 0), 1, 0, color);

        }
        /// <summary>
        /// Each diacritic mark is drawn at full alpha and colour when the last pending kana has
        /// that form, and greyed out otherwise.
        /// </summary>
        private void DrawDiacriticsButton(SpriteBatch spriteBatch, Vector2 basePos, bool pressedState, Color color)
        {
            float sizeMultiplier = 1.5f;

            string p1 = "゛";
            string p2 = "゜";
            string p3 = "小";
            FontParam font = new FontParam(FontHelper.Type.SmallItem, false, false, 0);
            Vector2 size1 = Engine.Fonts.GetBaseStringSize(font, p1) * new Vector2(0.41f, 1) * sizeMultiplier;
            Vector2 size2 = Engine.Fonts.GetBaseStringSize(font, p2) * new Vector2(0.28f, 1) * sizeMultiplier;
            Vector2 size3 = Engine.Fonts.GetBaseStringSize(font, p3) * 0.7f * 1.08f;

            Vector2 basePosTr = basePos - new Vector2((size1 + size2 + size3).X / 2, Engine.Fonts.GetBaseStringSize(font, "あ").Y) + new Vector2(0, -2);

            float alphaDak = GRAY_LIGHTBTN;
            float alphaAndDak = GRAY_LIGHTBTN;
            float alphaSmall = GRAY_LIGHTBTN;

            if (layout.Type == LayoutType.JapanHiragana)
            {
                ReturnDakutenAlpha(dakutenHiragana, out alphaDak, out alphaAndDak, out alphaSmall);
            }
            else if (layout.Type == LayoutType.JapanKatakana)
            {
                ReturnDakutenAlpha(dakutenKatakana, out alphaDak, out alphaAndDak , out alphaSmall);
            }

            Color junctioncolor = Engine.GetLightGrayColor_JP();

            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p3, basePosTr + new Vector2(3, 3), alphaSmall, 0, alphaSmall == 1 ? color : junctioncolor, new Vector2(0.3f * 2.52f));
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p1, basePosTr + new Vector2( size3.X, -6), alphaDak, 0, alphaDak == 1 ? color : junctioncolor, new Vector2(sizeMultiplier));
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p2, basePosTr + new Vector2(size3.X + size1.X + 4, -6), alphaAndDak, 0, alphaAndDak == 1 ? color : junctioncolor, new Vector2(sizeMultiplier));
        }

        /// <summary>
        /// Outputs: alpha1 for the first mark, alpha2 for the second and alpha3 for the small form.
        /// All three stay dim when nothing is pending.
        /// </summary>
        private void ReturnDakutenAlpha(IDakuten dak, out float alpha1, out float alpha2, out float alpha3)
        {
            alpha1 = GRAY_LIGHTBTN;
            alpha2 = GRAY_LIGHTBTN;
            alpha3 = GRAY_LIGHTBTN;

            if (activeLetters.Count == 0)
            {
                return;
            }

            string test = activeLetters[activeLetters.Count - 1];
            if (dak.BothDakutenHandakuten.Any(i=>i.Key == test))
            {
                alpha1 = 1;
                alpha2 = 1;
            }
            if (dak.SmallLetters.Any(i=>i.Key == test))
            {
                alpha3 = 1;
            }
            if (dak.Dakuten.Any(i => i.Key == test))
            {
                alpha1 = 1;
            }
            if (dak.SmallAndDakuten.Any(i => i.Key == test))
            {
                alpha1 = 1;
                alpha3 = 1;
            }
        }

        /// <summary>
        /// The middle string is the current layout at full size and alpha; the strings before and
        /// after it are the others in cycle order, drawn smaller and dimmed.
        /// </summary>
        private void DrawChangeLayoutButton(SpriteBatch spriteBatch, Vector2 basePos, bool pressedState, Color color)
        {
            string p1 = "";
            string p2 = "";
            string p3 = "";
            if (layout.Type == LayoutType.JapanHiragana)
            {
                p2 = "あ";
                p3 = "カA1";
            }
            else if (layout.Type == LayoutType.JapanKatakana)
            {
                p1 = "あ";
                p2 = "カ";
                p3 = "A1";
            }
            else if (layout.Type == LayoutType.ABC)
            {
                p1 = "あカ";
                p2 = "A";
                p3 = "1";
            }
            else if (layout.Type == LayoutType.Numbers)
            {
                p1 = "あカA";
                p2 = "1";
            }

            DrawJapanLayoutText(spriteBatch, basePos, color, p1, p2, p3);
        }

        /// <summary>
        /// Both outer strings are scaled to 0.7 and measured at that scale, so the three parts are
        /// centred together; the middle one is raised 5 pixels.
        /// </summary>
        public static void DrawJapanLayoutText(SpriteBatch spriteBatch, Vector2 basePos, Color color, string p1, string p2, string p3, float alpha = 1f)
        {
            FontParam font = new FontParam(FontHelper.Type.SmallItem, false, false, 0);
            Vector2 size1 = Engine.Fonts.GetBaseStringSize(font, p1) * 0.7f;
            Vector2 size2 = Engine.Fonts.GetBaseStringSize(font, p2);
            Vector2 size3 = Engine.Fonts.GetBaseStringSize(font, p3) * 0.7f;

            Vector2 basePos2 = basePos - new Vector2( (size1 + size2 + size3).X/2 , Engine.Fonts.GetBaseStringSize(font,"あ").Y) + new Vector2(0,-2);
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p1, basePos2, GRAY_ALPHA * alpha, 0, color, Vector2.One * 0.7f);
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p2, basePos2 + new Vector2(size1.X,-5), alpha, 0, color);
            Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), p3, basePos2 + new Vector2(size1.X + size2.X, 0), GRAY_ALPHA * alpha, 0, color, Vector2.One * 0.7f);
        }

        /// <summary>
        /// Exactly one half of the key is bright: the conversion label when conversion is
        /// available, otherwise the space icon.
        /// </summary>
        public static void DrawSpaceHenkanButton(SpriteBatch spriteBatch, Vector2 basePos, bool pressedState, Color color, bool isHenkanDisplayed)
        {
            Vector2 first_text_ofs = new Vector2(0, 7);
            if (Engine.LargeFontActive)
            {
                first_text_ofs = new Vector2(0, 6);
            }
            float newalpha = 1;
            Color col_sec = color;
            if (!isHenkanDisplayed)
            {
                col_sec = Engine.GetLightGrayColor_JP();
                newalpha = GRAY_LIGHTBTN;
            }
            Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), "変換", basePos + first_text_ofs, newalpha, 0, col_sec, Vector2.One * 0.7f);

            Vector2 ofs = new Vector2(0, -30);
            if (Engine.LargeFontActive)
            {
                ofs = new Vector2(0, -40);
            }
            newalpha = 1;
            if (isHenkanDisplayed)
            {
                color = Engine.GetLightGrayColor_JP();
                newalpha = GRAY_LIGHTBTN;
            }

            if (pressedState)
            {
                Engine.Sprites.DrawCenter(spriteBatch, ref txSpacePressed, basePos + ofs, Vector2.One,color,newalpha, 0,SpriteEffects.None);
            }
            else
            {
                Engine.Sprites.DrawCenter(spriteBatch, ref txSpace, basePos+ofs, Vector2.One, color, newalpha, 0, SpriteEffects.None);
            }
        }
        public static void DrawSimpleSpaceButton(SpriteBatch spriteBatch, Vector2 basePos, bool pressedState, Color color,float alpha=1)
        {


            Vector2 ofs = new Vector2(0, -15);
            if (pressedState)
            {
                Engine.Sprites.DrawCenter(spriteBatch, ref txSpacePressed, basePos + ofs, Vector2.One, color, alpha, 0, SpriteEffects.None);
            }
            else
            {
                Engine.Sprites.DrawCenter(spriteBatch, ref txSpace, basePos+ofs, Vector2.One, color, alpha, 0, SpriteEffects.None);
            }
        }

        /// <summary>
        /// The enter label is dimmed until letters are pending, then coloured violet in isChinese
        /// mode and yellow otherwise.
        /// </summary>
        public static void DrawEnterButton(SpriteBatch spriteBatch, Vector2 basePos, bool pressedState, Color color, int activeLettersCount,bool isChinese, float alpha = 1f)
        {
            Vector2 vectorPos = new Vector2(0,0);
            Vector2 vectorPos2 = new Vector2(0, 0);
            Vector2 vec = new Vector2(1);
            if (Engine.LargeFontActive)
            {
                vectorPos = new Vector2(-5, 0);
                vectorPos2 = new Vector2(3, 0);
                vec *= 0.8f;
            }

            float alpha2 = GRAY_ALPHA*alpha;
            Color col2 = color;

            if (activeLettersCount > 0)
            {
                alpha2 = alpha;
                col2 = isChinese ? Engine.GetTextVioletColor() : Engine.GetYellowColor();
            }

            Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), "↲", basePos + vectorPos + new Vector2(-20,1), alpha2, 0, col2, vec);
            Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem, false, false, 0), "確定", basePos+vectorPos2 + new Vector2(10, 0), alpha2, 0, col2, new Vector2(0.7f));
        }

        /// <summary>
        /// Lays out three 104-pixel columns at x 2, 108 and 214, and five rows starting 63 pixels
        /// below keyPos. Row height is 252 / 5 - 2 = 48.4, so rows begin 0, 50, 100, 151 and 201
        /// pixels down.
        /// </summary>
        private void UpdateButtonRectangles(int keyPos)
        {
            int catStartY =keyPos + 61 + 2;
            int keySectionHeight = 250;

            float btnWidth = 104;
            float btnHeight = (keySectionHeight + 2) / 5.0f - 2;

            for (int j = 0; j < 5; j++)
            {
                for (int i = 0; i < layout.Width; i++)
                {  //prohozeny i a j
                   //tohle i a j jsou souradnice pozic tlacitek

                    int newX = 2 + (int)(i * (btnWidth + 2));
                    int newY = catStartY + (int)(j * (btnHeight + 2));

                    //levy horni
                    this.btnRectangles[i, j] = new Rectangle(newX, newY, (int)btnWidth, (int)btnHeight);

                    this.touchRectangles[i, j] = new Rectangle(newX, newY, (int)btnWidth + 2, (int)btnHeight + 2);


                    this.pressedRectangles[i, j] = new Rectangle(newX, newY + 2, (int)btnWidth, (int)btnHeight);
                }
            }



            //vysku tlacitka zvedne na 5 o velikost mezery
            for (int j = 0; j < 4; j++)
            {
                for (int i = 0; i < layout.Width; i++)
                {
                    // Truncating the row positions leaves uneven gaps, so the heights of rows 0-3
                    // are recomputed from the next row's Y. Example: row 2 becomes 151 - 100 - 2 =
                    // 49 pixels tall, while the others are 48.
                    this.btnRectangles[i, j].Height = (this.btnRectangles[i, j + 1].Y - this.btnRectangles[i, j].Y) - 2;
                    this.touchRectangles[i, j].Height = (this.touchRectangles[i, j + 1].Y - this.touchRectangles[i, j].Y) - 2;
                    this.pressedRectangles[i, j].Height = (this.pressedRectangles[i, j + 1].Y - this.pressedRectangles[i, j].Y) - 2;                    
                }
            }
        }

        /// <summary>
        /// True while the list is expanded or animating in either direction.
        /// </summary>
        public bool IsDisplayedBigCandidates()
        {
            return (animCandidate.State != Animator.StateType.SmallScreen);
        }

        public bool CandidatesDisplayed()
        {
            return linesCount != 0;
        }

        private enum ConversionType
        {
            Normal,
            NextButtonWillConfirm
        }
    }
}
