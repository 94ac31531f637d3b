// Stand-in for the web service that the FFME client calls at the addresses in its settings.
// One POST endpoint per service method, reading the form fields the client posts and replying in
// the shapes its WsObject classes read. Users and movies come from data.json; codes, tokens, logs,
// polls and uploads are kept while it runs. The sign-in code is "sent" by printing it on this
// console, in place of an SMS.
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
string urls = builder.Configuration["urls"] ?? "http://localhost:5080/";
builder.WebHost.UseUrls(urls);
// Uploads of any size reach the endpoint, which refuses those over 127 MiB itself.
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var data = JsonSerializer.Deserialize<StubData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")))!;
var codes = new Dictionary<string, string>();
var tokens = new Dictionary<string, User>();
var projectors = new Dictionary<string, string>();
var logs = new List<LogEntry>();
var polls = new List<Dictionary<string, string>>();
var uploadKeys = new Dictionary<string, UploadKey>();
var uploads = new List<UploadRecord>();
string uploadFolder = Path.Combine(Path.GetTempPath(), "ServiceStub-uploads");
Directory.CreateDirectory(uploadFolder);
var gate = new object();

IResult Reply(int code, string message, object? replyData = null) => Results.Json(new { Code = code, Message = message, Data = replyData });
User? SignedIn(IFormCollection f) => tokens.GetValueOrDefault(f["Token"].ToString());
Movie? FindMovie(string id) => data.Movies.Find(m => m.Id == id);

app.MapPost("/GetCode2", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    string phone = f["PhoneNumber"].ToString();
    if (data.Users.Find(u => u.PhoneNumber == phone) == null) return Reply(-4, "Unknown phone number");
    string code = Random.Shared.Next(100000, 1000000).ToString();
    lock (gate) codes[phone] = code;
    Console.WriteLine("SMS to " + phone + ": " + code);
    return Reply(1, "Code sent", new { Key = "PhoneNumber", Value = phone });
});

app.MapPost("/VerifyCode", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    string phone = f["PhoneNumber"].ToString();
    lock (gate)
    {
        if (!codes.TryGetValue(phone, out string? code) || code != f["Code"].ToString()) return Reply(-2, "Wrong code");
        if (f.ContainsKey("MovieId") && FindMovie(f["MovieId"].ToString()) == null) return Reply(-6, "Unknown movie");
        codes.Remove(phone);
        User user = data.Users.Find(u => u.PhoneNumber == phone)!;
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = user;
        return Reply(1, "Signed in", new[] { new { Key = "Token", Value = token }, new { Key = "Name", Value = user.Name } });
    }
});

app.MapPost("/SetProjector", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    lock (gate)
    {
        if (SignedIn(f) == null) return Results.Json(new { Response = "-9" });
        projectors[f["Token"].ToString()] = f["ProjectorCode"].ToString();
        return Results.Json(new { Response = "1" });
    }
});

app.MapPost("/SetLog", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    lock (gate)
    {
        User? user = SignedIn(f);
        if (user == null) return Reply(-9, "Not signed in");
        logs.Add(new LogEntry(user.Id, DateTime.UtcNow, f["MovieId"].ToString(), f["Event"].ToString(), f["Type"].ToString(), f["Description"].ToString()));
        return Reply(1, "Log stored");
    }
});

app.MapPost("/GetLog", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    lock (gate)
    {
        User? user = SignedIn(f);
        if (user == null) return Results.Json(new { Response = "-9" });
        var ofType = logs.Where(l => l.UserId == user.Id && l.Type == f["Type"].ToString()).ToList();
        int count = int.Parse(f["Count"].ToString());
        return Results.Json(new { Response = JsonSerializer.Serialize(ofType.Skip(Math.Max(0, ofType.Count - count))) });
    }
});

app.MapPost("/GetMovies", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    lock (gate)
    {
        if (SignedIn(f) == null) return Reply(-9, "Not signed in");
        Movie? movie = FindMovie(f["MovieId"].ToString());
        if (movie == null) return Reply(-6, "Unknown movie");
        return Reply(1, "OK", new { Key = "Movies", Value = new[] { new { movie.Name } } });
    }
});

string[] pollFields = { "Description", "Location", "NumberOfContacts", "MovieId", "country", "State", "City", "Town", "TotalTicketPricesEkhtiyari", "TotalTicketPricesEjbari", "UnitCurrency", "TicketType", "IsPreviousFeedback" };
app.MapPost("/FeedBack2", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    lock (gate)
    {
        User? user = SignedIn(f);
        if (user == null) return Reply(-9, "Not signed in");
        if (pollFields.Any(k => string.IsNullOrEmpty(f[k])) || !f.ContainsKey("FileList")) return Reply(-2, "Missing poll fields");
        if (FindMovie(f["MovieId"].ToString()) == null) return Reply(-6, "Unknown movie");
        // FileList joins upload IDs with a trailing dash, e.g. "3-5-".
        var files = f["FileList"].ToString().Split('-', StringSplitOptions.RemoveEmptyEntries);
        if (files.Any(id => !uploads.Exists(u => u.ID.ToString() == id && u.UserId == user.Id))) return Reply(-2, "Unknown file in FileList");
        polls.Add(f.ToDictionary(k => k.Key, k => k.Value.ToString()));
        return Reply(1, "Poll stored", new[] { new { Key = "ID", Value = polls.Count } });
    }
});

app.MapPost("/GetUploadToken", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    lock (gate)
    {
        User? user = SignedIn(f);
        if (user == null) return Reply(-9, "Not signed in");
        string key = Guid.NewGuid().ToString("N");
        uploadKeys[key] = new UploadKey(user, f["Description"].ToString());
        return Reply(1, "OK", new { UploadKey = key });
    }
});

app.MapPost("/UploadFileFeedack2", async (HttpRequest r) =>
{
    var f = await r.ReadFormAsync();
    IFormFile? file = f.Files["fileToUpload"];
    lock (gate)
    {
        if (!uploadKeys.TryGetValue(f["UploadKey"].ToString(), out UploadKey? key)) return Reply(-13, "Unknown upload key");
        if (key.Used) return Reply(-16, "Upload key already used");
        if (file == null) return Reply(-14, "No file");
        if (file.Length > 127L * 1048576) return Reply(-17, "File over 127 MiB");
        key.Used = true;
        int id = uploads.Count + 1;
        string address = Path.Combine(uploadFolder, id + "_" + Path.GetFileName(file.FileName));
        using (var stream = File.Create(address)) file.CopyTo(stream);
        var record = new UploadRecord(id, file.FileName, key.Description, address, file.ContentType, key.User.Id);
        uploads.Add(record);
        return Reply(1, "File stored", record);
    }
});

app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("ServiceStub listening on " + urls));
app.Run();

record User(int Id, string PhoneNumber, string Name);
record Movie(string Id, string Name);
record StubData(List<User> Users, List<Movie> Movies);
record LogEntry(int UserId, DateTime Time, string MovieId, string Event, string Type, string Description);
record UploadRecord(int ID, string PicName, string Descryption, string FileAddress, string PicType, int UserId);
class UploadKey(User user, string description)
{
    public User User { get; } = user;
    public string Description { get; } = description;
    public bool Used { get; set; }
}
