/*
 * Shows the phone's photos as a two-column grid of thumbnails, grouped under date labels, and
 * scrolled by a KineticScroll. Loading runs on a BackgroundWorker: it fills or extends the
 * adapter's gallery list, rebuilds the date groups, recomputes every photo rectangle and then
 * rebuilds the scroll with the new content height. Draw and the touch methods read the same
 * photoRectangles list, shifted by the scroll offset, under the adapter's LockGallery; the
 * categories map is also guarded by itemsLock. A tap normally opens the photo detail, but a
 * Contact or theme tuple passed as Tag turns the screen into a picker for a contact photo or a
 * custom background.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using RalreNor.DataLayer;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Screens;
using RalreNor.Screens.Big.Parts;
using RalreNor.Screens.Components;
using RalreNor.Helpers;
using RalreNor.AndroidHelpers.Listeners;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;

using FontHelpers = RalreNor.Helpers.FontHelpers;
namespace RalreNor.Screens.Big
{
	public class GalleryScreen : Screen
	{
		#region Variables

		//-----------------------------
		protected volatile bool startedLoadingItems = false;

		//-----------------------------
		private Scrollbar scrollbar = new Scrollbar();
		/// <summary>
		/// Placeholder until InitializeKinScrollByItems replaces it with one sized to the loaded
		/// items.
		/// </summary>
		private KineticScroll kinScroll = new KineticScroll (1f, 1f);

		//------------------------------
		private Point photoSize;
		/// <summary>
		/// Passed by ref to KineticScroll.HandleTouch, which tracks the scrolling finger through
		/// it.
		/// </summary>
		private int? activeTouchId = null;
		private Vector2 startBaseTouch = Vector2.Zero;
		/// <summary>
		/// Item under the finger at press time; a tap only acts if the release hits the same item,
		/// and DrawPhoto shifts this item down while pressed.
		/// </summary>
		private GalleryItem touchPressedPhoto = null;
		/// <summary>
		/// Maps the index of the first item of each date group to that group's label; built by
		/// FillCategories.
		/// </summary>
		private Dictionary<int, string> categories = new Dictionary<int, string>();
		private static Texture2D txDefaultPhoto, txWhite;
		private object itemsLock = new object();
		/// <summary>
		/// When false, layout is one continuous grid starting at y 75 and height comes from the row
		/// count alone.
		/// </summary>
		private bool drawCategorized = true;
		/// <summary>
		/// Total height of the grouped layout, computed by ActualizePhotoRectangles and used as the
		/// scroll content height.
		/// </summary>
		private int categorizedAllHeight = 0;

		/// <summary>
		/// Picker modes and their target, set from Tag in TagChanged and cleared in OnNavigated.
		/// </summary>
		private bool choosingContactPhoto;
		private Contact contact;
		private bool choosingThemePhoto;
		/// <summary>
		/// Unscrolled base-resolution rectangles, one per gallery item in list order; scroll offset
		/// and Engine.Scale are applied when drawing or hit-testing.
		/// </summary>
		private List<Rectangle> photoRectangles = new List<Rectangle>();
		//------------------------------
		public override event SwitchBigHandler SwitchBigEvent;

		//------
		public override SwitchBigHandler RememberedSwitchBigHandler { get; set; }

		//------
		private bool canLoadPhotos = false;
		/// <summary>
		/// One-shot request: the next RefreshScreen starts a full reload and clears it.
		/// </summary>
		public bool RefreshMenuItems = true;
		/// <summary>
		/// Chooses between the "loading..." and "no_photos" text when the list is empty.
		/// </summary>
		private bool loadingGallery = false;

		/// <summary>
		/// Theme to restore if the screen is left in theme-picking mode without a photo being
		/// chosen.
		/// </summary>
		private Engine.ThemeType previousTheme;
		private string previousThemeTitle;
		#endregion

		//------------------------------------------------------
		public GalleryScreen (string ID, string title = "")
			: base(ID, title)
		{
			// Sets photoSize before any layout runs.
			UpdatePhotosSize ();
			kinScroll.EndOfListReachedEvent = new VoidMethodHandler (EndOfKinScrollReached);
		}

		//------------------------------------------------------
		protected override void OnNavigated(bool firstNavigation)
		{
			// Picker modes are cleared here and turned on by TagChanged when a Contact or theme
			// tuple arrives as Tag.
			Title = GetGalleryTitle ();

			choosingContactPhoto = false;
			choosingThemePhoto = false;
			// Keeps the "loading..." text until a load completes or RefreshScreen finds nothing to
			// reload.
			loadingGallery = true;

			UpdatePhotosSize ();

			base.OnNavigated (firstNavigation);
		}

		//------
		public static string GetGalleryTitle()
		{
			// Without the "app_settings" key the title becomes "photos" and the PhotosNewString
			// marker is saved; once settings exist, that marker alone keeps the "photos" title,
			// otherwise "gallery" is used.
			string title = Engine.Lang.Get ("gallery");
			if (!IsoStorage.Contains ("app_settings")) {
				title = Engine.Lang.Get ("photos");
				IsoStorage.Save ("PhotosNewString", "true");
			} else {
				if (IsoStorage.Contains ("PhotosNewString")) {
					title = Engine.Lang.Get ("photos");
				}
			}

			return title;
		}

		//------
		public override void OnNavigated_Finished(string oldAnimID)
		{
			// Loading starts only after the navigation animation has finished.
			RefreshScreen ();
			base.OnNavigated_Finished (oldAnimID);
		}

		//------
		private void EndOfKinScrollReached()
		{
			// Reaching the end of the list fetches more items; InitializeLazyLoadMethods drops the
			// request if a load is running or everything is loaded.
			InitializeLazyLoadMethods (new DoWorkEventHandler (LoadMoreGalleryItemsBG),
			                           new RunWorkerCompletedEventHandler (LoadItemsBG_Completed));
		}

		//------
		public void RefreshScreen()
		{
			if (RefreshMenuItems) {
				RefreshMenuItems = false;
				InitializeLazyLoadMethods (new DoWorkEventHandler (LoadNamesBG),
				                                    new RunWorkerCompletedEventHandler (LoadItemsBG_Completed));
			} else {
				// No reload requested, so the empty state shows "no_photos" instead of
				// "loading...".
				loadingGallery = false;
			}
		}

		//------
		protected override void TagChanged()
		{
			if (Tag != null && Tag is Contact) {
				Title = Engine.Lang.Get ("choose_photo") + ":";
				choosingContactPhoto = true;

				contact = (Contact)Tag;
			}

			// A theme tuple carries the theme and theme title that were active before picking, so
			// they can be restored.
			if (Tag != null && Tag is Tuple<Engine.ThemeType, string>) {
				Tuple<Engine.ThemeType, string> themeTup = (Tuple<Engine.ThemeType, string>)Tag;

				Title = Engine.Lang.Get ("choose_photo") + ":";
				choosingThemePhoto = true;

				// Cleared so OnNavigatedFrom_Started can tell that no photo was picked;
				// TouchConfirmed sets it again when one is chosen.
				Engine.BGImage.IsImageLoading = false;

				previousTheme = themeTup.Item1;
				previousThemeTitle = themeTup.Item2;

			}

			base.TagChanged ();
		}
		public override void OnNavigatedFrom_Started()
		{
			// Leaving theme-picking mode without a choice restores the previous theme in settings
			// and in the engine.
			if (!Engine.BGImage.IsImageLoading && choosingThemePhoto) {
				// Nebol vybraný žiaden obrázok:
				if (previousTheme == Engine.ThemeType.CustomBackground) {

					// For a previous custom background, the color_theme setting is pointed back at
					// the previous title and the background texture is reloaded.
					var selectedThemeItem = Container.SetAdapter.Items.First(x => x.Title == "color_theme");
					selectedThemeItem.SelectedItem = Container.SetAdapter.GetIndex(selectedThemeItem, previousThemeTitle);
					Container.SetAdapter.SaveItemsToStorage();

					Engine.ThemeTitle = previousThemeTitle;
					Container.LoadBackgroundTexture();
				} else {
					// Index 0 stands for Dark and 1 for any other non-custom theme; all assets are
					// then reloaded for that theme.
					Container.SetAdapter.Items.First(x => x.Title == "color_theme").SelectedItem = (previousTheme == Engine.ThemeType.Dark) ? 0 : 1;
					Container.SetAdapter.SaveItemsToStorage();

					Engine.Theme = previousTheme;
					Engine.Game.LoadAllAssetsAgain();
				}

				Container.BigScreens [Container.GetID (Container.Type.SettingsDetail)].ResetScreen();
			}
			base.OnNavigatedFrom_Started();
		}

		//------
		protected void InitializeLazyLoadMethods(DoWorkEventHandler backgroundMethod, RunWorkerCompletedEventHandler completedMethod)
		{
			// Starts nothing while a worker runs or once the adapter reports all items loaded.
			if (!startedLoadingItems && !Container.GalAdapter.AllItemsLoaded) {
				startedLoadingItems = true;

				BackgroundWorker worker = new BackgroundWorker ();
				worker.DoWork += backgroundMethod;
				worker.RunWorkerCompleted += completedMethod;
				worker.RunWorkerAsync ();
			}
		}

		//------
		private void LoadNamesBG(object sender, DoWorkEventArgs e)
		{
			//kontrola
			Stopwatch loadSw = new Stopwatch ();
			loadSw.Start ();
			// Order matters: categories are computed from the filled list, and the rectangles
			// depend on both.
			Container.GalAdapter.FillGalleryItemsFromPhone ();

			Log.Debug ("GALLERY", "FillGalleryItemsFromPhone() " + loadSw.ElapsedMilliseconds + " ms");
			loadSw.Restart ();
			FillCategories ();

			Log.Debug ("GALLERY", "FillCategories() " + loadSw.ElapsedMilliseconds);
			loadSw.Restart ();
			ActualizePhotoRectangles ();
			Log.Debug ("GALLERY", "ActualizePhotoRectangles() " + loadSw.ElapsedMilliseconds + " ms");
			loadSw.Restart ();
			
			Engine.Game.ResumeGameLoop ();

			// Groups initializing and photos layouting
			UpdateKinScrollHeight ();
			Log.Debug ("GALLERY", "UpdateKinScrollHeight() " + loadSw.ElapsedMilliseconds + " ms");
			loadSw.Stop ();
		}

		//------
		private void LoadMoreGalleryItemsBG(object sender, DoWorkEventArgs e)
		{
			// FillCategories and ActualizePhotoRectangles rebuild for the whole list, not just the
			// newly fetched items.
			Container.GalAdapter.FetchMoreGalleryItems ();
			FillCategories ();
			ActualizePhotoRectangles ();

            Engine.Game.ResumeGameLoop();
			// Groups initializing and photos layouting
			UpdateKinScrollHeight ();
		}

		//------
		private void LoadItemsBG_Completed(object sender, RunWorkerCompletedEventArgs e)
		{
			// Both handlers share this completion, which allows the next load and ends the
			// "loading..." state.
			startedLoadingItems = false;

			loadingGallery = false;

			Engine.Game.ResumeGameLoop ();
		}

		//------
		private void UpdateKinScrollHeight()
		{
			// We can update post rows and photo rectangles
			UpdatePhotosSize();

			// InitializeKinScrollByItems creates a new KineticScroll, so the current scroll offset
			// is saved and put back to keep the view in place.
			float savedPlanMovement = 0;
			if (kinScroll != null) {
				savedPlanMovement = kinScroll.PlanMovement;
			}

			InitializeKinScrollByItems ();

			if (kinScroll != null) {
				kinScroll.SetPlanMovement (savedPlanMovement);
			}

			// Avoiding bug of large font
			UpdatePhotosSize();
		}

		//------
		private void UpdatePhotosSize()
		{
			// Width is narrower when a scrollbar is shown; without it photo width is (308 - 6) / 2
			// = 151, with it (295 - 6) / 2 = 144, and height is (329 - 12) / 3 - 5 = 100.
			int baseWidth = 308;
			if (kinScroll != null && kinScroll.HasScrollbar())
			{
				baseWidth = 295;
			}
			int baseHeight = 329;
			photoSize.X = (baseWidth - 6) / 2;
			photoSize.Y = (baseHeight - 12) / 3 - 5;

			// Rectangles depend on photoSize, so they are rebuilt each time it is recomputed.
			ActualizePhotoRectangles ();
		}

		//------
		private void ActualizePhotoRectangles ()
		{
			try {
				lock (Container.GalAdapter.LockGallery) {
					photoRectangles.Clear ();
					if (!drawCategorized) {
						SetPositionsOfPhotos (75, 0, Container.GalAdapter.GalleryItems.Count);
					} else {
						// Grouped layout starts above the 75-unit header by the category
						// decrement.
						int yTopStart = 75 - Con.CATEGORY_TOP_DECREMENT ();
						int startIndex = 0;

						// The Dictionary has no order, so keys are copied into a SortedList to
						// walk groups in index order.
						SortedList<int, string> sortedKeys = new SortedList<int, string> ();
						lock (itemsLock) {
							foreach (KeyValuePair<int, string> kvp in categories) {
								if (!sortedKeys.ContainsKey (kvp.Key)) {
									sortedKeys.Add (kvp.Key, kvp.Value);
								}
							}
						}

						// A sentinel key at the item count makes the last group end at the end of
						// the list.
						if (!sortedKeys.ContainsKey (Container.GalAdapter.GalleryItems.Count)) {
							sortedKeys.Add (Container.GalAdapter.GalleryItems.Count, "");
						}

						// Example with groups {0, 3} and 5 items: keys 0, 3, 5; group 0..0 places
						// nothing and adds one gap, group 0..3 places items 0 to 2 and adds a gap
						// plus 2 rows of 106, and group 3..5 places items 3 and 4 in 1 row.
						for (int i = 0; i < sortedKeys.Count; i++) {
							int groupStart = startIndex;
							int endIndex = sortedKeys.Keys [i];
							SetPositionsOfPhotos (yTopStart, groupStart, endIndex);
							startIndex = sortedKeys.Keys [i];
							// (n + 1) / 2 rounds the row count up, so an odd last item still gets
							// its own row.
							int rowsCount = (endIndex - groupStart + 1) / 2;
							int yDelta = rowsCount * (6 + photoSize.Y);

							yTopStart += Con.CATEGORY_GAP () + yDelta;
						}
						// Removes the trailing gap, the 75-unit top offset and 5 units from the
						// final y to get the content height.
						categorizedAllHeight = yTopStart - Con.CATEGORY_GAP () - 75 - 5;
					}
				}
			} catch (Exception ex) {
				// Layout errors are logged and not rethrown.
				AndroidHelpers.ExceptionLogger.LogException(ex);
			}

			Engine.Game.ResumeGameLoop ();
		}

		//------
		private void SetPositionsOfPhotos (int yTopStart, int startIndex, int endIndex)
		{
			for (int i = startIndex; i < endIndex; i++) {
				int ri = i - startIndex;

				// Even indexes within a group go to the left column and odd ones to the right, for
				// example ri 3 gives x = 6 + 157 = 163 and y = yTopStart + 106.
				float x = 6 + ri % 2 * (6 + photoSize.X);

				float y = yTopStart + (ri / 2) * (6 + photoSize.Y);

				photoRectangles.Add (Rect.Get (x, y, photoSize.X, photoSize.Y));
			}
		}

		//------
		private void InitializeKinScrollByItems()
		{
			lock (Container.GalAdapter.LockGallery) {
				List<GalleryItem> galItems = Container.GalAdapter.GalleryItems;
				if (galItems != null) {
					// Rounds up, so 5 items make 3 rows.
					int rowsCount = ((galItems.Count + 1) / 2);

					// Visible height between the 75-unit top bar and the 76-unit bottom bar.
					float baseHeight = Engine.GetBaseHeight () - 76 - 75;

					float allHeight = 1f;
					if (!drawCategorized) {
						// Flat height for 5 items is 3 * 100 + 2 * 6 = 312.
						allHeight = rowsCount * photoSize.Y + (rowsCount - 1) * 6;
					} else {
						allHeight = categorizedAllHeight;
					}

					// A new instance drops the old event hook, so it is attached again; the caller
					// restores the offset.
					kinScroll = new KineticScroll (baseHeight, allHeight - 1);
					kinScroll.EndOfListReachedEvent = new VoidMethodHandler (EndOfKinScrollReached);
				}
			}
		}

		#region Abstract methods

		//------
		public override void Initialize ()
		{
			
		}


		//------
		public override void LoadContent (ContentManager content)
		{
			txWhite = Engine.Sprites.LoadTexture ("white", ref txWhite);
			txDefaultPhoto = Engine.Sprites.LoadTexture("icons_big\\pic_galerie", ref txDefaultPhoto);

			scrollbar.LoadContent ();
		}

		//------
		public override void ResetScreen()
		{
			if (kinScroll != null) {
				kinScroll.Reset();
			}
		}

		//------
		protected override void RefreshScreenGraphics()
		{
			// Thumbnails are dropped from the adapter's cache when graphics are refreshed.
			Container.GalAdapter.DisposeThumbnailCache ();
		}
		//------
		public override void HandleTouch (List<TouchLocation> tc)
		{
			float baseButtonsTop = 75;
			float baseButtonsBottom = Engine.GetBaseHeight () - 76;

			// Scrolling is limited to the band between the top and bottom bars.
			kinScroll.HandleTouch (tc, baseButtonsTop, baseButtonsBottom, ref scrollbar, ref activeTouchId);
		}

		//------
		public override void TouchPressed (Vector2 screenTouchPosition)
		{
			touchPressedPhoto = GetPressedPhoto (screenTouchPosition);

			if (touchPressedPhoto != null) {
				TTS.TouchPressed ();
				// Stored in base units to measure how far the finger moved by release.
				startBaseTouch = screenTouchPosition / Engine.Scale;
			}
		}

		//------
		public override void TouchConfirmed (Vector2 screenTouchPosition)
		{
			GalleryItem touchConfirmedPhoto = GetPressedPhoto (screenTouchPosition);

			if (touchConfirmedPhoto != null && touchPressedPhoto == touchConfirmedPhoto) {
				// A move under 14 base units counts as a tap; more is treated as a scroll.
				if (Vector2.Distance (startBaseTouch, screenTouchPosition / Engine.Scale) < 14) {
					if (choosingContactPhoto) {
						// The contact photo is saved at the thumbnail size in screen pixels.
						int contactWidth = (int)(photoSize.X * Engine.Scale);
						int contactHeight = (int)(photoSize.Y * Engine.Scale);

						try {
							Container.ContAdapter.SavePhotoOfContact (contact, contactWidth, contactHeight, ref contact.Photo, touchConfirmedPhoto);
						} catch (Exception ex) {
							AndroidHelpers.ExceptionLogger.LogException(ex);
						}
						// Two screens are removed from the stack before moving to the contact
						// detail.
						Container.RemoveLastScreenFromStack ();
						Container.RemoveLastScreenFromStack ();
						Container.MoveFromBigScreen (ID, Container.Type.ContactDetail, SwitchBigEvent, null, contact);
					} else if (choosingThemePhoto) {
						// Marks the pick so OnNavigatedFrom_Started does not restore the previous
						// theme.
						Engine.BGImage.IsImageLoading = true;
						Engine.BGImage.StartLoadingCustomImage (touchConfirmedPhoto.ImageURI);
						Container.RemoveLastScreenFromStack ();
						Container.RemoveLastScreenFromStack ();
						Container.MoveFromBigScreen (ID, Container.Type.SettingsDetail, SwitchBigEvent, null, contact);
					} else {
						Container.MoveFromBigScreen (ID, Container.Type.PhotoDetail, SwitchBigEvent, null, touchConfirmedPhoto);
					}
					kinScroll.DeactivateScrolling();
				}
			}
			// Cleared on every release, tap or not.
			touchPressedPhoto = null;
		}

		//------
		public override void DeactivateButtons()
		{
			touchPressedPhoto = null;
			TTS.TouchDeactivated ();
		}

		//------
		public override void Update (GameTime gameTime)
		{
			// The scroll advances by frame time in milliseconds and the scrollbar copies its
			// state.
			kinScroll.Update ((float)gameTime.ElapsedGameTime.TotalMilliseconds);
			scrollbar.SetParameters (kinScroll);
		}

		//------
		private void FillCategories()
		{
			lock (Container.GalAdapter.LockGallery) {
				DateTime now = Operations.GetCorrectNow ();
				DateTime today = Operations.GetCorrectToday ();

				lock (itemsLock) {
					List<GalleryItem> items = Container.GalAdapter.GalleryItems;
					categories.Clear ();
					string previousCategory = "";


					for (int i = 0; i < items.Count; i++) {
						// Determining the Date of Item.
						string category = Operations.GetDateLabel (items [i].Time, now, today);

						// An empty label inherits the previous one, and an entry is added only
						// when the label changes; labels Today, Today, empty, Yesterday give {0:
						// Today, 3: Yesterday}.
						if (category == "") {
							category = previousCategory;
						}
						if (category != previousCategory) {
							categories.Add (i, category);
							previousCategory = category;
						}
					}
				}
			}
		}

		//------
		public override void Draw(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
		{
			lock (Container.GalAdapter.LockGallery) {
				// With no items, a centred status text is drawn instead of the grid.
				if (Container.GalAdapter.GalleryItems != null && Container.GalAdapter.GalleryItems.Count > 0) {
					DrawAllPhotos(spriteBatch, alpha, xMoveCoef);
				} else {
					Vector2 pos = new Vector2 (160, 115);
					// Large font moves the status text 4 units down.
					if (Engine.LargeFontActive) {
						pos.Y += 4f;
					}

					if (loadingGallery) {
						Engine.Fonts.DrawStringCenter (spriteBatch, new FontHelpers.FontParam (FontHelpers.FontHelper.Type.SmallItem), Engine.Lang.Get ("loading") + "...",
							pos, alpha, xMoveCoef, Engine.GetGrayFontColor ());
					} else {
						Engine.Fonts.DrawStringCenter (spriteBatch, new FontHelpers.FontParam (FontHelpers.FontHelper.Type.TinyHelperText), Engine.Lang.Get ("no_photos"),
							pos, alpha, xMoveCoef, Engine.GetGrayFontColor ());
					}
				}
			}
			if (kinScroll != null && kinScroll.HasScrollbar()) {
				scrollbar.Draw (spriteBatch, kinScroll.ScrollPressed, alpha, xMoveCoef);
			}
		}

		//------
		private void DrawAllPhotos(SpriteBatch spriteBatch, float alpha, float xMoveCoef)
		{
			int lastVisibleIndex = 0;
			int firstVisibleIndex = -1;

			for (int i = 0; i < Container.GalAdapter.GalleryItems.Count; i++) {
				Rectangle photoRect;
				float xStart;
				float xBaseStart;
				float yStart;
				// Items beyond the computed rectangles fall back to a position computed from the
				// index in a flat grid.
				if (i < photoRectangles.Count) {
					Rectangle baseRect = photoRectangles [i];
					xBaseStart = baseRect.X;
					// xMoveCoef shifts the photos horizontally by up to 30 units per unit of
					// coefficient during screen transitions.
					xStart = baseRect.X + xMoveCoef * 30;
					yStart = baseRect.Y + kinScroll.PlanMovement;
					photoRect = Rect.Get (xStart, yStart, baseRect.Width, baseRect.Height);
				} else {
					photoRect = GetPhotoRect (xMoveCoef, i, out xBaseStart, out xStart, out yStart);
				}

				// Only photos overlapping the area below the 75-unit header are drawn.
				if (photoRect.Y + photoRect.Height > 75 && photoRect.Y < Engine.GetBaseHeight ()) {
					if (firstVisibleIndex == -1) {
						firstVisibleIndex = i;
					}
					photoRect = Rect.MultiplyBy (photoRect, Engine.Scale);

					DrawPhoto(spriteBatch, alpha, xMoveCoef, i, photoRect, xStart, yStart, xBaseStart);
					if (drawCategorized) {
						lock (Container.GalAdapter.LockGallery) {
							lock (itemsLock) {
								// A label is drawn above the first photo of each group; DrawLabel
								// lifts it 28 units above the photo's top.
								if (categories.ContainsKey (i) && categories [i] != null) {
									FontHelpers.FontParam tinyFontParam = new FontHelpers.FontParam (FontHelpers.FontHelper.Type.TinyHelperText);
									Vector2 pos = new Vector2 (6f, photoRect.Y / Engine.Scale);
									DrawLabel (spriteBatch, alpha, xMoveCoef, tinyFontParam, i, pos, categories [i]);
								}
							}
						}
					}

					lastVisibleIndex = i;
				}
			}

			// Increasing the low resolution texture load of all "future" images.
			int bound = Math.Min (lastVisibleIndex + 7, Container.GalAdapter.GalleryItems.Count);
			// Preloads the next six thumbnails after the last visible one; last visible 10 of 20
			// loads items 11 to 16.
			for (int i = lastVisibleIndex + 1; i < bound; i++) {
				Container.GalAdapter.GetThumbnailImageFromItem (Container.GalAdapter.GalleryItems [i], (int)photoSize.X, (int)photoSize.Y);
			}
			// Increasing the low resolution texture load of all "upper past" images.
			int upperBound = Math.Max(firstVisibleIndex - 5, 0);
			// Preloads the first visible item and up to four above it; first visible 8 loads 8
			// down to 4, and nothing runs when no photo was visible because firstVisibleIndex
			// stays -1.
			for (int i = firstVisibleIndex; i > upperBound; i--) {
				Container.GalAdapter.GetThumbnailImageFromItem (Container.GalAdapter.GalleryItems [i], (int)photoSize.X, (int)photoSize.Y);
			}
		}

		//------
		protected void DrawLabel (SpriteBatch spriteBatch, float alpha, float xMoveCoef, FontHelpers.FontParam tinyFontParam,
			int i, Vector2 pos, string text)
		{
			// Large font raises the label by 6 units.
			if (Engine.LargeFontActive) {
				pos -= new Vector2 (0, 6f);
			}

			// Labels are clipped to 313 units, 13 less when the scrollbar takes space.
			float maxWidth = 313;
			if (kinScroll != null && kinScroll.HasScrollbar())
			{
				maxWidth -= 13f;
			}
			Engine.Fonts.DrawString (spriteBatch, tinyFontParam, text, pos - new Vector2 (1, 28f), alpha, xMoveCoef, Engine.GetGrayFontColor (), maxWidth);
		}

		//------
		private void DrawPhoto(SpriteBatch spriteBatch, float alpha, float xMoveCoef, int i, Rectangle photoRect, 
			float xStart, float yStart, float xBaseStart)
		{
			// Pressed button animation.
			float pressY = 0;
			// The pressed photo is drawn 2 base units lower; the thumbnail rect is already scaled,
			// while pressY is used for the unscaled placeholder rect.
			if (touchPressedPhoto != null && touchPressedPhoto == Container.GalAdapter.GalleryItems [i]) {
				photoRect = Rect.Get (photoRect.X, photoRect.Y + 2 * Engine.Scale, photoRect.Width, photoRect.Height);
				pressY = 2;
			}
			Rectangle baseRect = Rect.Get (photoRect.X, photoRect.Y, photoRect.Width, photoRect.Height);

			Texture2D thPhoto = null;
			// No thumbnail is requested for a zero-width rect or an empty URI.
			if (photoRect.Width != 0 && Container.GalAdapter.GalleryItems [i].ImageURI != "") {
				thPhoto = Container.GalAdapter.GetThumbnailImageFromItem (Container.GalAdapter.GalleryItems [i], (int)photoSize.X, (int)photoSize.Y);
			}

			if (thPhoto != null) {
				// Draw Thumbnail image
				PhotoHelper.Draw(spriteBatch, ref thPhoto, baseRect, alpha);
			} else {
				// Draw Default image
				Rectangle baseRect2 = Rect.Get (xStart, yStart + pressY, photoSize.X, photoSize.Y);
				// Placeholder: a tinted white pixel stretched over the photo area with the default
				// photo icon centred on it.
				Engine.Sprites.Draw (spriteBatch, ref txWhite, baseRect2, new Rectangle (0, 0, 1, 1), alpha, 0f, Engine.GetFavoriteTransparentColor(), false);

				Vector2 iconDefaultPhotoPos = new Vector2(baseRect2.X + baseRect2.Width / 2, baseRect2.Y + baseRect2.Height / 2);
				Engine.Sprites.DrawCenter (spriteBatch, ref txDefaultPhoto, iconDefaultPhotoPos, Vector2.One, Engine.GetInverseFontColor (), alpha, 0f);

				// Both refresh flags are raised on every frame that shows a placeholder.
				Engine.RefreshUpdate = true;
				Engine.RefreshDraw = true;
			}
		}

		//------
		private GalleryItem GetPressedPhoto(Vector2 touchPos)
		{
			lock (Container.GalAdapter.LockGallery) {
				for (int i = 0; i < Container.GalAdapter.GalleryItems.Count; i++) {
					if (Container.GalAdapter.GalleryItems [i] != null) {
						int baseButtonsTop = 75;
						int baseButtonsBottom = Engine.GetBaseHeight () - 76;

						// Touches over the top or bottom bars select nothing.
						bool isInRange = touchPos.Y / Engine.Scale >= baseButtonsTop && touchPos.Y / Engine.Scale <= baseButtonsBottom;
						if (isInRange && i < photoRectangles.Count) {
							Rectangle baseRect = photoRectangles [i];
							float xL = baseRect.X;
							// Hit-testing applies the scroll offset but not the transition shift
							// used in drawing.
							float yL = baseRect.Y + kinScroll.PlanMovement;
							Rectangle thumbnailRect = Rect.Get (xL, yL, baseRect.Width, baseRect.Height);
							thumbnailRect = Rect.MultiplyBy (thumbnailRect, Engine.Scale);

							if (thumbnailRect.Contains ((int)touchPos.X, (int)touchPos.Y)) {
								return Container.GalAdapter.GalleryItems [i];
							}
						}
					}
				}
			}
			return null;
		}

		//------
		private Rectangle GetPhotoRect(float xMoveCoef, int i, out float xBaseStart, out float xStart, out float yStart)
		{
			// Flat-grid position from the index alone, for example i 5 gives x = 6 + 157 = 163 and
			// y = 75 + 2 * 106 plus the scroll offset.
			xBaseStart = 6 + i % 2 * (6 + photoSize.X);
			xStart = xBaseStart + xMoveCoef * 30;
			yStart = 75 + (i / 2) * (6 + photoSize.Y) + kinScroll.PlanMovement;

			return Rect.MultiplyBy (Rect.Get (xStart, yStart, photoSize.X, photoSize.Y), Engine.Scale);
		}
		#endregion
	}
}
