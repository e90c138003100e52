// Stand-in for the phone: a console program that starts the app and lets a person use it. It prints the screen,
// reads a command per line (see PhoneDriver.Help) and prints the new screen; notices print as they come.
using Microsoft.Maui.Hosting;
using Phone;

int at = Array.IndexOf(args, "--data");
string dataDir = at >= 0 && at + 1 < args.Length ? args[at + 1]
    : Environment.GetEnvironmentVariable("PHONE_DATA") is { Length: > 0 } fromEnvironment ? fromEnvironment
    : Path.Combine(Environment.CurrentDirectory, "phone-data");

using var phone = new PhoneDriver();
bool busy = true;
phone.Start(dataDir);
PhoneHost.Noticed += (_, _) => { if (!Volatile.Read(ref busy)) Console.Write(phone.TakeNews()); };
Console.WriteLine($"phone data: {PhoneHost.AppDataDirectory} (type help for the commands)");
Console.Write(phone.Render());
while (true)
{
    Volatile.Write(ref busy, false);
    Console.Write("> ");
    var line = Console.ReadLine();
    Volatile.Write(ref busy, true);
    if (line == null || line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
    try { Console.Write(phone.Do(line)); }
    catch (PhoneCommandException ex) { Console.WriteLine($"?? {ex.Message}"); }
}
