/*
 * Exercises the services directly through a Site, with no page rendered: complaints, payment
 * records, promoting a post, and the filtering and paging of SearchPostsAsync. Each test seeds or
 * creates its own data and reads it back through the same services.
 */
using TalleZa.Shared.Model;
using TalleZa.Shared.Services;

namespace TalleZa.Tests;

/// <summary>The calls with no page in this program: an admin console or another host makes them.</summary>
public class LibraryCallTests
{
    [Fact]
    public async Task J25_Complaints_NewestFirst_StatusChangeStored()
    {
        using var site = new Site();
        await site.Complaints.CreateComplaintAsync(new Complain { PostIdOrUserId = "p1", ComplainType = "Post", ComplainDetails = "First" });
        await site.Complaints.CreateComplaintAsync(new Complain { PostIdOrUserId = "u1", ComplainType = "User", ComplainDetails = "Second" });

        var complaints = await site.Complaints.GetAllComplaintsAsync();
        // "Second" is created after "First", so newest-first lists it at index 0.
        Assert.Equal(new[] { "Second", "First" }, complaints.Select(c => c.ComplainDetails));
        // complaints[1] is "First". Its status is changed and saved, and the re-read shows the
        // other complaint still at the default "Pending".
        complaints[1].ComplainStatus = "Resolved";
        await site.Complaints.UpdateComplaintAsync(complaints[1]);

        Assert.Equal(new[] { "Pending", "Resolved" }, (await site.Complaints.GetAllComplaintsAsync()).Select(c => c.ComplainStatus));
    }

    [Fact]
    public async Task J26_Payments_NewestFirst()
    {
        using var site = new Site();
        await site.Users.CreatePaymentRecordAsync(new PaymentModel { UserId = "u1", PaymentID = "pay_1", Amount = 500 });
        await site.Users.CreatePaymentRecordAsync(new PaymentModel { UserId = "u2", PaymentID = "pay_2", Amount = 99, Title = "Boost Post to Top" });

        var payments = await site.Users.GetAllPaymentsAsync();

        // The first payment had no Title, yet it reads back as "Premium Membership", so a missing
        // title is stored as that value.
        Assert.Equal(new[] { ("pay_2", 99d, "Boost Post to Top"), ("pay_1", 500d, "Premium Membership") }, payments.Select(p => (p.PaymentID!, p.Amount, p.Title)));
    }

    [Fact]
    public async Task J27_PromotePost_MakesTheListingFeatured()
    {
        using var site = new Site();
        var post = await site.ListAsync(await site.SignUpAsync("Seller"), "Red scooter");

        await site.Posts.PromotePostAsync(post.Id);

        Assert.True((await site.Posts.GetPostByIdAsync(post.Id))!.IsFeatured);
    }

    [Fact]
    public async Task SearchPosts_CombinesFilters_PagesWithOffset()
    {
        using var site = new Site(documents: new()
        {
            ["posts"] = new[]
            {
                Site.SeedPost("a", "Honda scooter", 5, price: 300),
                Site.SeedPost("b", "Hero bicycle", 4, price: 100),
                Site.SeedPost("c", "Honda motorbike", 3, price: 900),
                Site.SeedPost("d", "Samsung phone", 2, categoryId: "3", price: 200),
                Site.SeedPost("e", "Honda generator", 1, verifyStatus: "Pending", price: 500),
            }
        });
        IPostService posts = site.Posts;
        // The ids are joined into one string, so an expected order reads as, e.g., "dcba".
        async Task<string> Ids(Task<List<Post>> search) => string.Concat((await search).Select(p => p.Id));

        // An empty category means every category. Newest first gives d (2 days), c, b, a (5 days),
        // and e is dropped because it is Pending.
        Assert.Equal("dcba", await Ids(posts.SearchPostsAsync("")));
        // Category "4" drops d, which was seeded with "3".
        Assert.Equal("cba", await Ids(posts.SearchPostsAsync("4")));
        // The text match ignores case: "HONDA" keeps a and c, while the Honda generator e stays
        // out as Pending.
        Assert.Equal("ca", await Ids(posts.SearchPostsAsync("4", searchQuery: "HONDA")));
        // Prices 200 to 300 keep only a at 300. The motorbike c at 900 is excluded.
        Assert.Equal("a", await Ids(posts.SearchPostsAsync("4", searchQuery: "honda", minPrice: 200, maxPrice: 300)));
        Assert.Equal("", await Ids(posts.SearchPostsAsync("", location: "Mumbai")));
        Assert.Equal("dc", await Ids(posts.SearchPostsAsync("", limit: 2)));
        // offset 2 skips d and c, so limit 2 then takes b and a.
        Assert.Equal("ba", await Ids(posts.SearchPostsAsync("", limit: 2, offset: 2)));
    }
}
