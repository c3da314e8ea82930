// The phone: launches the app's launcher, prints the screen, then takes one command a line
// (show, type ID TEXT, click ID, drawer, nav ID, back, ok, link URL, wait, offline, online, quit)
// and prints the screen after each.
using System;
using Android.App;

Console.Write(Device.Launch(typeof(Shpee_Link_Shortener.MainActivity).Assembly));
string line;
while ((line = Console.ReadLine()) != null && line != "quit")
{
    Console.Write(Device.Do(line));
}
