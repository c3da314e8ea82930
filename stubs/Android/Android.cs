// Stand-in for Mono.Android: only the types and members that Shpee Link Shortener calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using SkiaSharp;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public bool NoHistory { get; set; }
        public bool MainLauncher { get; set; }
    }

    public static class Application
    {
        public static Context Context { get; } = new Context();
    }

    public class Activity : Context
    {
        internal View Root;

        public Intent Intent { get; set; }

        public Context ApplicationContext => Application.Context;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnDestroy() { }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back)
            {
                return false;
            }
            OnBackPressed();
            return true;
        }

        public virtual void OnBackPressed() => Finish();

        public void Finish() => Device.Finish(this);

        public void StartActivity(Intent intent) => Device.Start(intent);

        public void SetContentView(int layoutResID) => Root = Device.Inflate(layoutResID);

        public T FindViewById<T>(int id) where T : View => Root?.All().FirstOrDefault(v => v.Id == id) as T;

        /// <summary>
        /// Passes a null bundle and runs OnResume right after OnCreate, with no onStart between,
        /// whereas Android calls onCreate, onStart and then onResume.
        /// </summary>
        internal void Create()
        {
            OnCreate(null);
            OnResume();
        }

        internal void Resume() => OnResume();

        internal void Pause() => OnPause();

        internal void Destroy() => OnDestroy();
    }

    public class Dialog
    {
        internal string Title, Message, Button;
        internal EventHandler<DialogClickEventArgs> Positive;

        public void Show() => Device.Show(this);

        public override string ToString() => $"dialog {Title}: {Message} [{Button}]";
    }

    public class AlertDialog : Dialog
    {
        public class Builder
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.Title = title; return this; }

            public Builder SetMessage(string message) { dialog.Message = message; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.Button = text;
                dialog.Positive = handler;
                return this;
            }

            public AlertDialog Create() => dialog;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public Res.Resources Resources { get; } = new Res.Resources();
    }

    public class Intent
    {
        internal readonly Type Type;
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type) { Type = type; }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

        public string GetStringExtra(string name) => extras.GetValueOrDefault(name);
    }

    public class DialogClickEventArgs : EventArgs { }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        /// <summary>
        /// Fixed at 160 dpi, so Density is always 1 and a dip equals a pixel; on a device both come
        /// from its screen.
        /// </summary>
        public int DensityDpi => 160;
        public float Density => DensityDpi / 160f;
    }

    public enum ComplexUnitType { Dip = 1 }

    public static class TypedValue
    {
        // Only Dip is asked for: dips times the screen's density.
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => value * metrics.Density;
    }

    public enum Base64Flags { Default = 0 }

    public static class Base64
    {
        /// <summary>
        /// The flags are ignored, so output is one unbroken line, whereas Android's Default
        /// encoding wraps lines at 76 characters.
        /// </summary>
        public static string EncodeToString(byte[] input, Base64Flags flags) => Convert.ToBase64String(input);

        public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str);
    }
}

namespace Android.Views
{
    public enum Keycode { Back = 4 }

    public enum GravityFlags { Start = 8388611 }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class KeyEvent { }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public class View
    {
        internal readonly List<View> Children = new List<View>();

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public event EventHandler Click;

        internal void Tap() => Click?.Invoke(this, EventArgs.Empty);

        internal IEnumerable<View> All() => Children.SelectMany(c => c.All()).Prepend(this);

        public override string ToString() => GetType().Name + (Visibility == ViewStates.Visible ? "" : " hidden");
    }
}

namespace Android.Views.InputMethods
{
    // ImgDownloaderActivity imports this namespace and calls nothing in it.
    class Unused { }
}

namespace Java.Util
{
    // Product imports this namespace and calls nothing in it.
    class Unused { }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text { get; set; } = "";

        public override string ToString() => base.ToString() + " \"" + Text + "\"";
    }

    public class EditText : TextView { }

    public class Button : TextView { }

    public class LinearLayout : View { }

    public class ImageView : View
    {
        Graphics.Bitmap bitmap;

        public void SetImageBitmap(Graphics.Bitmap bm) => bitmap = bm;

        public override string ToString() => base.ToString() + (bitmap == null ? " no image" : $" {bitmap.Width}x{bitmap.Height}");
    }
}

namespace Android.Webkit
{
    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public class WebView : View
    {
        readonly Stack<string> history = new Stack<string>();
        WebViewClient client;

        public string Url { get; private set; }

        public WebSettings Settings { get; } = new WebSettings();

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            if (url == Url)
            {
                return;
            }
            if (Url != null)
            {
                history.Push(Url);
            }
            Url = url;
        }

        public bool CanGoBack() => history.Count > 0;

        public void GoBack() => Url = history.Pop();

        // A tapped link: the client may take it, else the WebView loads it.
        internal void Tap(string url)
        {
            if (client?.ShouldOverrideUrlLoading(this, url) != true)
            {
                LoadUrl(url);
            }
        }

        public override string ToString() => base.ToString() + " " + Url;
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
        internal SKBitmap Skia;

        public enum CompressFormat { Jpeg, Png, Webp }

        public int Width => Skia.Width;

        public int Height => Skia.Height;

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            Skia.Encode(Enum.Parse<SKEncodedImageFormat>(format.ToString()), quality).SaveTo(stream);
            return true;
        }
    }

    public static class BitmapFactory
    {
        // null where the bytes are no image, as on Android
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var skia = length == 0 ? null : SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return skia == null ? null : new Bitmap { Skia = skia };
        }
    }
}
