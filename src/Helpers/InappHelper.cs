/*
 * Keeps one billing service connection, shared by all calls, and holds work back until it is
 * connected. WhenConnected creates and connects the connection on first use, runs the action at
 * once if it is already connected, or adds it to OnConnected while it is still connecting. Both a
 * finished purchase and, on resume, a query of owned products raise ProductPurchaseCompleted for
 * the Gold product. That query is skipped when the app already runs as Gold.
 * ProductPurchaseCompleted has to be assigned before OnResume or MakeInappPurchase is used, since
 * it is invoked directly.
 */
using System.Linq;
using Android.App;
using Android.Content;
using RalreNor.Screens;
using Xamarin.InAppBilling;

namespace RalreNor.Helpers
{
    /// <summary>
    /// Google Play in-app purchase of the Gold edition: the purchase itself, and the check of the products
    /// the user owns (a purchase made elsewhere is found on resume).
    /// </summary>
    public static class InappHelper
    {
        private const string GOLD_PRODUCT_ID = "gold_edition";

        public static VoidMethodHandler ProductPurchaseCompleted;

        private static InAppBillingServiceConnection serviceConnection;

        public static void OnResume()
        {
            WhenConnected(CheckOwnedProducts);
        }

        public static void MakeInappPurchase()
        {
            WhenConnected(() => serviceConnection.BillingHandler.BuyProduct(GOLD_PRODUCT_ID, ItemType.Product, string.Empty));
        }

        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A result that arrives with no connected session is dropped.
            if (serviceConnection != null && serviceConnection.Connected)
                serviceConnection.BillingHandler.HandleActivityResult(requestCode, resultCode, data);
        }

        public static void DestroyServiceConnection()
        {
            if (serviceConnection != null)
                serviceConnection.Disconnect();
            // Set to null even after Disconnect, so the next WhenConnected builds a fresh
            // connection with its handlers.
            serviceConnection = null;
        }

        private static void WhenConnected(System.Action action)
        {
            if (serviceConnection == null)
            {
                var connection = new InAppBillingServiceConnection(Microsoft.Xna.Framework.Game.Activity);
                // This handler is registered before the action, so the purchase handler is
                // attached before a queued BuyProduct runs.
                connection.OnConnected += () => connection.BillingHandler.OnProductPurchased += ProductPurchased;
                connection.OnConnected += action;
                serviceConnection = connection;
                connection.Connect();
            }
            else if (serviceConnection.Connected)
                action();
            else
                serviceConnection.OnConnected += action;
        }

        private static void CheckOwnedProducts()
        {
            if (Engine.AppEdition == Engine.AppEditionType.Gold)
                return;

            if (serviceConnection.BillingHandler.GetPurchases(ItemType.Product).Any(p => p.ProductId == GOLD_PRODUCT_ID))
                ProductPurchaseCompleted();
        }

        private static void ProductPurchased(Purchase purchase)
        {
            if (purchase.ProductId == GOLD_PRODUCT_ID)
                ProductPurchaseCompleted();
        }
    }
}
