// Stands in for the organisation's web service: the methods the app calls through
// "{service}/Execute" (a JSON body {METHOD, PARAMS, TICKET}), ChangePassword, the addfile.ashx
// upload handler, file downloads and the tracking post, answered from data.json (or the file named
// by --data; a user's externalIds are keyed by the AUTH_TYPE they sign in with: 3 QR, 4 Google,
// 5 Facebook). Changed passwords, sessions, files and tracked points live in memory; the SMS and
// e-mail codes and the temporary passwords of a password recovery it would send are written to the console.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

// Signature sign-in takes only certificates issued by the test CA that Common.EUSign ships.
var testCa = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(AppContext.BaseDirectory, "ForumRegTestCA.cer"));
var dataPath = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataPath), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
var people = data.Users.Concat(data.Contacts).ToList();
var sessions = new ConcurrentDictionary<string, User>();
var pending = new ConcurrentDictionary<string, (User User, string Code)>();
var guids = new ConcurrentDictionary<string, bool>();
var files = new ConcurrentDictionary<string, (string Name, byte[] Bytes)>();
var trackIds = new ConcurrentDictionary<string, int>();
var tracks = new ConcurrentDictionary<int, List<double[]>>();

bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());
string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
User FindUser(string login) => data.Users.FirstOrDefault(u => Same(u.Login, login));
Version Ver(string v) => Version.TryParse(v, out var x) ? x : new Version(0, 0);

string Session(User user)
{
	var ticket = Guid.NewGuid().ToString("N");
	sessions[ticket] = user;
	return ticket;
}

object Signed(User user) => new { SUCCESS = true, TICKET = Session(user), LOGIN = user.Login, USERID = user.Id, MESSAGE = "" };

object Failed(string message) => new { SUCCESS = false, MESSAGE = message };

// A code "sent" to the user: the ticket it is pending under is returned.
string SendCode(User user, string to)
{
	var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
	var ticket = Guid.NewGuid().ToString("N");
	pending[ticket] = (user, code);
	Console.WriteLine($"Code for {user.Login} sent to {to}: {code}");
	return ticket;
}

object Login(JsonObject p)
{
	var user = FindUser((string)p["LOGIN"]);
	if (user == null || user.Password != (string)p["PASSWORD"])
		return new { Success = false, FailReason = "Wrong login or password" };
	if (!user.TempPassword)
		return new { Success = true, Id = user.Id, UserName = user.Name, Ticket = Session(user) };
	return new { Success = true, Id = user.Id, UserName = user.Name, Ticket = SendCode(user, user.Phone), TempPasswordRequired = true, TempPasswordMessage = $"A code is sent to {user.Phone}" };
}

object LoginAlternative(JsonObject p)
{
	var id = (string)p["ID"] ?? "";
	switch ((int)p["AUTH_TYPE"])
	{
		case 1:
		case 2:
			var sms = (int)p["AUTH_TYPE"] == 1;
			var user = data.Users.FirstOrDefault(u => sms ? Digits(u.Phone) == Digits(id) && id != "" : Same(u.Email, id));
			return user == null
				? Failed(sms ? "Unknown phone number" : "Unknown e-mail")
				: new { SUCCESS = true, TICKET = SendCode(user, id), MESSAGE = $"A code is sent to {id}" };
		case 6:
			return SignatureLogin(id);
		default:
			user = data.Users.FirstOrDefault(u => u.ExternalIds.TryGetValue((int)p["AUTH_TYPE"], out var ids) && ids.Contains(id));
			return user == null ? Failed("Unknown user") : Signed(user);
	}
}

// ID is {GUID, SIGNATURE}: a detached CMS of the GUID's UTF-8 bytes by a certificate of the test CA, its CN a user.
object SignatureLogin(string id)
{
	try
	{
		var sign = JsonNode.Parse(id);
		var guid = (string)sign["GUID"];
		if (guid == null || !guids.TryRemove(guid, out _))
			return Failed("Unknown sign-in data");
		var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(guid)), true);
		cms.Decode(Convert.FromBase64String((string)sign["SIGNATURE"]));
		cms.CheckSignature(true);
		using var chain = new X509Chain();
		chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
		chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
		chain.ChainPolicy.CustomTrustStore.Add(testCa);
		chain.ChainPolicy.ExtraStore.AddRange(cms.Certificates);
		if (!chain.Build(cms.SignerInfos[0].Certificate))
			return Failed("The certificate is not issued by a known CA");
		var name = cms.SignerInfos[0].Certificate.GetNameInfo(X509NameType.SimpleName, false);
		var user = data.Users.FirstOrDefault(u => Same(u.Login, name) || Same(u.Name, name));
		return user == null ? Failed($"No user for the certificate of {name}") : Signed(user);
	}
	catch (Exception e) when (e is CryptographicException or FormatException or JsonException)
	{
		return Failed("The signature is not valid");
	}
}

