/*
 * Builds a bUnit test context that wires the app's services as singletons over a reseeded
 * in-process Appwrite, with helpers to sign up users, list posts, press buttons, answer confirm
 * boxes and pick image files. The Site constructor reloads the Appwrite server from a seed file
 * and clears its sent mail, so each test starts from the same data. Tests render pages through
 * Site and drive them with PageActions. FilePicker feeds files to a page's InputFile through
 * reflection and scripted JS interop answers. The Appwrite server and mail store are reached
 * through static members, so test parallelization is turned off.
 */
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
    /// <summary>
    /// Created in the field initializer, before the constructor body, so every service built there
    /// shares this one instance.
    /// </summary>
    public AppwriteService Appwrite { get; } = new();
    public AppwriteUserService Users { get; }
    public AppwritePostService Posts { get; }
    public AppwriteComplainService Complaints { get; }
    public AppwriteChatService Chat { get; }
    /// <summary>
    /// Registered as ICredentialStorage below, so a test can read back what a page saved or
    /// cleared.
    /// </summary>
    public MemoryCredentials Credentials { get; } = new();

    /// <param name="documents">Extra seed documents: collection id, then documents with their "$id".</param>
    public Site(IWebAuthService? webAuth = null, Dictionary<string, object[]>? documents = null)
    {
        // The seed is read from the test output directory and parsed as a mutable JSON tree, so
        // collections can be swapped in before loading.
        var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appwrite-seed.json")))!;
        var database = seed["databases"]![AppwriteConstants.DatabaseId]!.AsObject();
        // Each given collection replaces the seed's collection of that id whole rather than
        // merging with it; with no documents the seed is loaded unchanged.
        foreach (var (collection, docs) in documents ?? new())
            database[collection] = System.Text.Json.JsonSerializer.SerializeToNode(docs);
        // The changed seed goes to a fresh temporary file because Server.Load takes a path.
        var seedFile = Path.GetTempFileName();
        File.WriteAllText(seedFile, seed.ToJsonString());
        global::Appwrite.Server.Load(seedFile);
        global::Appwrite.Mail.Sent.Clear();

        // Without a webAuth, NoGoogleSignIn is used.
        Users = new AppwriteUserService(Appwrite, webAuth ?? new NoGoogleSignIn());
        Posts = new AppwritePostService(Appwrite);
        Complaints = new AppwriteComplainService(Appwrite);
        Chat = new AppwriteChatService(Appwrite);

        Services.AddMudServices();
        // The same instances the test holds are registered, so a page and the test see the same
        // users, posts and chats.
        Services.AddSingleton(Appwrite);
        Services.AddSingleton<IUserService>(Users);
        Services.AddSingleton<IPostService>(Posts);
        Services.AddSingleton<IComplainService>(Complaints);
        Services.AddSingleton<IChatService>(Chat);
        Services.AddSingleton<IAIService, MockAIService>();
        Services.AddSingleton<ICredentialStorage>(Credentials);
        // In loose mode, JS calls with no set-up answer return default values instead of failing
        // the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>
    /// How long a page's sign-in may take: registration and sign-in look up the IP address at
    /// api.ipify.org, which fails here, at times slowly.
    /// </summary>
    public static readonly TimeSpan SignInWait = TimeSpan.FromSeconds(10);

    public NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>The page beside the dialog provider that its confirm boxes need, as MainLayout places them.</summary>
    public IRenderedComponent<T> RenderWithDialogs<T>(out IRenderedComponent<IComponent> root) where T : IComponent
    {
        // The dialog provider sits at sequence 0 beside the page, so confirm boxes the page opens
        // render in the same tree.
        root = Render(builder =>
        {
            builder.OpenComponent<MudDialogProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<T>(1);
            builder.CloseComponent();
        });
        // The page is returned for pressing buttons; root is handed out so Confirm can find
        // dialogs outside the page.
        return root.FindComponent<T>();
    }

    /// <summary>
    /// A snackbar with no message yields an empty string.
    /// </summary>
    public IEnumerable<string> Snackbars => Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message ?? "");

    public async Task<User> SignUpAsync(string name, string email = "", string password = "secret123")
    {
        if (email == "") email = name.ToLowerInvariant().Replace(' ', '.') + "@example.com";
        // The null-forgiving operator only silences the warning; if registration returns null, the
        // caller gets null.
        return (await Users.RegisterAsync(new User { Name = name, Email = email, Password = password, Phone = "9876543210" }))!;
    }

    /// <summary>
    /// The post gets VerifyStatus "Ok" and one image URL, so it is filled in like a listing that
    /// has passed verification.
    /// </summary>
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
    /// <summary>
    /// An empty pair means nothing is remembered, which is also what ClearCredentialsAsync
    /// restores.
    /// </summary>
    public (string Email, string Password) Saved { get; private set; } = ("", "");

    public Task SaveCredentialsAsync(string email, string password) { Saved = (email, password); return Task.CompletedTask; }
    public Task<(string Email, string Password)> GetCredentialsAsync() => Task.FromResult(Saved);
    public Task ClearCredentialsAsync() { Saved = ("", ""); return Task.CompletedTask; }
}

