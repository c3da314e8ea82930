/*
 * Takes a product link typed by the user and turns it into product data along one of two paths.
 * Links on the Lazada domain are fetched and scraped on the device, and the scraped fields are
 * posted to the link helper. Every other accepted link is passed to the helper's Shopee endpoint
 * as a query value. Both paths parse the helper's <br>-separated reply into the static Pname,
 * Plink and Pimg1 to Pimg4, save name and link in Preferences, and return the reply or a marker
 * string. CheckLink turns that string into a dialog, or calls showData to download the images and
 * then starts MainActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Navigation;
using Android.Webkit;
using Android.Widget;
using Xamarin.Essentials;
using Newtonsoft.Json;
using System.Net.Http;
using Android.Gms.Ads;
using Android.Util;
using System.IO;
using System.Threading.Tasks;
using Android.Views;
using Android.Views.InputMethods;
using Android.Graphics;
using Windows;

namespace Shpee_Link_Shortener
{
    /// <summary>
    /// Body of the Lazada POST. JsonConvert writes these properties under their own names, so
    /// renaming one changes the JSON key the helper receives.
    /// </summary>
    public class myProduct
    {
        public string pname { get; set; }
        public string plink { get; set; }
        public string pprice { get; set; }
        public string img1 { get; set; }
        public string img2 { get; set; }
        public string img3 { get; set; }
        public string img4 { get; set; }
    }

    /// <summary>
    /// NoHistory keeps this activity off the back stack, so once CheckLink or the drawer starts
    /// another activity, Back does not return here.
    /// </summary>
    [Activity(Icon = "@drawable/icon", Theme = "@style/MyToolbar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, NoHistory = true)]
    public class ImgDownloaderActivity : AppCompatActivity, NavigationView.IOnNavigationItemSelectedListener
    {
        /// <summary>
        /// Filled from the helper reply by whichever fetch ran last. They are static, so they
        /// outlive this activity instance. Each fetch resets all six to empty before parsing, so a
        /// shorter reply does not leave values from an earlier product.
        /// </summary>
        public static string Pname;
        public static string Plink;
        public static string Pimg1;
        public static string Pimg2;
        public static string Pimg3;
        public static string Pimg4;
        /// <summary>
        /// Decoded images for slots 1 to 4. Each fetch sets them to null and showData fills them. A
        /// slot stays null where it had no URL or its download failed.
        /// </summary>
        public Bitmap Bimg1;
        public Bitmap Bimg2;
        public Bitmap Bimg3;
        public Bitmap Bimg4;
        protected AdView mAdView;
        [Obsolete]
        protected InterstitialAd mInterstitialAd;
        /// <summary>
        /// Destination code read by OpenNewLayout: 1 opens Webview and 2 opens MainActivity. The
        /// codes are local to this class, since Product and Webview number the same menu items
        /// differently.
        /// </summary>
        public int menu_num = 0;

        /// <summary>
        /// Raw text of the link field, captured again at each CheckLink call and read by nothing
        /// else.
        /// </summary>
        private string inputLink;

        /// <summary>
        /// Wires up the toolbar, drawer, ad banner and generate button. No network work starts
        /// until the button is pressed.
        /// </summary>
        [Obsolete]
        protected override async void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);
            // Initialises Xamarin.Essentials for this activity. Connectivity, Preferences, Browser
            // and MainThread are all used by the methods below.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.downloader);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = "Manual Product Generator";

            var drawer = FindViewById<AndroidX.DrawerLayout.Widget.DrawerLayout>(Resource.Id.drawer_layout);
            // The toggle ties the toolbar's menu button to the drawer, and SyncState sets its icon
            // to match whether the drawer is open.
            AndroidX.AppCompat.App.ActionBarDrawerToggle toggle = new AndroidX.AppCompat.App.ActionBarDrawerToggle(this, drawer, toolbar, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
            drawer.AddDrawerListener(toggle);
            toggle.SyncState();

            Google.Android.Material.Navigation.NavigationView navigationView = FindViewById<Google.Android.Material.Navigation.NavigationView>(Resource.Id.nav_view);
            // Taps on drawer items arrive in OnNavigationItemSelected below.
            navigationView.SetNavigationItemSelectedListener(this);

            mAdView = FindViewById<AdView>(Resource.Id.adView);
            AdRequest adRequest = new AdRequest.Builder().Build();
            // The banner starts loading here. OnPause, OnResume and OnDestroy pass the activity
            // lifecycle on to it.
            mAdView.LoadAd(adRequest);

            Android.Widget.Button bgenerate = FindViewById<Android.Widget.Button>(Resource.Id.Lgenerate_button);
            // Each tap reruns CheckLink. The button is hidden while a check is running, so it
            // cannot be tapped again until the check ends.
            bgenerate.Click += (e, x) => {
                CheckLink();
            };

        }

        /// <summary>
        /// Validates the typed link, runs the matching fetch, and turns the string result into a
        /// dialog or into the image download and the switch to MainActivity. The result is tested
        /// with Contains in the order below, and the first match wins. A reply holding one of the
        /// markers is therefore reported as that marker, even if it also names a product host.
        /// </summary>
        public async void CheckLink()
        {
            EditText input = FindViewById<EditText>(Resource.Id.Lsource_field);
            inputLink = input.Text;

            // Only NetworkAccess.Internet counts as connected. Without it, no request is made and
            // the final else shows a dialog.
            bool connected = CheckInternet();

            if (connected)
            {
                // An empty field is rejected before any network work.
                if (inputLink.Length == 0)
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetTitle("Message");
                    alert.SetMessage("Please Input a Link!");
                    alert.SetPositiveButton("OK", (senderAlert, args) => { });
                    Dialog dialog = alert.Create();
                    dialog.Show();
                }
                else if (!inputLink.Contains("lazada.com.ph") && !inputLink.Contains("shopee.ph") && !inputLink.Contains("https://"))
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetTitle("Message");
                    alert.SetMessage("Link is Not Valid!");
                    alert.SetPositiveButton("OK", (senderAlert, args) => { });
                    Dialog dialog = alert.Create();
                    dialog.Show();
                }
                else
                {
                    // Becomes true only when MainActivity is started. Otherwise the end of this
                    // branch hides the loading bar and shows the button again.
                    bool showactivity = false;
                    var loadingbar = FindViewById<LinearLayout>(Resource.Id.load_ani);
                    loadingbar.Visibility = Android.Views.ViewStates.Visible;
                    var label = FindViewById<TextView>(Resource.Id.labelcheck);
                    label.Text = "Checking...";
                    var btn = FindViewById<Android.Widget.Button>(Resource.Id.Lgenerate_button);
                    btn.Visibility = Android.Views.ViewStates.Invisible;

                    var conn = "";

                    // Routing is by substring. Only links containing the Lazada domain are scraped
                    // on the device. All others, Shopee links and other https links alike, go to
                    // the helper's Shopee endpoint.
                    if (inputLink.Contains("lazada.com.ph"))
                    {
                        conn = await Lazada_NewLinkData(inputLink);
                    } else
                    {
                        conn = await Shopee_NewLinkData(inputLink);
                    }

                    

                    // BLANK means no usable body came back: the helper returned a failed status or
                    // an empty reply.
                    if (conn.Contains("BLANK"))
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                        alert.SetTitle("Message");
                        alert.SetMessage("Something's Wrong. Please try again!");
                        alert.SetPositiveButton("OK", (senderAlert, args) => { });
                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                    else if (conn.Contains("debugging"))
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                        alert.SetTitle("Message");
                        alert.SetMessage(conn);
                        alert.SetPositiveButton("OK", (senderAlert, args) => { });
                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                    else if (conn.Contains("TIME OUT"))
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                        alert.SetTitle("Message");
                        alert.SetMessage("Please Check Your Internet Connection!");
                        alert.SetPositiveButton("OK", (senderAlert, args) => { });
                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                    else if (conn.Contains("ERROR"))
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                        alert.SetTitle("Message");
                        alert.SetMessage("Possible App Error: Please Contact the Developer!");
                        alert.SetPositiveButton("OK", (senderAlert, args) => { });
                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                    else if (conn.Contains("INVALID LINK laz"))
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                        alert.SetTitle("Message");
                        alert.SetMessage("Link Error: Please Copy Link thru Lazada App Only.");
                        alert.SetPositiveButton("OK", (senderAlert, args) => { });
                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                    else if (conn.Contains("INVALID TRAFFIC"))
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                        alert.SetTitle("Message");
                        alert.SetMessage("Too many request: Please Try Again Later or Change the Link!");
                        alert.SetPositiveButton("OK", (senderAlert, args) => { });
                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                    else if (conn.Contains("DATA PROBLEM"))
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                        alert.SetTitle("Message");
                        alert.SetMessage("Invalid Link: No Product Details! \n Double Check your Link and Try Again Later!");
                        alert.SetPositiveButton("OK", (senderAlert, args) => { });
                        Dialog dialog = alert.Create();
                        dialog.Show();
                    }
                    else
                    {
                        // A reply that passes every marker test must still contain a product host,
                        // normally in its link line. A reply without one falls through to the
                        // reset below with no dialog.
                        if (conn.Contains("lazada.com.ph") || conn.Contains("shopee.ph"))
                        {
                            label.Text = "Preparing Details...";

                            // Downloads the images named by Pimg1 to Pimg4 into Bimg1 to Bimg4 and
                            // into Preferences.
                            var result = await showData();

                            if (result.Contains("OK"))
                            {
                                label = FindViewById<TextView>(Resource.Id.labelcheck);
                                label.Text = "Information Ready";
                                showactivity = true;

                                // No extras are attached to the Intent. The fetched data stays in
                                // the static fields and in Preferences.
                                Intent otherActivity = new Intent(this, typeof(MainActivity));
                                StartActivity(otherActivity);
                            }
                        }

                    }

                    // Reached after every dialog and after a silent failure, so the user can edit
                    // the link and try again.
                    if (!showactivity){
                        loadingbar = FindViewById<LinearLayout>(Resource.Id.load_ani);
                        loadingbar.Visibility = Android.Views.ViewStates.Invisible;
                        btn = FindViewById<Android.Widget.Button>(Resource.Id.Lgenerate_button);
                        btn.Visibility = Android.Views.ViewStates.Visible;
                    }
                    
                }
            }
            else
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetTitle("Message");
                alert.SetMessage("Check your Internet Connection!");
                alert.SetPositiveButton("OK", (senderAlert, args) => { });
                Dialog dialog = alert.Create();
                dialog.Show();
            }


        }

        /// <summary>
        /// Fetches the product page and follows at most one origin-link redirect. Link, name, price
        /// and up to four image paths are then cut out of the raw HTML by string splitting and
        /// posted as myProduct JSON to the helper. Returns the helper's reply or one of BLANK, TIME
        /// OUT, INVALID TRAFFIC, INVALID LINK laz or ERROR. The work runs on a thread-pool thread;
        /// results come back through the captured local contents and the static fields.
        /// </summary>
        private async System.Threading.Tasks.Task<string> Lazada_NewLinkData(string link)
        {
            HttpResponseMessage response;
            string plink = "";
            string pprice = "";
            string pname = "";
            string img1 = "";
            string img2 = "";
            string img3 = "";
            string img4 = "";
            string contents = "";

            // The token is passed only to Task.Run, where it stops the work from starting if it is
            // already cancelled. Once running, each request is bounded by the 20-second HttpClient
            // timeout.
            System.Threading.CancellationTokenSource tokenSource = new System.Threading.CancellationTokenSource();
            tokenSource.CancelAfter(TimeSpan.FromSeconds(20));

            try
            {
                var newReq = System.Threading.Tasks.Task.Run(async () =>
                {

                    using (HttpClient httpClient = new HttpClient())
                    {
                        httpClient.Timeout = TimeSpan.FromSeconds(20);

                        var check = link.Substring(0, 8);
                        Uri fixUrl;
                        if (check.Contains("https://"))
                        {
                            fixUrl = new Uri(link);
                        }
                        else
                        {
                            var cleanUrl = link.Split("https://");
                            fixUrl = new Uri("https://" + cleanUrl[1]);
                        }

                        // .Result blocks this thread, and a failure here is thrown wrapped in
                        // AggregateException, which the catch below reports as TIME OUT. A failed
                        // status leaves contents empty, so the scrape test further down fails and
                        // INVALID TRAFFIC is returned.
                        response = httpClient.GetAsync(fixUrl).Result;

                        if (response.IsSuccessStatusCode)
                        {
                            HttpContent responseContent = response.Content;
                            contents = responseContent.ReadAsStringAsync().Result;

                        }


                        // When the page carries an origin link, everything up to the first .html
                        // after it is fetched instead. If that second request fails, contents
                        // keeps the first page.
                        if (contents.Contains("<link rel=\"origin\" href=\""))
                        {
                            var redirect_1 = contents.Split("<link rel=\"origin\" href=\"");
                            var redirect_2 = redirect_1[1].Split(".html");

                            response = httpClient.GetAsync(redirect_2[0] + ".html").Result;

                            if (response.IsSuccessStatusCode)
                            {
                                HttpContent responseContent = response.Content;
                                contents = responseContent.ReadAsStringAsync().Result;

                            }
                        }


                        // The og:url meta tag ends right where this og:title tag begins. Finding
                        // the two together is the test that a product page was served.
                        if (contents.Contains("\" /><meta name=\"og:title\""))
                        {

                            // plink is the og:url content: the text between its opening quote and
                            // the og:title tag that follows it.
                            var get_link_1 = contents.Split("\" /><meta name=\"og:title\"");
                            var get_link_2 = get_link_1[0].Split("<meta name=\"og:url\" content=\"");
                            plink = get_link_2[1];

                            // pname is the <title> text up to its first "|". So a title "Phone
                            // Case | Shop" gives "Phone Case " with the trailing space kept. A
                            // page with no <title> makes the [1] index throw, which is reported as
                            // INVALID LINK laz.
                            var first_step = contents.Split("<title>");
                            var second_step = first_step[1].Split("</title>");
                            var third_step = second_step[0].Split("|");

                            pname = third_step[0];

                            // pprice is the text after lowPrice": up to highPrice, cut again at
                            // ,"@type where that appears. A page without lowPrice makes
                            // price_div[1] throw, which is reported as INVALID LINK laz.
                            var price_div = contents.Split("lowPrice\":");
                            var price_cut = price_div[1].Split("highPrice");
                            var price_final = price_cut[0].Split(",\"@type");

                            pprice = price_final[0];

                            // Each piece after an image-host src marker that contains the type img
                            // marker yields one path. The first four, in page order, become img1
                            // to img4 under the same host over http. Slots without a match stay
                            // empty.
                            var images = contents.Split("\"src\":\"//ph-test-11.slatic.net/p/");

                            int x = 0;

                            foreach (var divide in images)
                            {
                                if (divide.Contains("\",\"type\":\"img\""))
                                {
                                    var final = divide.Split("\",\"type\":\"img\"");
                                    x += 1;
                                    if (x == 1) { img1 = "http://ph-test-11.slatic.net/p/" + final[0]; }
                                    if (x == 2) { img2 = "http://ph-test-11.slatic.net/p/" + final[0]; }
                                    if (x == 3) { img3 = "http://ph-test-11.slatic.net/p/" + final[0]; }
                                    if (x == 4) { img4 = "http://ph-test-11.slatic.net/p/" + final[0]; }
                                }
                            }

                            myProduct myProduct = new myProduct
                            {
                                pname = pname,
                                plink = plink,
                                pprice = pprice,
                                img1 = img1,
                                img2 = img2,
                                img3 = img3,
                                img4 = img4
                            };

                            // Sent with StringContent's defaults, plain text in UTF-8. The
                            // helper's reply, not these scraped fields, is what fills the static
                            // fields.
                            string json = JsonConvert.SerializeObject(myProduct);

                            Uri url = new Uri("https://shop.linkhelper.example/lazada_getdataurl_post.php");
                            HttpResponseMessage php_response = await httpClient.PostAsync(url, new StringContent(json));

                            // A failed POST empties contents, so the method returns BLANK.
                            if (php_response.IsSuccessStatusCode)
                            {
                                HttpContent responseContent = php_response.Content;
                                contents = responseContent.ReadAsStringAsync().Result;

                                var lines = contents.Split("<br>");

                                Pname = "";
                                Plink = "";
                                Pimg1 = "";
                                Pimg2 = "";
                                Pimg3 = "";
                                Pimg4 = "";

                                // Bitmaps from an earlier product are dropped so that showData
                                // starts empty.
                                Bimg1 = null;
                                Bimg2 = null;
                                Bimg3 = null;
                                Bimg4 = null;

                                int z = 0;
                                foreach (var line in lines)
                                {
                                    if (z == 0) { Pname = lines[0]; }
                                    if (z == 1) { Plink = lines[1]; }
                                    if (z == 2) { Pimg1 = lines[2]; }
                                    if (z == 3) { Pimg2 = lines[3]; }
                                    if (z == 4) { Pimg3 = lines[4]; }
                                    if (z == 5) { Pimg4 = lines[5]; }
                                    z += 1;
                                }

                                // Name and link are saved only when the helper did not flag DATA
                                // PROBLEM. The static fields are set either way.
                                if (!contents.Contains("DATA PROBLEM"))
                                {
                                    Preferences.Set("ia_pname", Pname);
                                    Preferences.Set("ia_plink", Plink);
                                }
                            }
                            else { contents = ""; }

                        }
                        else { contents = "INVALID TRAFFIC"; }

                    }
                }, tokenSource.Token);

                // Awaiting rethrows the task's own exception, not wrapped. So an
                // IndexOutOfRangeException from the splits reaches the last catch, while a failed
                // blocking .Result arrives as AggregateException.
                await newReq;

                // Empty only when the helper's reply was empty or its status failed.
                if (contents.Length == 0)
                {
                    return "BLANK";
                }

                return contents;
            }
            catch (AggregateException timeOutEx)
            {
                return "TIME OUT";
            }
            catch (TaskCanceledException timeOutEx)
            {
                // A HttpClient timeout on the awaited PostAsync arrives as TaskCanceledException.
                return "TIME OUT";
            }
            catch (Exception e)
            {
                // The only exception told apart by its message: the runtime's text for an
                // out-of-range array index. The splits raise it when the URL or the page lacks a
                // part they expect.
                if (e.Message.Contains("Index was outside the bounds of the array."))
                {
                    return "INVALID LINK laz";
                }

                return "ERROR";
            }

        }

        /// <summary>
        /// Sends the normalised link to the helper's Shopee endpoint and parses the reply the same
        /// way as the Lazada path. No page is fetched on the device. Returns the reply, BLANK, TIME
        /// OUT or ERROR.
        /// </summary>
        private async System.Threading.Tasks.Task<string> Shopee_NewLinkData(string link)
        {
            var contents = "";
            System.Threading.CancellationTokenSource tokenSource = new System.Threading.CancellationTokenSource();
            tokenSource.CancelAfter(TimeSpan.FromSeconds(20));

            try
            {
                var newReq = System.Threading.Tasks.Task.Run(async () =>
                {

                    using (HttpClient httpClient = new HttpClient())
                    {
                        httpClient.Timeout = TimeSpan.FromSeconds(20);

                        var check = link.Substring(0, 8);
                        if (!check.Contains("https://")) {
                            var cleanUrl = link.Split("http://");
                            link = "https://" + cleanUrl[cleanUrl.Length - 1];
                        }


                        // EscapeDataString encodes the whole link, including ":", "/" and "?", so
                        // it arrives as the single value of link.
                        Uri url = new Uri("https://shop.linkhelper.example/shopee_getdataurl.php?link=" + Uri.EscapeDataString(link));
                        // This call is awaited rather than read through .Result. A timeout here
                        // arrives as TaskCanceledException, and other transport failures fall to
                        // the ERROR catch.
                        HttpResponseMessage php_response = await httpClient.GetAsync(url);

                        // A failed status leaves contents empty, so the method returns BLANK. The
                        // parsing and the Preferences rule below match the Lazada path.
                        if (php_response.IsSuccessStatusCode)
                        {
                            HttpContent responseContent = php_response.Content;
                            contents = responseContent.ReadAsStringAsync().Result;

                            var lines = contents.Split("<br>");

                            Pname = "";
                            Plink = "";
                            Pimg1 = "";
                            Pimg2 = "";
                            Pimg3 = "";
                            Pimg4 = "";

                            Bimg1 = null;
                            Bimg2 = null;
                            Bimg3 = null;
                            Bimg4 = null;

                            int z = 0;
                            foreach (var line in lines)
                            {
                                if (z == 0) { Pname = lines[0]; }
                                if (z == 1) { Plink = lines[1]; }
                                if (z == 2) { Pimg1 = lines[2]; }
                                if (z == 3) { Pimg2 = lines[3]; }
                                if (z == 4) { Pimg3 = lines[4]; }
                                if (z == 5) { Pimg4 = lines[5]; }
                                z += 1;
                            }

                            if (!contents.Contains("DATA PROBLEM"))
                            {
                                Preferences.Set("ia_pname", Pname);
                                Preferences.Set("ia_plink", Plink);
                            }

                        }

                    }
                }, tokenSource.Token);

                await newReq;

                if (contents.Length == 0)
                {
                    return "BLANK";
                }

                return contents;
            }
            catch (AggregateException timeOutEx)
            {
                return "TIME OUT";
            }
            catch (TaskCanceledException timeOutEx)
            {
                return "TIME OUT";
            }
            catch (Exception e)
            {
                return "ERROR";
            }

        }

        /// <summary>
        /// True only for full internet access as Connectivity reports it. Local,
        /// ConstrainedInternet, None and Unknown all count as offline.
        /// </summary>
        public bool CheckInternet()
        {
            var networkAccess = Connectivity.NetworkAccess;

            if (networkAccess == NetworkAccess.Internet)
            {

                return true;
            }

            return false;
        }

        /// <summary>
        /// Downloads the four image URLs one after another on a thread-pool thread.
        /// GetImageBitmapFromUrl returns null on failure and the inner catch absorbs anything else,
        /// so the method returns OK even when no image loads. The 15-second token only decides
        /// whether the task starts.
        /// </summary>
        [Obsolete]
        private async System.Threading.Tasks.Task<string> showData()
        {
            System.Threading.CancellationTokenSource tokenSource = new System.Threading.CancellationTokenSource();
            tokenSource.CancelAfter(TimeSpan.FromSeconds(15));

            try
            {

                var newReq = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        Bimg1 = GetImageBitmapFromUrl(Pimg1, 1);
                        Bimg2 = GetImageBitmapFromUrl(Pimg2, 2);
                        Bimg3 = GetImageBitmapFromUrl(Pimg3, 3);
                        Bimg4 = GetImageBitmapFromUrl(Pimg4, 4);
                    }
                    catch (Exception e)
                    {

                    }


                });

                await newReq;

                return "OK";
            }
            catch (AggregateException e)
            {
                return "ERROR: ";
            }
        }

        /// <summary>
        /// Downloads the image for slot x (1 to 4) and returns it decoded. A PNG copy in Base64 is
        /// saved under ia_imgbytes plus the slot number. The key is cleared first, so a slot whose
        /// URL is empty, not http(s), or fails to download ends up empty rather than holding the
        /// previous product's image.
        /// </summary>
        private Bitmap GetImageBitmapFromUrl(string url, int x)
        {
            Bitmap imageBitmap = null;
            try
            {
                Preferences.Set("ia_imgbytes" + x.ToString(), "");

                if (url.Contains("https://") || url.Contains("http://"))
                {
                    using (var webClient = new System.Net.WebClient())
                    {
                        // DownloadData blocks; showData calls this from a thread-pool thread, not
                        // the UI thread.
                        var imageBytes = webClient.DownloadData(url);
                        if (imageBytes != null && imageBytes.Length > 0)
                        {
                            // DecodeByteArray gives null for bytes it cannot decode. Compress then
                            // throws, the catch returns null, and the slot's key stays empty.
                            imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);

                            MemoryStream stream = new MemoryStream();
                            // PNG is lossless, so the quality value 100 has no effect.
                            // Base64Flags.Default inserts line breaks into the stored string.
                            imageBitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                            byte[] imageBytesSave = stream.ToArray();
                            string str = Base64.EncodeToString(imageBytesSave, Base64Flags.Default);

                            Preferences.Set("ia_imgbytes" + x.ToString(), str);
                            return imageBitmap;
                        }
                        return null;
                    }

                }
                else { return null; }

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The banner is paused before the activity pauses, resumed after it resumes, and destroyed
        /// before it is destroyed. The null checks cover a banner that was never assigned.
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
        /// nav_product leads to MainActivity through code 2, and nav_webbrowser leads to Webview
        /// through code 1. Any other item only closes the drawer. Returning true shows the tapped
        /// item as selected.
        /// </summary>
        [Obsolete]
        public bool OnNavigationItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            if (id == Resource.Id.nav_product)
            {
                menu_num = 2;
                OpenActivity();
            }
            else if (id == Resource.Id.nav_webbrowser)
            {
                menu_num = 1;
                OpenActivity();
            }
            else if (id == Resource.Id.rate_us)
            {
                // Not awaited; OpenBrowser catches its own exceptions.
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
        /// async void, so the caller does not wait. The method returns at its first await, so
        /// OnNavigationItemSelected closes the drawer during the 200 ms delay, and the activity
        /// starts afterwards.
        /// </summary>
        public async void OpenActivity()
        {
            await System.Threading.Tasks.Task.Delay(200);
            await OpenNewLayout();
        }

        /// <summary>
        /// Task.Run only posts the Intent work to the main thread, so true means the work was
        /// queued, not that an activity started. menu_num is read when the posted code runs, and a
        /// value other than 1 or 2 starts nothing.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> OpenNewLayout()
        {
            try
            {
                var newReq = System.Threading.Tasks.Task.Run(() =>
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        if (menu_num == 1)
                        {
                            Intent otherActivity = new Intent(this, typeof(Webview));
                            StartActivity(otherActivity);
                        }
                        else if (menu_num == 2)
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

    }
}
