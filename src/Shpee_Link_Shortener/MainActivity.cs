/*
 * Shows the product name, link and four images saved in Preferences, and gives a navigation drawer
 * that leads to the app's other screens. OnCreate sets up the toolbar and drawer, registers this
 * activity as the drawer's item listener, and fills the views from the keys ia_pname, ia_plink and
 * ia_imgbytes1 to ia_imgbytes4. The product button hands the saved link to Product as a JSON
 * string extra. Drawer items store a choice in menu_num, then OpenActivity starts the matching
 * activity on the main thread after a short delay. The rate item opens a store page in a browser
 * instead.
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
using Google.Android.Material.Navigation;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Windows;

namespace Shpee_Link_Shortener
{
    [Activity(Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/MyToolbar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true, MainLauncher = true)]
    public class MainActivity : AppCompatActivity, NavigationView.IOnNavigationItemSelectedListener
    {
        /// <summary>
        /// Written by OnNavigationItemSelected (2 or 3) and read later on the main thread by
        /// OpenNewLayout; any other value, including the initial 0, starts nothing.
        /// </summary>
        public int menu_num = 0;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials needs this before Preferences, Browser or MainThread are used by
            // the code below.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.main);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Product";

            var drawer = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
            AndroidX.AppCompat.App.ActionBarDrawerToggle toggle = new AndroidX.AppCompat.App.ActionBarDrawerToggle(this, drawer, toolbar, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
            drawer.AddDrawerListener(toggle);
            // Matches the toolbar's drawer icon to the drawer's current open or closed state.
            toggle.SyncState();

            Google.Android.Material.Navigation.NavigationView navigationView = FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.nav_view);
            navigationView.SetNavigationItemSelectedListener(this);

            var pname = FindViewById<TextView>(Resource.Id.pname);
            // A missing key yields the empty default, so before anything is saved both texts are
            // blank.
            pname.Text = Preferences.Get("ia_pname", "");
            var plink = FindViewById<TextView>(Resource.Id.plink);
            plink.Text = Preferences.Get("ia_plink", "");

            ShowImage(FindViewById<ImageView>(Resource.Id.pimg1), 1);
            ShowImage(FindViewById<ImageView>(Resource.Id.pimg2), 2);
            ShowImage(FindViewById<ImageView>(Resource.Id.pimg3), 3);
            ShowImage(FindViewById<ImageView>(Resource.Id.pimg4), 4);

            Android.Widget.Button bproduct = FindViewById<Android.Widget.Button>(Resource.Id.product_button);
            bproduct.Click += (e, x) => {
                Intent otherActivity = new Intent(this, typeof(Product));
                // Serializing a string gives a quoted JSON literal, e.g. the link abc becomes
                // "abc" with its quotes, so Product must deserialize the extra to get the bare
                // link back.
                otherActivity.PutExtra("key", JsonConvert.SerializeObject(Preferences.Get("ia_plink", "")));
                StartActivity(otherActivity);
            };
        }

        private void ShowImage(ImageView image, int x)
        {
            // An unset slot decodes "" to an empty array, for which DecodeByteArray gives null, so
            // that image view stays empty.
            byte[] imageBytes = Base64.Decode(Preferences.Get("ia_imgbytes" + x.ToString(), ""), Base64Flags.Default);
            Bitmap imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
            image.SetImageBitmap(imageBitmap);
        }

        public bool OnNavigationItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            // Ids other than these three only close the drawer.
            if (id == Resource.Id.nav_conversion)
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
                // The task is discarded; OpenBrowser catches its own exceptions, so nothing comes
                // back here.
                _ = OpenBrowser(new Uri("https://play.google.com/store/apps/details?id=com.syleren.shpeelink"));
            }

            var drawer = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
            // Runs before the new activity starts, because OpenActivity returns to this method at
            // its first await; returning true marks the item as handled.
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
        /// async void: callers cannot await it, and the 200 ms delay runs after
        /// OnNavigationItemSelected has already closed the drawer.
        /// </summary>
        public async void OpenActivity()
        {
            await System.Threading.Tasks.Task.Delay(200);
            await OpenNewLayout();
        }

        private async System.Threading.Tasks.Task<bool> OpenNewLayout()
        {
            try
            {
                // The pool task only posts the work to the main thread, so awaiting it finishes
                // once the post is queued, not once the activity has started; true is returned
                // then.
                var newReq = System.Threading.Tasks.Task.Run(() =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // menu_num is read when the posted work runs, so it holds the latest
                        // selection at that time.
                        if (menu_num == 2)
                        {
                            Intent otherActivity = new Intent(this, typeof(ImgDownloaderActivity));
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

    }
}
