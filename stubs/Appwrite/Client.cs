// Stand-in for the Appwrite .NET SDK's Client, AppwriteException, ID, Query and InputFile. There is no
// Appwrite server here: every Client talks to the in-memory Server of this folder.
using System.Text.Json;

namespace Appwrite
{
    public class Client
    {
        /// <summary>The account this client is signed in as; each Client holds its own session.</summary>
        internal string? SessionUserId { get; set; }

        /// <summary>The server is the in-memory one of this folder, so the endpoint and project are not kept.</summary>
        public Client SetEndpoint(string endpoint) => this;
        public Client SetProject(string project) => this;
    }

    public class AppwriteException : Exception
    {
        public int? Code { get; }
        public string? Type { get; }

        /// <summary>The message carries the code and type beside the text, where the pages and services read them.</summary>
        public AppwriteException(string message, int? code = null, string? type = null) : base($"{message} ({code} {type})")
        {
            Code = code;
            Type = type;
        }
    }

    public static class ID
    {
        public static string Unique() => "unique()";
    }

    /// <summary>Queries travel as JSON strings, as the SDK sends them; Databases.ListDocuments reads them.</summary>
    public static class Query
    {
        public static string Equal(string attribute, object value) => Make("equal", attribute, value);
        public static string NotEqual(string attribute, object value) => Make("notEqual", attribute, value);
        public static string GreaterThan(string attribute, object value) => Make("greaterThan", attribute, value);
        public static string GreaterThanEqual(string attribute, object value) => Make("greaterThanEqual", attribute, value);
        public static string LessThanEqual(string attribute, object value) => Make("lessThanEqual", attribute, value);
        public static string Search(string attribute, string value) => Make("search", attribute, value);
        public static string Contains(string attribute, object value) => Make("contains", attribute, value);
        public static string OrderDesc(string attribute) => Make("orderDesc", attribute, null);
        public static string Limit(int limit) => Make("limit", null, limit);
        public static string Offset(int offset) => Make("offset", null, offset);
        public static string CursorAfter(string documentId) => Make("cursorAfter", null, documentId);

        private static string Make(string method, string? attribute, object? value)
        {
            var values = value switch
            {
                null => new List<object>(),
                string s => new List<object> { s },
                System.Collections.IEnumerable list => list.Cast<object>().ToList(),
                _ => new List<object> { value }
            };
            return JsonSerializer.Serialize(new { method, attribute, values });
        }
    }

    public class InputFile
    {
        public byte[] Bytes { get; private set; } = Array.Empty<byte>();

        public static InputFile FromStream(Stream stream, string filename, string mimeType)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return new InputFile { Bytes = ms.ToArray() };
        }
    }
}
