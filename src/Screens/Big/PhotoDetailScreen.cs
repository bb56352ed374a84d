/*
 * Full-screen viewer for one gallery photo that swipes to neighbouring photos, rotates the image
 * with the device and can delete it. Setting Tag to a GalleryItem starts loading the photo,
 * prefetches neighbour thumbnails and fixes the starting orientation. Swipes inside a vertical
 * band call the navigate methods, which move the current PhotoItem into the secondary slot and
 * start sideAnim, while OrientationChanged starts rotAnim. Update advances both animators and
 * keeps the engine refreshing while either is showing. Draw interpolates angle and size from
 * rotAnim and cross-fades the two photos from sideAnim, and pausing frees the textures and stops
 * the sensor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalreNor.AndroidHelpers.Listeners;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using RalreNor.Screens.Big.Parts;
using RalreNor.Screens.Components;
using RalreNor.Screens.Components.ButtonItems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Container = RalreNor.Screens.Container;
namespace RalreNor.Screens.Big
{
    public class PhotoDetailScreen : Screen
    {
        private OrientListener.OrientType actualOrientation;
        /// <summary>
        /// Button currently held under a press; the TTS item helpers read and update it by
        /// reference across press, confirm and deactivate.
        /// </summary>
        private AbsButtonItem hoverItem;

        private GraphicsDevice device;
        /// <summary>
        /// Photo shown now; secondaryPhoto holds the one being swiped away and is drawn only during
        /// the side animation.
        /// </summary>
        private PhotoItem primaryPhoto;
        private PhotoItem secondaryPhoto;
        public override event SwitchBigHandler SwitchBigEvent;
        public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }
        public override event ChangeToSmallHandler ChangeToSmallEvent;
        public override ChangeToSmallHandler RememberedChangeToSmallHandler { get; set; }

        /// <summary>
        /// Vertical limits of the swipe band in screen pixels (already multiplied by Engine.Scale),
        /// so touches on the button row are not read as swipes.
        /// </summary>
        private float topY;
        private float bottomY;

        private Vector2 pressedTouchPos;

        //maximize/minimize
        private const float ANIM_SIDEANIM_TIME = 300;
        /// <summary>
        /// Drives the fade and shift between the old and new photo; animateBack picks the direction
        /// passed to Operations.GetAlphaValues.
        /// </summary>
        private Animator sideAnim;
        private bool animateBack;

        //rotating
        private const float ANIM_ROTANIM_TIME = 300;
        private Animator rotAnim;
        private OrientListener.OrientType lastOrient;
        /// <summary>
        /// Rotation is interpolated from lastRotationValue to newRotationValue; lastOrient is the
        /// orientation the previous rotation ended in and decides the starting size.
        /// </summary>
        private float lastRotationValue;
        private float newRotationValue;

        //statická nastavení šířky a výšky obrázků podle orientace
        private float startPhotoWidth;
        /// <summary>
        /// Start and end on-screen sizes in pixels that Draw interpolates during a rotation; width
        /// and height are swapped for any orientation other than Portrait.
        /// </summary>
        private float endPhotoWidth;

        private float startPhotoHeight;
        private float endPhotoHeight;

        private bool rotateByWidth;

        /// <summary>
        /// Buttons of the screen; Initialize adds only the delete button, which Draw reaches as
        /// items[0].
        /// </summary>
        private List<AbsButtonItem> items = new List<AbsButtonItem>();

        public PhotoDetailScreen(string ID, GraphicsDevice device, string title = "")
            : base(ID, title)
        {
            this.device = device;

            // Both slots are filled at once, so Draw and the navigate methods can use either slot
            // without creating it first.
            primaryPhoto = new PhotoItem(device);
            secondaryPhoto = new PhotoItem(device);
        }

        public override void Initialize()
        {
            // Top of the button row in base units; the swipe band set below ends 12 units above
            // it.
            float buttonTopY = Engine.GetBaseHeight() - 76 - 46;

            var deleteButton = new SmallButtonItem(SmallButtonItem.Type.Delete, Engine.Lang.Get("photo_delete"), "", "",
                null, SmallButtonItem.BackgroundType.Blue);
            deleteButton.ActualizePosition(new Vector2(6, buttonTopY));

            deleteButton.ContentPressedEvent += DeletePhotoPressed;
            deleteButton.IconPressedEvent += DeletePhotoPressed;
            items.Add(deleteButton);

            topY = ((float)6) * Engine.Scale;
            bottomY = ((float)(Engine.GetBaseHeight() - 76 - 46 - 12)) *
                      Engine.Scale;

            sideAnim = new Animator(ANIM_SIDEANIM_TIME, AnimMaximized);
            sideAnim.State = Animator.StateType.SmallScreen; //show a photo right away

            rotAnim = new Animator(ANIM_ROTANIM_TIME, AnimRotationFinished);
            rotAnim.State = Animator.StateType.SmallScreen; //show a photo right away

            // Sizes are computed here from actualOrientation's default value; TagChanged computes
            // them again once a photo and the real orientation are known.
            SetPhotoOrientParams(actualOrientation);
        }

        private void SharePhotoPressed(AbsButtonItem item)
        {
            Container.MoveFromBigScreen(ID, Container.Type.SmallTempEmail, null, ChangeToSmallEvent);
        }

        protected override void TagChanged()
        {
            // Only a GalleryItem tag loads a photo; any other value leaves the screen as it was.
            if (Tag != null && Tag is GalleryItem)
            {
                var galleryItem = (GalleryItem)Tag;
                if (galleryItem != null)
                {
                    // The full photo loads asynchronously, and the neighbouring thumbnails are
                    // cached ahead so a later swipe can find them.
                    primaryPhoto.StartAsyncLoadingPhoto(galleryItem);

                    Container.GalAdapter.LoadNextThumbnailToCache(galleryItem);
                    Container.GalAdapter.LoadPrevThumbnailToCache(galleryItem);

                    //photo orientation
                    if (Engine.AllowScreenRotation)
                    {
                        Activity1.OrientListener.StartSensorReading();
                        actualOrientation = Activity1.OrientListener.GetActualOrientation();
                    }
                    else
                    {
                        // Without screen rotation enabled the photo is laid out as portrait.
                        actualOrientation = OrientListener.OrientType.Portrait;
                    }

                    // Target angle and sizes are set first, then rotAnim is left resting with no
                    // animation type, so a later OrientationChanged is not stopped by its Showing
                    // check.
                    SetPhotoRotation(actualOrientation);
                    SetPhotoOrientParams(actualOrientation);

                    rotAnim.Reset();
                    rotAnim.AnimationType = Animator.AnimType.None;
                    rotAnim.State = Animator.StateType.SmallScreen;
                }
            }
        }

        public override void OnNavigatedFrom_Started()
        {
            // Sensor reading is needed only while this screen is shown, so it stops as soon as
            // navigation away begins.
            Activity1.OrientListener.StopReading();
            base.OnNavigatedFrom_Started();
        }

        public override void OrientationChanged(OrientListener.OrientType orient)
        {
            // Orientation events that arrive during a rotation are dropped here;
            // AnimRotationFinished picks up the latest orientation afterwards.
            if (rotAnim.AnimationType == Animator.AnimType.Showing)
            {
                //nechci spamovat fotkama, když neuběhla animace
                return;
            }

            if (orient == OrientListener.OrientType.UpsideDown)
            {
                //UpsideDown logik opravdu není
                return;
            }

            actualOrientation = orient;

            rotAnim.Reset();
            rotAnim.AnimationType = Animator.AnimType.Showing;
            rotAnim.State = Animator.StateType.Animating;

            // SetPhotoOrientParams must run before lastOrient is updated, because it reads
            // lastOrient for the starting size: going from Portrait to LeftLandscape starts with
            // the portrait width and height and ends with them swapped.
            SetPhotoRotation(orient);
            SetPhotoOrientParams(orient);

            lastOrient = orient;

            // Resumes the game loop so that Update runs and advances rotAnim.
            Engine.Game.ResumeGameLoop();
        }

        private void AnimRotationFinished()
        {
            // Callback given to rotAnim: if the device turned again while events were being
            // dropped, one more rotation starts toward the current orientation.
            var orient = Activity1.OrientListener.GetActualOrientation();
            if (orient != actualOrientation)
            {
                OrientationChanged(orient);
            }
        }

        private void SetPhotoRotation(OrientListener.OrientType orient)
        {
            // The old target becomes the new start, so consecutive rotations chain on from where
            // the last one ended.
            lastRotationValue = newRotationValue;
            //nastavim animaci pro rotaci dokola obrazku
            newRotationValue = GetRotationInRadians(orient);

            // Angles below 2.8 get 2π added, so Portrait 0 becomes 6.28 and LeftLandscape 1.57
            // becomes 7.85, while UpsideDown 3.14 and RightLandscape 4.71 stay. RightLandscape to
            // Portrait then goes 4.71 to 6.28 (+π/2) and LeftLandscape to Portrait goes 7.85 to
            // 6.28 (−π/2), a quarter turn rather than three quarters.
            if (newRotationValue < 2.8f)
                newRotationValue += MathHelper.TwoPi;
        }

        private void SetPhotoOrientParams(OrientListener.OrientType orient)
        {
            // baseRect is taken as the portrait size; any orientation other than Portrait uses it
            // with width and height swapped, for the start (from lastOrient) and for the end (from
            // orient).
            var baseRect = primaryPhoto.GetBaseDrawableRectangle();

            if (lastOrient == OrientListener.OrientType.Portrait)
            {
                startPhotoHeight = ((float)baseRect.Height)*Engine.Scale;
                startPhotoWidth = ((float)baseRect.Width)*Engine.Scale;
            }
            else
            {
                startPhotoHeight = ((float)baseRect.Width)*Engine.Scale;
                startPhotoWidth = ((float)baseRect.Height)*Engine.Scale;
            }

            if (orient == OrientListener.OrientType.Portrait)
            {
                endPhotoHeight = ((float)baseRect.Height)*Engine.Scale;
                endPhotoWidth = ((float)baseRect.Width)*Engine.Scale;
            }
            else
            {
                endPhotoHeight = ((float)baseRect.Width)*Engine.Scale;
                endPhotoWidth = ((float)baseRect.Height)*Engine.Scale;
            }
        }

        /// <summary>
        /// Get photo rotation angle (radians)
        /// </summary>
        /// <param name="orient">orientation</param>
        /// <returns></returns>
        private float GetRotationInRadians(OrientListener.OrientType orient)
        {
            if (orient == OrientListener.OrientType.Portrait) return 0;
            if (orient == OrientListener.OrientType.LeftLandscape) return MathHelper.PiOver2;
            if (orient == OrientListener.OrientType.UpsideDown) return MathHelper.Pi;
            return 3 * MathHelper.PiOver2; //right orient
        }

        public override void OnPause()
        {
            //jestli se mi něco schovalo do paměti, dispose
            DisposePhotos();

            Activity1.OrientListener.StopReading();

            base.OnPause();
        }

        public void DisposePhotos()
        {
            // Frees both photo textures and the neighbour thumbnail cache; OnResume then reads
            // primaryPhoto.GalItem to bring the photo back.
            if (primaryPhoto != null)
            {
                primaryPhoto.DisposeTexture();
            }

            if (secondaryPhoto != null)
            {
                secondaryPhoto.DisposeTexture();
            }

            Container.GalAdapter.DisposeThumbnailCache();
        }

        public override void OnResume()
        {
            // Resuming restarts the sensor and reloads the photo only when the container rests on
            // a big screen and that screen is this photo detail.
            if (Container.anim.State == Animator.StateType.BigScreen
                         && Container.SelectedBig.ID == Container.GetID(Container.Type.PhotoDetail))
            {
                if (Engine.AllowScreenRotation)
                {
                    Activity1.OrientListener.StartSensorReading();
                }

                //load photo again
                if (primaryPhoto != null && primaryPhoto.GalItem != null)
                {
                    // Reassigning Tag with the same GalleryItem is how the photo freed in OnPause
                    // gets loaded again.
                    Tag = primaryPhoto.GalItem;
                }
            }

            base.OnResume();
        }

        public override void LoadContent(ContentManager content)
        {
            //ikony do labelu
            for (int i = 0; i < items.Count; i++)
                items[i].LoadContent();
        }


        public override void ResetScreen()
        {
        }

        public override void HandleTouch(List<TouchLocation> tc)
        {
        }

        public override void TouchPressed(Vector2 screenTouchPos)
        {
            // Only presses inside the band are recorded as a swipe start; a press outside leaves
            // the earlier pressedTouchPos in place.
            if (screenTouchPos.Y > topY && screenTouchPos.Y < bottomY)
            {
                TTS.TouchPressed(string.Empty);
                pressedTouchPos = screenTouchPos;
            }

            if (Engine.AllowDelete)
            {
                // Buttons react only while deleting is allowed, matching Draw, which shows the
                // delete button only then.
                TTS.HandleTouchPressedOnItems(screenTouchPos, items, ref hoverItem);
            }
        }

        public override void TouchConfirmed(Vector2 screenTouchPos)
        {
            if (screenTouchPos.Y > topY && screenTouchPos.Y < bottomY)
            {
                // Both points go back to base units, so the 40-unit threshold does not depend on
                // screen density.
                var confirmed = screenTouchPos/Engine.Scale;
                var pressed = pressedTouchPos/Engine.Scale;

                // Portrait example: press (200, 300) and release (100, 310) are about 100.5 apart,
                // above 40; X decreased and 200−100 = 100 exceeds 300−310 = −10, so the next photo
                // opens. The vertical term is signed, so drifting downward never stops a leftward
                // swipe.
                if (Vector2.Distance(confirmed, pressed) > 40)
                {
                    if (actualOrientation == OrientListener.OrientType.Portrait)
                    {
                        if (confirmed.X < pressed.X)
                        {
                            if (pressed.X - confirmed.X > pressed.Y - confirmed.Y)
                            {
                                NavigateToNextPhoto();
                            }
                        }
                        else
                        {
                            //posouvání obrázku z leva do prava
                            if (confirmed.X - pressed.X > confirmed.Y - pressed.Y)
                            {
                                NavigateToPrevPhoto();
                            }
                        }
                    }
                    else if (actualOrientation == OrientListener.OrientType.LeftLandscape)
                    {
                        // In LeftLandscape an upward swipe (Y decreasing) goes to the next photo
                        // and a downward one to the previous.
                        if (confirmed.Y < pressed.Y)
                        {
                            if (pressed.Y - confirmed.Y > pressed.X - confirmed.X)
                            {
                                NavigateToNextPhoto();
                            }
                        }
                        else
                        {
                            if (confirmed.Y - pressed.Y > confirmed.X - pressed.X)
                            {
                                NavigateToPrevPhoto();
                            }
                        }
                    }
                    else if (actualOrientation == OrientListener.OrientType.RightLandscape)
                    {
                        // RightLandscape mirrors LeftLandscape: upward goes to the previous photo
                        // and downward to the next. UpsideDown matches no branch, so swipes then
                        // do nothing.
                        if (confirmed.Y < pressed.Y)
                        {
                            if (pressed.Y - confirmed.Y > pressed.X - confirmed.X)
                            {
                                NavigateToPrevPhoto();
                            }
                        }
                        else
                        {
                            if (confirmed.Y - pressed.Y > confirmed.X - pressed.X)
                            {
                                NavigateToNextPhoto();
                            }
                        }
                    }
                }
            }

            if (Engine.AllowDelete)
            {
                TTS.HandleTouchConfirmedOnItems(screenTouchPos, items, ref hoverItem);
            }
        }

        public override void DeactivateButtons()
        {
            if (Engine.AllowDelete)
            {
                TTS.HandleTouchDeactivateButtons(ref hoverItem);
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (Engine.AllowDelete)
            {
                TTS.UpdateItems(items, gameTime);
            }

            //maximize/minimize
            sideAnim.Update(gameTime);

            //draw control
            if (sideAnim.AnimationType == Animator.AnimType.Showing)
            {
                // While either animation is showing, both refresh flags are raised each frame so
                // the engine keeps updating and drawing until it ends.
                Engine.RefreshUpdate = true;
                Engine.RefreshDraw = true;
            }

            //rotate control
            rotAnim.Update(gameTime);

            //draw control
            if (rotAnim.AnimationType == Animator.AnimType.Showing)
            {
                Engine.RefreshUpdate = true;
                Engine.RefreshDraw = true;
            }
        }

        /// <summary>
        /// Callback given to sideAnim: after a swipe the full photo replaces the primary thumbnail
        /// and the outgoing photo's texture is freed.
        /// </summary>
        private void AnimMaximized()
        {
            if (primaryPhoto != null)
            {
                //primarni fotku nactu rovnou, nemusim se bat, ze se nepodari nacist (zasla by mi na to message)
                primaryPhoto.AsyncLoadPhoto();

                //uvolnit prvky z pameti
                secondaryPhoto.DisposeTexture();
            }
        }

        private void NavigateToNextPhoto()
        {
            // Nothing happens when the adapter has no next item.
            var nextItem = Container.GalAdapter.GetNextGalleryItem(primaryPhoto.GalItem);
            if (nextItem != null)
            {
                //uvolnit prvky z pameti
                secondaryPhoto.DisposeTexture();

                // The shown photo moves to the secondary slot so it can be drawn leaving while a
                // new PhotoItem starts from the next thumbnail; the old secondary texture is freed
                // before it is overwritten.
                secondaryPhoto = primaryPhoto;
                primaryPhoto = new PhotoItem(device);
                primaryPhoto.StartAsyncLoadingThumbnail(nextItem);

                Container.GalAdapter.LoadNextThumbnailToCache(nextItem);

                sideAnim.Reset();
                sideAnim.AnimationType = Animator.AnimType.Showing;
                sideAnim.State = Animator.StateType.Animating;
                // False runs the side animation forward; NavigateToPrevPhoto sets it true for the
                // reverse direction.
                animateBack = false;
            }
        }

        private void NavigateToPrevPhoto()
        {
            var prevItem = Container.GalAdapter.GetPrevGalleryItem(primaryPhoto.GalItem);
            if (prevItem != null)
            {
                //uvolnit prvky z pameti
                secondaryPhoto.DisposeTexture();

                //přesunu na druhou pozici
                secondaryPhoto = primaryPhoto;
                primaryPhoto = new PhotoItem(device);
                primaryPhoto.StartAsyncLoadingThumbnail(prevItem);

                // Only the thumbnail beyond the new photo, in the swipe direction, is cached.
                Container.GalAdapter.LoadPrevThumbnailToCache(prevItem);

                sideAnim.Reset();
                sideAnim.AnimationType = Animator.AnimType.Showing;
                sideAnim.State = Animator.StateType.Animating;
                animateBack = true;
            }
        }

        private void DeletePhotoPressed(AbsButtonItem item)
        {
            var title = "photo_remove";
            var textList = new List<string> { "photo_remove_text" };
            // The left red button runs the deletion; the right button and cancel only hide the
            // dialog.
            var obj = new MessageObject(title, textList, "yes_big", "no_big", MessageObject.ButtonType.Red, MessageObject.ButtonType.Gray, MessageObject.IconType.Delete)
            {
                LeftButtonMethod = DeleteConfirmedButtonPressed,
                RightButtonMethod = MessageObject.DefaultHideDialogMethod,
                DefaultCancelMethodHandler = MessageObject.DefaultHideDialogMethod
            };

            Container.MsgBox.Show(obj);
            Container.PressKey();
        }

        private void DeleteConfirmedButtonPressed()
        {
            if (primaryPhoto.GalItem == null) return;

            // The item is kept before navigating, because NavigateToNextPhoto and
            // NavigateToPrevPhoto replace primaryPhoto.
            var galItem = primaryPhoto.GalItem;

            //navigate to next/prev photo in gallery
            var nextItem = Container.GalAdapter.GetNextGalleryItem(primaryPhoto.GalItem);
            if (nextItem != null)
            {
                // Navigation runs while the deleted item is still in the list, so the adapter
                // looks up its neighbour first and removal follows.
                NavigateToNextPhoto();

                //remove deleted photo from the list
                Container.GalAdapter.RemovePhotoItem(galItem);
            }
            else
            {
                var prevItem = Container.GalAdapter.GetPrevGalleryItem(primaryPhoto.GalItem);
                if (prevItem != null)
                {
                    NavigateToPrevPhoto();

                    //remove deleted photo from the list
                    Container.GalAdapter.RemovePhotoItem(galItem);
                }
                else
                {
                    //close PhotoDetail screen, no next and no prev item is present
                    Container.MoveFromBigScreen(ID, Container.Type.Gallery, SwitchBigEvent);
                    //remove both photo detail AND gallery, so the gallery can be refreshed
                    Container.RemoveLastScreenFromStack();
                    Container.RemoveLastScreenFromStack();
                }
            }

            //remove from phone
            BackgroundWorker worker = new BackgroundWorker();
            // The file is deleted on a background worker in every branch, including when the
            // screen closes, using the galItem captured above.
            worker.DoWork += DeleteImageBG;
            worker.RunWorkerAsync(galItem);
        }

        //it will be better to perform this in BG
        private void DeleteImageBG(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread with the GalleryItem passed to RunWorkerAsync as its
            // argument. ThumbnailID is converted to a 64-bit value for DeleteImageFromPhone, and
            // the adapter is told afterwards that the gallery changed.
            var galItem = (GalleryItem)e.Argument;
            Container.GalAdapter.DeleteImageFromPhone(galItem.ImageURI, Convert.ToInt64(galItem.ThumbnailID));
            Container.GalAdapter.GalleryWasUpdated();
        }

        public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
        {
            // Angle and size are linear blends by rotAnim's coefficient: at 0 they equal the start
            // values and at 1 the end values; halfway from 4.71 to 6.28 gives 5.50.
            var rotCoef = rotAnim.GetSinCoef();
            var rotValue = lastRotationValue + rotCoef * (newRotationValue - lastRotationValue);
            float lastHeight = startPhotoHeight + rotCoef * (endPhotoHeight - startPhotoHeight);
            float lastWidth = startPhotoWidth + rotCoef * (endPhotoWidth - startPhotoWidth);

            if (sideAnim.AnimationType == Animator.AnimType.Showing) //side animation
            {
                float previousAlpha;
                float nextAlpha;
                float previousAnimShift;
                float nextAnimShift;

                //animátor počítá s portrait orientací
                Operations.GetAlphaValues(sideAnim, animateBack, out previousAlpha, out nextAlpha, out previousAnimShift, out nextAnimShift);

                var firstAnimShift = 0f;
                var secondAnimShift = 0f;

                // GetAlphaValues returns horizontal shifts; in landscape they are moved into the
                // other shift argument and the horizontal ones zeroed, with RightLandscape
                // negated, so the slide follows the turned image.
                if (actualOrientation == OrientListener.OrientType.LeftLandscape)
                {
                    firstAnimShift = previousAnimShift;
                    secondAnimShift = nextAnimShift;
                    nextAnimShift = 0;
                    previousAnimShift = 0;
                }
                else if (actualOrientation == OrientListener.OrientType.RightLandscape)
                {
                    firstAnimShift = -previousAnimShift;
                    secondAnimShift = -nextAnimShift;
                    nextAnimShift = 0;
                    previousAnimShift = 0;
                }

                //draw secondary photo
                secondaryPhoto.Draw(spriteBatch, previousAlpha * alpha, previousAnimShift + xMoveCoef, firstAnimShift, rotValue, lastHeight, lastWidth);

                //draw primary photo
                primaryPhoto.Draw(spriteBatch, nextAlpha * alpha, nextAnimShift + xMoveCoef, secondAnimShift, rotValue, lastHeight,
                    lastWidth);
            }
            else
            {
                // Outside a swipe only the primary photo is drawn, still with the current rotation
                // and size.
                primaryPhoto.Draw(spriteBatch, alpha, xMoveCoef, 0, rotValue, lastHeight, lastWidth);
            }

            if (Engine.AllowDelete)
            {
                items[0].Draw(spriteBatch, false, alpha, xMoveCoef);
            }
        }
    }
}
