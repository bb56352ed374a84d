/*
 * Shows one modal message at a time as a panel that slides down from the top of a 320-wide base
 * screen over a dimmed backdrop, with a title banner, wrapped text lines and up to three tappable
 * buttons. Show measures and lays out the message, then starts a fresh Animator; Update turns the
 * animator's coefficient into both the slide offset and the fade alpha, and Draw renders from
 * that. A Show that arrives while a message is already active is queued and replayed from
 * AnimMinimized. Touch handling runs in three steps: TouchPressed marks a button, TouchReleased
 * remembers it, and TouchConfirmed invokes the button's handler only if the finger is still on the
 * same button. Button hit areas come from positions that Draw records, so input is tested against
 * the last drawn frame.
 */
using System.Collections.Generic;
using RalreNor.AndroidHelpers;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.Helpers;
using RalreNor.Helpers.FontHelpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace RalreNor.Screens.Components
{
  /// <summary>
  /// Holds per-instance layout and press state, while all textures are static and shared by every
  /// instance.
  /// </summary>
  public class MessageBox
  {
    private MessageObject item;
    /// <summary>
    /// Duration handed to every Animator this class creates.
    /// </summary>
    private const float NEW_MSG_ANIM_TIME = 300f;
    private Animator anim;
    /// <summary>
    /// Animation coefficient from the last Update: top of the panel is -height + height * yPosCoef,
    /// so 0 puts it fully above the screen and 1 puts its top at y = 0. It also doubles as the fade
    /// alpha.
    /// </summary>
    private float yPosCoef;
    /// <summary>
    /// Panel height in base units; overwritten by each Show from the line count, banner and button
    /// style.
    /// </summary>
    private float height = 197f;
    private float lineHeight;
    /// <summary>
    /// Button positions are written only in Draw and read by GetPressedButtonType, so hit tests use
    /// the last drawn layout, including the 2-unit press offset.
    /// </summary>
    private Vector2 btnPosLeft;
    private Vector2 btnPosRight;
    private Vector2 btnPosThird;
    /// <summary>
    /// Static so one loaded set serves all message boxes; LoadContent must run before Draw, and
    /// each call overwrites the shared fields.
    /// </summary>
    private static Texture2D txAlarmClock;
    private static Texture2D txCall;
    private static Texture2D txMessage;
    private static Texture2D txSettings;
    private static Texture2D txContact;
    private static Texture2D txDelete;
    private static Texture2D txCheckboxOK;
    private static Texture2D txWarning;
    private static Texture2D txMic;
    private static Texture2D txFav;
    private static Texture2D txBlue;
    private static Texture2D txGreen;
    private static Texture2D txRed;
    private static Texture2D txGray;
    private static Texture2D txViolet;
    private static Texture2D txBlueLarge;
    private static Texture2D txGreenLarge;
    private static Texture2D txRedLarge;
    private static Texture2D txGrayLarge;
    private static Texture2D txVioletLarge;
    private static Texture2D txMsg;
    private static Texture2D txBackIcon;
    private static Texture2D txBackShadow;
    private static Texture2D txWhite;
    private static Texture2D txTopBanner;
    private static Texture2D txBackIcon2;
    private static Texture2D txBackIcon3;
    private static Texture2D txBackIconRed;
    private FontParam param;
    /// <summary>
    /// Live press flags: set in TouchPressed, drive the 2-unit downward shift in Draw and are
    /// cleared on release.
    /// </summary>
    private bool leftPressed;
    private bool rightPressed;
    private bool thirdPressed;
    /// <summary>
    /// Snapshot of the press flags taken at release, consumed and cleared by TouchConfirmed.
    /// </summary>
    private bool leftWasPressed;
    private bool rightWasPressed;
    private bool thirdWasPressed;
    private float alpha = 1f;
    private bool showTopBanner = true;
    /// <summary>
    /// FIFO of Show calls that arrived while a message was still active.
    /// </summary>
    private List<MessageBox.MsgData> waitingMessages = new List<MessageBox.MsgData>();

    /// <summary>
    /// Creates an idle animator so IsActive, Update and Draw work before the first Show; Show
    /// replaces it with a new one each time.
    /// </summary>
    public MessageBox() => this.anim = new Animator(NEW_MSG_ANIM_TIME, new VoidMethodHandler(this.AnimMaximized), new VoidMethodHandler(this.AnimMinimized));

    public bool IsActive() => this.anim.IsActive;

    /// <summary>
    /// Each texture is assigned both through the ref argument and from the return value; the
    /// boolean flags are passed through to Engine.Sprites unchanged.
    /// </summary>
    public void LoadContent(ContentManager content)
    {
      MessageBox.txAlarmClock = Engine.Sprites.LoadTexture("icons_small\\mini_budik", ref MessageBox.txAlarmClock, true, false);
      MessageBox.txCall = Engine.Sprites.LoadTexture("icons_small\\mini_sluchatko", ref MessageBox.txCall, true, false);
      MessageBox.txMessage = Engine.Sprites.LoadTexture("icons_small\\mini_zprava", ref MessageBox.txMessage, true, false);
      MessageBox.txSettings = Engine.Sprites.LoadTexture("icons_small\\mini_nastaveni", ref MessageBox.txSettings, true, false);
      MessageBox.txContact = Engine.Sprites.LoadTexture("icons_small\\mini_kontakt", ref MessageBox.txContact, true, false);
      MessageBox.txDelete = Engine.Sprites.LoadTexture("icons_small\\mini_smazat", ref MessageBox.txDelete, true, false);
      MessageBox.txCheckboxOK = Engine.Sprites.LoadTexture("icons_small\\mini_checkbox_full", ref MessageBox.txCheckboxOK, true, false);
      MessageBox.txWarning = Engine.Sprites.LoadTexture("icons_small\\mini_neprijaty_hovor", ref MessageBox.txWarning, true, false);
      MessageBox.txMic = Engine.Sprites.LoadTexture("icons_top\\mini_mic", ref MessageBox.txMic, false, false);
      MessageBox.txFav = Engine.Sprites.LoadTexture("icons_small\\mini_oblibene", ref MessageBox.txFav, true, false);
      MessageBox.txBlue = Engine.Sprites.LoadTexture("button_blue", ref MessageBox.txBlue, true, false);
      MessageBox.txGreen = Engine.Sprites.LoadTexture("button_green", ref MessageBox.txGreen, true, false);
      MessageBox.txGray = Engine.Sprites.LoadTexture("button_inactive", ref MessageBox.txGray, true, false);
      MessageBox.txRed = Engine.Sprites.LoadTexture("button_red", ref MessageBox.txRed, true, false);
      MessageBox.txViolet = Engine.Sprites.LoadTexture("button_violet", ref MessageBox.txViolet, true, false);
      MessageBox.txBlueLarge = Engine.Sprites.LoadTexture("button_blue_large", ref MessageBox.txBlueLarge, true, false);
      MessageBox.txGreenLarge = Engine.Sprites.LoadTexture("button_green_large", ref MessageBox.txGreenLarge, true, false);
      MessageBox.txGrayLarge = Engine.Sprites.LoadTexture("button_inactive_large", ref MessageBox.txGrayLarge, true, false);
      MessageBox.txRedLarge = Engine.Sprites.LoadTexture("button_red_large", ref MessageBox.txRedLarge, true, false);
      MessageBox.txVioletLarge = Engine.Sprites.LoadTexture("button_violet_large", ref MessageBox.txVioletLarge, true, false);
      MessageBox.txTopBanner = Engine.Sprites.LoadTexture("top_banner_small", ref MessageBox.txTopBanner, false, false);
      MessageBox.txMsg = Engine.Sprites.LoadTexture("msgbox", ref MessageBox.txMsg, false, false);
      MessageBox.txBackIcon = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi", ref MessageBox.txBackIcon, true, false);
      MessageBox.txBackIcon2 = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi2.2", ref MessageBox.txBackIcon2, true, false);
      MessageBox.txBackIcon3 = Engine.Sprites.LoadTexture("icons_small\\mini-pozadi3.2", ref MessageBox.txBackIcon3, true, false);
      MessageBox.txBackIconRed = Engine.Sprites.LoadTexture("icons_small\\mini_pozadi3", ref MessageBox.txBackIconRed, true, false);
      MessageBox.txBackShadow = Engine.Sprites.LoadTexture("top_banner_notification", ref MessageBox.txBackShadow, false, false);
      MessageBox.txWhite = Engine.Sprites.LoadTexture("white", ref MessageBox.txWhite, true, false);
    }

    public void Show(MessageObject messageObject, bool tokenizeLines = true)
    {
      // While a message is active, the request is queued together with its tokenize flag and
      // replayed later from AnimMinimized.
      if (this.anim.IsActive)
      {
        this.waitingMessages.Add(new MessageBox.MsgData(messageObject, tokenizeLines));
      }
      else
      {
        this.item = messageObject;
        // Clears any press left over from the previous message so its buttons do not start out
        // pressed.
        this.UnpressButtons();
        bool small = messageObject.FontType == FontHelper.Type.SmallItem;
        FontParam fp = new FontParam(messageObject.FontType, small);
        // Line height is measured from a sample string in the message's font; with hybrid fonts it
        // is enlarged by 35%, e.g. 20 becomes 27.
        this.lineHeight = Engine.Fonts.GetBaseStringSize(fp, "ABC").Y;
        if (Engine.Fonts.DrawHybridFonts)
        {
          lineHeight *= 1.35f;
        }
        if (tokenizeLines)
        {
          var list = new List<string>();
          var messageParser = new MessageParser();
          for (int index = 0; index < messageObject.ContentLines.Count; ++index)
          {
            string contentLine = messageObject.ContentLines[index];
            // Wraps each line to a width of 289 base units; one source line can yield several
            // tokens.
            messageParser.TokenizeMessage(contentLine, fp, 289f);
            list.AddRange(messageParser.Tokens);
          }
          // Replaces the message's own ContentLines in place, so the wrapped lines are what Draw
          // and any later Show of the same object see.
          messageObject.ContentLines.Clear();
          messageObject.ContentLines.AddRange(list);
        }
        // MaxLineCount caps the visible lines; Draw applies the same cap and marks the last
        // visible line with an ellipsis.
        int lineCount = item.ContentLines.Count;
        if (item.MaxLineCount.HasValue)
        {
          lineCount = Java.Lang.Math.Min(lineCount, item.MaxLineCount.Value);
        }
        // Height is padding plus the text plus a 61-unit button row; e.g. 3 lines at lineHeight 20
        // give 16 + 60 + 14 + 6 + 61 = 157, and a top banner raises that to 201.
        height = 16f + lineCount * lineHeight + 14f + 6f + 61f;
        for (int lineIndex = 0; lineIndex < lineCount; ++lineIndex)
        {
          string contentLine = item.ContentLines[lineIndex];
          if (string.IsNullOrEmpty(contentLine))
          {
            contentLine = "";
          }
          // A line holding only a single space, with HalfEmptyLines set, takes 0.4 of a line:
          // height drops by 0.6 * lineHeight, e.g. 12 for lineHeight 20. This matches the 0.4
          // advance in Draw.
          if (contentLine == " " && item.HalfEmptyLines)
          {
            height -= this.lineHeight - this.lineHeight * 0.4f;
          }
        }
        this.showTopBanner = messageObject.ShowTopBanner;
        if (messageObject.ShowTopBanner)
        {
          height += 44f;
        }
        // Big-button styles stack extra buttons above the bottom row, so the panel grows to make
        // room: 67 for two buttons, 104 for three.
        if (item.ButtonStyle == MessageObject.ButtonStyleType.TwoBigButtons)
        {
          height += 67f;
        }
        if (item.ButtonStyle == MessageObject.ButtonStyleType.ThreeBigButtons)
        {
          height += 104f;
        }
        // A new Animator per message resets the slide to its start; the Showing type plus
        // Animating state begin the drop-in.
        anim = new Animator(NEW_MSG_ANIM_TIME, new VoidMethodHandler(this.AnimMaximized), new VoidMethodHandler(this.AnimMinimized));
        anim.AnimationType = Animator.AnimType.Showing;
        anim.State = Animator.StateType.Animating;
        // Forces update and draw passes and resumes the game loop so the animation actually runs.
        Engine.RefreshUpdate = true;
        Engine.RefreshDraw = true;
        Engine.Game.ResumeGameLoop();
      }
    }

    public void Hide()
    {
      // Hiding is accepted only from the BigScreen state; calls during the show animation or while
      // idle are ignored.
      if (this.anim.State != Animator.StateType.BigScreen)
        return;
      // The animator is reset to its full state first so the hide animation starts from the fully
      // shown position.
      this.anim.ResetToFullState();
      this.anim.AnimationType = Animator.AnimType.Hiding;
      this.anim.State = Animator.StateType.Animating;
      Engine.RefreshUpdate = true;
      Engine.RefreshDraw = true;
    }

    private void AnimMaximized()
    {
    }

    /// <summary>
    /// Handed to each Animator as its second handler; it takes the oldest queued message and shows
    /// it.
    /// </summary>
    private void AnimMinimized()
    {
      if (this.waitingMessages.Count <= 0)
        return;
      MessageBox.MsgData waitingMessage = this.waitingMessages[0];
      // Show runs before the removal; if the animator is still active at that point, Show appends
      // the message again and the removal drops the entry at index 0, so the message stays queued.
      this.Show(waitingMessage.MsgObject, waitingMessage.TokenizeLines);
      this.waitingMessages.RemoveAt(0);
    }

    /// <summary>
    /// Touches are ignored unless a message is active.
    /// </summary>
    public void TouchPressed(Vector2 screenTouchPosition)
    {
      if (!this.IsActive())
      {
        return;
      }
      // Touch is converted to base units for comparing against the panel geometry, while sprite
      // collision below uses the raw screen position.
      Vector2 baseTouchPos = screenTouchPosition / Engine.Scale;
      float yPos = -this.height + this.height * this.yPosCoef;
      // A touch below the panel's bottom edge cancels through DefaultCancelMethodHandler, if one
      // is set; e.g. with the panel fully shown and height 201, a touch at base y 300 cancels.
      // Button detection still runs afterwards.
      if (baseTouchPos.Y > yPos + this.height && this.item.DefaultCancelMethodHandler != null)
      {
        this.item.DefaultCancelMethodHandler();
        Container.PressKey();
        this.Hide();
      }
      this.UnpressButtons();
      // Exactly one button is marked pressed, and it is announced through TTS with its label.
      MessageBox.PressedButtonType btnType = this.GetPressedButtonType(screenTouchPosition, baseTouchPos);
      if (btnType == PressedButtonType.Left)
      {
        TTS.TouchPressed(this.item.LeftLabel, true);
        this.leftPressed = true;
      }
      else if (btnType == MessageBox.PressedButtonType.Right)
      {
        TTS.TouchPressed(this.item.RightLabel, true);
        this.rightPressed = true;
      }
      else
      {
        // NoButton leaves every press flag cleared.
        if (btnType != MessageBox.PressedButtonType.Third) return;
        TTS.TouchPressed(this.item.ThirdLabel, true);
        this.thirdPressed = true;
      }
    }

    /// <summary>
    /// Keeps which button was down at release so TouchConfirmed can verify it; this must run before
    /// TouchConfirmed, otherwise the snapshot is still cleared.
    /// </summary>
    public void TouchReleased(Vector2 screenTouchPosition)
    {
      this.leftWasPressed = this.leftPressed;
      this.rightWasPressed = this.rightPressed;
      this.thirdWasPressed = this.thirdPressed;
      this.UnpressButtons();
    }

    /// <summary>
    /// A button fires only when the confirmed position lies on the same button that was pressed, so
    /// sliding off the button before confirming does nothing.
    /// </summary>
    public void TouchConfirmed(Vector2 screenTouchPosition)
    {
      var baseTouchPos = screenTouchPosition / Engine.Scale;
      var ptype = GetPressedButtonType(screenTouchPosition, baseTouchPos);
      if (ptype == PressedButtonType.Left && leftWasPressed)
      {
        LeftButtonMethod();
      }
      else if (ptype == PressedButtonType.Right && rightWasPressed)
      {
        RightButtonMethod();
      }
      else if (ptype == PressedButtonType.Third && thirdWasPressed)
      {
        ThirdButtonMethod();
      }
      // The snapshot is cleared whether or not anything fired, so each press confirms at most
      // once.
      leftWasPressed = rightWasPressed = thirdWasPressed = false;
    }

    private void UnpressButtons() => this.leftPressed = this.rightPressed = this.thirdPressed = false;

    /// <summary>
    /// Later checks override earlier ones, so where hit areas overlap, the button tested last wins.
    /// </summary>
    private MessageBox.PressedButtonType GetPressedButtonType(
      Vector2 touch,
      Vector2 baseTouchPos)
    {
      MessageBox.PressedButtonType pressedButtonType = MessageBox.PressedButtonType.NoButton;
      if (this.item.ButtonStyle == MessageObject.ButtonStyleType.SmallButtons)
      {
        // Small buttons share one size, so txRed serves as the collision shape whatever color is
        // drawn.
        if (Engine.Sprites.Collides(touch, ref MessageBox.txRed, this.btnPosLeft))
          pressedButtonType = MessageBox.PressedButtonType.Left;
        if (Engine.Sprites.Collides(touch, ref MessageBox.txRed, this.btnPosRight))
          pressedButtonType = MessageBox.PressedButtonType.Right;
      }
      else if (this.item.ButtonStyle == MessageObject.ButtonStyleType.OneBigButton || this.item.ButtonStyle == MessageObject.ButtonStyleType.TwoBigButtons)
      {
        if (Engine.Sprites.Collides(touch, ref MessageBox.txRedLarge, this.btnPosLeft))
          pressedButtonType = MessageBox.PressedButtonType.Left;
        // In OneBigButton style, only the left button is tested.
        if (this.item.ButtonStyle == MessageObject.ButtonStyleType.TwoBigButtons && Engine.Sprites.Collides(touch, ref MessageBox.txRedLarge, this.btnPosRight))
          pressedButtonType = MessageBox.PressedButtonType.Right;
      }
      else if (this.item.ButtonStyle == MessageObject.ButtonStyleType.ThreeBigButtons)
      {
        if (Engine.Sprites.Collides(touch, ref MessageBox.txRedLarge, this.btnPosLeft))
          pressedButtonType = MessageBox.PressedButtonType.Left;
        // Right and third buttons in the three-button style are drawn only 46 units tall, while
        // the collision uses the full large texture, so the Y check trims the hit area to the
        // drawn height.
        if (Engine.Sprites.Collides(touch, ref MessageBox.txRedLarge, this.btnPosRight) && baseTouchPos.Y < this.btnPosRight.Y + 46f)
          pressedButtonType = MessageBox.PressedButtonType.Right;
        if (Engine.Sprites.Collides(touch, ref MessageBox.txRedLarge, this.btnPosThird) && baseTouchPos.Y < this.btnPosThird.Y + 46f)
          pressedButtonType = MessageBox.PressedButtonType.Third;
      }
      return pressedButtonType;
    }

    /// <summary>
    /// Each button method does nothing when its handler is null, leaving the box open; otherwise it
    /// runs the handler, then PressKey, then Hide.
    /// </summary>
    private void LeftButtonMethod()
    {
      if (this.item.LeftButtonMethod == null)
        return;
      this.item.LeftButtonMethod();
      Container.PressKey();
      this.Hide();
    }

    private void RightButtonMethod()
    {
      if (this.item.RightButtonMethod == null)
        return;
      this.item.RightButtonMethod();
      Container.PressKey();
      this.Hide();
    }

    private void ThirdButtonMethod()
    {
      if (this.item.ThirdButtonMethod == null)
        return;
      this.item.ThirdButtonMethod();
      Container.PressKey();
      this.Hide();
    }

    public void Update(GameTime gameTime)
    {
      this.anim.Update(gameTime);
      // The same coefficient drives both the slide position and the opacity, so the panel fades in
      // as it drops.
      this.yPosCoef = this.anim.GetSinCoef();
      this.alpha = this.yPosCoef;
      // Redraws are requested only while animating; once settled, the box stops forcing frames.
      if (this.anim.State != Animator.StateType.Animating)
        return;
      Engine.RefreshUpdate = true;
      Engine.RefreshDraw = true;
    }

    public void Draw(SpriteBatch spriteBatch)
    {
      // Nothing is drawn when the animator is inactive, including the backdrop.
      if (!this.anim.IsActive)
        return;
      // Full-screen backdrop in the inverse font color at 80% of the current alpha, dimming
      // whatever is behind the box.
      Engine.Sprites.Draw(spriteBatch, ref MessageBox.txWhite, Rect.Get(0.0f, 0.0f, 320f, Engine.GetBaseHeight()), Rect.Get(0.0f, 0.0f, 4f, 4f), this.alpha * 0.8f, 0.0f, Engine.GetInverseFontColor(), false);
      Color messageColor = Color.White;
      if (Engine.Theme == Engine.ThemeType.CustomBackground)
      {
        // With a custom background theme, the panel texture is tinted grey.
        messageColor = new Color(170, 170, 170);
      }
      float y = -height + height * this.yPosCoef;
      Vector2 pos = new Vector2(2f, y + 2f);
      int textureUnitHeight = 7;
      int targetWidth = 316;
      // The panel is drawn in three pieces: the top 7 rows of the texture, the bottom 7 rows taken
      // from source rows 14 to 21, and a stretched middle band, so any height is possible without
      // distorting the corners.
      Rectangle dstRect1 = Engine.Sprites.Draw(spriteBatch, ref txMsg, Rect.Get(pos.X, pos.Y, targetWidth, textureUnitHeight), Rect.Get(0.0f, 0.0f, targetWidth, textureUnitHeight), alpha, 0.0f, messageColor, false);
      Rectangle dstRect2 = Engine.Sprites.Draw(spriteBatch, ref txMsg, Rect.Get(pos.X, pos.Y + height - textureUnitHeight, targetWidth, textureUnitHeight), Rect.Get(0.0f, 21 - textureUnitHeight, targetWidth, textureUnitHeight), alpha, 0.0f, messageColor, false);
      // Called before the raw spriteBatch.Draw below, which takes the texture directly instead of
      // going through Engine.Sprites.
      Engine.Sprites.LoadCachedTexture(ref MessageBox.txMsg);
      // The middle part spans the gap between the two drawn strips, using the screen rectangles
      // they return, so it lines up with them in scaled pixels.
      var middlePartBounds = new Rectangle(dstRect1.X, dstRect1.Y + dstRect1.Height, dstRect1.Width, dstRect2.Y - dstRect1.Y - dstRect1.Height);
      var offset = 3f * Engine.Scale;
      spriteBatch.Draw(MessageBox.txMsg, middlePartBounds, Rect.Get(textureUnitHeight, textureUnitHeight + offset, targetWidth - 2 * textureUnitHeight, textureUnitHeight - offset), messageColor * this.alpha);
      Color fontColorCustom = Engine.GetFontColor();
      Vector2 fontOffset = new Vector2(8f, 5f);
      // Banner content: a colored backdrop chosen by BackType (other values draw none), the item
      // icon, a shadow strip at x + 48 and the title at pos + (60, 7), clipped to a width of 266.
      if (this.showTopBanner)
      {
        if (this.item.BackType == MessageObject.BackgroundType.Blue)
        {
          Engine.Sprites.Draw(spriteBatch, ref txBackIcon, pos, this.alpha);
        }
        else if (this.item.BackType == MessageObject.BackgroundType.Green)
        {
          Engine.Sprites.Draw(spriteBatch, ref txBackIcon2, pos, this.alpha);
        }
        else if (this.item.BackType == MessageObject.BackgroundType.Violet)
        {
          Engine.Sprites.Draw(spriteBatch, ref txBackIcon3, pos, this.alpha);
        }
        else if (this.item.BackType == MessageObject.BackgroundType.Red)
        {
          Engine.Sprites.Draw(spriteBatch, ref txBackIconRed, pos, this.alpha);
        }
        this.DrawItemIcon(spriteBatch, this.item.Type, pos, this.alpha);
        Vector2 shadowPos = new Vector2(pos.X + 2f + 46f, pos.Y);
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txBackShadow, shadowPos, this.alpha);
        Engine.Fonts.DrawString(spriteBatch, new FontParam(FontHelper.Type.SmallItem, true), this.item.Title, pos + new Vector2(52f, 2f) + fontOffset, this.alpha, 0.0f, fontColorCustom, 266f);
      }
      // A pressed button is drawn 2 units lower; since the positions are stored below, the hit
      // area moves with it.
      float leftPressMove = this.leftPressed ? 2f : 0f;
      float rightPressMove = this.rightPressed ? 2f : 0f;
      float thirdPressMove = this.thirdPressed ? 2f : 0f;
      // Bottom row is at y + height - 59, the bottom 61 units of the panel; small buttons sit at x
      // 2 and 214.
      if (this.item.ButtonStyle == MessageObject.ButtonStyleType.SmallButtons)
      {
        if (this.item.LeftButtonType != MessageObject.ButtonType.NoButton)
        {
          this.btnPosLeft = new Vector2(2f, y + this.height - 61f + 2f + leftPressMove);
          MessageBox.DrawButton(spriteBatch, this.item.LeftButtonType, this.item.LeftLabel, this.btnPosLeft, this.alpha);
        }
        if (this.item.RightButtonType != MessageObject.ButtonType.NoButton)
        {
          this.btnPosRight = new Vector2(214f, y + this.height - 61f + 2f + rightPressMove);
          MessageBox.DrawButton(spriteBatch, this.item.RightButtonType, this.item.RightLabel, this.btnPosRight, this.alpha);
        }
      }
      else if (this.item.ButtonStyle == MessageObject.ButtonStyleType.OneBigButton)
      {
        if (this.item.LeftButtonType != MessageObject.ButtonType.NoButton)
        {
          this.btnPosLeft = new Vector2(2f, y + this.height - 61f + 2f + leftPressMove);
          MessageBox.DrawLargeButton(spriteBatch, this.item.LeftButtonType, this.item.LeftLabel, this.btnPosLeft, this.alpha);
        }
      }
      else if (this.item.ButtonStyle == MessageObject.ButtonStyleType.TwoBigButtons)
      {
        if (this.item.LeftButtonType != MessageObject.ButtonType.NoButton)
        {
          // Two big buttons: the left one sits 128 units up from the bottom row, the right one in
          // the bottom row.
          this.btnPosLeft = new Vector2(2f, y + this.height - 122f - 6f + 2f + leftPressMove);
          MessageBox.DrawLargeButton(spriteBatch, this.item.LeftButtonType, this.item.LeftLabel, this.btnPosLeft, this.alpha);
        }
        if (this.item.RightButtonType != MessageObject.ButtonType.NoButton)
        {
          this.btnPosRight = new Vector2(2f, y + this.height - 61f + 2f + rightPressMove);
          MessageBox.DrawLargeButton(spriteBatch, this.item.RightButtonType, this.item.RightLabel, this.btnPosRight, this.alpha);
        }
      }
      else if (this.item.ButtonStyle == MessageObject.ButtonStyleType.ThreeBigButtons)
      {
        if (this.item.LeftButtonType != MessageObject.ButtonType.NoButton)
        {
          // Three big buttons: the left sits at height - 163, the right at height - 96 and the
          // third at height - 44. The last two are drawn in the shorter 46-unit form.
          this.btnPosLeft = new Vector2(2f, y + this.height - 61f - 92f - 12f + 2f + leftPressMove);
          MessageBox.DrawLargeButton(spriteBatch, this.item.LeftButtonType, this.item.LeftLabel, this.btnPosLeft, this.alpha);
        }
        if (this.item.RightButtonType != MessageObject.ButtonType.NoButton)
        {
          this.btnPosRight = new Vector2(2f, y + this.height - 92f - 6f + 2f + rightPressMove);
          MessageBox.DrawLargeButton(spriteBatch, this.item.RightButtonType, this.item.RightLabel, this.btnPosRight, this.alpha, true);
        }
        if (this.item.ThirdButtonType != MessageObject.ButtonType.NoButton)
        {
          this.btnPosThird = new Vector2(2f, y + this.height - 46f + 2f + thirdPressMove);
          MessageBox.DrawLargeButton(spriteBatch, this.item.ThirdButtonType, this.item.ThirdLabel, this.btnPosThird, this.alpha, true);
        }
      }
      bool small = this.item.FontType == FontHelper.Type.SmallItem;
      // Font parameters are rebuilt every frame from the message's font type and kept in a field.
      this.param = new FontParam(this.item.FontType, small);
      fontOffset = new Vector2(13f, 4f);
      float yPos = y;
      // Without a top banner, the text moves up 44 units, matching the 44 units Show leaves out of
      // the height.
      if (!this.showTopBanner)
        yPos -= 44f;
      // First text line starts at x 19 and 64 units below the panel top, e.g. y = 64 when fully
      // shown with the banner.
      Vector2 textPosition = new Vector2(6f, yPos + 60f) + fontOffset;
      int lineCount = this.item.ContentLines.Count;
      if (this.item.MaxLineCount.HasValue)
      {
        lineCount = Java.Lang.Math.Min(lineCount, this.item.MaxLineCount.Value);
      }
      for (int lineIndex = 0; lineIndex < lineCount; ++lineIndex)
      {
        string contentLine = this.item.ContentLines[lineIndex];
        if (string.IsNullOrEmpty(contentLine))
        {
          contentLine = "";
        }
        Color fontColor = Engine.GetFontColor();
        // For the first line, the banner texture is drawn at a fixed base position of (2, 58).
        if (this.item.DrawFirstLineBold && lineIndex == 0)
        {
          Vector2 position = new Vector2(2f, 58f);
          Engine.Sprites.Draw(spriteBatch, ref MessageBox.txTopBanner, position, this.alpha);
        }
        // When MaxLineCount hid some lines, the last visible line is drawn with an ellipsis; e.g.
        // with 5 lines and a cap of 3, line index 2 gets it.
        if (lineIndex == lineCount - 1 && lineCount < this.item.ContentLines.Count)
        {
          Engine.Fonts.DrawString_ThreeDots(spriteBatch, this.param, contentLine, textPosition, this.alpha, 0.0f, fontColor, Vector2.One);
        }
        else
        {
          Engine.Fonts.DrawString(spriteBatch, this.param, contentLine, textPosition, this.alpha, 0.0f, fontColor);
        }
        // Spacing follows the same rule as the height sum in Show, so the text fills exactly the
        // space reserved for it.
        if (contentLine == " " && this.item.HalfEmptyLines)
          textPosition.Y += this.lineHeight * 0.4f;
        else
          textPosition.Y += this.lineHeight;
      }
    }

    /// <summary>
    /// Draws the icon matching the item type at the banner position; any other type draws nothing.
    /// </summary>
    private void DrawItemIcon(
      SpriteBatch spriteBatch,
      MessageObject.IconType itemType,
      Vector2 pos,
      float alpha)
    {
      if (itemType == MessageObject.IconType.AlarmClock)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txAlarmClock, pos, alpha);
      else if (itemType == MessageObject.IconType.Call)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txCall, pos, alpha);
      else if (itemType == MessageObject.IconType.Message)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txMessage, pos, alpha);
      else if (itemType == MessageObject.IconType.Settings)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txSettings, pos, alpha);
      else if (itemType == MessageObject.IconType.Contact)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txContact, pos, alpha);
      else if (itemType == MessageObject.IconType.Delete)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txDelete, pos, alpha);
      else if (itemType == MessageObject.IconType.CheckboxOK)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txCheckboxOK, pos, alpha);
      else if (itemType == MessageObject.IconType.Warning)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txWarning, pos, alpha);
      else if (itemType == MessageObject.IconType.Mic)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txMic, pos, alpha);
      else if (itemType == MessageObject.IconType.Favorite)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txFav, pos, alpha);
    }

    /// <summary>
    /// Draws a small button texture by color plus its label; an unmatched color draws only the
    /// label.
    /// </summary>
    private static void DrawButton(
      SpriteBatch spriteBatch,
      MessageObject.ButtonType buttonType,
      string label,
      Vector2 pos,
      float alpha)
    {
      if (buttonType == MessageObject.ButtonType.Blue)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txBlue, pos, alpha);
      else if (buttonType == MessageObject.ButtonType.Green)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txGreen, pos, alpha);
      else if (buttonType == MessageObject.ButtonType.Red)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txRed, pos, alpha);
      else if (buttonType == MessageObject.ButtonType.Gray)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txGray, pos, alpha);
      else if (buttonType == MessageObject.ButtonType.Violet)
        Engine.Sprites.Draw(spriteBatch, ref MessageBox.txViolet, pos, alpha);
      Rectangle rectangle = Rect.Get(pos.X, pos.Y, 104f, 61f);
      // Label is centered horizontally in the 104 x 61 area and placed 20 below its vertical
      // center; e.g. pos (214, 100) gives (266, 150.5).
      Vector2 position = new Vector2(rectangle.X + rectangle.Width / 2f, rectangle.Y + rectangle.Height / 2f + 20f);
      Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem, true), label, position, 1f, 0.0f, Color.White);
    }

    /// <summary>
    /// Public and static, so callers outside this class can draw the same large buttons; with
    /// smallButtons set, the label area is 48 tall instead of 61.
    /// </summary>
    public static void DrawLargeButton(
      SpriteBatch spriteBatch,
      MessageObject.ButtonType buttonType,
      string label,
      Vector2 pos,
      float alpha,
      bool smallButtons = false)
    {
      if (buttonType == MessageObject.ButtonType.Blue)
        MessageBox.DrawLargeButtonTexture(spriteBatch, ref MessageBox.txBlueLarge, pos, alpha, smallButtons);
      else if (buttonType == MessageObject.ButtonType.Green)
        MessageBox.DrawLargeButtonTexture(spriteBatch, ref MessageBox.txGreenLarge, pos, alpha, smallButtons);
      else if (buttonType == MessageObject.ButtonType.Red)
        MessageBox.DrawLargeButtonTexture(spriteBatch, ref MessageBox.txRedLarge, pos, alpha, smallButtons);
      else if (buttonType == MessageObject.ButtonType.Gray)
        MessageBox.DrawLargeButtonTexture(spriteBatch, ref MessageBox.txGrayLarge, pos, alpha, smallButtons);
      else if (buttonType == MessageObject.ButtonType.Violet)
        MessageBox.DrawLargeButtonTexture(spriteBatch, ref MessageBox.txVioletLarge, pos, alpha, smallButtons);
      Rectangle rectangle = Rect.Get(pos.X, pos.Y, 316f, 61f);
      if (smallButtons)
        rectangle.Height = 48;
      // For pos.Y 100, the label is centered at y 150.5, or 144 in the smaller form.
      var position = new Vector2(rectangle.X + rectangle.Width / 2f, rectangle.Y + rectangle.Height / 2f + 20f);
      Engine.Fonts.DrawStringCenter(spriteBatch, new FontParam(FontHelper.Type.SmallItem, true), label, position, alpha, 0.0f, Color.White);
    }

    private static void DrawLargeButtonTexture(
      SpriteBatch spriteBatch,
      ref Texture2D tx,
      Vector2 pos,
      float alpha,
      bool smallButtons)
    {
      // Full size draws the texture as is; otherwise a 46-unit-tall button is assembled from the
      // texture's top and bottom 7 rows with a stretched 2-row band between them.
      if (!smallButtons)
      {
        Engine.Sprites.Draw(spriteBatch, ref tx, pos, alpha);
      }
      else
      {
        var textureUnitHeight = 7;
        var targetWidth = 316;
        var buttonHeight = 46;
        var dstRect1 = Engine.Sprites.Draw(spriteBatch, ref tx, Rect.Get(pos.X, pos.Y, targetWidth, textureUnitHeight), Rect.Get(0.0f, 0.0f, targetWidth, textureUnitHeight), alpha, 0.0f);
        // Bottom strip is taken from source rows 54 to 61, the last 7 rows of the 61-row texture.
        var dstRect2 = Engine.Sprites.Draw(spriteBatch, ref tx, Rect.Get(pos.X, pos.Y + buttonHeight - textureUnitHeight, targetWidth, textureUnitHeight), Rect.Get(0.0f, 61 - textureUnitHeight, targetWidth, textureUnitHeight), alpha, 0.0f);
        Engine.Sprites.LoadCachedTexture(ref tx);
        var middlePartBounds = new Rectangle(dstRect1.X, dstRect1.Y + dstRect1.Height, dstRect1.Width, dstRect2.Y - dstRect1.Y - dstRect1.Height);
        var offset = 3f * Engine.Scale;
        spriteBatch.Draw(tx, middlePartBounds, Rect.Get(0.0f, textureUnitHeight + offset, targetWidth, 2f), Color.White * alpha);
      }
    }

    /// <summary>
    /// Pairs a deferred message with its tokenize flag so the replayed Show behaves like the
    /// original call.
    /// </summary>
    private class MsgData
    {
      public MessageObject MsgObject;
      public bool TokenizeLines;

      public MsgData(MessageObject msgObject, bool tokenize)
      {
        this.MsgObject = msgObject;
        this.TokenizeLines = tokenize;
      }
    }

    /// <summary>
    /// NoButton is the default result of hit testing and triggers nothing.
    /// </summary>
    private enum PressedButtonType
    {
      Left,
      Right,
      Third,
      NoButton,
    }
  }
}
