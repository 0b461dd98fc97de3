// Stand-in for the Appwrite .NET SDK's Databases service: documents kept per database and collection on
// the in-memory Server, with the queries of Query evaluated here as the server would.
using System.Globalization;
using System.Text.Json;
using Appwrite.Models;

namespace Appwrite
{
    public class Databases
    {
        /// <summary>The server is shared, so this service needs nothing of the client.</summary>
        public Databases(Client client)
        {
        }

        public Task<DocumentList> ListDocuments(string databaseId, string collectionId, List<string>? queries = null)
        {
            lock (Server.Lock)
            {
                IEnumerable<Dictionary<string, object?>> docs = Server.Collection(databaseId, collectionId);
                int limit = 25, offset = 0;
                string? cursorAfter = null;

                foreach (var text in queries ?? new List<string>())
                {
                    using var json = JsonDocument.Parse(text);
                    var method = json.RootElement.GetProperty("method").GetString();
                    var attribute = json.RootElement.GetProperty("attribute").GetString() ?? "";
                    var values = (List<object?>)Server.Normalize(json.RootElement.GetProperty("values"))!;
                    var first = values.FirstOrDefault();

                    // Methods not matched here, apart from limit, offset and cursorAfter handled
                    // below, are ignored, whereas Appwrite rejects an unknown query.
                    docs = method switch
                    {
                        "equal" => docs.Where(d => values.Any(v => Compare(d.GetValueOrDefault(attribute), v) == 0)),
                        "notEqual" => docs.Where(d => Compare(d.GetValueOrDefault(attribute), first) != 0),
                        "greaterThan" => docs.Where(d => Compare(d.GetValueOrDefault(attribute), first) > 0),
                        "greaterThanEqual" => docs.Where(d => Compare(d.GetValueOrDefault(attribute), first) >= 0),
                        "lessThanEqual" => docs.Where(d => Compare(d.GetValueOrDefault(attribute), first) <= 0),
                        "contains" => docs.Where(d => d.GetValueOrDefault(attribute) is List<object?> list && values.Any(v => list.Any(item => Compare(item, v) == 0))),
                        "search" => docs.Where(d => SearchMatches(d.GetValueOrDefault(attribute), first?.ToString() ?? "")),
                        "orderDesc" => docs.OrderByDescending(d => d.GetValueOrDefault(attribute), Comparer<object?>.Create((a, b) => Compare(a, b) ?? 0)),
                        _ => docs
                    };
                    if (method == "limit") limit = Convert.ToInt32(first);
                    if (method == "offset") offset = Convert.ToInt32(first);
                    if (method == "cursorAfter") cursorAfter = first?.ToString();
                }

                var matched = docs.ToList();
                var page = cursorAfter == null
                    ? matched
                    : matched.SkipWhile(d => d["$id"]?.ToString() != cursorAfter).Skip(1).ToList();
                return Task.FromResult(new DocumentList
                {
                    Total = matched.Count,
                    Documents = page.Skip(offset).Take(limit).Select(ToDocument).ToList()
                });
            }
        }

        public Task<Document> GetDocument(string databaseId, string collectionId, string documentId)
        {
            lock (Server.Lock) return Task.FromResult(ToDocument(Find(databaseId, collectionId, documentId)));
        }

        /// <summary>
        /// The permissions argument is ignored, and the data is stored as given, without the checks
        /// against the collection's attributes that Appwrite makes.
        /// </summary>
        public Task<Document> CreateDocument(string databaseId, string collectionId, string documentId, object data, List<string>? permissions = null)
        {
            lock (Server.Lock)
            {
                var collection = Server.Collection(databaseId, collectionId);
                var id = documentId == ID.Unique() ? Server.NewId() : documentId;
                if (collection.Any(d => d["$id"]?.ToString() == id))
                    throw new AppwriteException("Document with the requested ID already exists.", 409, "document_already_exists");

                var doc = Server.ToData(data);
                var stamp = Server.Stamp();
                doc["$id"] = id;
                doc["$createdAt"] = stamp;
                doc["$updatedAt"] = stamp;
                collection.Add(doc);
                return Task.FromResult(ToDocument(doc));
            }
        }

        /// <summary>Merges the given fields into the document.</summary>
        public Task<Document> UpdateDocument(string databaseId, string collectionId, string documentId, object? data = null, List<string>? permissions = null)
        {
            // As in CreateDocument, permissions are ignored here and any field name is accepted,
            // with no attribute checks as in Appwrite.
            lock (Server.Lock)
            {
                var doc = Find(databaseId, collectionId, documentId);
                foreach (var (key, value) in Server.ToData(data ?? new Dictionary<string, object>()))
                {
                    if (!key.StartsWith('$')) doc[key] = value;
                }
                doc["$updatedAt"] = Server.Stamp();
                return Task.FromResult(ToDocument(doc));
            }
        }

        public Task<object> DeleteDocument(string databaseId, string collectionId, string documentId)
        {
            lock (Server.Lock)
            {
                Server.Collection(databaseId, collectionId).Remove(Find(databaseId, collectionId, documentId));
                return Task.FromResult<object>(new object());
            }
        }

        private static Dictionary<string, object?> Find(string databaseId, string collectionId, string documentId) =>
            Server.Collection(databaseId, collectionId).FirstOrDefault(d => d["$id"]?.ToString() == documentId)
            ?? throw new AppwriteException("Document with the requested ID could not be found.", 404, "document_not_found");

        private static Document ToDocument(Dictionary<string, object?> data) =>
            new() { Id = data["$id"]!.ToString()!, Data = new Dictionary<string, object>(data!) };

        /// <summary>Numbers as numbers, dates as dates, other text by ordinal; null where they can't be compared.</summary>
        private static int? Compare(object? a, object? b)
        {
            if (a == null || b == null) return a == b ? 0 : null;
            if (a is long or double && b is long or double) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            if (a is string sa && b is string sb)
            {
                if (sa.Length >= 10 && sb.Length >= 10 && char.IsDigit(sa[0]) && char.IsDigit(sb[0])
                    && DateTimeOffset.TryParse(sa, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var da)
                    && DateTimeOffset.TryParse(sb, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var db))
                    return da.CompareTo(db);
                return string.CompareOrdinal(sa, sb);
            }
            return a.Equals(b) ? 0 : null;
        }

        /// <summary>Full-text search: every word asked for is one of the attribute's words, in any case.</summary>
        private static bool SearchMatches(object? value, string terms)
        {
            var words = Words(value?.ToString() ?? "");
            return Words(terms).All(words.Contains);
        }

        private static HashSet<string> Words(string text) =>
            text.Split(text.Where(c => !char.IsLetterOrDigit(c)).Distinct().ToArray(), StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.ToLowerInvariant()).ToHashSet();
    }
}
