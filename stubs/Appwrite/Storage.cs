// Stand-in for the Appwrite .NET SDK's Storage and Functions services, on the in-memory Server.
using System.Text.Json;
using Appwrite.Models;

namespace Appwrite
{
    public class Storage
    {
        /// <summary>The server is shared, so this service needs nothing of the client.</summary>
        public Storage(Client client)
        {
        }

        public Task<Models.File> CreateFile(string bucketId, string fileId, InputFile file, List<string>? permissions = null)
        {
            lock (Server.Lock)
            {
                var id = fileId == ID.Unique() ? Server.NewId() : fileId;
                Server.Files[bucketId + "/" + id] = file.Bytes;
                return Task.FromResult(new Models.File { Id = id });
            }
        }

        public Task<object> DeleteFile(string bucketId, string fileId)
        {
            lock (Server.Lock)
            {
                if (!Server.Files.Remove(bucketId + "/" + fileId)) throw NotFound();
                return Task.FromResult<object>(new object());
            }
        }

        public Task<byte[]> GetFileView(string bucketId, string fileId)
        {
            lock (Server.Lock)
                return Task.FromResult(Server.Files.TryGetValue(bucketId + "/" + fileId, out var bytes) ? bytes : throw NotFound());
        }

        private static AppwriteException NotFound() =>
            new("The requested file could not be found.", 404, "storage_file_not_found");
    }

    public class Functions
    {
        /// <summary>The id under which the project's password function is deployed.</summary>
        private const string PasswordFunctionId = "YOUR_PASSWORD_FUNCTION_ID";

        /// <summary>The server is shared, so this service needs nothing of the client.</summary>
        public Functions(Client client)
        {
        }

        /// <summary>
        /// Runs the password function: sets the password of the body's userId to its newPassword, and
        /// reports in its response body whether it did.
        /// </summary>
        public Task<Execution> CreateExecution(string functionId, string? body = null, bool? xasync = null)
        {
            if (functionId != PasswordFunctionId)
                throw new AppwriteException("Function with the requested ID could not be found.", 404, "function_not_found");

            lock (Server.Lock)
            {
                var args = (Dictionary<string, object?>)Server.Normalize(JsonDocument.Parse(body ?? "{}").RootElement)!;
                var account = Server.Accounts.FirstOrDefault(a => a.Id == args.GetValueOrDefault("userId")?.ToString());
                var password = args.GetValueOrDefault("newPassword")?.ToString();
                if (account == null || string.IsNullOrEmpty(password))
                    return Task.FromResult(new Execution { ResponseBody = "{\"success\":false,\"error\":\"user not found\"}" });

                account.Password = password;
                return Task.FromResult(new Execution { ResponseBody = "{\"success\":true}" });
            }
        }
    }
}
