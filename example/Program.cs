// The start: does what Android does for the app on the stand-in phone from stubs/Phone, then reads
// one command a line from standard input (see the README) and prints what happens.
using Microsoft.Maui.Devices;
using ScuolaMobile;

var phone = Phone.Phone.Start(MauiProgram.CreateMauiApp());
phone.Reported += Console.WriteLine;

while (Console.ReadLine() is { } line)
{
    var words = line.Trim().Split(' ', 2);
    var rest = words.Length > 1 ? words[1] : "";
    switch (words[0])
    {
        case "page": phone.Navigate(rest); break;
        case "modal": phone.Navigate(rest, inModal: true); break;
        case "tap" when rest.StartsWith("tab "): phone.TapTab(int.Parse(rest[4..])); break;
        case "tap" when rest.StartsWith("menu "): phone.TapMenu(int.Parse(rest[5..])); break;
        case "tap" when rest == "logout": phone.TapLogout(); break;
        case "tap" when rest == "ok": phone.TapOk(); break;
        case "tap" when rest == "close": phone.TapClose(); break;
        case "tap": phone.Tap(rest); break;
        case "answer": phone.Answer(rest == "yes"); break;
        case "rotate": phone.Rotate(rest == "landscape" ? DisplayOrientation.Landscape : DisplayOrientation.Portrait); break;
        case "network": phone.Network(rest == "on"); break;
        case "push": phone.Push(rest); break;
        case "pushopen": phone.PushOpen(rest); break;
        case "token": phone.Token(rest); break;
        case "resume": phone.Resume(); break;
        case "wait": Thread.Sleep(int.Parse(rest)); break;
        case "screen": Console.WriteLine(phone.Screen()); break;
        case "": break;
        default: Console.WriteLine($"unknown command: {line}"); break;
    }
}
