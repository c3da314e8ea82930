// The Device: plays the Android phone for the app on a machine with none. It starts and
// finishes activities, inflates the layouts under Resources/, takes what a user does, one
// command at a time, and prints the screen as text. Thread-safe: the app starts
// activities from pool threads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Navigation;
using Xamarin.Essentials;

namespace Android.App
{
    public static class Device
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly XNamespace app = "http://schemas.android.com/apk/res-auto";
        static readonly string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly object gate = new object();
        static readonly List<Activity> activities = new List<Activity>();
        static Type resource;
        static Dialog dialog;
        static string browser;
        static int changes, mark;

        public static Activity Current
        {
            get { lock (gate) { return activities.LastOrDefault(); } }
        }

        // Turns the phone on with the app's launcher, as after a restart: Preferences stay.
        public static string Launch(Assembly application)
        {
            lock (gate)
            {
                activities.Clear();
                dialog = null;
                browser = null;
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                resource = application.GetTypes().First(t => t.Name == "Resource");
                var launcher = application.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                Start(new Intent(Application.Context, launcher));
                return Screen();
            }
        }

        internal static void Start(Intent intent)
        {
            lock (gate)
            {
                // The new activity is created and resumed before StartActivity returns, whereas
                // Android's startActivity only queues the launch and creates the activity later on
                // the main thread.
                var activity = (Activity)Activator.CreateInstance(intent.Type);
                activity.Intent = intent;
                var left = Current;
                left?.Pause();
                if (left != null && left.GetType().GetCustomAttribute<ActivityAttribute>().NoHistory)
                {
                    activities.Remove(left);
                    left.Destroy();
                }
                activities.Add(activity);
                dialog = null;
                activity.Create();
                Changed();
            }
        }

        internal static void Finish(Activity activity)
        {
            lock (gate)
            {
                if (activities.Remove(activity))
                {
                    activity.Pause();
                    activity.Destroy();
                    Current?.Resume();
                    dialog = null;
                    Changed();
                }
            }
        }

        internal static void Show(Dialog shown)
        {
            lock (gate)
            {
                dialog = shown;
                Changed();
            }
        }

        internal static void Open(Uri uri)
        {
            lock (gate) { browser = uri.ToString(); }
        }

        static void Changed()
        {
            changes++;
            Monitor.PulseAll(gate);
        }

        internal static View Inflate(int layout)
        {
            var name = resource.GetNestedType("Layout").GetFields().First(f => (int)f.GetValue(null) == layout).Name;
            return Build(XElement.Load(Path.Combine(folder, "layout", name + ".xml")));
        }

