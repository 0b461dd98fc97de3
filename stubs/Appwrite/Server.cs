// Stand-in for the Appwrite server: accounts, sessions, one-time codes, documents and files live in
// memory, shared by every Client in the process, and are loaded at start from a seed JSON file.
using System.Text.Json;

namespace Appwrite
{
    public static class Server
    {
        internal class AccountRecord
        {
            public string Id = "";
            public string Email = "";
            public string Password = "";
            public string Name = "";
        }

        internal static readonly object Lock = new();
        internal static readonly List<AccountRecord> Accounts = new();
        internal static readonly Dictionary<string, List<Dictionary<string, object?>>> Collections = new();
        internal static readonly Dictionary<string, byte[]> Files = new();
        internal static readonly List<(string UserId, string Secret, DateTime Expires)> Tokens = new();
        private static DateTime _lastStamp;

        /// <summary>
        /// Empties the server, then loads the seed: {"accounts": [{"$id", "email", "password", "name"}],
        /// "databases": {databaseId: {collectionId: [documents with their "$id"]}}}.
        /// </summary>
        public static void Load(string? seedFile)
        {
            lock (Lock)
            {
                Accounts.Clear();
                Collections.Clear();
                Files.Clear();
                Tokens.Clear();
                if (string.IsNullOrEmpty(seedFile)) return;

                var seed = (Dictionary<string, object?>)Normalize(JsonDocument.Parse(File.ReadAllText(seedFile)).RootElement)!;
                if (seed.GetValueOrDefault("accounts") is List<object?> accounts)
                {
                    foreach (Dictionary<string, object?> a in accounts!)
                    {
                        Accounts.Add(new AccountRecord
                        {
                            Id = a["$id"]!.ToString()!,
                            Email = a["email"]!.ToString()!,
                            Password = a["password"]!.ToString()!,
                            Name = a.GetValueOrDefault("name")?.ToString() ?? ""
                        });
                    }
                }
                if (seed.GetValueOrDefault("databases") is Dictionary<string, object?> databases)
                {
                    foreach (var (databaseId, collections) in databases)
                    {
                        foreach (var (collectionId, documents) in (Dictionary<string, object?>)collections!)
                        {
                            foreach (Dictionary<string, object?> doc in ((List<object?>)documents!)!)
                            {
                                var stamp = Stamp();
                                doc.TryAdd("$createdAt", stamp);
                                doc.TryAdd("$updatedAt", stamp);
                                Collection(databaseId, collectionId).Add(doc);
                            }
                        }
                    }
                }
            }
        }

        internal static List<Dictionary<string, object?>> Collection(string databaseId, string collectionId)
        {
            var key = databaseId + "/" + collectionId;
            if (!Collections.TryGetValue(key, out var list))
            {
                list = new List<Dictionary<string, object?>>();
                Collections[key] = list;
            }
            return list;
        }

        internal static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 20);

        /// <summary>The server's time as it writes "$createdAt", strictly rising so that order is kept.</summary>
        internal static string Stamp()
        {
            var now = DateTime.UtcNow;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
            // Ticks are cut to whole milliseconds and bumped past the last stamp. Two calls in the
            // same millisecond, for example 12:00:00.500, give .500 and .501, where a real
            // server's clock would give both .500.
            if (now <= _lastStamp) now = _lastStamp.AddMilliseconds(1);
            _lastStamp = now;
            return now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'+00:00'");
        }

        /// <summary>Values as JSON gives them back: strings, long or double, bools, lists and objects.</summary>
        internal static Dictionary<string, object?> ToData(object data) =>
            (Dictionary<string, object?>)Normalize(JsonSerializer.SerializeToElement(data))!;

        internal static object? Normalize(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Array => e.EnumerateArray().Select(Normalize).ToList(),
            JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Normalize(p.Value)),
            _ => null
        };

        internal static AppwriteException Unauthorized() =>
            new("User (role: guests) missing scope (account)", 401, "general_unauthorized_scope");

        internal static AccountRecord SignedIn(Client client) =>
            Accounts.FirstOrDefault(a => a.Id == client.SessionUserId) ?? throw Unauthorized();
    }

    /// <summary>Stand-in for the mail that the server sends: written to the console and kept here.</summary>
    public static class Mail
    {
        public static readonly List<(string To, string Code)> Sent = new();

        internal static void Send(string to, string code)
        {
            Console.WriteLine($"[mail] To: {to}: your one-time code is {code}");
            lock (Sent) Sent.Add((to, code));
        }
    }
}