string NewGuid()
{
	var guid = Guid.NewGuid().ToString();
	guids[guid] = true;
	return guid;
}

object CheckCode(string ticket, string code, bool alternative)
{
	if (!pending.TryGetValue(ticket ?? "", out var sent) || sent.Code != code)
		return Failed("Wrong code");
	pending.TryRemove(ticket, out _);
	if (alternative)
		return Signed(sent.User);
	sessions[ticket] = sent.User;
	return new { SUCCESS = true, MESSAGE = "" };
}

// A newer version's package is made and kept as a file; a required one is fetched from the store.
object Init(JsonObject p, HttpRequest r)
{
	var module = data.Modules.FirstOrDefault(m => Same(m.Name, (string)p["SYSMODULE"]));
	var version = Ver((string)p["VERSION"]);
	var status = module == null ? 1
		: !module.Objects.Any(o => Same(o, (string)p["SYSOBJECT"])) ? 2
		: version < Ver(module.MinVersion) ? 4
		: version < Ver(module.Version) ? 3 : 0;
	var additional = new Dictionary<string, string> { ["VERSION"] = module?.Version };
	if (status == 3)
	{
		var id = $"{module.Name}-{module.Version}";
		files.TryAdd(id, ($"{module.Name}.apk", Encoding.UTF8.GetBytes($"{module.Name} {module.Version} package")));
		additional["LINK"] = $"{Base(r)}/getfile.ashx?id={id}";
	}
	if (status == 4)
		additional["LINK"] = $"market://details?id={p["APP_ID"]}";
	return new { STATUS = status, ADDITIONAL = additional };
}

object Contacts(JsonObject p)
{
	var byLogin = (bool?)p["BYLOGIN"] ?? false;
	return p["USERLIST"].AsArray()
		.Select(c => (Key: (string)c["USERID"], Person: people.FirstOrDefault(x => Same(byLogin ? x.Login : x.Id, (string)c["USERID"]))))
		.Where(c => c.Person != null)
		.Select(c => new { USERID = c.Key, FIO = c.Person.Name, PHONE = c.Person.Phone, EMAIL = c.Person.Email, HASH = c.Person.PhotoHash })
		.ToList();
}

object UserParam(JsonObject p)
{
	var person = people.FirstOrDefault(x => Same(x.Login, (string)p["LOGIN"]));
	return person == null ? null : new { USERID = person.Id, LOGIN = person.Login, FIO = person.Name, PHONE = person.Phone, EMAIL = person.Email };
}

object Track(JsonObject p, HttpRequest r)
{
	var id = trackIds.GetOrAdd((string)p["MACADDRESS"] ?? "", _ => trackIds.Count + 1);
	tracks.TryAdd(id, new List<double[]>());
	return new { TRACKID = id, URL = $"{Base(r)}/track.ashx", INTERVAL = 60 };
}

app.MapGet("/webservice.asmx", () => "The service is running");

app.MapPost("/webservice.asmx/Execute", (JsonObject body, HttpRequest request) =>
{
	var method = (string)body["METHOD"];
	var p = body["PARAMS"] as JsonObject ?? new JsonObject();
	var ticket = (string)body["TICKET"];
	sessions.TryGetValue(ticket ?? "", out var me);
	Console.WriteLine($"{method} {(me == null ? "" : "by " + me.Login)}");
	if (me == null && method is "GETUSERSINFO" or "DESKTOP.GETUSERS" or "MP.USERPARAM" or "GPS.LOGINDEVICE")
		return Results.Unauthorized();
	object reply = method switch
	{
		"INIT" => Init(p, request),
		"LOGIN" => Login(p),
		"LOGINALTERNATIVE" => LoginAlternative(p),
		"CHECKTEMPPASSALT" => CheckCode((string)p["TICKET"], (string)p["TEMPPASSWORD"], true),
		"CHECKTEMPPASS" => CheckCode(ticket, (string)p["TEMPPASSWORD"], false),
		"CHECKPASSRECOVERY" => new { ALLOWED = data.Recovery.Allowed, LINK = data.Recovery.Link?.StartsWith('/') == true ? Base(request) + data.Recovery.Link : data.Recovery.Link },
		"GETAUTHGUID" => new { GUID = NewGuid() },
		"GETUSERSINFO" or "DESKTOP.GETUSERS" => Contacts(p),
		"MP.USERPARAM" => UserParam(p),
		"GPS.LOGINDEVICE" => Track(p, request),
		_ => "",
	};
	return reply is "" ? Results.NotFound($"No method {method}") : Results.Json(reply);
});

