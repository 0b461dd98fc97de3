// Stand-in for the Appwrite .NET SDK's models and enums: only the members that the services read.
namespace Appwrite.Models
{
    public class User
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Email { get; set; } = "";
    }

    public class Session
    {
        public string Id { get; set; } = "";
    }

    public class Token
    {
        public string Id { get; set; } = "";
    }

    public class Document
    {
        public string Id { get; set; } = "";
        public Dictionary<string, object> Data { get; set; } = new();
    }

    public class DocumentList
    {
        public long Total { get; set; }
        public List<Document> Documents { get; set; } = new();
    }

    public class File
    {
        public string Id { get; set; } = "";
    }

    public class Execution
    {
        public string ResponseBody { get; set; } = "";
    }
}
