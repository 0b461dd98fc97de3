// Stand-in for the Google sign-in service (a web authenticator that opens Google's page and waits for
// the callback). No sign-in service can be reached here, so it answers that no sign-in happened.
using TalleZa.Shared.Services;

namespace GoogleSignIn
{
    public class NoGoogleSignIn : IWebAuthService
    {
        public Task<string> AuthenticateAsync(string url, string callbackScheme)
        {
            Console.WriteLine($"[google sign-in stand-in] no sign-in service here; {url} was not opened");
            return Task.FromResult(string.Empty);
        }
    }
}
