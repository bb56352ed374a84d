// The rules the message, notification and apps adapters carry for their jobs (reading SMS, drafts, home banners,
// launching and keeping favourite apps) and the navigation of the tutorial and upgrade screens.
// Each test gets its own device folder: its SMS/contacts database, app files and settings.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using AndroidStandIn;
using Microsoft.Xna.Framework;
using RalreNor.DataLayer;
using RalreNor.DataLayer.ComparableItems;
using RalreNor.Helpers;
using RalreNor.Screens;
using RalreNor.Screens.Big.MenuScreens;
using Xunit;

namespace RalreNor.Tests
{
    /// <summary>
    /// One collection, so these tests never run in parallel: they share the static Device,
    /// Container and Engine state.
    /// </summary>
    [Collection("Device")]
    public class AdapterTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh folder.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("ralrenor-adapters").FullName;
        readonly AndroidGameActivity activity;

        public AdapterTests()
        {
            File.WriteAllText(Path.Combine(dir, "device.ini"), "sdk=22\n"); // before Android 6: no runtime permissions
            Device.DataDir = dir;
            StartApp();
            // Game.Activity is null until some activity has been built; the first test builds one
            // (its constructor sets Current) and later tests reuse it.
            activity = (AndroidGameActivity)Game.Activity ?? new AndroidGameActivity();
            // Container is static, so each test sets its own contacts adapter rather than keep
            // another test's.
            Container.ContAdapter = new ContactsAdapter(activity);
        }

