// The phone stand-in's console: starts GarraBex and reads commands from standard input.
var preferences = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarraBex", "preferences.json");
using var phone = new Phone.Phone(Console.Out, preferences);
string? line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    phone.Input(line);
