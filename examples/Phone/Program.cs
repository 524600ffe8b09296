/*
 * Runs the app as a phone would, with one hub in range, and lets standard input drive both the
 * user and the hub. The original standard output is kept as `output` before Console.Out is pointed
 * at standard error. As a result, only command replies and the hub's writes reach standard output,
 * and anything the app prints goes to standard error. After launch it waits briefly for the app to
 * settle, then reads commands line by line and hands each one to Run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.App;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using SharedLibrary;
using Stubs;

/// <summary>
/// Does the phone's part: puts a hub in range, launches the app as the launcher would, and takes
/// the user's and the hub's commands from standard input until it ends. The hub advertises the
/// name given as the argument, "LookOut" if none. The app's own log goes to standard error, as to
/// a phone's log.
/// </summary>
static class Program
{
    const string Usage = "usage: screen | tap ID | click ID ROW | hold ID ROW | press TEXT | back | data HEX | name HEX | rssi N | drop";

    static void Main(string[] args)
    {
        TextWriter output = Console.Out;
        Console.SetOut(Console.Error);

        // The hub goes into the adapter's InRange list before launch because the main activity
        // starts its scan from OnCreate, during Launch itself.
        var hub = new LookoutHub(args.Length > 0 ? args[0] : "LookOut", -60, new byte[] { 0x00, 0x00, 0x30, 0x39 }, new Bluetooth.LOOKOUT_UUIDS()) { Output = output };
        ((Adapter)CrossBluetoothLE.Current.Adapter).InRange.Add(hub);
        Launcher.Launch(typeof(AndroidLookoutUI.ViewControllers.ConnectedActivity).Assembly);

        Stopwatch watch = Stopwatch.StartNew();
        // Polls every 50 ms until the app connects to this hub, shows any toast (such as the
        // no-devices one), or 15000 ms pass. Commands are read whichever of these ends the wait.
        while (Bluetooth.Instance.DeviceConnectedTo != hub && Launcher.LastToast == null && watch.ElapsedMilliseconds < 15000)
        {
            Thread.Sleep(50);
        }

        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            // The count of 2 keeps everything after the first word as one argument: "click
            // lookoutListView 3" gives command "click" and argument "lookoutListView 3".
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }

            string argument = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                // Only format, argument, overflow and cast errors are caught. Examples are bad
                // hex, an unknown command, a view id not on screen (Launcher.Find throws
                // ArgumentException), or a non-list view given to click. Any other exception ends
                // the program.
                Run(words[0], argument, hub, output);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                output.WriteLine(e.Message);
                output.WriteLine(Usage);
            }
        }
    }

    static void Run(string command, string argument, LookoutHub hub, TextWriter output)
    {
        switch (command)
        {
            case "screen":
                output.Write(Launcher.Screen());
                break;
            case "tap":
                if (!Launcher.Tap(argument))
                {
                    output.WriteLine(argument + " is disabled");
                }
                break;
            case "click":
                // ListId takes the first word and Row the second, so "click lookoutListView" with
                // no row throws FormatException from Row.
                Launcher.Click(ListId(argument), Row(argument));
                break;
            case "hold":
                Launcher.Hold(ListId(argument), Row(argument));
                break;
            case "press":
                if (!Launcher.Press(argument))
                {
                    output.WriteLine("No open dialog has a button " + argument);
                }
                break;
            case "back":
                Launcher.Back();
                break;
            case "data":
                // Spaces are removed first, so "00 30 39" and "003039" parse alike. Odd-length or
                // non-hex text throws FormatException.
                Report(hub.SendData(Convert.FromHexString(argument.Replace(" ", ""))), output);
                break;
            case "name":
                Report(hub.SendName(Convert.FromHexString(argument.Replace(" ", ""))), output);
                break;
            case "rssi":
                hub.Signal = int.Parse(argument);
                break;
            case "drop":
                hub.Drop();
                break;
            default:
                throw new FormatException("Unknown command: " + command);
        }
    }

    static string ListId(string argument)
    {
        return argument.Split(' ')[0];
    }

    static int Row(string argument)
    {
        string[] words = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Exactly two words are required: "lookoutListView" alone or "lookoutListView 3 4" both
        // throw, and a non-numeric row throws from int.Parse.
        return words.Length == 2 ? int.Parse(words[1]) : throw new FormatException("Give the list's id and a row number");
    }

    static void Report(bool sent, TextWriter output)
    {
        if (!sent)
        {
            output.WriteLine("Not sent: the app has not started updates from the hub");
        }
    }
}
