// Stand-in for the e-invoicing providers' services (Lorvodor eRačun, …), not the real services: one loopback
// HTTP server that serves every provider's paths from one shared in-memory DocumentStore, for tests and examples.
// Start: dotnet ProviderServer.dll --urls http://127.0.0.1:5599   (or just: dotnet ProviderServer.dll 5599)
// The organisations it serves (OIB, name, username, password, API token) come from organizations.json beside it,
// or from the file named by --Organizations=<path>. Each provider's endpoints are mapped by its own <Provider>Endpoints.cs.
using ProviderServer;

var port = args.FirstOrDefault(a => int.TryParse(a, out _));
var builder = WebApplication.CreateBuilder(args.Where(a => a != port).ToArray());
if (port != null) builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);

var store = DocumentStore.Load(builder.Configuration["Organizations"] ?? Path.Combine(AppContext.BaseDirectory, "organizations.json"));
var app = builder.Build();

app.MapGet("/", () => "ProviderServer: stand-in for the e-invoicing providers' services");
app.MapLorvodorERacun(store);
app.MapMojERacun(store);
app.MapEPoslovanje(store);
app.MapFina(store);

app.Run();
