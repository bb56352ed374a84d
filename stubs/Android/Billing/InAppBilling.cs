// Stand-in for the Xamarin.InAppBilling component (Google Play in-app billing): a connection to the billing
// service, a purchase request answered through the activity's OnActivityResult, and the query of owned products.
// The Google account here owns nothing and buys nothing: every purchase answers "not purchased", unless a test
// itself calls InAppBillingHandler.SetPurchased.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using AndroidStandIn;

namespace Xamarin.InAppBilling
{
    public static partial class ItemType
    {
        public const string Product = "inapp";
    }

    public partial class Purchase : Java.Lang.Object
    {
        public string ProductId { get; set; }
    }

    public partial class InAppBillingServiceConnection : Java.Lang.Object
    {
        readonly Activity activity;

        public InAppBillingServiceConnection(Activity activity) { this.activity = activity; }

        public event Action OnConnected;
        public bool Connected { get; private set; }
        public InAppBillingHandler BillingHandler { get; private set; }

        /// <summary>Binds to the billing service; OnConnected follows on the UI thread.</summary>
        public void Connect() => UiThread.PostLater(() =>
        {
            BillingHandler = new InAppBillingHandler(activity);
            Connected = true;
            OnConnected?.Invoke();
        });

        public void Disconnect()
        {
            Connected = false;
            BillingHandler = null;
        }
    }

    public partial class InAppBillingHandler : Java.Lang.Object
    {
        const int PurchaseRequestCode = 1001;
        const string ExtraProductId = "productId";
        static readonly HashSet<string> owned = new HashSet<string>();
        readonly Activity activity;

        internal InAppBillingHandler(Activity activity) { this.activity = activity; }

        public event Action<Purchase> OnProductPurchased;

        /// <summary>For tests only: the account owns (or no longer owns) the product.</summary>
        public static void SetPurchased(string productId, bool purchased)
        {
            lock (owned) { if (purchased) owned.Add(productId); else owned.Remove(productId); }
        }

        public IList<Purchase> GetPurchases(string itemType)
        {
            lock (owned) return owned.Select(id => new Purchase { ProductId = id }).ToList();
        }

        /// <summary>Google Play's purchase dialog; its answer comes back through the activity's OnActivityResult.</summary>
        public void BuyProduct(string productId, string itemType, string developerPayload)
        {
            bool bought;
            lock (owned) bought = owned.Contains(productId);
            Device.Log("billing", productId + (bought ? " purchased" : " not purchased"));
            var data = new Intent().PutExtra(ExtraProductId, productId);
            UiThread.PostLater(() => ActivityThread.ActivityResult(activity, PurchaseRequestCode, bought ? Result.Ok : Result.Canceled, data));
        }

        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == PurchaseRequestCode && resultCode == Result.Ok)
                OnProductPurchased?.Invoke(new Purchase { ProductId = data.GetStringExtra(ExtraProductId) });
        }
    }

    public static partial class Resource
    {
        public static partial class String
        {
            public static int library_name;
        }
    }
}
