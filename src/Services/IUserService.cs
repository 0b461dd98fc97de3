/*
 * Defines account operations. These include email and password, Google and one-time-code login,
 * registration, logout, and profile and password changes. It also covers favourite toggling,
 * membership upgrade with per-tier post limits and prices, raising and lowering the post counter,
 * payment records, and the boost-top price and expiry setting. CurrentUser exposes the signed-in
 * user, or null if there is none, and OnChange is a parameterless event that subscribers can
 * attach to.
 */
using TalleZa.Shared.Model;

namespace TalleZa.Shared.Services
{
    public interface IUserService
    {
        Task<User> LoginAsync(string email, string password);
        Task<User> LoginWithGoogleAsync();
        Task<User> RegisterAsync(User user);
        Task<User> GetUserAsync(string userId);
        Task<List<User>> GetAllUsersAsync();
        Task<bool> CanCreatePostAsync(string userId);
        Task IncrementPostCountAsync(string userId);
        Task DecrementPostCountAsync(string userId);
        Task UpgradeMembershipAsync(string userId);
        Task LogoutAsync();
        Task ToggleFavoriteAsync(string userId, string postId);
        Task UpdateProfileAsync(string userId, string name);
        Task UpdatePasswordAsync(string userId, string newPassword, string oldPassword);
        Task<int> GetPostLimitForMembership(MembershipType membership);
        Task<decimal> GetPriceForMembership(MembershipType membership);
        Task<string> GetUserIdByEmailAsync(string email);
        Task SendOneTimeCodeAsync(string userId, string email);
        Task<User> LoginWithOtpAsync(string userId, string secret);
        User? CurrentUser { get; }
        event Action OnChange;
        Task CreatePaymentRecordAsync(PaymentModel payment);
        Task<List<PaymentModel>> GetAllPaymentsAsync();
        Task<(double Price, int ExpiryDays)> GetBoostTopConfigAsync();
    }
}
