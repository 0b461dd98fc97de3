/*
 * Manages the signed-in user against an Appwrite backend: it opens a session by password, Google
 * OAuth or an emailed one-time code, loads the matching profile document from the users collection
 * and keeps it in CurrentUser. Each login path maps that document through MapDocumentToUser,
 * refreshes the cached plan table in _adminRecords and raises OnChange so listeners re-read state.
 * Profile changes such as post counts, favorites, membership and name are written to the document
 * first. CurrentUser is then patched only when the changed id is the signed-in user. Plan limits
 * and prices are read from _adminRecords, which is fetched lazily when empty.
 */
using Appwrite;
using Appwrite.Models;
using TalleZa.Shared.Model;
using User = TalleZa.Shared.Model.User;

namespace TalleZa.Shared.Services;

public class AppwriteUserService : IUserService
{
    private readonly AppwriteService _appwrite;
    private readonly IWebAuthService _webAuthService;

    /// <summary>
    /// Plan table cache, null until the first fetch. FetchAdminRecordsAsync replaces it wholesale,
    /// and if the list call throws, the earlier list stays in place.
    /// </summary>
    private List<AdminRecord>? _adminRecords;

    /// <summary>
    /// Set by the login methods and cleared by LogoutAsync. Mutators patch this instance in place
    /// rather than replacing it, so holders of the reference see the new values.
    /// </summary>
    public User? CurrentUser { get; private set; }
    public event Action? OnChange;

    public AppwriteUserService(AppwriteService appwrite, IWebAuthService webAuthService)
    {
        _appwrite = appwrite;
        _webAuthService = webAuthService;
    }

