/*
 * Holds one phone contact's name, number, id and photo textures, and orders contacts by display
 * name, then by number.
 */
#region Using Directives

using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Views;
using RalreNor.Licence;
using System;
using System.Collections.Generic;
using Android.Database;
using Android.Widget;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace RalreNor.DataLayer
{
	public class Contact : IComparable<Contact>
	{
		public string DisplayName = "";
		public string PhotoId = "";
		public long Id;
		public bool InContactList = true;
		public string Number = "";
		public bool ShowContinueMessageDialog = true;

		#region List

		public Texture2D PhotoThumbnail;
		public Texture2D Photo;
		/// <summary>
		/// Compares numbers only when names are equal, e.g. ("Ann","2") sorts after ("Ann","1").
		/// </summary>
		public int CompareTo(Contact other)
		{
			if (this.DisplayName == other.DisplayName)
			{
				return string.Compare(this.Number, other.Number);
			}
			return string.Compare(this.DisplayName, other.DisplayName);
		}
		#endregion
	}
}
