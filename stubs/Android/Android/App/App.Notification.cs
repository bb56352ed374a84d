// Stand-in for Android.App.Notification (built with its Builder), Service.StartForeground and Context.StartService.
// Of a service in the foreground a person sees its notification in the status bar: the stand-in logs it.
using Android.Content;
using AndroidStandIn;

namespace Android.App
{
    public partial class Notification : Java.Lang.Object
    {
        public int Icon { get; private set; }

        public sealed partial class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder SetSmallIcon(int icon) { notification.Icon = icon; return this; }

            public Notification Build() => notification;
        }
    }

    public abstract partial class Service
    {
        public void StartForeground(int id, Notification notification) =>
            Device.Log("service", GetType().Name + " runs in the foreground: notification " + id + " with icon " + ResourceIds.NameOf(notification.Icon).Name + " in the status bar");
    }
}

namespace Android.Content
{
    public abstract partial class Context
    {
        public virtual ComponentName StartService(Intent service)
        {
            Services.Start(this, service);
            return service.Component;
        }
    }
}
