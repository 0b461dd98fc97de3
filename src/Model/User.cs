/*
 * Describes an account: credentials, role, membership tier and expiry, a posts-this-month counter,
 * contact data and favourite post IDs. A new user starts with UserType "User", Free membership,
 * zero posts counted, no favourites, a GUID Id and the local creation time.
 */
namespace TalleZa.Shared.Model
{
    public class User
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string UserType { get; set; } = "User";
        public MembershipType Membership { get; set; } = MembershipType.Free;
        public int PostsThisMonth { get; set; } = 0;
        public string? IPAddress { get; set; }
        public string? Phone { get; set; }
        public DateTime? MembershipExpiry { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public List<string> FavoritePostIds { get; set; } = new();
    }
}
