// Runs the records service stand-in alone, e.g. with --urls http://127.0.0.1:5080
var app = RecordsService.RecordsServiceApp.Build(args);
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Records service stand-in on " + string.Join(", ", app.Urls)));
app.Run();
