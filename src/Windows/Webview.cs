/*
 * Opens the Shopee home page in an in-app browser with JavaScript on. It reuses
 * Product.HelloWebViewClient so followed links stay in the view, and the Back key walks the page
 * history before leaving. The drawer leads to MainActivity or ImgDownloaderActivity through
 * menu_num, a 200 ms delay and a post to the main thread, or to the store page. The class sits in
 * the Windows namespace, which the other activities import to reach it.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using Google.Android.Material.Navigation;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Shpee_Link_Shortener;

namespace Windows
{
    [Activity(Icon = "@drawable/icon", Theme = "@style/MyToolbar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class Webview : AppCompatActivity, NavigationView.IOnNavigationItemSelectedListener
    {
        /// <summary>
        /// 1 starts MainActivity and 2 starts ImgDownloaderActivity. nav_webbrowser has no code
        /// here, so choosing it only closes the drawer.
        /// </summary>
        public int menu_num = 0;

        /// <summary>
        /// Unlike Product and ImgDownloaderActivity, no ad banner is loaded and no intent extra is
        /// read.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.webview);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Web Browser";

            var drawer = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
            AndroidX.AppCompat.App.ActionBarDrawerToggle toggle = new AndroidX.AppCompat.App.ActionBarDrawerToggle(this, drawer, toolbar, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
            drawer.AddDrawerListener(toggle);
            toggle.SyncState();

            Google.Android.Material.Navigation.NavigationView navigationView = FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.nav_view);
            navigationView.SetNavigationItemSelectedListener(this);

            Android.Webkit.WebView wvWebBrowser = FindViewById<Android.Webkit.WebView>(Resource.Id.webView1);
            wvWebBrowser.Settings.JavaScriptEnabled = true;
            wvWebBrowser.SetWebViewClient(new Product.HelloWebViewClient());
            // The start page is fixed; Back walks history from here.
            wvWebBrowser.LoadUrl("https://shopee.ph");
        }

        /// <summary>
        /// Back is consumed while there is page history. From the start page it falls through to
        /// the default handling.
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
        /// nav_product sets 1 and nav_conversion sets 2. rate_us runs without waiting. The drawer
        /// closes after any item, and true shows the tapped item as selected.
        /// </summary>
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
        /// Returns at its first await, so the caller closes the drawer during the 200 ms delay, and
        /// the activity starts afterwards.
        /// </summary>
        public async void OpenActivity()
        {
            await System.Threading.Tasks.Task.Delay(200);
            await OpenNewLayout();
        }

        /// <summary>
        /// menu_num is read when the posted code runs on the main thread, not when the item was
        /// tapped. True means the Intent work was queued; an unmatched code starts nothing.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> OpenNewLayout()
        {
            try
            {
                var newReq = System.Threading.Tasks.Task.Run(() =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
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
        /// Closes an open drawer instead of leaving. Otherwise the press goes to the default
        /// handling.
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
    }
}
