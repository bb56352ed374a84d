/*
 * Pages device images from the MediaStore external and internal content providers into
 * GalleryItems, in batches of up to FETCH_COUNT per provider, and serves neighbouring items,
 * thumbnails and full-size bitmaps for them. Thumbnails use a static fixed-size cache.
 * GetThumbnailImageFromItem claims a slot and starts a BackgroundWorker. LoadThumbnailBG crops,
 * rotates and scales the MediaStore thumbnail into pixel values on that slot. A later
 * GetThumbnailImageFromItem call turns those values into a Texture2D. LockGallery guards the item
 * list and paging counters, and photosCacheLock guards the cache. GalleryWasUpdated only marks the
 * list stale, and FillGalleryItemsFromPhone rebuilds it on its next call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Provider;
using Java.IO;
using RalreNor.AndroidHelpers;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big;
using Microsoft.Xna.Framework.Graphics;
using Activity = Microsoft.Xna.Framework.Game;
using DateTime = System.DateTime;
using Exception = System.Exception;
using Uri = Android.Net.Uri;

using Container = RalreNor.Screens.Container;
namespace RalreNor.DataLayer
{
	public class GalleryAdapter
	{
		/// <summary>
		/// Set when a fetch adds nothing; FetchMoreGalleryItems then does nothing until a refresh.
		/// </summary>
		public bool AllItemsLoaded = false;
		private GraphicsDevice device;
		/// <summary>
		/// These count the rows already taken from each provider, so the next fetch skips that many
		/// from the top of its cursor.
		/// </summary>
		private int internalCount = 0;
		private int externalCount = 0;
		public List<GalleryItem> GalleryItems = new List<GalleryItem>();
		public object LockGallery = new object();
		public bool RefreshAdapter = true;
		/// <summary>
		/// The cache is static, so every instance shares it. Once it holds CACHE_SIZE entries,
		/// AddToPhotosCache reuses slots in turn.
		/// </summary>
		private static List<TextureCache> photosCache = new List<TextureCache>(CACHE_SIZE);
		private static Dictionary<string, bool> cachedURLs = new Dictionary<string, bool>();
		private const int FETCH_COUNT = 100;
		private const int CACHE_SIZE = 40;
		/// <summary>
		/// Caps how many thumbnail loads may be queued but not yet running (see loadingBG_Count).
		/// </summary>
		private const int MAX_BG_LOADING_COUNT = 6;
		private int loadingBG_Count = 0;

		public GalleryAdapter(GraphicsDevice device)
		{
			this.device = device;
		}

		public void FillGalleryItemsFromPhone()
		{
			lock (LockGallery)
			{
				// RefreshAdapter makes this a no-op until GalleryWasUpdated sets it again. A new
				// list replaces the old one rather than clearing it.
				if (RefreshAdapter)
				{
					RefreshAdapter = false;
					GalleryItems = new List<GalleryItem>();
					AllItemsLoaded = false;
					internalCount = 0;
					externalCount = 0;

					FetchMoreItems();
				}
			}
		}

		public void FetchMoreGalleryItems()
		{
			lock (LockGallery)
			{
				if (AllItemsLoaded)
					return;

				FetchMoreItems();
			}
		}

		/// <summary>
		/// Callers hold LockGallery. If reading the URIs throws, they stay null, the queries below
		/// fail inside their catch blocks, and that provider contributes nothing.
		/// </summary>
		private void FetchMoreItems()
		{
			Uri uriExternal = null;
			Uri uriInternal = null;
			try
			{
				uriExternal = MediaStore.Images.Media.ExternalContentUri;
				uriInternal = MediaStore.Images.Media.InternalContentUri;
			}
			catch { }
			string[] projection = new[] { MediaStore.Images.Media.InterfaceConsts.Id, MediaStore.Images.Media.InterfaceConsts.DateTaken, MediaStore.Images.Media.InterfaceConsts.Data };
			string orderBy = MediaStore.Images.Media.InterfaceConsts.DateAdded + " DESC";

			List<GalleryItem> tempList = new List<GalleryItem>();

			ICursor cursor = null;
			try
			{
				cursor = Activity.Activity.ContentResolver.Query(uriExternal, projection, null, null, orderBy);
				if (cursor.MoveToFirst())
				{

					// Rows before externalCount are stepped over and the next rows up to
					// FETCH_COUNT are added. For example, with externalCount 100, rows 0-99 are
					// skipped and rows 100-199 are added.
					for (int t = 0; t < externalCount + FETCH_COUNT; t++)
					{
						if (t >= externalCount)
							AddGalleryItem(cursor, tempList);

						if (!cursor.MoveToNext())
							break;
					}
					externalCount += tempList.Count;
				}
			}
			catch (Exception) { }
			finally
			{
				if (cursor != null)
					cursor.Close();
			}

			try
			{
				cursor = Activity.Activity.ContentResolver.Query(uriInternal, projection, null, null, orderBy);
				List<GalleryItem> tempList2 = new List<GalleryItem>();

				if (cursor.MoveToFirst())
				{
					for (int t = 0; t < internalCount + FETCH_COUNT; t++)
					{
						if (t >= internalCount)
							AddGalleryItem(cursor, tempList2);

						if (!cursor.MoveToNext())
							break;
					}

					// The cutoff is the time of the last item already in the list or, if this
					// batch took external items, the last of those. For example, with a cutoff of
					// 10:00, internal items at 11:00 and 09:00 keep only the 11:00 one. Only
					// accepted items advance internalCount.
					DateTime prevFetchedDate = DateTime.MinValue;
					if (GalleryItems.Count > 0)
						prevFetchedDate = GalleryItems[GalleryItems.Count - 1].Time;
					if (tempList.Count > 0)
						prevFetchedDate = tempList[tempList.Count - 1].Time;

					int internalGoodCount = 0;
					for (int i = 0; i < tempList2.Count; i++)
					{
						if (tempList2[i].Time >= prevFetchedDate)
						{
							tempList.Add(tempList2[i]);
							internalGoodCount++;
						}
					}

					internalCount += internalGoodCount;
				}
			}
			catch (Exception) { }
			finally
			{
				if (cursor != null)
					cursor.Close();
			}

			// The two providers' batches are merged with GalleryItem's own ordering before being
			// appended; earlier pages are not re-sorted. An empty batch, including one caused by
			// failing queries, ends paging.
			tempList.Sort();
			GalleryItems.AddRange(tempList);
			if (tempList.Count == 0)
				AllItemsLoaded = true;
		}

		private void AddGalleryItem(ICursor cursor, List<GalleryItem> items)
		{
			GalleryItem galleryPhoto = new GalleryItem
			{
				ThumbnailID = cursor.GetString(cursor.GetColumnIndex(MediaStore.Images.Media.InterfaceConsts.Id)),
				ImageURI = cursor.GetString(cursor.GetColumnIndex(MediaStore.Images.Media.InterfaceConsts.Data))
			};

			// Rows whose path contains "media/images/drm" are skipped when Activity1.IS_ALIGATOR
			// is set.
			if (Activity1.IS_ALIGATOR && galleryPhoto.ImageURI.Contains("media/images/drm"))
				return;

			// DateTaken is in milliseconds and is divided by 1000 for a seconds-based timestamp.
			// long.Parse throws on a missing value, which ends that provider's batch in
			// FetchMoreItems' catch.
			long dateTimeStamp = long.Parse(cursor.GetString(cursor.GetColumnIndex(MediaStore.Images.Media.InterfaceConsts.DateTaken)));
			galleryPhoto.Time = Operations.UnixTimeStampToDateTime(dateTimeStamp / 1000);

			items.Add(galleryPhoto);
		}

		public Bitmap LoadFullImageFromGallery(string filePath, int width, int height)
		{
			try
			{
				// Two-pass decode: the first pass reads only the bounds into options, and the
				// second decodes pixels at the chosen sample size. Any failure returns null.
				BitmapFactory.Options options = new BitmapFactory.Options();
				options.InJustDecodeBounds = true;
				BitmapFactory.DecodeFile(filePath, options);

				options.InSampleSize = CalculateInSampleSize(options, width, height);
				options.InJustDecodeBounds = false;

				return BitmapFactory.DecodeFile(filePath, options);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// For 4000x3000 with a 1000x750 request, the halves are 2000x1500. Since 2000 &gt; 1000
		/// and 1500 &gt; 750, the size becomes 2. Then 2000/2 = 1000 is not &gt; 1000, so 2 is
		/// returned and the decode is 2000x1500. The result is always a power of two.
		/// </summary>
		private int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
		{
			// Raw height and width of image
			int height = options.OutHeight;
			int width = options.OutWidth;
			int inSampleSize = 1;

			if (height > reqHeight || width > reqWidth)
			{
				int halfHeight = height / 2;
				int halfWidth = width / 2;

				// Calculate the largest inSampleSize value that is a power of 2 and keeps both
				// height and width larger than the requested height and width.
				while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
				{
					inSampleSize *= 2;
				}
			}
			return inSampleSize;
		}

		/// <summary>
		/// The longer side becomes 2048 and the other keeps the aspect ratio; a square takes the
		/// else branch. For example, 4000x3000 becomes 2048x1536. Smaller images are scaled up, and
		/// the input is returned as a new bitmap rather than replaced through ref.
		/// </summary>
		public Bitmap RescaleBitmap2048(ref Bitmap bitmap)
		{
			int maxResolution = 2048;

			int nouWidth, nouHeight;

			if (bitmap.Width > bitmap.Height)
			{
				//Maintain aspect ratio and resize
				nouHeight = (int)(bitmap.Height * ((float)maxResolution / bitmap.Width));
				nouWidth = maxResolution;
			}
			else
			{
				nouWidth = (int)(bitmap.Width * ((float)maxResolution / bitmap.Height));
				nouHeight = maxResolution;
			}
			return Bitmap.CreateScaledBitmap(bitmap, nouWidth, nouHeight, true);
		}

		/// <summary>
		/// Returns 0 for normal or any other EXIF orientation value, and -1 if reading fails.
		/// </summary>
		public int GetImageOrientation(string imageURI)
		{
			try
			{
				int degrees = 0;
				ExifInterface exif = new ExifInterface(new File(imageURI).AbsolutePath);
				int orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal);
				switch (orientation)
				{
					case ((int)Orientation.Rotate90):
						degrees += 90;
						break;
					case ((int)Orientation.Rotate180):
						degrees += 180;
						break;
					case ((int)Orientation.Rotate270):
						degrees += 270;
						break;
				}
				return degrees;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public void RotateImageByEXIF(string imageURI, ref Bitmap bitmap)
		{
			try
			{
				int orientation = Container.GalAdapter.GetImageOrientation(imageURI);
				// A check of > 0 skips both "no rotation" and the -1 failure value.
				if (orientation > 0)
				{
					Matrix matrix = new Matrix();
					matrix.PostRotate(orientation);
					bitmap = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Deletes the file, then removes the MediaStore row whose data path equals the file's
		/// absolute path from each provider. Each provider is tried separately, so a failure in one
		/// still lets the other run. Only the first matching row is deleted.
		/// </summary>
		public void DeleteImageFromPhone(string imageURI, long thumbnailID)
		{
			File file = new File(imageURI);
			if (file.Exists())
				file.Delete();

			Uri images = MediaStore.Images.Media.ExternalContentUri;
			Uri imagesInternal = MediaStore.Images.Media.InternalContentUri;

			string[] proj = { MediaStore.Images.Media.InterfaceConsts.Id };
			string selection = MediaStore.Images.Media.InterfaceConsts.Data + " = ?";
			string[] selectionArgs = new string[] { file.AbsolutePath };
			ICursor cursor = null;
			try
			{
				cursor = Activity.Activity.ContentResolver.Query(images, proj, selection, selectionArgs, null);
				if (cursor.MoveToFirst())
				{
					long id = cursor.GetLong(cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Id));
					Uri thisURI = ContentUris.WithAppendedId(MediaStore.Images.Media.ExternalContentUri, id);
					Activity.Activity.ContentResolver.Delete(thisURI, null, null);
				}
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
			finally
			{
				if (cursor != null)
					cursor.Close();
			}

			cursor = null;
			try
			{
				cursor = Activity.Activity.ContentResolver.Query(imagesInternal, proj, selection, selectionArgs, null);
				if (cursor.MoveToFirst())
				{
					long id = cursor.GetLong(cursor.GetColumnIndexOrThrow(MediaStore.Images.Media.InterfaceConsts.Id));
					Uri thisURI = ContentUris.WithAppendedId(MediaStore.Images.Media.InternalContentUri, id);
					Activity.Activity.ContentResolver.Delete(thisURI, null, null);
				}
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
			finally
			{
				if (cursor != null)
					cursor.Close();
			}
		}

		/// <summary>
		/// Matches by ImageURI and returns null for the last item or one not in the list.
		/// </summary>
		public GalleryItem GetNextGalleryItem(GalleryItem galleryItem)
		{
			lock (LockGallery)
			{
				for (int i = 0; i < GalleryItems.Count; i++)
				{
					if (GalleryItems[i].ImageURI == galleryItem.ImageURI && i + 1 < GalleryItems.Count)
						return GalleryItems[i + 1];
				}
			}
			return null;
		}

		/// <summary>
		/// Matches by reference and returns null for the first item or one not in the list.
		/// </summary>
		public GalleryItem GetPrevGalleryItem(GalleryItem galleryItem)
		{
			lock (LockGallery)
			{
				for (int i = 0; i < GalleryItems.Count; i++)
				{
					if (GalleryItems[i] == galleryItem && i - 1 >= 0)
						return GalleryItems[i - 1];
				}
			}
			return null;
		}

		public void RemovePhotoItem(GalleryItem galleryItem)
		{
			lock (LockGallery)
			{
				for (int i = 0; i < GalleryItems.Count; i++)
				{
					if (GalleryItems[i] == galleryItem)
					{
						GalleryItems.RemoveAt(i);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Marks the list stale, flags the open gallery screen, if any, to refresh its menu, and
		/// resumes the game loop so it redraws.
		/// </summary>
		public void GalleryWasUpdated()
		{
			RefreshAdapter = true;
			AllItemsLoaded = false;
			try
			{
				string idGallery = Container.GetID(Container.Type.Gallery);
				if (Container.BigScreens.ContainsKey(idGallery))
				{
					((GalleryScreen)Container.BigScreens[idGallery]).RefreshMenuItems = true;
				}
				Engine.Game.ResumeGameLoop();
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
		}

		/// <summary>
		/// A cached entry is in one of three states: it has a texture, which is returned; it has
		/// pixel values, which are turned into a texture once and then dropped; or it has neither,
		/// meaning it is loading or failed, and null is returned. An uncached item starts a load
		/// only if the cap allows it. Otherwise it returns null and the caller must ask again.
		/// </summary>
		public Texture2D GetThumbnailImageFromItem(GalleryItem galleryItem, int baseWidth, int baseHeight)
		{
			int desiredWidth = (int)(baseWidth * Engine.Scale);
			int desiredHeight = (int)(baseHeight * Engine.Scale);

			lock (photosCacheLock)
			{
				TextureCache textureCache = photosCache.FirstOrDefault(it => it.Url == galleryItem.ImageURI);
				if (textureCache != null)
				{
					if (textureCache.Texture != null)
					{
						Engine.RefreshUpdate = true;
						Engine.RefreshDraw = true;
						return textureCache.Texture;
					}

					if (textureCache.CacheValues != null)
					{
						Texture2D textureCacheTexture = null;
						try
						{
							// If creating the texture fails, the values are still dropped, so the
							// entry returns null from then on until its slot is reused.
							textureCacheTexture = new Texture2D(device, textureCache.Width, textureCache.Height);
							textureCacheTexture.SetData(textureCache.CacheValues);
						}
						catch
						{
						}

						textureCache.Texture = textureCacheTexture;
						textureCache.CacheValues = null;
						Engine.RefreshUpdate = true;
						Engine.RefreshDraw = true;
						return textureCacheTexture;
					}
					return null;
				}

				if (loadingBG_Count < MAX_BG_LOADING_COUNT)
				{
					AddToPhotosCache(galleryItem);
					// The counter is raised here under the lock and lowered as soon as the worker
					// starts, so it limits queued loads.
					loadingBG_Count++;
					StartLoadingGaleryItem(galleryItem, desiredWidth, desiredHeight);
				}
				return null;
			}
		}

		private void StartLoadingGaleryItem(GalleryItem galleryItem, int width, int height)
		{
			BackgroundWorker backgroundWorker = new BackgroundWorker();
			backgroundWorker.DoWork += LoadThumbnailBG;
			backgroundWorker.RunWorkerAsync(new Tuple<GalleryItem, int, int>(galleryItem, width, height));
		}

		public void DisposeThumbnailCache()
		{
			lock (photosCacheLock)
			{
				if (photosCache == null || photosCache.Count == 0)
					return;

				for (int i = 0; i < photosCache.Count; i++)
				{
					GraphicsOperations.DisposeTexture(ref photosCache[i].Texture);
					photosCache[i].CacheValues = null;
				}
				photosCache.Clear();
				cachedURLs.Clear();
				// -1 makes the next ring replacement, after the cache refills, start at slot 0.
				cacheIndex = -1;
			}
			System.GC.Collect();
		}

		/// <summary>
		/// Runs on a BackgroundWorker thread. The decode happens outside photosCacheLock, and only
		/// the result is stored under it.
		/// </summary>
		private void LoadThumbnailBG(object sender, DoWorkEventArgs e)
		{
			Tuple<GalleryItem, int, int> tuple = (Tuple<GalleryItem, int, int>)e.Argument;
			GalleryItem galleryItem = tuple.Item1;
			int width = tuple.Item2;
			int height = tuple.Item3;

			loadingBG_Count--;
			// ThumbnailID holds the MediaStore row id as a string.
			Bitmap bitmap = GetThumbnailBitmapByImageID(Convert.ToInt64(galleryItem.ThumbnailID), width, height, galleryItem.ImageURI);
			if (bitmap != null)
			{
				int[] values = GraphicsOperations.GetIntArrayValuesFromBitmap(bitmap);

				lock (photosCacheLock)
				{
					TextureCache textureCache = photosCache.FirstOrDefault(it => it.Url == galleryItem.ImageURI);
					// The slot is looked up again by URL. If it was reused for another image in
					// the meantime, the result is dropped.
					if (textureCache != null)
					{
						textureCache.CacheValues = values;
						textureCache.Width = bitmap.Width;
						textureCache.Height = bitmap.Height;
					}
				}
			}
			else
			{
				// Clearing the entry leaves it with neither texture nor values, so
				// GetThumbnailImageFromItem keeps returning null for it.
				lock (photosCacheLock)
				{
					TextureCache textureCache = photosCache.FirstOrDefault(it => it.Url == galleryItem.ImageURI);
					if (textureCache != null)
					{
						textureCache.CacheValues = null;
						textureCache.Width = 0;
						textureCache.Height = 0;
					}
				}
			}
			// Resuming the loop lets a later frame ask again and pick up the stored values.
			Engine.Game.ResumeGameLoop();
		}

		private int cacheIndex = -1;
		private object photosCacheLock = new object();

		/// <summary>
		/// Callers hold photosCacheLock. The cache fills to CACHE_SIZE, then overwrites slots 0, 1,
		/// …, 39, 0, … and disposes each old texture first.
		/// </summary>
		private void AddToPhotosCache(GalleryItem galleryItem)
		{
			if (photosCache.Count < CACHE_SIZE)
			{
				photosCache.Add(new TextureCache(galleryItem.ImageURI, null));
			}
			else
			{
				cacheIndex++;
				if (cacheIndex == CACHE_SIZE)
					cacheIndex = 0;

				GraphicsOperations.DisposeTexture(ref photosCache[cacheIndex].Texture);
				photosCache[cacheIndex].Url = galleryItem.ImageURI;
				photosCache[cacheIndex].CacheValues = null;
				photosCache[cacheIndex].Height = 0;
				photosCache[cacheIndex].Width = 0;
			}
		}

		public void LoadNextThumbnailToCache(GalleryItem galleryItem)
		{
			GalleryItem nextItem = Container.GalAdapter.GetNextGalleryItem(galleryItem);
			if (nextItem != null)
			{
				Point size = GetApproximateThumbnailSize();

				Container.GalAdapter.GetThumbnailImageFromItem(nextItem, size.X, size.Y);
			}
		}

		public void LoadPrevThumbnailToCache(GalleryItem galleryItem)
		{
			GalleryItem prevItem = Container.GalAdapter.GetPrevGalleryItem(galleryItem);
			if (prevItem != null)
			{
				Point size = GetApproximateThumbnailSize();

				Container.GalAdapter.GetThumbnailImageFromItem(prevItem, size.X, size.Y);
			}
		}

		private static Point GetApproximateThumbnailSize()
		{
			int galleryWidth = 308;
			int galleryHeight = 329;
			// (308 - 6) / 2 = 151 and (329 - 12) / 3 - 5 = 100, so this returns (151, 100).
			return new Point((galleryWidth - 6) / 2, ((galleryHeight - 12) / 3) - 5);
		}

		/// <summary>
		/// Takes the MiniKind thumbnail, crops it to the photo's aspect ratio, applies EXIF
		/// rotation, and scales down only when both sides exceed the target. It first fits the
		/// width, and if the height then falls short it fits the height instead. For example,
		/// 512x384 with a 151x100 target gives 151x113. Any failure returns null.
		/// </summary>
		private Bitmap GetThumbnailBitmapByImageID(long imageID, int width, int height, string imageURI)
		{
			try
			{
				Bitmap thumbnailBitmap = MediaStore.Images.Thumbnails.GetThumbnail(Activity.Activity.ContentResolver, imageID, ThumbnailKind.MiniKind, null);
				if (thumbnailBitmap != null)
				{
					CropThumbnailByPhoto(imageURI, ref thumbnailBitmap);
					Container.GalAdapter.RotateImageByEXIF(imageURI, ref thumbnailBitmap);

					if (thumbnailBitmap.Width > width && thumbnailBitmap.Height > height)
					{
						int nouBitmapWidth = width;
						int nouBitmapHeight = (int)(thumbnailBitmap.Height / (((float)thumbnailBitmap.Width / width)));
						if (nouBitmapHeight < height)
						{
							nouBitmapHeight = height;
							nouBitmapWidth = (int)(thumbnailBitmap.Width / ((float)thumbnailBitmap.Height / height));
						}
						Bitmap nouBitmap = Bitmap.CreateScaledBitmap(thumbnailBitmap, nouBitmapWidth, nouBitmapHeight, true);

						thumbnailBitmap.Recycle();
						// The source is already recycled, so a null scale result falls through to
						// return null.
						if (nouBitmap != null)
							return nouBitmap;
					}
					else
						return thumbnailBitmap;
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Compares the photo's aspect ratio, from its bounds, with the thumbnail's and
		/// centre-crops the thumbnail when they differ by more than 0.01. For example, a 3000x4000
		/// photo (0.75) with a 512x384 thumbnail (1.33) gives 384/4000 = 0.096, so the width is
		/// 3000 × 0.096 = 288 and the crop starts at x = (512 - 288) / 2 = 112. The crop runs
		/// before EXIF rotation.
		/// </summary>
		private void CropThumbnailByPhoto(string imageURI, ref Bitmap thumbnailBitmap)
		{
			BitmapFactory.Options optionsDrawable = new BitmapFactory.Options();
			optionsDrawable.InJustDecodeBounds = true;
			BitmapFactory.DecodeFile(imageURI, optionsDrawable);
			float imageAR = ((float)optionsDrawable.OutWidth / optionsDrawable.OutHeight);
			float thumbAR = ((float)thumbnailBitmap.Width / thumbnailBitmap.Height);
			float dif = thumbAR - imageAR;
			if (dif > 0.01f)
			{
				float temp = (float)thumbnailBitmap.Height / optionsDrawable.OutHeight;
				int nouThumbWid = (int)(optionsDrawable.OutWidth * temp);

				int startWid = (thumbnailBitmap.Width - nouThumbWid) / 2;
				Bitmap croppedThumbnailBitmap = Bitmap.CreateBitmap(thumbnailBitmap, startWid, 0, nouThumbWid, thumbnailBitmap.Height);
				thumbnailBitmap.Recycle();
				thumbnailBitmap = croppedThumbnailBitmap;
			}
			else if (dif < -0.01f)
			{
				float temp = (float)thumbnailBitmap.Width / optionsDrawable.OutWidth;
				int nouThumbHeight = (int)(optionsDrawable.OutHeight * temp);

				int startHeight = (thumbnailBitmap.Height - nouThumbHeight) / 2;
				Bitmap croppedThumbnailBitmap = Bitmap.CreateBitmap(thumbnailBitmap, 0, startHeight, thumbnailBitmap.Width, nouThumbHeight);
				thumbnailBitmap.Recycle();
				thumbnailBitmap = croppedThumbnailBitmap;
			}
		}
	}
}
