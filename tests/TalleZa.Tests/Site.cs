using System.Text.Json.Nodes;
using Bunit;
using GoogleSignIn;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using MudBlazor.Services;
using TalleZa.Shared.Model;
using TalleZa.Shared.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalleZa.Tests;

/// <summary>
/// The services as TalleZa.Web joins them, as singletons over a freshly seeded Appwrite stand-in,
/// with MudBlazor and loose JavaScript interop for rendering the pages.
/// </summary>
public sealed class Site : BunitContext
{
    public AppwriteService Appwrite { get; } = new();
    public AppwriteUserService Users { get; }
    public AppwritePostService Posts { get; }
    public AppwriteComplainService Complaints { get; }
    public AppwriteChatService Chat { get; }
    public MemoryCredentials Credentials { get; } = new();

    /// <param name="documents">Extra seed documents: collection id, then documents with their "$id".</param>
    public Site(IWebAuthService? webAuth = null, Dictionary<string, object[]>? documents = null)
    {
        var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appwrite-seed.json")))!;
        var database = seed["databases"]![AppwriteConstants.DatabaseId]!.AsObject();
        foreach (var (collection, docs) in documents ?? new())
            database[collection] = System.Text.Json.JsonSerializer.SerializeToNode(docs);
        var seedFile = Path.GetTempFileName();
        File.WriteAllText(seedFile, seed.ToJsonString());
        global::Appwrite.Server.Load(seedFile);
        global::Appwrite.Mail.Sent.Clear();

        Users = new AppwriteUserService(Appwrite, webAuth ?? new NoGoogleSignIn());
        Posts = new AppwritePostService(Appwrite);
        Complaints = new AppwriteComplainService(Appwrite);
        Chat = new AppwriteChatService(Appwrite);

        Services.AddMudServices();
        Services.AddSingleton(Appwrite);
        Services.AddSingleton<IUserService>(Users);
        Services.AddSingleton<IPostService>(Posts);
        Services.AddSingleton<IComplainService>(Complaints);
        Services.AddSingleton<IChatService>(Chat);
        Services.AddSingleton<IAIService, MockAIService>();
        Services.AddSingleton<ICredentialStorage>(Credentials);
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    public NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    public IEnumerable<string> Snackbars => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message);

    public async Task<User> SignUpAsync(string name, string email = "", string password = "secret123")
    {
        if (email == "") email = name.ToLowerInvariant().Replace(' ', '.') + "@example.com";
        return (await Users.RegisterAsync(new User { Name = name, Email = email, Password = password, Phone = "9876543210" }))!;
    }

    public Task<Post> ListAsync(User owner, string title, decimal price = 100, string categoryId = "4", string location = "Pune") =>
        Posts.CreatePostAsync(new Post
        {
            Title = title, Description = title, Price = price, CategoryId = categoryId, CategoryName = "Bikes", Location = location,
            UserId = owner.Id, UserName = owner.Name, VerifyStatus = "Ok", ImageUrls = new() { "http://127.0.0.1/files/none/view" }
        });

    /// <summary>A seed post document, created the given number of days ago.</summary>
    public static object SeedPost(string id, string title, double daysAgo, string verifyStatus = "Ok", string categoryId = "4", string userId = "seller", int price = 100) => new Dictionary<string, object>
    {
        ["$id"] = id, ["Title"] = title, ["Description"] = title, ["Price"] = price, ["Location"] = "Pune", ["CategoryId"] = categoryId,
        ["CategoryName"] = "Bikes", ["UserId"] = userId, ["UserName"] = "Seller", ["IsFeatured"] = false, ["VerifyStatus"] = verifyStatus,
        ["Type"] = "", ["ImageUrls"] = new List<string>(),
        ["$createdAt"] = DateTime.UtcNow.AddDays(-daysAgo).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'+00:00'")
    };
}

/// <summary>Stands in for the browser's storage of the remembered credentials.</summary>
public class MemoryCredentials : ICredentialStorage
{
    public (string Email, string Password) Saved { get; private set; } = ("", "");

    public Task SaveCredentialsAsync(string email, string password) { Saved = (email, password); return Task.CompletedTask; }
    public Task<(string Email, string Password)> GetCredentialsAsync() => Task.FromResult(Saved);
    public Task ClearCredentialsAsync() { Saved = ("", ""); return Task.CompletedTask; }
}

public static class PageActions
{
    /// <summary>Clicks the first button whose text holds the given words.</summary>
    public static void Press<T>(this IRenderedComponent<T> page, string text) where T : IComponent =>
        page.FindAll("button").First(b => b.TextContent.Contains(text)).Click();
}
