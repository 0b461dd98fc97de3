/*
 * Defines saving, reading back and clearing one stored email and password pair.
 */
namespace TalleZa.Shared.Services
{
    public interface ICredentialStorage
    {
        Task SaveCredentialsAsync(string email, string password);
        Task<(string Email, string Password)> GetCredentialsAsync();
        Task ClearCredentialsAsync();
    }
}
