// Starts the stand-in servers on a loopback address: `dotnet run --project stubs/LiveCaption.Stubs`
// (default http://127.0.0.1:5080; pass --urls to change it).
using LiveCaption.Stubs;

var app = StubServer.Create(args, new AccountStore());
if (app.Configuration["urls"] is null) app.Urls.Add("http://127.0.0.1:5080");
app.Run();
