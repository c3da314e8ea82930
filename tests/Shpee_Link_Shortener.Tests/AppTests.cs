using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Android.App;
using Android.Webkit;
using Xamarin.Essentials;
using Xunit;

namespace Shpee_Link_Shortener.Tests
{
    // The stand-in web, and the process pointed at it, as the phone does.
    public class WebFixture : IDisposable
    {
        readonly Web web = new Web();

        public WebFixture()
        {
            HttpClient.DefaultProxy = new WebProxy(web.Proxy);
        }

        public void Dispose() => web.Dispose();
    }

    // One class: the Device and Preferences are process-wide.
    public class AppTests : IClassFixture<WebFixture>
    {
        const string Lamp = "https://www.lazada.com.ph/products/lamp-i1.html";

        static string Launch() => Device.Launch(typeof(MainActivity).Assembly);

        /// <summary>
        /// Always starts from a fresh launch; on success the returned screen is MainActivity, on
        /// failure the generator with a dialog, as the tests below expect.
        /// </summary>
        static string Generate(string link)
        {
            Launch();
            Device.Do("nav nav_conversion");
            Device.Do("wait");
            Device.Do("type Lsource_field " + link);
            Device.Do("click Lgenerate_button");
            return Device.Do("wait");
        }

        /// <summary>
        /// Writes the same image text into all four slots, ia_imgbytes1 to ia_imgbytes4, so the
        /// check on one slot covers the pattern.
        /// </summary>
        static void Prepare(string name, string link, string image)
        {
            Preferences.Set("ia_pname", name);
            Preferences.Set("ia_plink", link);
            for (int x = 1; x <= 4; x++)
            {
                Preferences.Set("ia_imgbytes" + x, image);
            }
        }

        [Fact]
        public void StartShowsTheProductLastPrepared()
        {
            // Empty strings in every key give an empty name and "no image" rather than an error.
            Prepare("", "", "");
            var screen = Launch();
            Assert.StartsWith("MainActivity \"Product\"", screen);
            Assert.Contains("pname: TextView \"\"", screen);
            Assert.Contains("pimg1: ImageView no image", screen);

            // The icon is read from the test output folder; its base64 text showing as 48x48
            // proves the screen decodes the stored image.
            var icon = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", "icon.png"));
            Prepare("Lamp", Lamp, Convert.ToBase64String(icon));
            screen = Launch();
            Assert.Contains("pname: TextView \"Lamp\"", screen);
            Assert.Contains("plink: TextView \"" + Lamp + "\"", screen);
            Assert.Contains("pimg4: ImageView 48x48", screen);
        }

        [Fact]
        public void ProductShowsTheLinkAndGoesBackThroughItsHistory()
        {
            Prepare("Lamp", Lamp, "");
            Launch();
            Device.Do("click product_button");
            var screen = Device.Do("wait");
            Assert.StartsWith("Product \"Product WebPage\"", screen);
            Assert.Contains("webView1: WebView " + Lamp, screen);
            // Kept so its views can be checked after the app has closed it.
            var product = Device.Current;
            Assert.True(product.FindViewById<WebView>(Resource.Id.webView1).Settings.JavaScriptEnabled);

            // With the drawer open, back closes the drawer and stays on Product instead of leaving
            // the page.
            Device.Do("drawer");
            screen = Device.Do("back");
            Assert.StartsWith("Product", screen);
            Assert.DoesNotContain("drawer:", screen);

            // A link followed inside the web view adds history, so the next back returns to the
            // product link rather than closing.
            Assert.Contains("webView1: WebView https://www.lazada.com.ph/shop", Device.Do("link https://www.lazada.com.ph/shop"));
            Assert.Contains("webView1: WebView " + Lamp, Device.Do("back"));
            // With no history left, back closes the app.
            Assert.Equal("(app closed)\n", Device.Do("back"));
            // The ad is loaded, resumed, paused and destroyed, in that order, over the page's
            // life.
            Assert.Equal("AdView load resume pause destroy", product.FindViewById<Android.Gms.Ads.AdView>(Resource.Id.adView).ToString());
        }

