/*
 * Stores and reads marketplace posts in an Appwrite database collection, and stores their images
 * in a storage bucket, through the injected AppwriteService, which supplies the Databases and
 * Storage clients and the IDs. Every document read back is turned into a Post by
 * MapDocumentToPost, which uses GetValue to cope with missing or lowercase field names.
 * SearchPostsAsync builds server-side queries and, if that request throws, falls back to fetching
 * every post with GetAllPostsAsync and filtering in memory. Uploads return a view URL. Deletes
 * later recover the file ID from the segment after "/files/" in that URL, so both sides must keep
 * that URL shape.
 */
using Appwrite;
using Appwrite.Models;
using TalleZa.Shared.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace TalleZa.Shared.Services
{
    /// <summary>
    /// Holds no state besides the injected AppwriteService, and caches nothing, so every call goes
    /// straight to the Appwrite clients.
    /// </summary>
    public class AppwritePostService : IPostService
    {
        private readonly AppwriteService _appwrite;

        public AppwritePostService(AppwriteService appwrite)
        {
            _appwrite = appwrite;
        }

        /// <summary>
        /// Pages through the whole collection, newest first, in pages of 100 using cursor
        /// pagination. For example, 250 posts take three requests (100, 100, 50), and the short
        /// last page ends the loop. With exactly 200 posts, a third request returns nothing and
        /// ends it. Any exception is logged and swallowed, so callers get whatever pages arrived
        /// before the failure, possibly an empty list.
        /// </summary>
        public async Task<List<Post>> GetAllPostsAsync()
        {
            var allPosts = new List<Post>();
            // Null on the first pass, so the first request carries no CursorAfter and starts from
            // the newest post.
            string? lastCursor = null;
            int limit = 100;
            
            try
            {
                while (true)
                {
                    var queries = new List<string>
                    {
                        Query.OrderDesc("$createdAt"),
                        Query.Limit(limit)
                    };
                    
                    if (lastCursor != null)
                        queries.Add(Query.CursorAfter(lastCursor));
                        
                    var response = await _appwrite.Databases.ListDocuments(
                        AppwriteService.DatabaseId,
                        AppwriteService.PostCollectionId,
                        queries);
                    
                    if (response.Documents.Count == 0)
                        break;
                        
                    allPosts.AddRange(response.Documents.Select(MapDocumentToPost));
                    
                    // Because results are ordered by $createdAt descending, continuing after the
                    // last document's ID moves on to older posts.
                    lastCursor = response.Documents.Last().Id;
                    
                    // A page shorter than the limit means the collection is exhausted, which saves
                    // one extra empty request.
                    if (response.Documents.Count < limit)
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error fetching all posts: {ex.Message}");
            }

            return allPosts;
        }

        /// <summary>
        /// Only arguments that are non-empty or have a value add a condition, so an empty
        /// categoryId searches every category. Age and verification limits apply on every call.
        /// Type, CategoryId and Filter4 match exactly, while Location, Title and the other filters
        /// use full-text Search. Paging uses limit and offset rather than a cursor.
        /// </summary>
        public async Task<List<Post>> SearchPostsAsync(string categoryId, string? location, string? searchQuery, string? filterType = null, string? filter1 = null, string? filter2 = null, string? filter3 = null, string? filter4 = null, string? filter5 = null, decimal? minPrice = null, decimal? maxPrice = null, int limit = 100, int offset = 0)
        {
            // Negative, so AddDays moves back 30 days. It is shared by the server query and the
            // local fallback so both apply the same window.
            int expiryDays = -30;

            var queries = new List<string>
            {
                Query.OrderDesc("$createdAt"),
                Query.Limit(limit),
                Query.Offset(offset)
            };
            
            // The "O" round-trip format gives an ISO 8601 string that can be compared against the
            // $createdAt attribute.
            var cutoff = DateTime.UtcNow.AddDays(expiryDays).ToString("O");
            queries.Add(Query.GreaterThan("$createdAt", cutoff));
            // Keeps out posts still awaiting verification. Documents without a VerifyStatus map to
            // "Ok" in MapDocumentToPost.
            queries.Add(Query.NotEqual("VerifyStatus", "Pending"));

            if (!string.IsNullOrEmpty(categoryId))
                queries.Add(Query.Equal("CategoryId", categoryId));
                
            if (!string.IsNullOrEmpty(location))
                queries.Add(Query.Search("Location", location));
                
            if (!string.IsNullOrEmpty(searchQuery))
                queries.Add(Query.Search("Title", searchQuery));
                
            if (!string.IsNullOrEmpty(filterType))
                queries.Add(Query.Equal("Type", filterType));
                
            // Filters: Prefer Exact match for 'Make' (Filter4)
            if (!string.IsNullOrEmpty(filter4))
                queries.Add(Query.Equal("Filter4", filter4));

            if (!string.IsNullOrEmpty(filter1))
                queries.Add(Query.Search("Filter1", filter1));

            if (!string.IsNullOrEmpty(filter2))
                queries.Add(Query.Search("Filter2", filter2));

            if (!string.IsNullOrEmpty(filter3))
                queries.Add(Query.Search("Filter3", filter3));

            if (!string.IsNullOrEmpty(filter5))
                queries.Add(Query.Search("Filter5", filter5));

            if (minPrice.HasValue)
                queries.Add(Query.GreaterThanEqual("Price", minPrice.Value));

            if (maxPrice.HasValue)
                queries.Add(Query.LessThanEqual("Price", maxPrice.Value));

            try
            {
                // If this request throws, for example on an unsupported query, control moves to
                // the catch block below.
                var response = await _appwrite.Databases.ListDocuments(
                    AppwriteService.DatabaseId,
                    AppwriteService.PostCollectionId,
                    queries);

                return response.Documents.Select(MapDocumentToPost).ToList();
            }
            catch
            {
                // Fall back to filtering all posts locally
                IEnumerable<Post> posts = await GetAllPostsAsync();

                // Re-applies the same conditions to the posts in memory, but the matching differs.
                // Location and the filters are case-insensitive substring matches, and searchQuery
                // matches Title or Description, whereas the server query searched Title only.
                // GetAllPostsAsync swallows its own errors, so this path yields an empty list
                // rather than an exception when the database is unreachable.
                posts = posts.Where(p => p.CreatedAt > DateTime.UtcNow.AddDays(expiryDays));
                posts = posts.Where(p => p.VerifyStatus != "Pending");

                if (!string.IsNullOrEmpty(categoryId))
                    posts = posts.Where(p => p.CategoryId == categoryId);

                if (!string.IsNullOrEmpty(location))
                    posts = posts.Where(p => p.Location.Contains(location!, StringComparison.InvariantCultureIgnoreCase));

                if (!string.IsNullOrEmpty(searchQuery))
                    posts = posts.Where(p => p.Title.Contains(searchQuery!, StringComparison.InvariantCultureIgnoreCase) || p.Description.Contains(searchQuery!, StringComparison.InvariantCultureIgnoreCase));

                if (!string.IsNullOrEmpty(filterType))
                    posts = posts.Where(p => p.Type == filterType);

                if (!string.IsNullOrEmpty(filter1))
                    posts = posts.Where(p => p.Filter1 != null && p.Filter1.Contains(filter1!, StringComparison.InvariantCultureIgnoreCase));

                if (!string.IsNullOrEmpty(filter2))
                    posts = posts.Where(p => p.Filter2 != null && p.Filter2.Contains(filter2!, StringComparison.InvariantCultureIgnoreCase));

                if (!string.IsNullOrEmpty(filter3))
                    posts = posts.Where(p => p.Filter3 != null && p.Filter3.Contains(filter3!, StringComparison.InvariantCultureIgnoreCase));

                if (!string.IsNullOrEmpty(filter4))
                    posts = posts.Where(p => p.Filter4 == filter4);

                if (!string.IsNullOrEmpty(filter5))
                    posts = posts.Where(p => p.Filter5 != null && p.Filter5.Contains(filter5!, StringComparison.InvariantCultureIgnoreCase));

                if (minPrice.HasValue)
                    posts = posts.Where(p => p.Price >= minPrice.Value);

                if (maxPrice.HasValue)
                    posts = posts.Where(p => p.Price <= maxPrice.Value);

                // GetAllPostsAsync already returns newest first, so paging matches the server
                // path. With offset 100 and limit 100, callers get matches 101 to 200.
                return posts.Skip(offset).Take(limit).ToList();
            }
        }

        /// <summary>
        /// Any failure, whether a missing ID or a network error, becomes null, so callers cannot
        /// tell the cases apart.
        /// </summary>
        public async Task<Post?> GetPostByIdAsync(string postId)
        {
            try
            {
                var document = await _appwrite.Databases.GetDocument(
                    AppwriteService.DatabaseId,
                    AppwriteService.PostCollectionId,
                    postId);

                return MapDocumentToPost(document);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Starts one GetPostByIdAsync per ID at once and waits for all of them. IDs that fail drop
        /// out silently. The result keeps the order of postIds, and a duplicate ID is fetched and
        /// returned twice.
        /// </summary>
        public async Task<List<Post>> GetPostsByIdsAsync(List<string> postIds)
        {
            if (postIds == null || !postIds.Any()) return new List<Post>();
            
            // Parallel fetch by ID
            var tasks = postIds.Select(id => GetPostByIdAsync(id));
            var results = await Task.WhenAll(tasks);
            // The null-forgiving operator only silences the nullable warning after nulls have been
            // filtered out.
            return results.Where(p => p != null).ToList()!;
        }

        /// <summary>
        /// Id, ViewCount and CreatedAt are not sent. ID.Unique() lets the server assign the ID, and
        /// the returned Post is mapped from the stored document, so it carries the server-assigned
        /// Id and creation time. Errors are logged and rethrown.
        /// </summary>
        public async Task<Post> CreatePostAsync(Post post)
        {
            var data = new Dictionary<string, object?>
            {
                { "Title", post.Title },
                { "Description", post.Description },
                { "Price", post.Price },
                { "Location", post.Location },
                { "CategoryId", post.CategoryId },
                { "CategoryName", post.CategoryName },
                { "UserId", post.UserId },
                { "UserName", post.UserName },
                { "IsFeatured", post.IsFeatured },
                { "VerifyStatus", post.VerifyStatus },
                { "Type", post.Type },
                { "Filter1", post.Filter1 },
                { "Filter2", post.Filter2 },
                { "Filter3", post.Filter3 },
                { "Filter4", post.Filter4 },
                { "Filter5", post.Filter5 },
                { "ImageUrls", post.ImageUrls }
            };

            try
            {
                var document = await _appwrite.Databases.CreateDocument(
                    AppwriteService.DatabaseId,
                    AppwriteService.PostCollectionId,
                    ID.Unique(),
                    data);

                return MapDocumentToPost(document);
            }
            catch (Exception ex)
            {
                Console.WriteLine("CreatePostAsync Error: " + ex.Message);
                throw;
            }
        }

        public async Task<string> UploadImageAsync(Microsoft.AspNetCore.Components.Forms.IBrowserFile file)
        {
            // OpenReadStream throws if the browser file exceeds this limit.
            var maxFileSize = 10 * 1024 * 1024; // 10 MB
            using var stream = file.OpenReadStream(maxFileSize);
            using var ms = new MemoryStream();
            // The whole file is buffered in memory before upload.
            await stream.CopyToAsync(ms);
            // CopyToAsync leaves the position at the end, so without rewinding the upload would
            // read zero bytes.
            ms.Position = 0; // Reset stream position

            return await UploadImageAsync(ms, file.Name);
        }
        
        public async Task<string> UploadImageAsync(Stream stream, string fileName)
        {
             // The MIME type is always image/jpeg, whatever the file's real type.
             var inputFile = InputFile.FromStream(
                stream: stream,
                filename: fileName,
                mimeType: "image/jpeg"
            );

             // The empty permission list means no permissions are set here for the file.
             var file = await _appwrite.Storage.CreateFile(
                AppwriteService.ThumbnailBucketId,
                ID.Unique(),
                inputFile,
                new List<string>()
            );

            // DeletePostAsync and DeleteImageAsync recover the file ID from the "/files/{id}/"
            // part of this URL, so its shape must stay in step with them.
            return $"{AppwriteService.ServerUrl}/storage/buckets/{AppwriteService.ThumbnailBucketId}/files/{file.Id}/view?project={AppwriteService.ProjectId}&mode=admin";
        }

        /// <summary>
        /// Partial update that touches only IsFeatured. There is no catch, so errors reach the
        /// caller.
        /// </summary>
        public async Task PromotePostAsync(string postId)
        {
            var data = new Dictionary<string, object?>
            {
                { "IsFeatured", true }
            };

            await _appwrite.Databases.UpdateDocument(
                AppwriteService.DatabaseId,
                AppwriteService.PostCollectionId,
                postId,
                data);
        }

        /// <summary>
        /// Does not read the database. A new list is built on each call, and the string Ids are not
        /// in numeric order. Posts refer to categories through these Ids in CategoryId.
        /// </summary>
        public async Task<List<Category>> GetCategoriesAsync()
        {
            // Strict: Use Hardcoded List always
            return new List<Category> 
            { 
                new Category { Id = "5", Name = "Rent Property", Icon = "fas fa-home" },
                new Category { Id = "1", Name = "Cars", Icon = "fas fa-car" },
                new Category { Id = "3", Name = "Mobiles", Icon = "fas fa-mobile-alt" },
                new Category { Id = "4", Name = "Bikes", Icon = "fas fa-motorcycle" },
                new Category { Id = "2", Name = "Sell Property", Icon = "fas fa-home" },
                new Category { Id = "6", Name = "Computer", Icon = "fas fa-laptop" },
                new Category { Id = "7", Name = "Electronics", Icon = "fas fa-camera" },
                new Category { Id = "8", Name = "Furniture", Icon = "fas fa-couch" },
                new Category { Id = "9", Name = "Fashion, Hobby", Icon = "fas fa-shirt" },
                new Category { Id = "10", Name = "Jobs, Services", Icon = "fas fa-tools" }
            };
        }

        /// <summary>
        /// Unlike SearchPostsAsync, this has no age or VerifyStatus condition and no catch, so a
        /// user sees pending and old posts, and errors propagate.
        /// </summary>
        public async Task<List<Post>> GetUserPostsAsync(string userId, int limit = 100)
        {
             var queries = new List<string>
             {
                 Query.Equal("UserId", userId),
                 Query.OrderDesc("$createdAt"),
                 Query.Limit(limit)
             };

             var response = await _appwrite.Databases.ListDocuments(
                 AppwriteService.DatabaseId,
                 AppwriteService.PostCollectionId,
                 queries);

             return response.Documents.Select(MapDocumentToPost).ToList();
        }

        private Post MapDocumentToPost(Document doc)
        {
            // Missing text fields become empty strings, VerifyStatus defaults to "Ok", and Type
            // and the filters stay null, which the fallback filters check for. ViewCount goes
            // through GetValue's string form, so a stored 7 parses back to 7, while a missing or
            // non-integer value gives 0.
            var post = new Post
            {
                Id = doc.Id,
                Title = GetValue(doc.Data, "Title") ?? "",
                Description = GetValue(doc.Data, "Description") ?? "",
                Location = GetValue(doc.Data, "Location") ?? "",
                CategoryId = GetValue(doc.Data, "CategoryId") ?? "",
                CategoryName = GetValue(doc.Data, "CategoryName") ?? "",
                UserId = GetValue(doc.Data, "UserId") ?? "",
                UserName = GetValue(doc.Data, "UserName") ?? "",
                IsFeatured = doc.Data.ContainsKey("IsFeatured") && (bool)doc.Data["IsFeatured"],
                VerifyStatus = GetValue(doc.Data, "VerifyStatus") ?? "Ok",
                Type = GetValue(doc.Data, "Type"),
                Filter1 = GetValue(doc.Data, "Filter1"), // Flexible filter 1
                Filter2 = GetValue(doc.Data, "Filter2"), // Flexible filter 2
                Filter3 = GetValue(doc.Data, "Filter3"), // Flexible filter 3
                Filter4 = GetValue(doc.Data, "Filter4"), // Flexible filter 4
                Filter5 = GetValue(doc.Data, "Filter5"), // Flexible filter 5
                ViewCount = int.TryParse(GetValue(doc.Data, "ViewCount"), out int vc) ? vc : 0
            };

            // Parse Price safely
            if (doc.Data.ContainsKey("Price"))
            {
                // Convert.ToDecimal accepts the numeric types the JSON data may hold, such as a
                // long 1500 or a double 1500.5.
                post.Price = Convert.ToDecimal(doc.Data["Price"]);
            }
            
            // Sometimes fields might be lowercase
            if (post.Price == 0 && doc.Data.ContainsKey("price"))
            {
                 // Read only when the "Price" step left 0, so a document whose Price is genuinely
                 // 0 also takes any lowercase "price" value.
                 post.Price = Convert.ToDecimal(doc.Data["price"]);
            }

            // Read from Data rather than a typed property. If the key is absent or the value fails
            // to parse, CreatedAt keeps the Post default.
            if (doc.Data.ContainsKey("$createdAt") && DateTime.TryParse(doc.Data["$createdAt"].ToString(), out var createdAt))
            {
                post.CreatedAt = createdAt;
            }

            // Only a sequence value is accepted. Otherwise ImageUrls keeps the Post default.
            if (doc.Data.ContainsKey("ImageUrls") && doc.Data["ImageUrls"] is IEnumerable<object> list)
            {
                post.ImageUrls = list.Select(x => x.ToString()).ToList();
            }
            else if (doc.Data.ContainsKey("imageUrls") && doc.Data["imageUrls"] is IEnumerable<object> lowerList)
            {
                post.ImageUrls = lowerList.Select(x => x.ToString()).ToList();
            }

            return post;
        }

        /// <summary>
        /// Sends the same fields as CreatePostAsync except UserId and UserName, so ownership is not
        /// changed by an update. ViewCount is not sent, so the counter is left as stored. post.Id
        /// must name an existing document. Errors are logged and rethrown.
        /// </summary>
        public async Task UpdatePostAsync(Post post)
        {
            var data = new Dictionary<string, object?>
            {
                { "Title", post.Title },
                { "Description", post.Description },
                { "Price", post.Price },
                { "Location", post.Location },
                { "CategoryId", post.CategoryId },
                { "CategoryName", post.CategoryName },
                { "IsFeatured", post.IsFeatured },
                { "VerifyStatus", post.VerifyStatus },
                { "Type", post.Type },
                { "Filter1", post.Filter1 },
                { "Filter2", post.Filter2 },
                { "Filter3", post.Filter3 },
                { "Filter4", post.Filter4 },
                { "Filter5", post.Filter5 },
                { "ImageUrls", post.ImageUrls }
            };

            try
            {
                await _appwrite.Databases.UpdateDocument(
                    AppwriteService.DatabaseId,
                    AppwriteService.PostCollectionId,
                    post.Id,
                    data);
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdatePostAsync Error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The count is read and written in two separate requests. If the post is missing, nothing
        /// is written. Every error is logged and swallowed, so a failed view count never reaches
        /// the caller.
        /// </summary>
        public async Task IncrementPostViewCountAsync(string postId)
        {
            try
            {
                // Fetch and update the counter client side
                var post = await GetPostByIdAsync(postId);
                if (post != null)
                {
                    var newCount = post.ViewCount + 1;
                    var data = new Dictionary<string, object?>
                    {
                        { "ViewCount", newCount }
                    };

                    await _appwrite.Databases.UpdateDocument(
                        AppwriteService.DatabaseId,
                        AppwriteService.PostCollectionId,
                        postId,
                        data);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error incrementing view count: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the post first to learn its image URLs, and returns quietly if it cannot be
        /// loaded. Images are deleted before the document, each in its own try block, so one failed
        /// image does not stop the rest. A failure deleting the document is logged and rethrown.
        /// </summary>
        public async Task DeletePostAsync(string postId, bool deleteImages = true)
        {
            try
            {
                var post = await GetPostByIdAsync(postId);
                if (post == null)
                    return;

                if (deleteImages && post.ImageUrls != null)
                {
                    foreach (var url in post.ImageUrls)
                    {
                        try
                        {
                            // URL format: .../storage/buckets/{bucketId}/files/{fileId}/view...
                            var parts = url.Split(new[] { "/files/" }, StringSplitOptions.None);
                            if (parts.Length > 1)
                            {
                                // For ".../files/abc123/view?project=...", splitting on "/files/"
                                // leaves "abc123/view?project=...", and the text before the first
                                // '/' is "abc123". A URL without "/files/" yields one part and is
                                // skipped.
                                var fileId = parts[1].Split('/')[0];
                                await _appwrite.Storage.DeleteFile(AppwriteService.ThumbnailBucketId, fileId);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine($"Error deleting image {url}: {ex.Message}");
                            // Continue deleting other images
                        }
                    }
                }

                await _appwrite.Databases.DeleteDocument(
                    AppwriteService.DatabaseId,
                    AppwriteService.PostCollectionId,
                    postId);
            }
            catch (Exception ex)
            {
                Console.WriteLine("DeletePostAsync Error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Uses the same URL parsing as DeletePostAsync. It ignores URLs without "/files/" and
        /// never throws, only logs.
        /// </summary>
        public async Task DeleteImageAsync(string imageUrl)
        {
             try
             {
                 var parts = imageUrl.Split(new[] { "/files/" }, StringSplitOptions.None);
                 if (parts.Length > 1)
                 {
                     var fileId = parts[1].Split('/')[0];
                     await _appwrite.Storage.DeleteFile(AppwriteService.ThumbnailBucketId, fileId);
                 }
             }
             catch (Exception ex)
             {
                 Console.WriteLine($"Error deleting image {imageUrl}: {ex.Message}");
                 // Do not throw, just log
             }
        }

        /// <summary>
        /// Tries the exact key, then its all-lowercase form, so "CategoryId" falls back to
        /// "categoryid". A null value counts as absent. Values come back through ToString, so
        /// numbers and booleans return as text.
        /// </summary>
        private string? GetValue(IDictionary<string, object> data, string key)
        {
             if (data.ContainsKey(key) && data[key] != null)
            {
                return data[key].ToString();
            }
            
            var lowerKey = key.ToLowerInvariant();
            if (data.ContainsKey(lowerKey) && data[lowerKey] != null)
            {
                return data[lowerKey].ToString();
            }
            return null;
        }
    }
}