        // what a new process of the app starts with: no settings object yet
        static void StartApp() =>
            typeof(IsolatedStorageSettings).GetField("applicationSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        void Write(string file, params string[] lines) => File.WriteAllLines(Path.Combine(dir, file), lines);

        [Fact]
        public void InboxIsReadNewestFirstWithContactNamesAndReadState()
        {
            Write("contacts.txt", "Anna|+420 777 111 222");
            // Both inbox numbers from 777111222 are Anna's, with and without the country code, and
            // the contact's number has spaces. The fourth field is the read flag, and the sent row
            // must stay out of the inbox.
            Write("sms.txt", "inbox|777111222|2024-05-01 08:00|1|old", "inbox|+420777111222|2024-05-03 09:30|0|newest",
                "sent|555|2024-05-04 10:00|1|mine", "inbox|555|2024-05-02 12:00|1|middle");
            var adapter = new MessageAdapter(activity);

            adapter.FillInboxList();

            // Ordered by date: 05-03 "newest", 05-02 "middle", 05-01 "old".
            Assert.Equal(new[] { "newest", "middle", "old" }, adapter.InboxList.Select(m => m.Text));
            Assert.Equal(new[] { "Anna", "555", "Anna" }, adapter.InboxList.Select(m => m.DisplayName));
            Assert.Equal(new[] { false, true, true }, adapter.InboxList.Select(m => m.IsRead));
            // Duration makes the difference absolute, so the time may be off by up to a second
            // either way.
            Assert.InRange((adapter.InboxList[0].Time - new DateTime(2024, 5, 3, 9, 30, 0)).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void NewMessageIsListedOnceTheStoreReportsAChange()
        {
            Write("sms.txt", "sent|555|2024-05-01 08:00|1|first");
            var adapter = new MessageAdapter(activity);
            adapter.FillSentList();
            var values = new ContentValues();
            values.Put("address", "555");
            values.Put("body", "second");
            activity.ContentResolver.Insert(Android.Net.Uri.Parse("content://sms/sent"), values);

            // The rule under test: the inserted row shows up in the list built after the change is
            // reported.
            adapter.MessagesWereUpdated();
            adapter.FillSentList();

            // The inserted row carries no date, yet it must come before the one dated 2024-05-01.
            Assert.Equal(new[] { "second", "first" }, adapter.SentList.Select(m => m.Text));
        }

        [Fact]
        public void DraftIsSavedOnceAndReadBack()
        {
            var adapter = new MessageAdapter(activity);

            adapter.SaveMessageToPhone(SMSMessage.GenerateMessageToSave("See you\nat five", "555", "Bob"), false, false);
            // The same draft saved twice must still give one entry, and the empty one below must
            // give none.
            adapter.SaveMessageToPhone(SMSMessage.GenerateMessageToSave("See you\nat five", "555", "Bob"), false, false); // saved again
            adapter.SaveMessageToPhone(SMSMessage.GenerateMessageToSave("", "555", "Bob"), false, false);
            adapter.FillSavedList();

            var draft = Assert.Single(adapter.SavedList);
            Assert.Equal("See you\nat five", draft.Text);
            Assert.Equal(("555", "Bob", MessageListScreen.MessageType.Saved), (draft.ContactNumber, draft.DisplayName, draft.Type));
            // A draft is kept as a file of its own in the device folder.
            Assert.True(draft.IsSavedMessage && File.Exists(draft.SavedFilePath));
        }

        [Fact]
        public void BannerOfAnIncomingMessageGoesWhenTheMessageIsRead()
        {
            Write("sms.txt", "inbox|555|2024-05-01 08:00|1|older", "inbox|555|2024-05-02 08:00|0|hello", "inbox|666|2024-05-03 08:00|0|other");
            Container.MsgAdapter = new MessageAdapter(activity);
            var notifications = new NotificationAdapter();
            // as IncomingSMSReceiver builds them: sender not in contacts, no id yet
            var hello = new SMSMessage { ContactID = -1, ContactNumber = "555", DisplayName = "555", Text = "hello" };
            var other = new SMSMessage { ContactID = -1, ContactNumber = "666", DisplayName = "666", Text = "other" };
            notifications.AddUnreadMessage(other);
            notifications.AddUnreadMessage(hello);

            // MessageDetailScreen opening the unread message
            hello.MessageID = Container.MsgAdapter.GetLastReceivedMessageByContactID(hello.ContactID, hello.ContactNumber).MessageID;
            // The id came from the newest message of 555, so it is "hello" and not the earlier,
            // already read "older".
            notifications.RemoveUnreadMessage(hello.MessageID);

            Assert.Equal("hello", Container.MsgAdapter.InboxList.Single(m => m.MessageID == hello.MessageID).Text);
            // Only the other sender's banner is left.
            Assert.Equal("666", Assert.Single(notifications.Notifications).Title);
        }

        [Fact]
        public void FavouriteAppsAreKeptAcrossRestartsWhileInstalled()
        {
            Write("apps.txt", "org.example.radio|Radio", "org.example.mail|Mail", Device.PackageName + "|RalreNor", "org.example.bank|Bank");
            var apps = new AppsAdapter(activity, null);
            apps.FillAllAppsList();
            foreach (var package in new[] { "org.example.radio", "org.example.mail", "org.example.bank" })
            {
                apps.FavsAppList.Add(apps.GetAppInfoFromPackageName(package)); // AppAddNewScreen
                // Saved after each addition, so storage always holds the whole list so far.
                apps.SaveFavoriteAppsToStorage();
            }
            apps.RemovePackageFromFavorites("org.example.radio"); // AppEditScreen

            // Sorted by name, without the app's own package. Radio is still listed, because
            // dropping a favourite does not uninstall it.
            Assert.Equal(new[] { "Bank", "Mail", "Radio" }, apps.AllAppList.Select(a => a.AppName));
            // Clears the settings object, so the favourites below can only come from storage. Bank
            // is no longer installed and Radio is no longer a favourite, which leaves Mail.
            StartApp();
            Write("apps.txt", "org.example.radio|Radio", "org.example.mail|Mail");
            var again = new AppsAdapter(activity, null);
            again.FillFavoriteAppsList();
            Assert.Equal(new[] { "Mail" }, again.FavsAppList.Select(a => a.AppName));
        }

        [Fact]
        public void TappingAnAppStartsItsLauncherActivity()
        {
            Write("apps.txt", "org.example.mail|Mail");
            var apps = new AppsAdapter(activity, null);
            var hook = Host.StartActivity;
            var started = new System.Collections.Generic.List<Intent>();
            // Host.StartActivity is static; the finally puts the previous hook back for the other
            // tests.
            Host.StartActivity = (c, i) => started.Add(i);
            try
            {
                apps.StartApplicationActivity("org.example.mail");
                // A package that is not installed must start nothing, hence Assert.Single.
                apps.StartApplicationActivity("org.example.gone");
            }
            finally
            {
                Host.StartActivity = hook;
            }

            var intent = Assert.Single(started);
            Assert.Equal(("org.example.mail", Intent.ActionMain), (intent.Package, intent.Action));
        }

        [Fact]
        public void AppIconIsCachedAsAFile()
        {
            Write("apps.txt", "org.example.mail|Mail");
            Directory.CreateDirectory(Path.Combine(dir, "icons"));
            // Width and height differ (2 by 3), so a swap would fail the size check.
            var icon = Android.Graphics.Bitmap.CreateBitmap(2, 3, Android.Graphics.Bitmap.Config.Argb8888);
            using (var file = File.Create(Path.Combine(dir, "icons", "org.example.mail.png")))
                icon.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, file);

            using (var game = new Game())
            {
                // MonoGame's GraphicsDeviceManager registers itself in game.Services when it is
                // built, and CreateDevice makes a device without running the game.
                new GraphicsDeviceManager(game);
                ((IGraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
                var apps = new AppsAdapter(activity, game.GraphicsDevice);
                apps.FillAllAppsList();
                apps.SaveAppIconTexturesToFileCache(apps.AllAppList, apps.LockAllApps);
                // With the source icons gone, the texture can only come from the file cache.
                Directory.Delete(Path.Combine(dir, "icons"), true);

                var texture = apps.LoadCachedIcon(apps.AllAppList[0], false);

                Assert.Equal((2, 3), (texture.Width, texture.Height));
                // A second load must return the same texture instance, not a new one.
                Assert.Same(texture, apps.LoadCachedIcon(apps.AllAppList[0], false));
            }
        }

        [Fact]
        public void LastTutorialPageLeadsHomeAndIsNotShownAgain()
        {
            using (var game = new Game())
            {
                new GraphicsDeviceManager(game);
                ((IGraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager))).CreateDevice();
                game.Content.RootDirectory = "Content";
                // Engine's size and scale are static; the last line of this block puts back 320 by
                // 480 at scale 1.
                Engine.ScreenSize = new Point(480, 800);
                Engine.Scale = 1.5f;
                Engine.Sprites = new SpriteHelper(480, 320, game.Content, game.GraphicsDevice);
                Engine.Fonts = new Helpers.FontHelpers.FontHelper(game.Content);
                Engine.Lang = new LanguageHelper();
                Container.BigScreens.Clear();
                Container.SmallScreens.Clear();
                var home = new RalreNor.Screens.Big.BigPrototypeScreen(Container.GetID(Container.Type.SmallDefault), null);
                Container.SmallScreens.Add(home.ID, home);
                // as Container.InitializeScreens builds them
                var pages = new[]
                {
                    new TutorialScreen(Container.GetID(Container.Type.Tutorial1), "", new TutorialScreen.TutorialObject("tutorial1", "Welcome", "", Container.Type.Tutorial2, null, 1)),
                    new TutorialScreen(Container.GetID(Container.Type.Tutorial2), "", new TutorialScreen.TutorialObject("tutorial2", "Calls", "", Container.Type.Tutorial3, Container.Type.Tutorial1, 2)),
                    new TutorialScreen(Container.GetID(Container.Type.Tutorial3), "", new TutorialScreen.TutorialObject("tutorial3", "Help", "", Container.Type.SmallDefault, Container.Type.Tutorial2, 3)),
                };
                foreach (var page in pages) Container.BigScreens.Add(page.ID, page);
                foreach (var page in pages) { page.Initialize(); page.LoadContent(game.Content); }
                bool wentToSmallScreen = false;
                pages[2].ChangeToSmallEvent += back => wentToSmallScreen = true;
                // The tutorial is still due before the start button is used.
                Assert.True(Engine.ShowIntroTutorial());

                // the "start" button, first of the two at the bottom
                var button = new Vector2(6 + 20, Engine.GetBaseHeight() - 2 * 52 - 6 + 20) * Engine.Scale;
                // Point (26, base height - 90) at scale 1.5, for example x = 26 * 1.5 = 39. A
                // press and a release make one tap.
                pages[2].TouchPressedFromKeypad(button);
                pages[2].TouchReleased(button);

                Assert.True(wentToSmallScreen);
                Assert.Same(home, Container.SelectedSmall);
                // Finishing the last page is recorded, so the tutorial is not due any more.
                Assert.False(Engine.ShowIntroTutorial());
                (Engine.ScreenSize, Engine.Scale) = (new Point(320, 480), 1f);
            }
        }

        [Fact]
        public void NavigationAskedWhileABigScreenIsShownGoesThroughTheUpgradeScreen()
        {
            // e.g. "read_message" of the SMS pop-up over the menu
            var upgrade = new UpgradeScreen(Container.GetID(Container.Type.Upgrade), "info");
            var detail = new RalreNor.Screens.Big.BigPrototypeScreen(Container.GetID(Container.Type.MessageDetail), null);
            Container.BigScreens.Clear();
            Container.BigScreens.Add(upgrade.ID, upgrade);
            Container.BigScreens.Add(detail.ID, detail);
            Container.SelectedBig = upgrade;
            // The test's own handler does the switch, so the assertions see where the upgrade
            // screen sent the navigation.
            upgrade.SwitchBigEvent += (id, back) => Container.SelectedBig = Container.BigScreens[id];
            // Animator state BigScreen is the case in which navigation has to pass through the
            // upgrade screen.
            Container.anim.State = Helpers.Animator.StateType.BigScreen;
            var sms = new SMSMessage { Text = "hello" };

            Container.NavigateToScreenDirect(Container.Type.MessageDetail, sms);

            Assert.Same(detail, Container.SelectedBig);
            // The message reaches the detail screen as its Tag.
            Assert.Same(sms, detail.Tag);
        }
    }
}
