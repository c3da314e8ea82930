/*
 * Shows one product page in an in-app WebView. OnCreate reads the URL from the intent's "key"
 * extra, which must hold a JSON-encoded string, and loads it with JavaScript on. The nested
 * HelloWebViewClient keeps followed links inside the same view, and Webview reuses it. The Back
 * key walks the page history; a Back press that reaches the activity closes an open drawer first.
 * The drawer starts MainActivity, ImgDownloaderActivity or Webview through menu_num, a 200 ms
 * delay and a post to the main thread, and the ad banner follows the activity lifecycle.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Navigation;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Android.Graphics.Bitmap;
using Android.Webkit;
using Android.Gms.Ads;
using Java.Util;
using Windows;

namespace Shpee_Link_Shortener
{
    [Activity(Icon = "@drawable/icon", Theme = "@style/MyToolbar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class Product : AppCompatActivity, NavigationView.IOnNavigationItemSelectedListener
    {
        /// <summary>
        /// Destination code read by OpenNewLayout: 1 starts MainActivity, 2 ImgDownloaderActivity
        /// and 3 Webview. This numbering differs from the other activities'.
        /// </summary>
        public int menu_num = 0;
        /// <summary>
        /// Computed by treating the screen's dpi as a dp value. At 440 dpi the density factor is
        /// 440 / 160 = 2.75, so this holds 1210.
        /// </summary>
        public int ScreenPixels;
        protected AdView mAdView;
        [Obsolete]
        protected InterstitialAd mInterstitialAd;

        [Obsolete]
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.product);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Product WebPage";

            var drawer = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
            AndroidX.AppCompat.App.ActionBarDrawerToggle toggle = new AndroidX.AppCompat.App.ActionBarDrawerToggle(this, drawer, toolbar, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
            drawer.AddDrawerListener(toggle);
            toggle.SyncState();

            Google.Android.Material.Navigation.NavigationView navigationView = FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.nav_view);
            navigationView.SetNavigationItemSelectedListener(this);

            mAdView = FindViewById<AdView>(Resource.Id.adView);
            AdRequest adRequest = new AdRequest.Builder().Build();
            mAdView.LoadAd(adRequest);

            DisplayMetrics outMetrics = Android.App.Application.Context.Resources.DisplayMetrics;

            float ScreenDensity;
            // Read from the application context's display metrics. Only whole dpi values are kept.
            ScreenDensity = (int)outMetrics.DensityDpi;
            ScreenPixels = DpToPixels(this.ApplicationContext, ScreenDensity);

            // The extra is JSON, so the URL arrives wrapped in quotes, and
            // DeserializeObject<string> removes them and any escapes.
            var link = JsonConvert.DeserializeObject<string>(this.Intent.GetStringExtra("key"));

            Android.Webkit.WebView wvWebBrowser = FindViewById<Android.Webkit.WebView>(Resource.Id.webView1);
            wvWebBrowser.Settings.JavaScriptEnabled = true;
            wvWebBrowser.SetWebViewClient(new HelloWebViewClient());
            wvWebBrowser.LoadUrl(link);
        }

        /// <summary>
        /// Loads every requested URL into the same view and returns true, so followed links stay in
        /// the app instead of opening elsewhere.
        /// </summary>
        public class HelloWebViewClient : WebViewClient
        {
            [Obsolete]
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                view.LoadUrl(url);
                return true;
            }
        }

        /// <summary>
        /// Pauses, resumes and destroys the banner along with the activity. The null checks cover a
        /// banner that was never assigned.
        /// </summary>
        protected override void OnPause()
        {
            if (mAdView != null)
            {
                mAdView.Pause();
            }
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (mAdView != null)
            {
                mAdView.Resume();
            }
        }

        protected override void OnDestroy()
        {
            if (mAdView != null)
            {
                mAdView.Destroy();
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Back goes to the previous page while the WebView has history. Only when it has none does
        /// the key reach the default handling.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            Android.Webkit.WebView wvWebBrowser = FindViewById<Android.Webkit.WebView>(Resource.Id.webView1);

            if ((keyCode == Keycode.Back) && wvWebBrowser.CanGoBack())
            {
                wvWebBrowser.GoBack();
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// nav_product sets 1, nav_conversion 2 and nav_webbrowser 3. rate_us opens the store page
        /// without waiting for the result. The drawer is closed after any item.
        /// </summary>
        [Obsolete]
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            if (id == Resource.Id.nav_product)
            {
                menu_num = 1;
                OpenActivity();
            }
            else if (id == Resource.Id.nav_conversion)
            {
                menu_num = 2;
                OpenActivity();
            }
            else if (id == Resource.Id.nav_webbrowser)
            {
                menu_num = 3;
                OpenActivity();
            }
            else if (id == Resource.Id.rate_us)
            {
                _ = OpenBrowser(new Uri("https://play.google.com/store/apps/details?id=com.syleren.shpeelink"));
            }

            var drawer = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
            drawer.CloseDrawer((int)GravityFlags.Start);
            return true;
        }

        public async Task OpenBrowser(Uri uri)
        {
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                // An unexpected error occured. No browser may be installed on the device.
            }
        }

        /// <summary>
        /// Returns at the delay, letting the caller close the drawer before OpenNewLayout runs.
        /// </summary>
        public async void OpenActivity()
        {
            await System.Threading.Tasks.Task.Delay(200);
            await OpenNewLayout();

        }

        /// <summary>
        /// Posts the Intent to the main thread, so newReq completes once the work is queued. An
        /// unmatched menu_num starts nothing and still returns true.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> OpenNewLayout()
        {
            try
            {
                var newReq = System.Threading.Tasks.Task.Run(() =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {



                        if (menu_num == 2)
                        {
                            Intent otherActivity = new Intent(this, typeof(ImgDownloaderActivity));
                            StartActivity(otherActivity);
                        }
                        else if (menu_num == 1)
                        {
                            Intent otherActivity = new Intent(this, typeof(MainActivity));
                            StartActivity(otherActivity);
                        }
                        else if (menu_num == 3)
                        {
                            Intent otherActivity = new Intent(this, typeof(Webview));
                            StartActivity(otherActivity);
                        }
                    });
                });

                await newReq;

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// An open drawer takes the Back press. Otherwise the default handling finishes the
        /// activity, which NoHistory has kept off the back stack.
        /// </summary>
        public override void OnBackPressed()
        {

            var drawer = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
            if (drawer.IsDrawerOpen((int)GravityFlags.Start))
            {
                drawer.CloseDrawer((int)GravityFlags.Start);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Multiplies the dp value by the display's density factor (dpi / 160) and truncates the
        /// result. For example, 10.5 dp at factor 2.75 is 28.875, which gives 28 px.
        /// </summary>
        public static int DpToPixels(Context context, float valueInDp)
        {
            DisplayMetrics metrics = context.Resources.DisplayMetrics;
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }

    }
}