        static View Build(XElement element)
        {
            var name = element.Name.LocalName.Split('.').Last();
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(View).IsAssignableFrom(t))
                ?? throw new InvalidOperationException("Binary XML file: Error inflating class " + element.Name.LocalName);
            var view = (View)Activator.CreateInstance(type);
            var id = (string)element.Attribute(android + "id");
            // A view without android:id gets 0 here, whereas Android gives such a view View.NO_ID,
            // which is -1; Screen relies on 0 to leave such views out.
            view.Id = id == null ? 0 : Id(id.Split('/')[1]);
            if (view is TextView text)
            {
                text.Text = Text((string)element.Attribute(android + "text")) ?? "";
            }
            var visibility = (string)element.Attribute(android + "visibility");
            if (visibility != null)
            {
                view.Visibility = Enum.Parse<ViewStates>(visibility, true);
            }
            if (view is NavigationView navigation)
            {
                var menu = XElement.Load(Path.Combine(folder, "menu", ((string)element.Attribute(app + "menu")).Split('/')[1] + ".xml"));
                foreach (var item in menu.Descendants("item"))
                {
                    var itemId = ((string)item.Attribute(android + "id")).Split('/')[1];
                    navigation.Items.Add(new NavigationView.MenuItem { ItemId = Id(itemId), Title = Text((string)item.Attribute(android + "title")) });
                }
            }
            foreach (var child in element.Elements())
            {
                view.Children.Add(Build(child));
            }
            return view;
        }

        static string Text(string value)
        {
            if (value == null || !value.StartsWith("@string/"))
            {
                return value;
            }
            var strings = XElement.Load(Path.Combine(folder, "values", "strings.xml"));
            return strings.Elements("string").First(s => (string)s.Attribute("name") == value.Substring(8)).Value;
        }

        static int Id(string name) => (int?)resource.GetNestedType("Id").GetField(name)?.GetValue(null) ?? -1;

        static string IdName(int id) => resource.GetNestedType("Id").GetFields().First(f => (int)f.GetValue(null) == id).Name;

        // One command of a user: show, type ID TEXT, click ID, drawer, nav ID, back, ok, link URL,
        // wait, offline, online. Answers the screen after it.
        public static string Do(string line)
        {
            var word = line.Split(' ', 3);
            lock (gate)
            {
                try
                {
                    if (word[0] == "wait")
                    {
                        var end = DateTime.Now.AddSeconds(30);
                        while (changes == mark && DateTime.Now < end)
                        {
                            Monitor.Wait(gate, end - DateTime.Now);
                        }
                        return Screen();
                    }
                    mark = changes;
                    var views = Current?.Root.All() ?? Enumerable.Empty<View>();
                    switch (word[0])
                    {
                        case "show":
                            break;
                        case "type":
                            views.OfType<TextView>().First(v => v.Id == Id(word[1])).Text = word.Length > 2 ? word[2] : "";
                            break;
                        case "click":
                            views.First(v => v.Id == Id(word[1])).Tap();
                            break;
                        case "drawer":
                            views.OfType<DrawerLayout>().First().Open = true;
                            break;
                        case "nav":
                            var navigation = views.OfType<NavigationView>().First();
                            navigation.Listener.OnNavigationItemSelected(navigation.Items.First(i => i.ItemId == Id(word[1])));
                            break;
                        case "back":
                            Current?.OnKeyDown(Keycode.Back, new KeyEvent());
                            break;
                        case "ok":
                            var pressed = dialog;
                            dialog = null;
                            pressed?.Positive?.Invoke(pressed, new DialogClickEventArgs());
                            break;
                        case "link":
                            views.OfType<WebView>().First().Tap(word[1]);
                            break;
                        case "offline":
                        case "online":
                            Connectivity.NetworkAccess = word[0] == "online" ? NetworkAccess.Internet : NetworkAccess.None;
                            break;
                        default:
                            return "unknown command: " + line + "\n" + Screen();
                    }
                }
                catch (Exception e) when (e is InvalidOperationException || e is IndexOutOfRangeException)
                {
                    return "cannot " + line + " here\n" + Screen();
                }
                return Screen();
            }
        }

        public static string Screen()
        {
            lock (gate)
            {
                var screen = new StringBuilder();
                var activity = Current;
                if (activity == null)
                {
                    screen.Append("(app closed)\n");
                }
                else
                {
                    screen.Append($"{activity.GetType().Name} \"{(activity as AppCompatActivity)?.SupportActionBar?.Title}\"\n");
                    foreach (var view in activity.Root.All().Where(v => v.Id != 0))
                    {
                        screen.Append($"  {IdName(view.Id)}: {view}\n");
                    }
                    if (activity.Root.All().OfType<DrawerLayout>().Any(d => d.Open))
                    {
                        var items = activity.Root.All().OfType<NavigationView>().SelectMany(n => n.Items).Select(i => i.Title);
                        screen.Append("  drawer: " + string.Join(" | ", items) + "\n");
                    }
                }
                if (dialog != null)
                {
                    screen.Append($"  {dialog}\n");
                }
                if (browser != null)
                {
                    screen.Append($"  browser: {browser}\n");
                }
                return screen.ToString();
            }
        }
    }
}
