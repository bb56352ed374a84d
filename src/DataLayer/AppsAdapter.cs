/*
 * Lists the phone's launcher apps, keeps the user's favourites as stored package names, starts
 * apps and web pages, and turns app icons into textures. The full list is built first and
 * favourites are resolved against it, so uninstalled favourites drop out. Each list is built
 * outside its lock and swapped in whole under LockAllApps or LockFavsApps, which callers share.
 * Icons go from the phone to a PNG file in the external cache folder and then to a Texture2D in a
 * memory cache, each step skipped when a later one already holds the icon.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Microsoft.Xna.Framework.Graphics;

using RalreNor.AndroidHelpers;
using RalreNor.Helpers;

#endregion

namespace RalreNor.DataLayer
{
	/// <summary>
	/// The launchable apps of the phone with their icons (cached as files), and the user's favourite apps.
	/// </summary>
	public class AppsAdapter
	{
		public class AppInfo
		{
			public string AppName;
			public string PackageName;
		}

		#region Fields

		/// <summary>
		/// Null until the first FillAllAppsList; GetAppInfoFromPackageName fills it on demand.
		/// </summary>
		public List<AppInfo> AllAppList;
		public List<AppInfo> FavsAppList = new List<AppInfo>();
		public object LockAllApps = new object();
		public object LockFavsApps = new object();
		public bool AllAppsWereShown = false;

		private const string FAVORITE_APPS_KEY = "FAVapps";
		private Activity activity;
		private GraphicsDevice device;
		/// <summary>
		/// Textures by package name. The dictionary is also the lock for icon loading and disposal.
		/// </summary>
		private Dictionary<string, Texture2D> iconCache = new Dictionary<string, Texture2D>();
		/// <summary>
		/// Filled by Engine.Sprites.LoadTexture through ref and reused for every app without a
		/// bitmap icon.
		/// </summary>
		private Texture2D txDefaultIcon;

		#endregion

		#region CTor

		public AppsAdapter(Activity activity, GraphicsDevice device)
		{
			this.activity = activity;
			this.device = device;
		}

		#endregion

		#region Lists

		public void FillAllAppsList()
		{
			List<AppInfo> list = new List<AppInfo>();
			try
			{
				Intent mainIntent = new Intent(Intent.ActionMain);
				mainIntent.AddCategory(Intent.CategoryLauncher);
				foreach (ResolveInfo info in activity.PackageManager.QueryIntentActivities(mainIntent, 0))
				{
					// Skips this launcher itself and keeps one entry per package, because a
					// package may have several launcher activities.
					if (info.ActivityInfo.PackageName != activity.PackageName && list.All(a => a.PackageName != info.ActivityInfo.PackageName))
					{
						list.Add(new AppInfo() { AppName = info.LoadLabel(activity.PackageManager), PackageName = info.ActivityInfo.PackageName });
					}
				}
				// Sorted by label in the current culture, ignoring case.
				list.Sort((a, b) => string.Compare(a.AppName, b.AppName, StringComparison.CurrentCultureIgnoreCase));
			}
			catch (Exception e)
			{
				// After an error the entries gathered so far are still published, possibly
				// unsorted.
				ExceptionLogger.LogException(e, false, true);
			}

			lock (LockAllApps)
			{
				AllAppList = list;
			}
		}

		/// <summary>
		/// Favourite apps kept in storage, without the apps that are no longer installed.
		/// </summary>
		public void FillFavoriteAppsList()
		{
			List<AppInfo> list = new List<AppInfo>();
			// The stored string holds package names only. GetAppInfoFromPackageName returns null
			// for a package no longer in the full list, which drops it.
			foreach (string packageName in IsoStorage.ParseStringToList(IsoStorage.Load(FAVORITE_APPS_KEY)))
			{
				AppInfo info = GetAppInfoFromPackageName(packageName);
				if (info != null)
				{
					list.Add(info);
				}
			}

			lock (LockFavsApps)
			{
				FavsAppList = list;
			}
		}

		public void SaveFavoriteAppsToStorage()
		{
			lock (LockFavsApps)
			{
				IsoStorage.Save(FAVORITE_APPS_KEY, IsoStorage.SerializeListToString(FavsAppList.Select(a => a.PackageName).ToList()));
			}
		}

		public void RemovePackageFromFavorites(string packageName)
		{
			lock (LockFavsApps)
			{
				FavsAppList.RemoveAll(a => a.PackageName == packageName);
			}
			// Saves after the first lock is released; SaveFavoriteAppsToStorage takes the lock
			// again itself.
			SaveFavoriteAppsToStorage();
		}

		/// <summary>
		/// The installed app of that package, or null.
		/// </summary>
		public AppInfo GetAppInfoFromPackageName(string packageName)
		{
			if (string.IsNullOrEmpty(packageName))
			{
				return null;
			}
			if (AllAppList == null)
			{
				// Lazy fill on first use; every later lookup reads the current list under its
				// lock.
				FillAllAppsList();
			}
			lock (LockAllApps)
			{
				return AllAppList.FirstOrDefault(a => a.PackageName == packageName);
			}
		}

		#endregion

		#region Activities

		public void StartApplicationActivity(string packageName)
		{
			try
			{
				// Null when the package has no launcher activity, and then nothing starts.
				Intent intent = activity.PackageManager.GetLaunchIntentForPackage(packageName);
				if (intent != null)
				{
					intent.AddFlags(ActivityFlags.NewTask);
					activity.StartActivity(intent);
				}
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
		}

		public void OpenWebsiteActivity(string url)
		{
			try
			{
				Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
				intent.AddFlags(ActivityFlags.NewTask);
				activity.StartActivity(intent);
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
			}
		}

		#endregion

		#region Icons

		private static string GetIconCachePath(string packageName)
		{
			return System.IO.Path.Combine(FileOperations.GetExternalCacheFolderPath(), packageName + ".png");
		}

		/// <summary>
		/// Writes the app's icon as PNG into the file cache; false if the app has no bitmap icon.
		/// </summary>
		private bool SaveIconToFileCache(string packageName)
		{
			try
			{
				// Only bitmap icons can be written. Other drawable kinds return false and get the
				// generic picture.
				BitmapDrawable drawable = activity.PackageManager.GetApplicationIcon(packageName) as BitmapDrawable;
				if (drawable == null || drawable.Bitmap == null)
				{
					return false;
				}
				using (FileStream stream = File.Create(GetIconCachePath(packageName)))
				{
					// PNG is lossless, so the quality value has no effect.
					drawable.Bitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
				}
				return true;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, false, true);
				return false;
			}
		}

		public void SaveAppIconTexturesToFileCache(List<AppInfo> apps, object lockObject)
		{
			List<AppInfo> copy;
			lock (lockObject)
			{
				if (apps == null)
				{
					return;
				}
				// Copies under the caller's lock so the slow disk writes below run unlocked; a
				// null list does nothing.
				copy = new List<AppInfo>(apps);
			}

			foreach (AppInfo app in copy)
			{
				// Existing files are kept. A failed save leaves the file missing, so
				// LoadCachedIcon tries again.
				if (!File.Exists(GetIconCachePath(app.PackageName)))
				{
					SaveIconToFileCache(app.PackageName);
				}
			}
		}

		/// <summary>
		/// The app's icon texture from the memory cache, else from the file cache (made if missing or reloadFromPhone);
		/// the generic apps picture for an app without a bitmap icon.
		/// </summary>
		public Texture2D LoadCachedIcon(AppInfo app, bool reloadFromPhone)
		{
			lock (iconCache)
			{
				Texture2D texture;
				if (!reloadFromPhone && iconCache.TryGetValue(app.PackageName, out texture))
				{
					return texture;
				}

				string path = GetIconCachePath(app.PackageName);
				// With reloadFromPhone or a missing file the icon is written again. If that fails
				// the generic app picture is returned and nothing is cached, so the next call
				// tries again.
				if ((reloadFromPhone || !File.Exists(path)) && !SaveIconToFileCache(app.PackageName))
				{
					return Engine.Sprites.LoadTexture("icons_big\\pic_app", ref txDefaultIcon);
				}

				using (FileStream stream = File.OpenRead(path))
				{
					texture = Texture2D.FromStream(device, stream);
				}
				// On reload the old texture is disposed before it is replaced.
				if (iconCache.ContainsKey(app.PackageName))
				{
					iconCache[app.PackageName].Dispose();
				}
				iconCache[app.PackageName] = texture;
				return texture;
			}
		}

		public void DisposeIconCache()
		{
			lock (iconCache)
			{
				foreach (Texture2D texture in iconCache.Values)
				{
					texture.Dispose();
				}
				iconCache.Clear();
			}
		}

		#endregion
	}
}
