/*
 * Describes one listing: its text, price, location, category, owner, images, promotion and verify
 * state, type, up to five category-specific filter values and a view counter. A new post gets a
 * GUID Id, the local creation time, an empty image list, is not featured and starts at zero views.
 */
namespace TalleZa.Shared.Model
{
    public class Post
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Price is a decimal, matching the decimal? minPrice and maxPrice bounds that
        /// IPostService.SearchPostsAsync takes.
        /// </summary>
        public decimal Price { get; set; }
        public string Location { get; set; }
        public string CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string UserId { get; set; }
        public string UserName { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public List<string> ImageUrls { get; set; } = new();
        
        // Promotion
        public bool IsFeatured { get; set; } = false;
        public string VerifyStatus { get; set; }

        public string Type { get; set; }

        // Custom Category Filters
        public string? Filter1 { get; set; }
        public string? Filter2 { get; set; }
        public string? Filter3 { get; set; }
        public string? Filter4 { get; set; }
        public string? Filter5 { get; set; }

        // Analytics
        public int ViewCount { get; set; } = 0;
    }
}
