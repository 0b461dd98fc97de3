/*
 * Runs an authentication flow at a URL for a callback scheme and returns a string result.
 */
namespace TalleZa.Shared.Services
{
    public interface IWebAuthService
    {
        Task<string> AuthenticateAsync(string url, string callbackScheme);
    }
}
