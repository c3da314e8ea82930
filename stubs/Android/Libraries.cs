// Stand-in for AndroidX (AppCompat, DrawerLayout), Material's NavigationView, Play Services Ads and
// Xamarin.Essentials: only the types and members that Shpee Link Shortener calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class ActionBar
    {
        public string Title { get; set; }
    }

    public class AppCompatActivity : Activity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// Ignores the toolbar and gives a new, empty action bar, whereas AppCompat makes that
        /// toolbar the action bar.
        /// </summary>
        public void SetSupportActionBar(Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class ActionBarDrawerToggle : global::AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(Activity activity, global::AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) { }

        public void SyncState() { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : View { }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : View
    {
        public interface IDrawerListener { }

        internal bool Open;

        public void AddDrawerListener(IDrawerListener listener) { }

        /// <summary>
        /// Gravity is ignored: one flag stands for every drawer, unlike AndroidX, which checks the
        /// drawer at that gravity.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => Open;

        public void CloseDrawer(int gravity) => Open = false;
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationView : View
    {
        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }

        internal readonly List<MenuItem> Items = new List<MenuItem>();
        internal IOnNavigationItemSelectedListener Listener;

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => Listener = listener;

        internal class MenuItem : IMenuItem
        {
            public int ItemId { get; set; }
            public string Title;
        }
    }
}

namespace Android.Gms.Ads
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    // Shows no ad: records what the screen asks of it.
    public class AdView : View
    {
        string log = "";

        public void LoadAd(AdRequest request) => log += " load";

        public void Pause() => log += " pause";

        public void Resume() => log += " resume";

        public void Destroy() => log += " destroy";

        public override string ToString() => base.ToString() + log;
    }

    public class InterstitialAd { }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }
    }

    public static class Preferences
    {
        /// <summary>
        /// Values live only in this process's memory, whereas Xamarin.Essentials keeps them in the
        /// app's shared preferences, which outlast the process.
        /// </summary>
        static readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();

        public static string Get(string key, string defaultValue) => values.GetValueOrDefault(key, defaultValue);

        public static void Set(string key, string value) => values[key] = value;
    }

    public static class MainThread
    {
        // Posts the action, as from a pool thread on Android: it runs later, the caller goes on.
        public static void BeginInvokeOnMainThread(Action action) => ThreadPool.QueueUserWorkItem(_ => action());
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Device.Open(uri);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess { None = 1, Internet = 4 }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; internal set; } = NetworkAccess.Internet;
    }
}
