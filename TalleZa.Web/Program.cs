using GoogleSignIn;
using Microsoft.Extensions.FileProviders;
using MudBlazor.Services;
using TalleZa.Shared.Services;
using TalleZa.Web;
using TalleZa.Web.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the packages' and stand-ins' _content files from `dotnet run` in any environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddMudServices();

// One signed-in user for the whole program, as in the app these services were written for.
builder.Services.AddSingleton<AppwriteService>();
builder.Services.AddSingleton<IUserService, AppwriteUserService>();
builder.Services.AddSingleton<IPostService, AppwritePostService>();
builder.Services.AddSingleton<IComplainService, AppwriteComplainService>();
builder.Services.AddSingleton<IChatService, AppwriteChatService>();
builder.Services.AddSingleton<IAIService, MockAIService>();
builder.Services.AddSingleton<IWebAuthService, NoGoogleSignIn>();
builder.Services.AddScoped<ICredentialStorage, BrowserCredentialStorage>();

Appwrite.Server.Load(Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["Appwrite:SeedFile"]!));
AppwriteService.ServerUrl = builder.Configuration["Appwrite:ServerUrl"] ?? AppwriteService.ServerUrl;

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
// The npm packages that the build installs (package.json): the pages' Tailwind and Font Awesome.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(builder.Environment.ContentRootPath, "node_modules")),
    RequestPath = "/lib"
});

// The image URLs that the post service builds, served from the Appwrite stand-in's storage.
app.MapGet("/storage/buckets/{bucketId}/files/{fileId}/view", async (string bucketId, string fileId, AppwriteService appwrite) =>
{
    try
    {
        return Results.File(await appwrite.Storage.GetFileView(bucketId, fileId), "image/jpeg");
    }
    catch (Appwrite.AppwriteException)
    {
        return Results.NotFound();
    }
});

app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(TalleZa.Shared.Routes).Assembly);

app.Run();
