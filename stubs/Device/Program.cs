// The phone: starts the stand-in web and points the process at it, launches the app's launcher,
// prints the screen, then takes one command a line (show, type ID TEXT, click ID, drawer, nav ID,
// back, ok, link URL, wait, offline, online, quit) and prints the screen after each.
using System;
using System.Net;
using System.Net.Http;
using Android.App;

using (var web = new Web())
{
    HttpClient.DefaultProxy = new WebProxy(web.Proxy);
    Console.Write(Device.Launch(typeof(Shpee_Link_Shortener.MainActivity).Assembly));
    string line;
    while ((line = Console.ReadLine()) != null && line != "quit")
    {
        Console.Write(Device.Do(line));
    }
}
