/*
 * Describes a post category by name and icon, and gives each new instance a fresh GUID string as
 * its Id.
 */
namespace TalleZa.Shared.Model
{
    public class Category
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; }
        public string Icon { get; set; }
    }
}