app.MapPost("/webservice.asmx/ChangePassword", (JsonObject body) =>
{
	if (!sessions.TryGetValue((string)body["Ticket"] ?? "", out var me) || !Same(me.Login, (string)body["login"]))
		return new { Success = false, FailReason = "The session has ended: sign in again" };
	if (me.Password != (string)body["oldPassword"])
		return new { Success = false, FailReason = "The old password is wrong" };
	me.Password = (string)body["newPassword"];
	me.TempPassword = false;
	Console.WriteLine($"Password of {me.Login} changed");
	return new { Success = true, FailReason = (string)null };
});

// Password recovery at the link CHECKPASSRECOVERY hands out and at the recovery widget: with no login
// a form that asks for one, with a known login a new temporary password (sign-in asks for a code, then a new password).
async Task<IResult> Recover(HttpRequest r)
{
	var login = r.HasFormContentType ? (string)(await r.ReadFormAsync())["login"] : (string)r.Query["login"];
	if (string.IsNullOrEmpty(login))
		return Results.Content("<html><body><form method=\"post\">Login: <input name=\"login\"> <button>Recover the password</button></form></body></html>", "text/html");
	var user = FindUser(login);
	if (user == null)
		return Results.Text("Unknown login", statusCode: 404);
	user.Password = RandomNumberGenerator.GetString("abcdefghijkmnpqrstuvwxyz23456789", 8);
	user.TempPassword = true;
	Console.WriteLine($"Temporary password for {user.Login}: {user.Password}");
	return Results.Text($"A temporary password is sent to {user.Login}");
}

app.MapMethods("/recovery", new[] { "GET", "POST" }, Recover);
app.MapMethods("/widget.aspx", new[] { "GET", "POST" }, (HttpRequest r) => (string)r.Query["id"] == "LOGIN_REQUESTRECOVERPASSWORD" ? Recover(r) : Task.FromResult(Results.NotFound()));

app.MapPost("/addfile.ashx", async (HttpRequest request) =>
{
	var file = (await request.ReadFormAsync()).Files["uploadedfile"];
	if (file == null)
		return Results.BadRequest("No file");
	using var bytes = new MemoryStream();
	await file.CopyToAsync(bytes);
	var id = Guid.NewGuid().ToString("N");
	files[id] = (file.FileName, bytes.ToArray());
	return Results.Json(new { ID = id, FILENAME = file.FileName, FILETYPE = Path.GetExtension(file.FileName).TrimStart('.'), URL = $"{Base(request)}/getfile.ashx?id={id}" });
});

app.MapGet("/getfile.ashx", (string id) =>
	files.TryGetValue(id ?? "", out var file) ? Results.File(file.Bytes, "application/octet-stream", file.Name) : Results.NotFound());

app.MapPost("/track.ashx", (JsonObject body) =>
{
	if (!tracks.TryGetValue((int)body["TRACKID"], out var points))
		return Results.NotFound();
	lock (points)
		points.AddRange(body["LOCLIST"].AsArray().Select(l => l.AsArray().Select(x => (double)x).ToArray()));
	return Results.Ok();
});

app.MapGet("/track.ashx", (int id) => tracks.TryGetValue(id, out var points) ? Results.Json(points) : Results.NotFound());

app.Run();

class Person
{
	public string Id { get; set; }
	public string Login { get; set; }
	public string Name { get; set; }
	public string Phone { get; set; }
	public string Email { get; set; }
	public string PhotoHash { get; set; }
}

class User : Person
{
	public string Password { get; set; }
	public bool TempPassword { get; set; }
	public Dictionary<int, List<string>> ExternalIds { get; set; } = new();
}

record Module(string Name, List<string> Objects, string Version, string MinVersion);
record Recovery(bool Allowed, string Link);
record Data(List<User> Users, List<Person> Contacts, List<Module> Modules, Recovery Recovery);
