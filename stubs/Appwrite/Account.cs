// Stand-in for the Appwrite .NET SDK's Account service, doing the server's work on the in-memory Server.
using System.Security.Cryptography;
using Appwrite.Models;

namespace Appwrite
{
    public class Account
    {
        private readonly Client _client;

        public Account(Client client)
        {
            _client = client;
        }

        public Task<User> Create(string userId, string email, string password, string? name = null)
        {
            lock (Server.Lock)
            {
                // This stub makes no password length check, whereas Appwrite refuses passwords
                // shorter than 8 characters.
                if (Server.Accounts.Any(a => a.Email.Equals(email, StringComparison.OrdinalIgnoreCase) || a.Id == userId))
                    throw new AppwriteException("A user with the same id, email, or phone already exists in this project.", 409, "user_already_exists");

                var account = new Server.AccountRecord
                {
                    Id = userId == ID.Unique() ? Server.NewId() : userId,
                    Email = email,
                    Password = password,
                    Name = name ?? ""
                };
                Server.Accounts.Add(account);
                return Task.FromResult(ToUser(account));
            }
        }

        public Task<Session> CreateEmailPasswordSession(string email, string password)
        {
            lock (Server.Lock)
            {
                var account = Server.Accounts.FirstOrDefault(a => a.Email.Equals(email, StringComparison.OrdinalIgnoreCase) && a.Password == password)
                    ?? throw InvalidCredentials();
                return Task.FromResult(Open(account.Id));
            }
        }

        public Task<User> Get()
        {
            lock (Server.Lock) return Task.FromResult(ToUser(Server.SignedIn(_client)));
        }

        /// <summary>Sends a fresh 6-digit code to the account, valid for 15 minutes.</summary>
        public Task<Token> CreateEmailToken(string userId, string email)
        {
            lock (Server.Lock)
            {
                // An unknown userId throws 404 in this stub, whereas Appwrite creates a new user
                // for it.
                var account = Server.Accounts.FirstOrDefault(a => a.Id == userId)
                    ?? throw new AppwriteException("User with the requested ID could not be found.", 404, "user_not_found");
                var secret = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("D6");
                Server.Tokens.Add((account.Id, secret, DateTime.UtcNow.AddMinutes(15)));
                Mail.Send(email, secret);
                return Task.FromResult(new Token { Id = Server.NewId() });
            }
        }

        /// <summary>Takes a live secret of that account once.</summary>
        public Task<Session> CreateSession(string userId, string secret)
        {
            lock (Server.Lock)
            {
                var index = Server.Tokens.FindIndex(t => t.UserId == userId && t.Secret == secret && t.Expires > DateTime.UtcNow);
                if (index < 0)
                    throw new AppwriteException("Invalid token passed in the request.", 401, "user_invalid_token");
                Server.Tokens.RemoveAt(index);
                return Task.FromResult(Open(userId));
            }
        }

        public Task<User> UpdateName(string name)
        {
            lock (Server.Lock)
            {
                var account = Server.SignedIn(_client);
                account.Name = name;
                return Task.FromResult(ToUser(account));
            }
        }

        public Task<User> UpdatePassword(string password, string? oldPassword = null)
        {
            lock (Server.Lock)
            {
                var account = Server.SignedIn(_client);
                if (account.Password != oldPassword) throw InvalidCredentials();
                account.Password = password;
                return Task.FromResult(ToUser(account));
            }
        }

        /// <summary>
        /// The sessionId is ignored: any call signs this client out, whereas Appwrite deletes the
        /// named session, or the one in use for "current".
        /// </summary>
        public Task<object> DeleteSession(string sessionId)
        {
            lock (Server.Lock)
            {
                Server.SignedIn(_client);
                _client.SessionUserId = null;
                return Task.FromResult<object>(new object());
            }
        }

        private Session Open(string userId)
        {
            _client.SessionUserId = userId;
            return new Session { Id = Server.NewId() };
        }

        private static AppwriteException InvalidCredentials() =>
            new("Invalid credentials. Please check the email and password.", 401, "user_invalid_credentials");

        private static User ToUser(Server.AccountRecord a) => new() { Id = a.Id, Name = a.Name, Email = a.Email };
    }
}
