/*
 * Keeps the e-mail and password under the keys "email" and "password" in ProtectedLocalStorage,
 * which encrypts them with the server's data protection keys before the browser stores them.
 * Saving, reading and clearing each work on both keys, one after the other.
 */
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using TalleZa.Shared.Services;

namespace TalleZa.Web;

/// <summary>
/// Remembers the signed-in e-mail and password in the browser's local storage, encrypted by the server.
/// </summary>
public class BrowserCredentialStorage : ICredentialStorage
{
    private readonly ProtectedLocalStorage _storage;

    public BrowserCredentialStorage(ProtectedLocalStorage storage)
    {
        _storage = storage;
    }

    public async Task SaveCredentialsAsync(string email, string password)
    {
        await _storage.SetAsync("email", email);
        await _storage.SetAsync("password", password);
    }

    public async Task<(string Email, string Password)> GetCredentialsAsync()
    {
        var email = await _storage.GetAsync<string>("email");
        var password = await _storage.GetAsync<string>("password");
        // A key that was never saved comes back with a null Value, so each part falls back to an
        // empty string and a caller with nothing saved gets ("", "").
        return (email.Value ?? "", password.Value ?? "");
    }

    public async Task ClearCredentialsAsync()
    {
        await _storage.DeleteAsync("email");
        await _storage.DeleteAsync("password");
    }
}
