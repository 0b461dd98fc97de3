/*
 * Lists the two membership tiers; Free, as the first member, is the default value.
 */
namespace TalleZa.Shared.Model
{
    public enum MembershipType
    {
        Free,
        Premium
    }
}
