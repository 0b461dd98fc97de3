/*
 * Defines the listing operations. These cover reading all, one, several or a user's posts,
 * searching, creating, updating, promoting and deleting posts, counting views, listing categories,
 * and uploading an image from a browser file or a stream, or deleting one by its URL.
 */
using TalleZa.Shared.Model;
using Microsoft.AspNetCore.Components.Forms;
using System.IO;

namespace TalleZa.Shared.Services
{
    public interface IPostService
    {
        Task<List<Post>> GetAllPostsAsync();
        /// <summary>
        /// Only categoryId is required. The other criteria default to null, meaning no constraint,
        /// and limit and offset page the results, taking the first 100 by default.
        /// </summary>
        Task<List<Post>> SearchPostsAsync(string categoryId, string location = null, string searchQuery = null, string filterType = null, string? filter1 = null, string? filter2 = null, string? filter3 = null, string? filter4 = null, string? filter5 = null, decimal? minPrice = null, decimal? maxPrice = null, int limit = 100, int offset = 0);
        Task<Post> GetPostByIdAsync(string postId);
        Task<List<Post>> GetPostsByIdsAsync(List<string> postIds);
        Task<Post> CreatePostAsync(Post post);
        Task PromotePostAsync(string postId);
        Task<List<Category>> GetCategoriesAsync();
        Task<List<Post>> GetUserPostsAsync(string userId, int limit = 100);
        Task<string> UploadImageAsync(IBrowserFile file);
        Task<string> UploadImageAsync(Stream stream, string fileName);
        Task UpdatePostAsync(Post post);
        Task DeletePostAsync(string postId, bool deleteImages = true);
        Task IncrementPostViewCountAsync(string postId);
        Task DeleteImageAsync(string imageUrl);
    }
}
