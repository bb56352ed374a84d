using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using RalreNor.Screens.Components.Keyboards;
using RalreNor.Screens.Components.Keyboards.Japan;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace RalreNor.Screens.Components
{
    /// <summary>
    /// Text caption element where the text could be scrolled up and down using Kinetic scrolling.
    /// </summary>
    public class ScrollableText
    {
        /// <summary>
        /// Kinetic Scroll helper.
        /// </summary>
        private KineticScroll kinScroll;

        /// <summary>
        /// Text segment type.
        /// </summary>
        enum SegmentType
        {
            WhiteText,
            YellowText,
            Cursor
        }

        /// <summary>
        /// Text segment.
        /// </summary>
        private class Segment
        {
            /// <summary>
            /// Segment text.
            /// </summary>
            public string Text;
            /// <summary>
            /// Segment type.
            /// </summary>
            public SegmentType Type;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="text">Original text</param>
            /// <param name="type">Type of text</param>
            public Segment(string text, SegmentType type)
            {
                Text = text;
                Type = type;
            }
        }

        /// <summary>
        /// Font helper parameter.
        /// </summary>
        private FontParam param;

        /// <summary>
        /// Cursor position (index within message string).
        /// </summary>
        private int cursorIndex;

        /// <summary>
        /// Starting X position from which to start printing text.
        /// </summary>
        public float XStart = 6;
        /// <summary>
        /// Y start position where the allowed text block starts.
        /// </summary>
        private float yStart;
        /// <summary>
        /// Y end position where the allowed text block ends.
        /// </summary>
        private float yEnd;
        /// <summary>
        /// Initial content Y indent (starting text offset).
        /// </summary>
        private float yContentIndent;
        /// <summary>
        /// Content end indent (space between end of text and Y position).
        /// </summary>
        private float yContentEndIndent;
        /// <summary>
        /// Total text width.
        /// </summary>
        public float TextWidth = 289;

        /// <summary>
        /// Container for scrollbar that is present and rendered if kinetic scroll is big enough to need it.
        /// </summary>
        private Scrollbar scrollbar = new Scrollbar();

        /// <summary>
        /// Currently active touch ID (for tap sequence start, pressed state or scroll).
        /// </summary>
        private int? activeTouchId = null;

        /// <summary>
        /// Message text which should be parsed and displayed.
        /// </summary>
        private string message = "";

        /// <summary>
        /// Flag if we should draw and highlight active text and specifically the last letter under the cursor.
        /// This is highly specialized feature.. only normal text keyboard sets this flag (a bit hacky but ok).
        /// </summary>
        private bool drawLastLetterActive = false;

        /// <summary>
        /// Flag if we should draw cursor.
        /// </summary>
        private bool drawCursor = false;

        /// <summary>
        /// How many characters the cursor should be moved to right (small space for more beautiful look).
        /// </summary>
        private int cursorXMove = 0;
        /// <summary>
        /// One pixel size rectangle (used for stretching it without interpolation to get a line).
        /// </summary>
        private Rectangle oneRect = new Rectangle(0, 0, 1, 1);


        /// <summary>
        /// White texture.
        /// </summary>
        private static Texture2D txWhite;
        /// <summary>
        /// Background shadow texture (visible on custom backgrounds).
        /// </summary>
        private static Texture2D txBackShadow;


        /// <summary>
        /// If we are in cursor show mode.
        /// </summary>
        bool cursorShown = false;
        /// <summary>
        /// Async cursor timer.
        /// </summary>
        System.Timers.Timer asyncCursorTimer; // async timer is used because of lag spikes in draw method
        /// <summary>
        /// Cursor async (or normal) flash interval.
        /// </summary>
        const int CURSOR_INTERVAL = 750;


        /// <summary>
        /// If we are dealing with gray text.
        /// </summary>
        public bool IsGrayText = false;


        /// <summary>
        /// MessageParser object used for text processing and pre-tokenization.
        /// </summary>
        private MessageParser mParser = new MessageParser();

        /// <summary>
        /// Text content font size (small by default).
        /// </summary>
        private FontHelper.Type fontType = FontHelper.Type.SmallItem;

        /// <summary>
        /// Event for clicked with cursor coordinates.
        /// </summary>
        public Action<Vector2> ClickedEvent;

        /// <summary>
        /// X pos of the line where the text printing starts.
        /// </summary>
        private float lineXPos;
        /// <summary>
        /// Y pos of the lines where the text printing starts.
        /// </summary>
        private float[] lineYPos = new float[] { };
        /// <summary>
        /// List of visible lines.
        /// </summary>
        private bool[] isVisibleLine = new bool[] { };
        /// <summary>
        /// List of fully visible lines (for showing big font versions of visible lines).
        /// </summary>
        private bool[] isFullyVisibleLine = new bool[] { };
        /// <summary>
        /// Last known cursor point (x is line index, y is char index within line).
        /// </summary>
        Point cursorPoint;
        /// <summary>
        /// Cursor position normalized for our pixel management.
        /// </summary>
        Vector2 cursorPos;

        /// <summary>
        /// Run initial autoscroll in draw.
        /// </summary>
        private bool runAutoScrollInDraw = false;

        /// <summary>
        /// Allow in special cases drawing of smaller lines as bigger lines.
        /// </summary>
        public bool AllowLargeLines = false;

        /// <summary>
        /// ctor may set up cursor timer and start UI callbacks.
        /// </summary>
        /// <param name="yStart">Minimum y position for our text where rendering start is happening.</param>
        /// <param name="yEnd">Maximum y position (y of view area bottom).</param>
        /// <param name="yContentIndent">Starting y offset for content.</param>
        /// <param name="fontType">Font style.</param>
        /// <param name="yContentEndIndent">Ending indent.</param>
        /// <param name="drawLastLetterActive">Hack for normal keyboard with active keys visualization.</param>
        /// <param name="drawCursor">Should we draw cursor with timed async display flag.</param>
        public ScrollableText(float yStart, float yEnd, float yContentIndent,
            FontHelper.Type fontType = FontHelper.Type.SmallItem, float yContentEndIndent = 0,
            bool drawLastLetterActive = false, bool drawCursor = false)
        {
            this.yStart = yStart;
            this.yEnd = yEnd;
            this.yContentIndent = yContentIndent;
            this.yContentEndIndent = yContentEndIndent;
            this.drawLastLetterActive = drawLastLetterActive;
            this.drawCursor = drawCursor;
            this.fontType = fontType;

            if (drawCursor)
            {
                // The timer is created stopped. It starts on ResumeAnimations or on
                // ShowCursorAgain, which SetText always calls.
                asyncCursorTimer = new System.Timers.Timer(CURSOR_INTERVAL);
                asyncCursorTimer.Elapsed += asyncCursorTimer_Elapsed;
                asyncCursorTimer.Enabled = false;
            }

            // cursorXMove is added to the cursor X position in pixels.
            if (Activity1.IS_JAPAN)
                cursorXMove = -2;

            ((Activity)Game.Activity).RunOnUiThread(() =>
            {
                param = new FontParam(fontType, false, false, 0);
                UpdateKinScroll();
            });
        }

        /// <summary>
        /// Set start and end positions for scrollable area (this only changes the point where text should not be rendered - external clipping is needed).
        /// </summary>
        /// <param name="yStart">New starting point.</param>
        /// <param name="yEnd">New end point.</param>
        public void SetStartAndEnd(float yStart, float yEnd)
        {
            this.yStart = yStart;
            this.yEnd = yEnd;
            UpdateKinScroll();
        }

        /// <summary>
        /// Current cursor index.
        /// </summary>
        public int CursorIndex { get { return cursorIndex; } set { cursorIndex = value; } }

        /// <summary>
        /// Set the text contained in this text component (and potential additional cursor index to render it at as well).
        /// </summary>
        /// <param name="text">Text to set (may contain the cursor alias, etc.).</param>
        /// <param name="realCharCursorIndex">Real cursor index position (not including alias character).</param>
        /// <param name="scrollWithText">Should we scroll the text (only horizontally).</param>
        public void SetText(string text, int realCharCursorIndex = 0, bool scrollWithText = true)
        {
            message = text;
            cursorIndex = realCharCursorIndex;
            UpdateKinScroll();
            ShowCursorAgain();
        }

        /// <summary>
        /// Start async cursor show/hide.
        /// </summary>
        public void ResumeAnimations()
        {
            if (asyncCursorTimer != null)
            {
                asyncCursorTimer.Enabled = true;
            }
        }
        /// <summary>
        /// Stop async cursor show/hide.
        /// </summary>
        public void StopAnimations()
        {
            if (asyncCursorTimer != null)
            {
                asyncCursorTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Async visibility change for cursor.
        /// </summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">N/A</param>
        void asyncCursorTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // toggle flag
            cursorShown = !cursorShown;

            // resume game loop in case we are drawing or updating the cursor async
            // (run out of main draw and update synchronization)
            Engine.Game.ResumeGameLoop();
        }

        /// <summary>
        /// Async cursor actions are done (reset to show cursor, etc.).
        /// </summary>
        public void ShowCursorAgain()
        {
            if (asyncCursorTimer != null)
            {
                // Restarting with the interval reassigned keeps the cursor visible for a full 750
                // ms after each text change.
                asyncCursorTimer.Stop();
                asyncCursorTimer.Interval = CURSOR_INTERVAL;
                asyncCursorTimer.Start();
            }

            // reset flag(s)
            cursorShown = true;
        }

        /// <summary>
        /// Get the currently active text (raw and unprocessed).
        /// </summary>
        /// <returns>Raw, unprocessed text.</returns>
        public string GetText()
        {
            return message;
        }

        /// <summary>
        /// Load the content for text rendering.
        /// </summary>
        /// <param name="content">ContentManager (unused).</param>
        public void LoadContent(ContentManager content)
        {
            // The textures are static, so every instance shares them and the last load wins.
            txWhite = Engine.Sprites.LoadTexture("white", ref txWhite, true, false);
            txBackShadow = Engine.Sprites.LoadTexture("ztmaveni", ref txBackShadow, Engine.ThemeType.CustomBackground);

            // add scrollbar to our text in all cases
            scrollbar.LoadContent();
        }

        /// <summary>
        /// Update (or set) values for kinetic scroll calculations depending on the text content.
        /// </summary>
        private void UpdateKinScroll()
        {
            bool allowLargeLines = true;

            // first pass with large lines, second pass without them if a scrollbar is needed;
            // a single pass without large lines if the lines already overflow the view
            int safety = 1;
            bool forceSecondTry = false;
            // The visibility flags come from the previous CalculateTextPositions. If the last
            // layout already overflowed the view, only one pass runs, without large lines, and it
            // passes the previous tokens and the cursor index to the parser.
            if (HasMoreLinesThanContentSize())
            {
                allowLargeLines = false;
                forceSecondTry = true;
                safety = 0;
            }

            float bottomRest = 0;
            float contentHeight = 0;
            // Runs two passes, or one when safety is 0. The second pass only happens when the
            // large-line layout still needs a scrollbar.
            for (int i=0; i<=safety; i++)
            { // first try with large lines option so that we can determine the textual height more accurately
                int grayValue = 0;
                if (IsGrayText)
                    grayValue = 6;

                float xpreload = 0;
                if (Engine.LargeFontActive)
                    xpreload = 5;

                param = new FontParam(fontType, false, false, 0);

                if (allowLargeLines)
                {
                    // for large font we give bigger space if necessary
                    mParser.TokenizeMessage(message, param, TextWidth + xpreload + 7 + 6 + grayValue);
                }
                else
                {
                    float xadd = TextWidth + xpreload + grayValue;

                    if (forceSecondTry)
                        mParser.TokenizeMessage(message, param, xadd, mParser.Tokens, cursorIndex);
                    else
                        mParser.TokenizeMessage(message, param, xadd);
                }

                // scrollable block height
                bottomRest = yEnd - yStart;

                // Height is lines plus the gaps between them plus fixed padding. For example, 3
                // lines of 20 with gap 4 give 60 + 8 + yContentIndent + 6 + yContentEndIndent.
                // With zero tokens the gap term is negative.
                contentHeight = (mParser.Tokens.Count * mParser.TokenHeight) +
                    ((mParser.Tokens.Count-1) * mParser.TokenGap) +
                    yContentIndent + 6 + yContentEndIndent;

                float sepHeightStep = mParser.TokenHeight + mParser.TokenGap;
                for (int j=0; j<mParser.Tokens.Count; j++)
                {
                    if (mParser.Tokens[j] == "§")
                    {
                        // Each separator line takes off 0.48 of a line step. With a step of 24
                        // that is 11.52 px.
                        contentHeight -= sepHeightStep * 0.8f * 0.6f;
                    }
                }

                // set kinetic scroll
                KineticScroll dr = new KineticScroll(bottomRest, contentHeight);
                // If the content fits without a scrollbar, the large-line tokenization is kept and
                // the loop stops.
                if (!dr.HasScrollbar())
                    break;

                allowLargeLines = false;
            }
            
            // and recreate kinetic scroll
            float mp = 0;
            // The scroll offset and the AllowScroll setting carry over to the new KineticScroll.
            // On first creation the offset is 0 and scrolling is allowed.
            if (kinScroll != null)
                mp = kinScroll.PlanMovement;
            bool allowScroll = kinScroll == null || kinScroll.AllowScroll;

            kinScroll = new KineticScroll(bottomRest, contentHeight);
            kinScroll.ClickedEvent = ClickedOnKinScroll;
            kinScroll.SetPlanMovement(mp);
            kinScroll.AllowScroll = allowScroll;

            // run autoscroll in next draw so that all our parameters are ok
            runAutoScrollInDraw = true;
        }

        bool HasMoreLinesThanContentSize()
        {
            // Before the first layout the flags are empty, so overflow is reported as false.
            if (isFullyVisibleLine == null || isFullyVisibleLine.Length == 0)
                return false;

            // first line is not fully visible OR last line is not fully visible
            return !isFullyVisibleLine[0] || !isFullyVisibleLine[isFullyVisibleLine.Length - 1];
        }

        /// <summary>
        /// Clicked event raised from kinetic scroll (called event must convert kinScroll base position to real cursor index).
        /// </summary>
        /// <param name="basePosition">Clicked position.</param>
        private void ClickedOnKinScroll(Vector2 basePosition)
        {
            if(ClickedEvent!=null)
                ClickedEvent(basePosition);
        }

        /// <summary>
        /// Get full height of the content.
        /// </summary>
        /// <returns>Content height.</returns>
        public float GetContentHeight()
        {
            return kinScroll.ContentHeight;
        }

        public void HandleTouch(List<TouchLocation> tc)
        {
            // Touches are ignored entirely while scrolling is disabled. activeTouchId is shared by
            // ref so the scroll keeps ownership of one touch.
            if (kinScroll.AllowScroll)
            {
                kinScroll.HandleTouch(tc, yStart, yEnd, ref scrollbar, ref activeTouchId);
            }
        }

        /// <summary>
        /// Get kinematic scroll plan movement.
        /// </summary>
        /// <returns>Plan movement.</returns>
        public float GetPlanMovement()
        {
            if (kinScroll != null)
                return kinScroll.PlanMovement;
            return 0;
        }

        /// <summary>
        /// Get kinematic scroll max plan movement.
        /// </summary>
        /// <returns>Max plan movement.</returns>
        public float GetMaxMovement()
        {
            if (kinScroll != null)
                return kinScroll.MaxPlanMovement;
            return 0;
        }

        /// <summary>
        /// Update kinetic scroll and scrollbar positions (update event).
        /// </summary>
        /// <param name="gameTime">Game time.</param>
        public void Update(GameTime gameTime)
        {
            kinScroll.Update((float)gameTime.ElapsedGameTime.TotalMilliseconds);

            // scroll bar update
            float scrollHeight = 15;

            // The scrollbar sits 12 px right of the text area; its lower anchor is 15 px above
            // yEnd.
            float xst = TextWidth + XStart + 12;
            Vector2 pos = new Vector2(xst, yStart);
            Vector2 dimPos = new Vector2(xst, yEnd - scrollHeight);
            scrollbar.SetParameters(kinScroll, pos, dimPos, false);
        }

        /// <summary>
        /// Reset text scroll.
        /// </summary>
        public void ResetScroll()
        {
            if (kinScroll != null)
                kinScroll.Reset();
        }

        /// <summary>
        /// Check if scrollable text has scrollbar.
        /// </summary>
        /// <returns>True if has scrollbar and allows scrolling.</returns>
        public bool HasScrollbar()
        {
            return kinScroll != null && kinScroll.HasScrollbar();
        }

        /// <summary>
        /// Tap press on the text in order to write desired cursor index.
        /// </summary>
        /// <param name="basePosition">Base position of the finger press (by kinetic scroll).</param>
        /// <returns>Real cursor index.</returns>
        public int GetRealCursorIndex(Vector2 basePosition)
        {
            // Hit-tests a tap against the visible lines and returns an index into the whole
            // message. charIndex accumulates the lengths of all lines before line i.
            if (mParser.Tokens.Count == 0)
                return 0;

            int charIndex = 0;

            for (int i = 0; i < lineYPos.Length; i++)
            {
                if (isVisibleLine[i])
                {
                    if (basePosition.Y >= lineYPos[i])
                    {
                        // last active line or last regular line
                        if (i == lineYPos.Length - 1 || basePosition.Y < lineYPos[i + 1])
                        {
                            string s = "";
                            for (int j = 0; j < mParser.Tokens[i].Length; j++)
                            {
                                var letter = mParser.Tokens[i][j];

                                float xWidthS = Engine.Fonts.GetBaseStringSize(param, s).X;

                                float widthHalf = Engine.Fonts.GetBaseStringSize(param, letter.ToString()).X / 2;
                                // A tap before the midpoint of a letter places the cursor before
                                // that letter.
                                if (basePosition.X <= lineXPos + xWidthS + widthHalf)
                                    return charIndex + s.Length;

                                s += letter;
                            }

                            // estimate whether we should continue estimation or if we are done for this line
                            if (mParser.Tokens[i].Length > 0 && mParser.Tokens[i][mParser.Tokens[i].Length - 1] != ' ')
                                charIndex++;

                            return charIndex + mParser.Tokens[i].Length - 1;
                        }
                    }
                }
                charIndex += mParser.Tokens[i].Length;
            }

            // A tap that hits no visible line returns the total length of all lines.
            return charIndex;
        }

        /// <summary>
        /// Automatically scroll to currently active cursor.
        /// </summary>
        public void AutoScrollToCursor()
        {
            // Only scrolls when the cursor line is not fully visible. cursorPos is only refreshed
            // when drawCursor is set.
            if (cursorPoint.X < isFullyVisibleLine.Length && !isFullyVisibleLine[cursorPoint.X])
            {
                float calcTextPosY = cursorPos.Y - yStart + 7 + 24 - kinScroll.PlanMovement;
                // The target offset is clamped between MaxPlanMovement and 0.
                float finalPlanMovement = kinScroll.ScreenHeight - calcTextPosY;
                finalPlanMovement = Math.Min(finalPlanMovement, 0);
                finalPlanMovement = Math.Max(finalPlanMovement, kinScroll.MaxPlanMovement);

                // little nicer scroll than fitting just the line in the frame
                if (finalPlanMovement - 20 < kinScroll.MaxPlanMovement)
                    finalPlanMovement = Math.Max(finalPlanMovement - 20, kinScroll.MaxPlanMovement);

                AutoScrollToPosition(finalPlanMovement);
            }
        }

        /// <summary>
        /// Scroll to position.
        /// </summary>
        /// <param name="finalPlanMovement">Target position that we need to get to.</param>
        private void AutoScrollToPosition(float finalPlanMovement)
        {
            // Skips SetPlanMovement when the scroll is already at the target.
            if (GetPlanMovement() == finalPlanMovement)
                return;

            kinScroll.SetPlanMovement(finalPlanMovement);
        }

        /// <summary>
        /// Draw scrollable text.
        /// </summary>
        /// <param name="spriteBatch">Spritebatch object.</param>
        /// <param name="alpha">Rendering alpha.</param>
        /// <param name="xMoveCoef">Forward coefficient used in transitions.</param>
        /// <param name="highlight">Highlight type.</param>
        /// <param name="isLastLetterHighlighted">If last letter is highlighted.</param>
        public void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef,
            Screen.HighlightType highlight = Screen.HighlightType.Yellow, bool isLastLetterHighlighted = false)
        {
            // calculated params
            Color usedColor;

            bool[] hasActiveText;
            Vector2[] calculatedTextPos;
            List<Segment>[] calculatedSegments;

            CalculateTextPositions(out hasActiveText, out calculatedTextPos, out calculatedSegments, out usedColor);

            if (runAutoScrollInDraw)
            {
                AutoScrollToCursor();
                // The autoscroll may have changed PlanMovement, so positions are recomputed before
                // drawing.
                CalculateTextPositions(out hasActiveText, out calculatedTextPos, out calculatedSegments, out usedColor);
                runAutoScrollInDraw = false;
            }

            // draw background shadow rect under text if rendering in custom background
            DrawShadowRectUnderText(spriteBatch, alpha, xMoveCoef);

            // get used color
            Color highlColor = Engine.GetYellowColor();
            if (highlight == Screen.HighlightType.Violet)
                highlColor = Engine.GetTextVioletColor();
            if (highlight == Screen.HighlightType.White)
                highlColor = Engine.GetFontColor();

            // draw text
            for (int i = 0; i < mParser.Tokens.Count; i++)
            {
                if (calculatedSegments[i] == null)
                    continue;

                DrawTextLine(spriteBatch, alpha, xMoveCoef, isLastLetterHighlighted, calculatedSegments[i], i,
                    calculatedTextPos[i], usedColor, hasActiveText[i], highlColor);
            }
        }

        /// <summary>
        /// Calculate text positions for all rendering situations.
        /// </summary>
        /// <param name="hasActiveText">Flag per all lines if they have active text.</param>
        /// <param name="calculatedTextPos">Calculated text starting positions for all lines.</param>
        /// <param name="calculatedSegments">Calculated segments (split highlighed text and non-highlighted text).</param>
        /// <param name="color">Used font color for unhighlighted text.</param>
        private void CalculateTextPositions(out bool[] hasActiveText, out Vector2[] calculatedTextPos, out List<Segment>[] calculatedSegments, out Color color)
        {
            param = new FontParam(fontType, false, false, 0);

            Vector2 textMove = new Vector2(13, 5);

            // The two offsets net to (7,0), so text starts 7 px right of XStart, or 2 px with the
            // large font.
            Vector2 textPos = new Vector2(XStart, yStart + yContentIndent) +
                textMove + new Vector2(-6, -5) + new Vector2(0,
                kinScroll.PlanMovement);
            if (Engine.LargeFontActive)
                textPos.X -= 5;

            color = Engine.GetFontColor();
            if (IsGrayText)
            {
                color = Engine.GetGrayFontColor();
                // Gray text ignores the offsets above and the large-font shift.
                textPos.X = XStart + 1;
            }

            if (drawCursor)
            {
                // if there is not text inside yet and we are drawing cursor.. correct
                if (mParser.Tokens.Count == 0)
                    mParser.Tokens.Add("");
            }

            int activeTextLength = 0;

            // The active-letter count comes from the landscape keyboard only in the big-screen
            // landscape variant; in any other big-screen case it stays 0. Outside big-screen mode,
            // it comes from the numeric or text keyboard by keypad type.
            if (Container.anim.State == Animator.StateType.BigScreen)
            {
                if (Container.SelectedBig.HasLandscapeVariant && Engine.AllowScreenRotation &&
                    Container.SelectedBig.ID.EndsWith("_Landscape"))
                {
                    activeTextLength = Container.LandKeyboard.GetLastActiveLettersCount();
                }
            }
            else
            {
                if (Container.SelectedSmall.KeypadType == Screen.KeyType.NumericKeypad)
                    activeTextLength = Engine.NumKeyboardObject.GetLastActiveLettersCount();
                else
                    activeTextLength = Engine.TextKeyboardObject.GetLastActiveLettersCount();
            }


            // and additional information for text scrolling in case of complex text
            int curPosCounter = 0;
            cursorPoint = new Point(0, 0);
            Point[] activeText = new Point[mParser.Tokens.Count];
            for (int i = 0; i < mParser.Tokens.Count; i++)
            {
                string s = mParser.Tokens[i];
                int nextCurPosCounter = curPosCounter + s.Length;
                // A cursor on the boundary between two lines matches both, and the later match
                // wins. With tokens "ab","cd" and cursor 2, the result is (1,0), the start of the
                // second line. A cursor past the total length leaves (0,0).
                if (cursorIndex >= curPosCounter && cursorIndex <= nextCurPosCounter)
                    cursorPoint = new Point(i, cursorIndex - curPosCounter);

                if (drawLastLetterActive)
                {
                    // Clips the active range [cursorIndex - activeTextLength, cursorIndex) to this
                    // line, in line-local indices. With cursor 5, length 3 and lines
                    // "abcd","efgh", this gives (2,4) on the first line and (0,1) on the second.
                    int min = Math.Max(curPosCounter, cursorIndex - activeTextLength) - curPosCounter;
                    int max = Math.Min(nextCurPosCounter, cursorIndex) - curPosCounter;
                    if (min < max)
                        activeText[i] = new Point(min, max);
                }

                curPosCounter += s.Length;
            }

            lineXPos = textPos.X;
            lineYPos = new float[mParser.Tokens.Count];
            isVisibleLine = new bool[mParser.Tokens.Count];
            isFullyVisibleLine = new bool[mParser.Tokens.Count];
            hasActiveText = new bool[mParser.Tokens.Count];
            calculatedSegments = new List<Segment>[mParser.Tokens.Count];
            calculatedTextPos = new Vector2[mParser.Tokens.Count];

            // draw rows
            for (int i = 0; i < mParser.Tokens.Count; i++)
            {
                bool isActive = true;

                string text = mParser.Tokens[i];

                float rawHeight = Engine.Fonts.GetBaseStringSize(param, text).Y;

                // The cursor position is one line step below the top of its line.
                if (cursorPoint.X == i && drawCursor)
                    cursorPos = textPos + new Vector2(0, mParser.TokenHeight + mParser.TokenGap);

                isFullyVisibleLine[i] = true;

                // not fully visible
                if (textPos.Y < yStart - 12)
                    isFullyVisibleLine[i] = false;
                if (textPos.Y + rawHeight > yStart + kinScroll.ScreenHeight)
                    isFullyVisibleLine[i] = false;

                // not visible at all
                if (textPos.Y + rawHeight < yStart - 12)
                    isActive = false;
                if (textPos.Y > yStart + kinScroll.ScreenHeight)
                    isActive = false;

                if (!isActive)
                {
                    // Lines outside the view get no segments; Draw skips their null entry.
                    textPos.Y += mParser.TokenHeight + mParser.TokenGap;
                    lineYPos[i] = textPos.Y;
                    isVisibleLine[i] = false;
                    continue;
                }
                else
                {
                    // store visibile line that starts at some Y position
                    lineYPos[i] = textPos.Y;
                    isVisibleLine[i] = true;
                }

                // separator lines are drawn empty and with reduced height
                bool isSeparator = false;
                if (text == "§")
                {
                    text = "";
                    isSeparator = true;
                }

                List<Segment> segments = new List<Segment>();

                // (0,0) stands for "no active text". A real range always has Y > X ≥ 0, so it can
                // never equal (0,0).
                hasActiveText[i] = activeText[i] != new Point(0, 0);

                if (!hasActiveText[i])
                {
                    if (cursorPoint.X != i)
                    {
                        segments.Add(new Segment(text, SegmentType.WhiteText));
                    }
                    else
                    {
                        segments.Add(new Segment(text.Substring(0, cursorPoint.Y), SegmentType.WhiteText));
                        if (cursorPoint.X == i && drawCursor)
                            segments.Add(new Segment("", SegmentType.Cursor));
                        segments.Add(new Segment(text.Substring(cursorPoint.Y), SegmentType.WhiteText));
                    }
                }
                else
                {
                    if (activeText[i].X > 0)
                        segments.Add(new Segment(text.Substring(0, activeText[i].X), SegmentType.WhiteText));

                    int yellow = activeText[i].Y - activeText[i].X;
                    if (yellow > 0)
                        segments.Add(
                            new Segment(
                                text.Substring(activeText[i].X,
                                (activeText[i].Y - activeText[i].X)), SegmentType.YellowText));

                    if (cursorPoint.X == i && drawCursor)
                        segments.Add(new Segment("", SegmentType.Cursor));
                    if (activeText[i].Y < text.Length)
                        segments.Add(new Segment(text.Substring(activeText[i].Y), SegmentType.WhiteText));
                }

                // fix empty segments in case of cursor..
                for (int j = 1; j < segments.Count; j++)
                {
                    if (String.IsNullOrEmpty(segments[j].Text) && segments[j].Type != SegmentType.Cursor)
                    {
                        segments.RemoveAt(j--);
                    }
                }

                // fix strings
                for (int j = 1; j < segments.Count; j++)
                    segments[j].Text = segments[j - 1].Text + segments[j].Text;

                calculatedTextPos[i] = textPos;
                calculatedSegments[i] = segments;

                // go to next line in all cases
                float diff = mParser.TokenHeight + mParser.TokenGap;
                // A separator advances only 0.4 of a normal line step.
                if (isSeparator)
                    diff *= 0.4f;
                textPos.Y += diff;
            }
        }

        /// <summary>
        /// Draw shadow rect under the text.
        /// </summary>
        /// <param name="spriteBatch">Spritebatch.</param>
        /// <param name="alpha">Alpha value.</param>
        /// <param name="xMoveCoef">UI transition coefficient.</param>
        private void DrawShadowRectUnderText(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // The shadow is drawn only on the custom background theme and only for text that shows
            // a cursor.
            if (Engine.Theme == Engine.ThemeType.CustomBackground && drawCursor)
            {
                Rectangle r = Rect.Get(0, yStart + yContentIndent, TextWidth + 31 + 0, kinScroll.ScreenHeight);
                // Narrow text areas get a wider, shorter shadow margin than wide ones.
                if (TextWidth < 300) // SMS
                    r = RalreNor.Helpers.Rect.Get(r.X - 30, r.Y - 14, r.Width + 30 + 30, r.Height + 10);
                else
                    r = RalreNor.Helpers.Rect.Get(r.X - 30, r.Y - 30, r.Width + 30, r.Height + 20);

                Rectangle src;
                src = new Rectangle(0, 0, 320, 187);
                Engine.Sprites.Draw(spriteBatch, ref txBackShadow, r, src, alpha, xMoveCoef);
            }
        }

        /// <summary>
        /// Draw calculated text segment on the display.
        /// </summary>
        /// <param name="spriteBatch">Sprite batch.</param>
        /// <param name="alpha">Rendering alpha.</param>
        /// <param name="xMoveCoef">UI transition forward coeffient.</param>
        /// <param name="isLastLetterHighlighted">Is last letter highlighted.</param>
        /// <param name="segments">Displayed segments.</param>
        /// <param name="index">Text line index.</param>
        /// <param name="textPos">Text line position.</param>
        /// <param name="color">Text line color.</param>
        /// <param name="hasActiveText">Flag if this line has some active text.</param>
        /// <param name="highlColor">Highlight color (active text color).</param>
        private void DrawTextLine(SpriteBatch spriteBatch, float alpha, float xMoveCoef,
            bool isLastLetterHighlighted,
            List<Segment> segments, int index, Vector2 textPos, Color color, bool hasActiveText, Color highlColor)
        {
            // Segments are drawn last to first, so each longer prefix is laid down first. The
            // shorter, earlier prefixes are then drawn over it in their own colour.
            for (int j = segments.Count - 1; j >= 0; j--)
            {
                Segment s = segments[j];

                Vector2 xy = Engine.Fonts.GetBaseStringSize(param, s.Text);
                // Tints the character just before the cursor when the cursor falls inside this
                // segment's prefix. GetLastCharStartEnd needs cursorPoint.Y in 1..length.
                if (isLastLetterHighlighted && cursorPoint.X == index && cursorPoint.Y > 0 &&
                    cursorPoint.Y <= segments[j].Text.Length)
                {
                    float xStart;
                    float xEnd;
                    GetLastCharStartEnd(textPos, segments, j, out xStart, out xEnd);

                    // draw highlight yellow rect
                    float yShift = Engine.Fonts.GetBaseStringSize(param, "あ").Y;

                    Rectangle rctr = Rect.Get(xStart + 1, textPos.Y + 2, xEnd - xStart - 2, yShift + 1);

                    Engine.Sprites.Draw(spriteBatch, ref txWhite, rctr, oneRect,
                        alpha * 0.15f, xMoveCoef, Engine.GetYellowColor(), false);
                }

                if (s.Type == SegmentType.WhiteText)
                {
                    // draw large font
                    if (s.Text.StartsWith(":§") && AllowLargeLines)
                    {
                        string txt = s.Text.Substring(2);
                        FontParam largeP = new FontParam(FontHelper.Type.LargeItem, true, false, 0);
                        Engine.Fonts.DrawString(spriteBatch, largeP, txt, textPos, alpha, xMoveCoef, color);
                    }
                    else
                    {
                        Engine.Fonts.DrawString(spriteBatch, param, s.Text, textPos, alpha, xMoveCoef, color);
                    }
                }
                else if (s.Type == SegmentType.Cursor && drawCursor)
                {
                    DrawCursor(spriteBatch, textPos + new Vector2(xy.X + cursorXMove, 0), hasActiveText, alpha,
                        xMoveCoef);
                }
                else if (s.Type == SegmentType.YellowText)
                {
                    Engine.Fonts.DrawString(spriteBatch, param, s.Text, textPos, alpha, xMoveCoef, highlColor);

                    // draw underline
                    if (Activity1.IS_JAPAN &&
                        Engine.SelectedTextKeyboard == Engine.TextKeyboardType.JapanMultitapKeyboard &&
                        ((JapanMultitapKeyboard)Engine.TextKeyboardObject).GetDisplayedLayout() ==
                        GenericKeyboard.LayoutType.JapanHiragana)
                    {
                        // get X start
                        Vector2 ind = new Vector2(0, 0);
                        // The underline starts where the previous segment's prefix ends, so it
                        // covers only the yellow characters.
                        if (j > 0)
                            ind = Engine.Fonts.GetBaseStringSize(param, segments[j - 1].Text);

                        // The underline is inset 2 px on each side.
                        float xWidth = xy.X - ind.X - 4;

                        float yShift = Engine.Fonts.GetBaseStringSize(param, "あ").Y + 3;
                        Rectangle rct = Rect.Get(textPos.X + ind.X + 2, textPos.Y + yShift, xWidth, 2);
                        if (cursorPoint.X == index && cursorPoint.Y > 0 && cursorPoint.Y <= segments[j].Text.Length)
                        {
                            float xStart;
                            float xEnd;
                            GetLastCharStartEnd(textPos, segments, j, out xStart, out xEnd);

                            Rectangle rctr = Rect.Get(xStart + 1, textPos.Y + 2, xEnd - xStart - 2, yShift + 1);

                            // Extends the underline to the right edge of the highlighted last
                            // character.
                            rct.Width = rctr.Left + rctr.Width - rct.Left;
                        }
                        Engine.Sprites.Draw(spriteBatch, ref txWhite, rct, oneRect, alpha, xMoveCoef,
                            highlColor, false);
                    }
                }
            }
        }

        /// <summary>
        /// Get last char start and end on X scale.
        /// </summary>
        /// <param name="textPos">Raw text pos.</param>
        /// <param name="segments">List of segments.</param>
        /// <param name="j">Current segment index.</param>
        /// <param name="xStart">Last char x position start (left).</param>
        /// <param name="xEnd">Last char x position end (right).</param>
        private void GetLastCharStartEnd(Vector2 textPos, List<Segment> segments, int j, out float xStart, out float xEnd)
        {
            xStart = textPos.X;
            xEnd = textPos.X;

            // x is the prefix before the last character and y includes it, so their widths bound
            // that character. With cursorPoint.Y of 3 on "abcd", it spans "ab" to "abc".
            string x = segments[j].Text.Substring(0, cursorPoint.Y - 1);
            string y = segments[j].Text.Substring(0, cursorPoint.Y);
            if (!String.IsNullOrEmpty(x))
                xStart += Engine.Fonts.GetBaseStringSize(param, x).X;

            if (!String.IsNullOrEmpty(y))
                xEnd += Engine.Fonts.GetBaseStringSize(param, y).X;
        }

        /// <summary>
        /// Draw cursor (and take input translation into account).
        /// </summary>
        /// <param name="spriteBatch">Sprite batch.</param>
        /// <param name="textPos">Text position showing start of the text.</param>
        /// <param name="hasActiveText">Flag if this area contains highlighted text as well.</param>
        /// <param name="alpha">Rendering alpha.</param>
        /// <param name="xMoveCoef">Forward coefficient.</param>
        private void DrawCursor(SpriteBatch spriteBatch, Vector2 textPos, bool hasActiveText, float alpha,
            float xMoveCoef)
        {
            float yheight = Engine.Fonts.GetBaseStringSize(param, "A").Y - 1;
            int grayCeil = 0;
            // Special-character languages and the Japan build get a 25% taller cursor, shifted 2
            // px right.
            if (Engine.Lang.IsSpecialCharacterLanguage(Engine.Lang.GetLoadedLanguage()) || Activity1.IS_JAPAN)
            {
                yheight *= 1.25f;
                grayCeil = 2;
            }

            // The cursor blinks between 0.6 and 0.1 alpha. It stays dim while there is active text
            // on its line.
            float alphaVal = 0.6f;
            if (!cursorShown)
                alphaVal = 0.1f;
            if (hasActiveText)
                alphaVal = 0.1f;

            // The cursor is a 2 px wide bar made by stretching the 1x1 source rectangle.
            Rectangle r = Rect.Get(textPos.X + grayCeil, textPos.Y, 2, yheight);

            // we need white color in order for someone to make it engine color :) (yellow, black, white, violet)
            Engine.Sprites.Draw(spriteBatch, ref txWhite, r, oneRect, alpha * alphaVal, xMoveCoef,
                Engine.GetCursorColor(), false);
        }

        /// <summary>
        /// Draw scrollbar.
        /// </summary>
        /// <param name="spriteBatch">Sprite batch.</param>
        /// <param name="alpha">Used rendering alpha.</param>
        /// <param name="xMoveCoef">Forward transition coefficient.</param>
        public void DrawScrollbar(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // The scrollbar is drawn only when the content is taller than the view.
            if (kinScroll.ContentHeight > kinScroll.ScreenHeight)
                scrollbar.Draw(spriteBatch, kinScroll.ScrollPressed, alpha, xMoveCoef);
        }

        /// <summary>
        /// Set allow scroll for kinetic scroll container.
        /// </summary>
        /// <param name="allowScroll">Allow scroll boolean.</param>
        public void SetAllowScroll(bool allowScroll)
        {
            // This is lost only if kinScroll is recreated with a different value; UpdateKinScroll
            // carries the current one over.
            kinScroll.AllowScroll = allowScroll;
        }
    }
}