    /// <summary>
    /// Returns null on any failure, including a bad password or a missing profile document, instead
    /// of throwing. OTP login and registration rethrow instead.
    /// </summary>
    public async Task<User?> LoginAsync(string email, string password)
    {
        try
        {
            try
            {
                // If a session is already open, that error is swallowed and the existing session
                // is used, so the Get call below reads whichever account that session belongs to.
                await _appwrite.Account.CreateEmailPasswordSession(email, password);
            }
            catch (Appwrite.AppwriteException ex) when (ex.Message.Contains("creation_session_already_active"))
            {
                // Session already active, proceed to get user
            }

            // The profile document id equals the account id, because RegisterAsync and the Google
            // path create the document under account.Id.
            var account = await _appwrite.Account.Get();

            // Fetch User Profile
            var userDoc = await _appwrite.Databases.GetDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: account.Id
            );

            // Update IP Address on Login
            try
            {
                // The IP refresh is best effort. A null or empty lookup result skips the update,
                // but the document is still re-fetched below.
                var ip = await GetIpAddressAsync();
                if (!string.IsNullOrEmpty(ip))
                {
                    var data = new Dictionary<string, object>
                    {
                        { "IPAddress", ip }
                    };
                    await _appwrite.Databases.UpdateDocument(
                        databaseId: AppwriteConstants.DatabaseId,
                        collectionId: AppwriteConstants.UsersCollectionId,
                        documentId: account.Id,
                        data: data
                    );
                }

                // Re-fetch to get updated data
                userDoc = await _appwrite.Databases.GetDocument(
                    databaseId: AppwriteConstants.DatabaseId,
                    collectionId: AppwriteConstants.UsersCollectionId,
                    documentId: account.Id
                );
            }
            catch (Exception ex)
            {
                // Any failure in the lookup, update or re-fetch lands here, and userDoc keeps the
                // first fetch so login still completes.
                Console.WriteLine("Error updating IP on login: " + ex.Message);
                // Continue login even if IP update fails
            }

            // CurrentUser is assigned only here, so every earlier failure leaves the previous
            // CurrentUser untouched.
            CurrentUser = MapDocumentToUser(userDoc);
            // Refreshes plan limits and prices at each login so later limit checks use the current
            // table.
            await FetchAdminRecordsAsync();

            OnChange?.Invoke();
            return CurrentUser;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Login failed: " + ex.Message);
            return null;
        }
    }

    public async Task<User?> LoginWithGoogleAsync()
    {
        try
        {
            // The same callback URI is used for success and failure, so both outcomes return to
            // the app. A failure shows up below as a missing secret or userId.
            var scheme = "rlxauth";
            var callback = $"{scheme}://auth";
            // Appwrite's success/failure parameters usually need the callback URI.
            var authUrl = $"{AppwriteConstants.Endpoint}/account/sessions/oauth2/google?project={AppwriteConstants.ProjectId}&success={Uri.EscapeDataString(callback)}&failure={Uri.EscapeDataString(callback)}";

            // The auth service opens authUrl and returns the redirect URL that uses the given
            // scheme. An empty result means the flow was cancelled or failed.
            var resultUrl = await _webAuthService.AuthenticateAsync(authUrl, scheme);

            if (string.IsNullOrEmpty(resultUrl))
            {
                // User cancelled or failed
                return null;
            }

            // Parse the URL to get userId and secret
            var uri = new Uri(resultUrl);
            // Query parsing splits on '&' and then '=', keeping only exact key/value pairs. Values
            // are unescaped after splitting, so "secret=s%3D1" yields "s=1" rather than being cut
            // at the encoded '='. A duplicate key makes ToDictionary throw, which the outer catch
            // turns into null.
            var query = uri.Query.TrimStart('?');
            var parsedQuery = query.Split('&')
                .Select(part => part.Split('='))
                .Where(part => part.Length == 2)
                .ToDictionary(part => part[0], part => Uri.UnescapeDataString(part[1]));

            if (!parsedQuery.TryGetValue("secret", out var secret) || !parsedQuery.TryGetValue("userId", out var resultUserId))
            {
                Console.WriteLine("OAuth missing secret or userId");
                return null;
            }

            // Exchanges the userId and secret from the redirect for a real session. Everything
            // after this call runs as that user.
            await _appwrite.Account.CreateSession(resultUserId, secret);
            
            // GetUserAsync returns null on any error, including a missing document, so a first
            // Google sign-in falls into profile creation.
            var user = await GetUserAsync(resultUserId);
            if (user == null || string.IsNullOrEmpty(user.Id))
            {
                // User authenticated with Google but no profile exists. 
                // Create profile automatically.
                var account = await _appwrite.Account.Get();
                // Only the account's id, name and email come from the auth account. The stored
                // document fields are set in the dictionary below.
                user = new User
                {
                    Id = account.Id,
                    Name = account.Name,
                    Email = account.Email,
                    UserType = "User",
                    Membership = MembershipType.Free
                };
                
                // A failed IP lookup is stored as an empty string rather than blocking profile
                // creation.
                var ip = await GetIpAddressAsync();
                var data = new Dictionary<string, object>
                {
                    { "Name", user.Name },
                    { "Email", user.Email },
                    { "Membership", "free" },
                    { "UserType", "User" },
                    { "PostsThisMonth", 0 },
                    { "FavoritePostIds", new List<string>() },
                    { "IPAddress", ip ?? "" },
                    { "Phone", "" }
                };

                await _appwrite.Databases.CreateDocument(
                    databaseId: AppwriteConstants.DatabaseId,
                    collectionId: AppwriteConstants.UsersCollectionId,
                    documentId: user.Id,
                    data: data
                );
            }

            // Re-reads the stored document, so both new and existing users come back with the same
            // mapped fields.
            CurrentUser = await GetUserAsync(resultUserId); // Refresh full user (including membership etc)
            // Runs the expiry check so a lapsed Premium user is downgraded before OnChange fires.
            await CheckSubscriptionStatusAsync(CurrentUser);
            await FetchAdminRecordsAsync();

            OnChange?.Invoke();
            return CurrentUser;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Google Login Error: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Exact match on the Email attribute, capped at one result. Null means either no match or a
    /// failed query, because errors are logged and swallowed.
    /// </summary>
    public async Task<string?> GetUserIdByEmailAsync(string email)
    {
        try
        {
            // Try to find user document by email.
            var docs = await _appwrite.Databases.ListDocuments(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                queries: new List<string> { Appwrite.Query.Equal("Email", email), Appwrite.Query.Limit(1) }
            );

            if (docs.Documents.Count > 0)
            {
                return docs.Documents[0].Id;
            }
            return null;
        }
        catch (Exception ex)
        {
             Console.WriteLine("GetUserIdByEmailAsync Error: " + ex.Message);
             return null;
        }
    }

    /// <summary>
    /// Asks the backend to email a one-time token for this user. The secret from that email goes to
    /// LoginWithOtpAsync together with the same userId. Errors are logged and rethrown so the
    /// caller can report them.
    /// </summary>
    public async Task SendOneTimeCodeAsync(string userId, string email)
    {
        try
        {
            await _appwrite.Account.CreateEmailToken(userId: userId, email: email);
        }
        catch (Exception ex)
        {
            Console.WriteLine("SendOneTimeCodeAsync Error: " + ex.Message);
            throw;
        }
    }

    public async Task<User?> LoginWithOtpAsync(string userId, string secret)
    {
        try
        {
            // Turns the emailed token into a session. A wrong or expired secret throws and
            // propagates.
            await _appwrite.Account.CreateSession(userId: userId, secret: secret);
            var account = await _appwrite.Account.Get();

            // Fetch User Profile
            var userDoc = await _appwrite.Databases.GetDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: userId
            );

            // Unlike password login, this path runs the subscription expiry check before listeners
            // are notified.
            CurrentUser = MapDocumentToUser(userDoc);
            await CheckSubscriptionStatusAsync(CurrentUser);
            await FetchAdminRecordsAsync();

            OnChange?.Invoke();
            return CurrentUser;
        }
        catch (Exception ex)
        {
            Console.WriteLine("LoginWithOtpAsync Error: " + ex.Message); 
            throw;
        }
    }

    public async Task<User?> RegisterAsync(User user)
    {
        try
        {
            // The account gets a fresh unique id, and that id becomes the profile document id
            // below so login can find it through account.Id.
            var account = await _appwrite.Account.Create(
                userId: ID.Unique(),
                email: user.Email,
                password: user.Password,
                name: user.Name
            );

            var ip = await GetIpAddressAsync();

            // Writes the new id back onto the caller's User object.
            user.Id = account.Id;

            // Create Profile in Database
            var data = new Dictionary<string, object>
            {
                { "Name", user.Name },
                { "Email", user.Email },
                { "Membership", "free" },
                { "UserType", "User" },
                { "PostsThisMonth", 0 },
                { "FavoritePostIds", new List<string>() },
                { "IPAddress", ip ?? "" },
                { "Phone", user.Phone ?? "" }
            };

            // The profile must exist before LoginAsync runs, because LoginAsync reads it straight
            // after opening the session.
            await _appwrite.Databases.CreateDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: user.Id,
                data: data
            );

            // LoginAsync swallows its own errors, so the value returned below is whatever
            // CurrentUser holds afterwards. Password must be non-null here.
            await LoginAsync(user.Email, user.Password!);
            await FetchAdminRecordsAsync();

            return CurrentUser;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Registration failed: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Any failure, such as a not-found or network error, returns null without logging.
    /// </summary>
    public async Task<User?> GetUserAsync(string userId)
    {
        try
        {
            var doc = await _appwrite.Databases.GetDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: userId
            );
            return MapDocumentToUser(doc);
        }
        catch
        {
            return null;
        }
    }

    public async Task<List<User>> GetAllUsersAsync()
    {
        try
        {
            Console.WriteLine($"Fetching users from DB: {AppwriteConstants.DatabaseId} Collection: {AppwriteConstants.UsersCollectionId}");

            // Returns at most the 100 most recently created users. Anything beyond that is not
            // fetched.
            var result = await _appwrite.Databases.ListDocuments(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                queries: new List<string> { Query.Limit(100), Query.OrderDesc("$createdAt") }
            );

            if (result == null) 
            {
                Console.WriteLine("ListDocuments returned null result.");
                return new List<User>();
            }
            
            // Total is the server-side count and can exceed the number of documents actually
            // returned.
            Console.WriteLine($"Fetched {result.Total} users (Documents count: {result.Documents.Count}).");

            var users = new List<User>();
            foreach(var doc in result.Documents)
            {
                // Mapping is guarded per document, so one malformed profile is skipped instead of
                // emptying the whole list.
                try 
                {
                    var user = MapDocumentToUser(doc);
                    users.Add(user);
                }
                catch (Exception mapEx)
                {
                    Console.WriteLine($"Error mapping user document {doc.Id}: {mapEx.Message}");
                }
            }
            return users;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error getting users: " + ex.Message);
            if (ex is Appwrite.AppwriteException appEx)
            {
                 Console.WriteLine($"Appwrite Error Code: {appEx.Code}, Type: {appEx.Type}");
            }
            Console.WriteLine(ex.StackTrace);
            return new List<User>();
        }
    }

    /// <summary>
    /// Returns false for an unknown user. Otherwise it compares the user's monthly count with the
    /// plan's limit: with a limit of 3, a count of 2 allows a post and a count of 3 does not.
    /// </summary>
    public async Task<bool> CanCreatePostAsync(string userId)
    {
        var user = await GetUserAsync(userId);
        if (user == null) return false;

        // Check limits
        int limit = await GetPostLimitForMembership(user.Membership);
        // A plan with no record gives a limit of 0, so users on that plan can never post.
        return user.PostsThisMonth < limit;
    }

    public async Task<int> GetPostLimitForMembership(MembershipType membership)
    {
        // Lazily loads the plan table. If the fetch fails, the list stays null or empty and the
        // lookup below yields 0.
        if (_adminRecords == null || !_adminRecords.Any()) 
        {
            await FetchAdminRecordsAsync();
        }

        string planName = membership.ToString();
        // Plans are matched by enum name, ignoring case, so a record named "premium" serves
        // MembershipType.Premium.
        var record = _adminRecords?.FirstOrDefault(r => r.PlanName.Equals(planName, StringComparison.OrdinalIgnoreCase));
        return record?.PostLimit ?? 0;
    }

    public async Task<decimal> GetPriceForMembership(MembershipType membership)
    {
        if (_adminRecords == null || !_adminRecords.Any())
        {
            await FetchAdminRecordsAsync();
        }

        string planName = membership.ToString();
        var record = _adminRecords?.FirstOrDefault(r => r.PlanName.Equals(planName, StringComparison.OrdinalIgnoreCase));
        // The stored price is a double and is converted to decimal. An unknown plan is priced at
        // 0.
        return record != null ? (decimal)record.PriceInRupees : 0;
    }

    /// <summary>
    /// Loads every plan record the list call returns and replaces the cache with them. Fetch errors
    /// are logged, not thrown.
    /// </summary>
    public async Task FetchAdminRecordsAsync()
    {
        try
        {
            var result = await _appwrite.Databases.ListDocuments(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.AdminRecordCollectionId
            );

            _adminRecords = new List<AdminRecord>();
            foreach (var doc in result.Documents)
            {
                // A missing PlanName becomes "" and a missing PostLimit becomes 0.
                var record = new AdminRecord
                {
                    Id = doc.Id,
                    PlanName = doc.Data.ContainsKey("PlanName") ? doc.Data["PlanName"]?.ToString() : "",
                    PostLimit = doc.Data.ContainsKey("PostLimit") ? Convert.ToInt32(doc.Data["PostLimit"]) : 0
                };
                
                // PriceInRupees is set only when the field exists. Otherwise AdminRecord's own
                // default stays.
                if (doc.Data.ContainsKey("PriceInRupees"))
                {
                    record.PriceInRupees = Convert.ToDouble(doc.Data["PriceInRupees"]);
                }

                _adminRecords.Add(record);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error fetching admin records: " + ex.Message);
        }
    }

    /// <summary>
    /// Reads the current count, adds one and writes the absolute value back. An unknown user is
    /// ignored.
    /// </summary>
    public async Task IncrementPostCountAsync(string userId)
    {
        var user = await GetUserAsync(userId);
        if (user != null)
        {
            user.PostsThisMonth++;
            var data = new Dictionary<string, object> { { "PostsThisMonth", user.PostsThisMonth } };
            await _appwrite.Databases.UpdateDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: userId,
                data: data
            );

            // The local copy is synced only when the change concerns the signed-in user.
            if (CurrentUser != null && CurrentUser.Id == userId)
            {
                CurrentUser.PostsThisMonth = user.PostsThisMonth;
                OnChange?.Invoke();
            }
        }
    }

    public async Task DecrementPostCountAsync(string userId)
    {
        var user = await GetUserAsync(userId);
        // The count never goes below zero. At zero, nothing is written.
        if (user != null && user.PostsThisMonth > 0)
        {
            user.PostsThisMonth--;
            var data = new Dictionary<string, object> { { "PostsThisMonth", user.PostsThisMonth } };
            await _appwrite.Databases.UpdateDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: userId,
                data: data
            );

            if (CurrentUser != null && CurrentUser.Id == userId)
            {
                CurrentUser.PostsThisMonth = user.PostsThisMonth;
                OnChange?.Invoke();
            }
        }
    }

    public async Task UpgradeMembershipAsync(string userId)
    {
        try
        {
            // Expiry is local time now plus the configured number of days. With 30 days, an
            // upgrade today expires 30 days from now.
            var expiry = DateTime.Now.AddDays(AppwriteConstants.ExpiryDays);

            var data = new Dictionary<string, object>
            {
                { "Membership", MembershipType.Premium.ToString() },
                { "MembershipExpiry", expiry }
            };

            await _appwrite.Databases.UpdateDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: userId,
                data: data
            );

            if (CurrentUser != null && CurrentUser.Id == userId)
            {
                CurrentUser.Membership = MembershipType.Premium;
                CurrentUser.MembershipExpiry = expiry;
                OnChange?.Invoke();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error upgrading user: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Ends only the session currently in use, not the user's other sessions.
    /// </summary>
    public async Task LogoutAsync()
    {
        try
        {
            await _appwrite.Account.DeleteSession(sessionId: "current");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Logout failed: " + ex.Message);
        }
        // Local state is cleared even if the server call failed, so the app always treats the user
        // as signed out.
        CurrentUser = null;
        OnChange?.Invoke();
    }

    public async Task ToggleFavoriteAsync(string userId, string postId)
    {
        var user = await GetUserAsync(userId);
        if (user != null)
        {
            // A profile without favorites starts from an empty list.
            user.FavoritePostIds ??= new List<string>();
            // Toggle semantics: an id that is present is removed, and an absent id is added. The
            // whole list is then written back.
            if (user.FavoritePostIds.Contains(postId))
            {
                user.FavoritePostIds.Remove(postId);
            }
            else
            {
                user.FavoritePostIds.Add(postId);
            }

            var data = new Dictionary<string, object> { { "FavoritePostIds", user.FavoritePostIds } };
            await _appwrite.Databases.UpdateDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: userId,
                data: data
            );

            // No OnChange is raised here, so listeners pick up the new list only on their next
            // read.
            if (CurrentUser != null && CurrentUser.Id == userId)
            {
                CurrentUser.FavoritePostIds = user.FavoritePostIds;
            }
        }
    }

    /// <summary>
    /// The auth account name and the profile document are updated in that order. The account call
    /// acts on the signed-in session, not on userId.
    /// </summary>
    public async Task UpdateProfileAsync(string userId, string name)
    {
        try
        {
            // 1. Update Auth Account
            await _appwrite.Account.UpdateName(name);

            // 2. Update Database Document
            var data = new Dictionary<string, object>
            {
                { "Name", name }
            };
            await _appwrite.Databases.UpdateDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: userId,
                data: data
            );

            // 3. Update local state
            if (CurrentUser != null && CurrentUser.Id == userId)
            {
                CurrentUser.Name = name;
                OnChange?.Invoke();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Update Profile Failed: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// With an old password, the signed-in account changes its own password. Without one, a backend
    /// function is executed with userId and newPassword as JSON.
    /// </summary>
    public async Task UpdatePasswordAsync(string userId, string newPassword, string? oldPassword = null)
    {
        try
        {
            if (!string.IsNullOrEmpty(oldPassword))
            {
                // Self-service update if we have the old password
                await _appwrite.Account.UpdatePassword(newPassword, oldPassword);
            }
            else
            {
                // Admin update via Function
                var payload = System.Text.Json.JsonSerializer.Serialize(new { userId = userId, newPassword = newPassword });
                
                var functionId = "YOUR_PASSWORD_FUNCTION_ID";
                // The final false runs the function synchronously, so the response body is
                // available straight away.
                var execution = await _appwrite.Functions.CreateExecution(functionId, payload, false);

                // Parse response body
                 bool success = false;
                 // Success requires a JSON body whose "success" property is the literal true. An
                 // empty body, invalid JSON, or {"success":"true"} as a string all count as
                 // failure.
                 try {
                     if (!string.IsNullOrEmpty(execution.ResponseBody))
                     {
                         using var resultJson = System.Text.Json.JsonDocument.Parse(execution.ResponseBody);
                         if (resultJson.RootElement.TryGetProperty("success", out var s) && s.ValueKind == System.Text.Json.JsonValueKind.True)
                         {
                             success = true;
                         }
                     }
                 } catch {}

                if (!success)
                {
                    // The exception carries the raw response body. The outer catch logs it and
                    // rethrows it to the caller.
                    throw new Exception("Server error: " + execution.ResponseBody);
                }
            }
        }
        catch (Exception ex)
        {
             Console.WriteLine("Update Password Failed: " + ex.Message);
             throw;
        }
    }

    /// <summary>
    /// Builds a User from loosely typed document data. Missing text fields become "", a missing
    /// UserType becomes "User", a missing count becomes 0, and a missing or unparsable creation
    /// time becomes now.
    /// </summary>
    private User MapDocumentToUser(Document doc)
    {
        var user = new User
        {
            Id = doc.Id,
            Name = doc.Data.ContainsKey("Name") ? doc.Data["Name"]?.ToString() ?? "" : "",
            Email = doc.Data.ContainsKey("Email") ? doc.Data["Email"]?.ToString() ?? "" : "",
            UserType = doc.Data.ContainsKey("UserType") ? doc.Data["UserType"]?.ToString() ?? "User" : "User",
            PostsThisMonth = (doc.Data.ContainsKey("PostsThisMonth") && doc.Data["PostsThisMonth"] != null) ? Convert.ToInt32(doc.Data["PostsThisMonth"]) : 0,
            CreatedAt = (doc.Data.ContainsKey("$createdAt") && DateTime.TryParse(doc.Data["$createdAt"]?.ToString(), out var createdAt)) ? createdAt : DateTime.Now,
            IPAddress = doc.Data.ContainsKey("IPAddress") ? doc.Data["IPAddress"]?.ToString() ?? "" : ""
        };

        if (doc.Data.ContainsKey("Membership"))
        {
            // Membership changes only when the stored text parses as an enum name. Otherwise the
            // User default stays.
            if (Enum.TryParse<MembershipType>(doc.Data["Membership"]?.ToString(), out var membership))
            {
                user.Membership = membership;
            }
        }

        if (doc.Data.ContainsKey("Phone"))
        {
             user.Phone = doc.Data["Phone"]?.ToString() ?? "";
        }

        if (doc.Data.ContainsKey("FavoritePostIds"))
        {
            // Favorites are read only when the value is an enumerable of objects. Null entries are
            // dropped.
            if (doc.Data["FavoritePostIds"] is IEnumerable<object> enumerable)
            {
                user.FavoritePostIds = enumerable.Select(x => x?.ToString())
                                                 .Where(x => x != null)
                                                 .ToList()!;
            }
        }

        if (doc.Data.ContainsKey("MembershipExpiry"))
        {
            // An unparsable expiry leaves MembershipExpiry unset, which
            // CheckSubscriptionStatusAsync treats as never expiring.
            if (DateTime.TryParse(doc.Data["MembershipExpiry"]?.ToString(), out var expiry))
            {
                user.MembershipExpiry = expiry;
            }
        }

        return user;
    }

    /// <summary>
    /// Writes the same Premium membership and expiry fields as UpgradeMembershipAsync and syncs
    /// CurrentUser the same way.
    /// </summary>
    public async Task SetUserPremiumAsync(string userId)
    {
        try
        {
            var expiry = DateTime.Now.AddDays(AppwriteConstants.ExpiryDays);

            var data = new Dictionary<string, object>
            {
                { "Membership", MembershipType.Premium.ToString() },
                { "MembershipExpiry", expiry }
            };

            await _appwrite.Databases.UpdateDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.UsersCollectionId,
                documentId: userId,
                data: data
            );
            
            if (CurrentUser != null && CurrentUser.Id == userId)
            {
                CurrentUser.Membership = MembershipType.Premium;
                CurrentUser.MembershipExpiry = expiry;
                OnChange?.Invoke();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error upgrading user: " + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Stores the payment under payment.Id in the payments collection. Errors are logged only, so
    /// the caller cannot tell whether the record was written.
    /// </summary>
    public async Task CreatePaymentRecordAsync(PaymentModel payment)
    {
        try
        {
            var data = new Dictionary<string, object>
            {
                { "UserId", payment.UserId },
                { "Email", payment.Email },
                { "Title", payment.Title },
                { "Amount", payment.Amount },
                { "PaymentID", payment.PaymentID },
                { "Method", payment.Method }
            };

            await _appwrite.Databases.CreateDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.PaymentsCollectionId,
                documentId: payment.Id,
                data: data
            );
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error creating payment record: " + ex.Message);
        }
    }

    /// <summary>
    /// Reads one fixed configuration document. Missing fields become 0, and any error returns (0,
    /// 0).
    /// </summary>
    public async Task<(double Price, int ExpiryDays)> GetBoostTopConfigAsync()
    {
        try
        {
            var doc = await _appwrite.Databases.GetDocument(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.AdminExpiryDaysCollectionId,
                documentId: AppwriteConstants.BoostTopConfigId
            );

            double price = doc.Data.ContainsKey("PriceInRupees") ? Convert.ToDouble(doc.Data["PriceInRupees"]) : 0;
            int days = doc.Data.ContainsKey("Expiry_days") ? Convert.ToInt32(doc.Data["Expiry_days"]) : 0;

            return (price, days);
        }
        catch (Exception ex)
        {
             Console.WriteLine("Error fetching Boost Top config: " + ex.Message);
             return (0, 0);
        }
    }

    /// <summary>
    /// Downgrades a Premium user whose expiry is earlier than the local time now. For example, an
    /// expiry of yesterday triggers the downgrade. Premium without an expiry is never downgraded.
    /// </summary>
    public async Task CheckSubscriptionStatusAsync(User user)
    {
        if (user == null) return;

        // If user has premium but subscription has expired
        if (user.Membership == MembershipType.Premium && user.MembershipExpiry.HasValue)
        {
            if (user.MembershipExpiry.Value < DateTime.Now)
            {
                 Console.WriteLine($"User {user.Name} subscription expired on {user.MembershipExpiry}. Downgrading.");
                 
                 // Downgrade to free tier
                 try
                 {
                     var data = new Dictionary<string, object>
                     {
                         { "Membership", MembershipType.Free.ToString() }
                     };

                     // Only Membership is written. MembershipExpiry stays as it was in the
                     // document.
                     await _appwrite.Databases.UpdateDocument(
                         databaseId: AppwriteConstants.DatabaseId,
                         collectionId: AppwriteConstants.UsersCollectionId,
                         documentId: user.Id,
                         data: data
                     );
                     
                     // The caller's instance is updated as well, because it may not be the same
                     // object as CurrentUser.
                     user.Membership = MembershipType.Free; // Update local instance
                     
                     // Update CurrentUser if matches
                     if (CurrentUser != null && CurrentUser.Id == user.Id)
                     {
                         CurrentUser.Membership = MembershipType.Free;
                         OnChange?.Invoke();
                     }
                 }
                 catch(Exception ex)
                 {
                     // A failed downgrade is logged, and the user stays Premium locally and in the
                     // document.
                     Console.WriteLine("Error downgrading expired user: " + ex.Message);
                 }
            }
        }
    }

    public async Task<List<PaymentModel>> GetAllPaymentsAsync()
    {
        try
        {
            // Payments are listed newest first. Missing fields become "" or 0.
            var result = await _appwrite.Databases.ListDocuments(
                databaseId: AppwriteConstants.DatabaseId,
                collectionId: AppwriteConstants.PaymentsCollectionId,
                queries: new List<string> { Query.OrderDesc("$createdAt") }
            );

            var payments = new List<PaymentModel>();
            foreach (var doc in result.Documents)
            {
                payments.Add(new PaymentModel
                {
                    Id = doc.Id,
                    UserId = doc.Data.ContainsKey("UserId") ? doc.Data["UserId"]?.ToString() : "",
                    Email = doc.Data.ContainsKey("Email") ? doc.Data["Email"]?.ToString() : "",
                    Title = doc.Data.ContainsKey("Title") ? doc.Data["Title"]?.ToString() : "",
                    Amount = doc.Data.ContainsKey("Amount") ? Convert.ToDouble(doc.Data["Amount"]) : 0,
                    PaymentID = doc.Data.ContainsKey("PaymentID") ? doc.Data["PaymentID"]?.ToString() : "",
                    Method = doc.Data.ContainsKey("Method") ? doc.Data["Method"]?.ToString() : "",
                    CreatedAt = (doc.Data.ContainsKey("$createdAt") && DateTime.TryParse(doc.Data["$createdAt"]?.ToString(), out var createdAt)) ? createdAt : DateTime.Now
                });
            }
            return payments;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error getting payments: " + ex.Message);
            return new List<PaymentModel>();
        }
    }

    /// <summary>
    /// Asks an external IP lookup service for the public address and returns its response text
    /// unchanged. A five-second timeout or any error yields null, which callers store as "" or
    /// skip.
    /// </summary>
    private async Task<string?> GetIpAddressAsync()
    {
        try
        {
            using var httpClient = new System.Net.Http.HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(5);
            return await httpClient.GetStringAsync("https://api.ipify.org");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Failed to get IP: " + ex.Message);
            return null;
        }
    }
}