/// <summary>
/// Press throws from First when no button's text matches. Confirm retries through WaitForAssertion
/// until a dialog button matches or the wait times out.
/// </summary>
public static class PageActions
{
    /// <summary>Clicks the first button whose text holds the given words.</summary>
    public static void Press<T>(this IRenderedComponent<T> page, string text) where T : IComponent =>
        page.FindAll("button").First(b => b.TextContent.Contains(text)).Click();

    /// <summary>Answers an open confirm box with the button of that text.</summary>
    public static void Confirm(this IRenderedComponent<IComponent> root, string button) =>
        root.WaitForAssertion(() => root.FindAll(".mud-dialog button").First(b => b.TextContent.Contains(button)).Click());
}

/// <summary>
/// Picks images in a page's InputFile as the browser does: it hands the files to InputFile, answers
/// RequestImageFileAsync with the file itself (the browser would scale it) and streams its bytes.
/// </summary>
public static class FilePicker
{
    /// <summary>
    /// BrowserFile and IInputFileJsCallbacks are internal to the components assembly, so they are
    /// reached by name through reflection.
    /// </summary>
    private static readonly System.Reflection.Assembly Web = typeof(Microsoft.AspNetCore.Components.Forms.InputFile).Assembly;
    private static readonly Type BrowserFile = Web.GetType("Microsoft.AspNetCore.Components.Forms.BrowserFile")!;
    private static readonly Type Callbacks = Web.GetType("Microsoft.AspNetCore.Components.Forms.IInputFileJsCallbacks")!;

    public static Task PickAsync<T>(this Site site, IRenderedComponent<T> page, params byte[][] images) where T : class, IComponent
    {
        // The array is typed as BrowserFile[] because NotifyChange expects that element type.
        var files = Array.CreateInstance(BrowserFile, images.Length);
        for (int i = 0; i < images.Length; i++)
        {
            // The random id is what both scripted JS answers match on, tying each answer to this
            // file.
            int id = Random.Shared.Next();
            var file = Activator.CreateInstance(BrowserFile, nonPublic: true)!;
            BrowserFile.GetProperty("Id")!.SetValue(file, id);
            BrowserFile.GetProperty("Name")!.SetValue(file, $"photo{i}.jpg");
            BrowserFile.GetProperty("Size")!.SetValue(file, (long)images[i].Length);
            BrowserFile.GetProperty("ContentType")!.SetValue(file, "image/jpeg");
            files.SetValue(file, i);
            // toImageFile answers with the unscaled file, and readFileData answers with a stream
            // of its bytes.
            Answer(site, BrowserFile, "Blazor._internal.InputFile.toImageFile", id, file);
            Answer(site, typeof(Microsoft.JSInterop.IJSStreamReference), "Blazor._internal.InputFile.readFileData", id, new StreamReference(images[i]));
        }
        // The cast lets FindComponent run from the page's rendered component, whatever its type.
        var input = ((IRenderedComponent<IComponent>)page).FindComponent<Microsoft.AspNetCore.Components.Forms.InputFile>().Instance;
        // NotifyChange runs on the renderer's dispatcher, and its task is returned so the caller
        // can await the page's upload handling.
        return page.InvokeAsync(() => (Task)Callbacks.GetMethod("NotifyChange")!.Invoke(input, new object[] { files })!);
    }

    private static void Answer(Site site, Type resultType, string identifier, int fileId, object result)
    {
        // The Setup overload with an InvocationMatcher is found by its parameters and made generic
        // at run time, since the result type is only known as a Type.
        var setup = typeof(BunitJSInteropSetupExtensions).GetMethods().Single(m => m.Name == "Setup" && m.GetParameters().Length == 3
            && m.GetParameters()[2].ParameterType == typeof(InvocationMatcher)).MakeGenericMethod(resultType);
        // The matcher answers only calls whose second argument equals this file's id, so several
        // picked files each get their own answer.
        var handler = setup.Invoke(null, new object[] { site.JSInterop, identifier, (InvocationMatcher)(call => Convert.ToInt32(call.Arguments[1]) == fileId) })!;
        // SetResult is generic on the handler's type, so it is also called through reflection.
        handler.GetType().GetMethod("SetResult")!.Invoke(handler, new[] { result });
    }

    private class StreamReference(byte[] bytes) : Microsoft.JSInterop.IJSStreamReference
    {
        public long Length => bytes.Length;
        /// <summary>
        /// maxAllowedSize is ignored, and each open returns a new MemoryStream over the same bytes
        /// starting at position zero.
        /// </summary>
        public ValueTask<Stream> OpenReadStreamAsync(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => ValueTask.FromResult<Stream>(new MemoryStream(bytes));
        public ValueTask DisposeAsync() => ValueTask.CompletedTask;
    }
}