        [Fact]
        public void DrawerOpensEachScreenAsItsOwnCodeRoutes()
        {
            Launch();
            // Each pair is a drawer item and the start of the screen it must lead to; the drawer
            // is opened and its four items checked before every step, including from the Product
            // page.
            var steps = new[]
            {
                ("nav nav_conversion", "ImgDownloaderActivity \"Manual Product Generator\""),
                ("nav nav_webbrowser", "Webview \"Web Browser\""),
                ("nav nav_product", "MainActivity \"Product\""),
                ("nav nav_webbrowser", "Webview"),
                ("nav nav_conversion", "ImgDownloaderActivity"),
                ("nav nav_product", "MainActivity"),
                ("click product_button", "Product"),
                ("nav nav_conversion", "ImgDownloaderActivity"),
            };
            foreach (var (command, screen) in steps)
            {
                Assert.Contains("drawer: Product | Manual Product Generator | Web Browser | Rate Us", Device.Do("drawer"));
                Device.Do(command);
                Assert.StartsWith(screen, Device.Do("wait"));
            }

            Device.Do("drawer");
            // Rate Us hands the store page to the browser and leaves the drawer closed.
            var rated = Device.Do("nav rate_us");
            Assert.Contains("browser: https://play.google.com/store/apps/details?id=com.syleren.shpeelink", rated);
            Assert.DoesNotContain("drawer:", rated);
        }

        [Fact]
        public void WebBrowserOpensShopeeAndGoesBackThroughItsHistory()
        {
            Launch();
            Device.Do("nav nav_webbrowser");
            // The trailing newline makes the check match the exact URL with nothing after it.
            Assert.Contains("webView1: WebView https://shopee.ph\n", Device.Do("wait"));
            Assert.Contains("webView1: WebView https://shopee.ph/mall", Device.Do("link https://shopee.ph/mall"));
            Assert.Contains("webView1: WebView https://shopee.ph\n", Device.Do("back"));
            Assert.Equal("(app closed)\n", Device.Do("back"));
        }

        [Fact]
        public void GeneratorChecksTheInputAndTheNetwork()
        {
            Launch();
            Device.Do("nav nav_conversion");
            Device.Do("wait");
            // An empty field is refused before any other check.
            Device.Do("click Lgenerate_button");
            Assert.Contains("dialog Message: Please Input a Link! [OK]", Device.Do("wait"));
            Device.Do("ok");

            // A link to another site is refused even though a shopee.ph link without a scheme is
            // accepted in LinkPreparesTheProduct.
            Device.Do("type Lsource_field www.example.com/item");
            Device.Do("click Lgenerate_button");
            Assert.Contains("dialog Message: Link is Not Valid! [OK]", Device.Do("wait"));
            Device.Do("ok");

            // The network is checked only once the link passes both input checks.
            Device.Do("offline");
            Device.Do("type Lsource_field https://shopee.ph/item");
            Device.Do("click Lgenerate_button");
            Assert.Contains("dialog Message: Check your Internet Connection! [OK]", Device.Do("wait"));
        }
    
        // Lazada reads the shop's page and posts to the link helper, Shopee asks the link helper.
        [Theory]
        [InlineData("https://s.lazada.com.ph/s.lamp", "LED Desk Lamp ", "https://www.lazada.com.ph/products/led-desk-lamp-i2501.html", "2x2")]
        [InlineData("https://shopee.ph/Ceramic-Mug-i.3012.4087", "Ceramic Mug", "https://shopee.ph/Ceramic-Mug-i.3012.4087", "3x3")]
        [InlineData("shopee.ph/Ceramic-Mug-i.3012.4087", "Ceramic Mug", "https://shopee.ph/Ceramic-Mug-i.3012.4087", "3x3")]
        public void LinkPreparesTheProduct(string link, string name, string plink, string size)
        {
            // Clears the stored product, so the name, link and images checked below can only come
            // from this run.
            Prepare("", "", "");
            var screen = Generate(link);
            Assert.StartsWith("MainActivity \"Product\"", screen);
            Assert.Contains("pname: TextView \"" + name + "\"", screen);
            Assert.Contains("plink: TextView \"" + plink + "\"", screen);
            for (int x = 1; x <= 4; x++)
            {
                Assert.Contains($"pimg{x}: ImageView {size}", screen);
            }
        }

        [Theory]
        [InlineData("https://s.lazada.com.ph/s.none", "Too many request: Please Try Again Later or Change the Link!")]
        [InlineData("http://s.lazada.com.ph/s.lamp", "Link Error: Please Copy Link thru Lazada App Only.")]
        [InlineData("https://shopee.ph/no-such-item-i.1.2", "Invalid Link: No Product Details!")]
        public void GeneratorTellsWhatWentWrong(string link, string message)
        {
            // A known product is stored first so the last assert can prove a failure leaves it
            // unchanged.
            Prepare("Lamp", Lamp, "");
            var screen = Generate(link);
            // On failure the app stays on the generator and shows the message in a dialog.
            Assert.StartsWith("ImgDownloaderActivity", screen);
            Assert.Contains("dialog Message: " + message, screen);
            // Relaunching still shows the prepared name: a failed generation writes nothing to
            // Preferences.
            Assert.Contains("pname: TextView \"Lamp\"", Launch());
        }
    }
}
