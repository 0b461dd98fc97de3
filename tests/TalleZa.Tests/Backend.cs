using GoogleSignIn;
using TalleZa.Shared.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TalleZa.Tests;

/// <summary>The services as the host joins them, over a freshly seeded Appwrite stand-in.</summary>
public class Backend
{
    public AppwriteService Appwrite { get; } = new();
    public AppwriteUserService Users { get; }

    public Backend(IWebAuthService? webAuth = null)
    {
        global::Appwrite.Server.Load(Path.Combine(AppContext.BaseDirectory, "appwrite-seed.json"));
        Users = new AppwriteUserService(Appwrite, webAuth ?? new NoGoogleSignIn());
    }
}
