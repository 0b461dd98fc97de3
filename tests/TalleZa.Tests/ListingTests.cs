/*
 * Page tests around a single listing: creating it with uploaded images, viewing its details,
 * favouriting, reporting, the admin stop and activate toggle, contacting the seller, the seller's
 * listings page, and editing. BlackJpeg supplies uploads that have no light pixels. IsMarked loads
 * a stored thumbnail back from the Site's Appwrite storage and looks for light pixels the pages
 * drew onto it. Users are created through SignUpAsync, and the last one created is the one signed
 * in when a page renders.
 */
using Bunit;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using TalleZa.Shared.Model;
using TalleZa.Shared.Pages;
using TalleZa.Shared.Services;
using TalleZa.Shared.Shared.Pages;

namespace TalleZa.Tests;

public class ListingTests
{
    /// <summary>
    /// A 300 by 200 all-black JPEG, so any light pixel found later in a stored copy was added after
    /// upload.
    /// </summary>
    private static byte[] BlackJpeg()
    {
        using var image = new Image<Rgba32>(300, 200, Color.Black);
        using var stream = new MemoryStream();
        image.SaveAsJpeg(stream);
        return stream.ToArray();
    }

    /// <summary>Whether the stored image has light pixels where the pages draw "Ax" (30, height - 80).</summary>
    private static bool IsMarked(Site site, string imageUrl)
    {
        var fileId = imageUrl.Split("/files/")[1].Split('/')[0];
        // The file is read from the thumbnail bucket, and .Result blocks because this helper is
        // synchronous. A file that is no longer stored makes this line throw, which J20 relies on.
        using var image = Image.Load<Rgba32>(site.Appwrite.Storage.GetFileView(AppwriteService.ThumbnailBucketId, fileId).Result);
        // The scan covers x from 30 to 119 and y from height - 80 to height - 21, which is rows
        // 120 to 179 for a 200-pixel-high image. A red value above 180 counts as light, and on a
        // black source it can only come from the mark.
        for (int y = image.Height - 80; y < image.Height - 20; y++)
            for (int x = 30; x < 120; x++)
                if (image[x, y].R > 180) return true;
        return false;
    }

    [Fact]
    public async Task J08_CreatePost_RequiresFieldsAndImage_MarksUploads_SavesAndCounts_LimitReached()
    {
        using var site = new Site();
        var user = await site.SignUpAsync("Seller");
        site.Navigation.NavigateTo("/sell");
        var page = site.Render<CreatePost>();
        // Refused presses Post Item and waits until the given message appears among the snackbars.
        void Refused(string message)
        {
            page.Press("Post Item");
            page.WaitForAssertion(() => Assert.Contains(message, site.Snackbars));
        }

        // With nothing filled in, the fields check fires first.
        Refused("Please fill in all required fields correctly.");
        page.Find("input[type=text]").Change("Red bicycle");
        // The category is chosen by clicking the element that contains the "Bikes" label.
        page.FindAll("span").First(s => s.TextContent == "Bikes").ParentElement!.Click();
        page.Find("input[type=number]").Change("2500");
        // Title, category and price are now set, so only the missing image blocks the post.
        Refused("Please upload at least 1 image.");

        // Four picks are allowed. Each rendered preview must point at a stored thumbnail that
        // carries the mark.
        await site.PickAsync(page, Enumerable.Repeat(BlackJpeg(), 4).ToArray());
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll("img").Count));
        Assert.All(page.FindAll("img"), img => Assert.True(IsMarked(site, img.GetAttribute("src")!)));
        // A fifth image is refused with the maximum message.
        await site.PickAsync(page, BlackJpeg());
        Assert.Contains("Maximum 4 images allowed.", site.Snackbars);
        page.Press("Post Item");
        // A successful post navigates to the home page.
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", site.Navigation.Uri));

        var post = Assert.Single(await site.Posts.GetUserPostsAsync(user.Id));
        Assert.Equal(("Red bicycle", 2500m, "Bikes", 4), (post.Title, post.Price, post.CategoryName, post.ImageUrls.Count));
        // Posting raised the seller's monthly count to 1.
        Assert.Equal(1, (await site.Users.GetUserAsync(user.Id))!.PostsThisMonth);

        // Two more increments bring the count to 3. That matches the limit of 3 shown in the
        // message, so a freshly rendered CreatePost shows Limit Reached instead of the form.
        await site.Users.IncrementPostCountAsync(user.Id);
        await site.Users.IncrementPostCountAsync(user.Id);
        var full = site.Render<CreatePost>();
        full.WaitForAssertion(() => Assert.Contains("Limit Reached", full.Markup));
        Assert.Contains("monthly limit of 3 posts", full.Markup);
    }

    /// <summary>
    /// Heart picks the first button whose inner HTML contains the path data "M4.318".
    /// </summary>
    private static AngleSharp.Dom.IElement Heart<T>(IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent =>
        page.FindAll("button").First(b => b.InnerHtml.Contains("M4.318"));

    [Fact]
    public async Task J09_PostDetails_ShowsDetailsAndSpecs_CountsTheView_CarouselAndRelated()
    {
        using var site = new Site();
        var seller = await site.SignUpAsync("Seller");
        await site.ListAsync(seller, "Blue bicycle");
        // The post is created directly with two image URLs and Type and Filter1 set, so the page
        // has a two-image carousel and specs to show. The assertions expect Filter1 under the
        // "Brand" label.
        var post = await site.Posts.CreatePostAsync(new Post
        {
            Title = "Red scooter", Description = "Single owner", Price = 45000, CategoryId = "4", CategoryName = "Bikes", Location = "Andheri",
            UserId = seller.Id, UserName = "Seller", VerifyStatus = "Ok", Type = "Scooters", Filter1 = "Honda",
            ImageUrls = new() { "http://127.0.0.1/files/a/view", "http://127.0.0.1/files/b/view" }
        });
        // The phone is in category "3". Blue bicycle shares the Red scooter's category, so it
        // shows under Related Posts while the phone is expected not to.
        await site.ListAsync(seller, "Phone", categoryId: "3");

        var page = site.Render<PostDetails>(p => p.Add(d => d.Id, post.Id));

        page.WaitForAssertion(() => Assert.Contains("Related Posts", page.Markup));
        foreach (var text in new[] { "Red scooter", "45,000", "Single owner", "Andheri", "Scooters", "Brand", "Honda", "Blue bicycle" })
            Assert.Contains(text, page.Markup);
        // Matching ">Phone<" as element text keeps the check from tripping on other text that
        // merely contains "Phone".
        Assert.DoesNotContain(">Phone<", page.Markup);
        Assert.Equal("http://127.0.0.1/files/a/view", page.Find("img").GetAttribute("src"));
        // The button whose path is "M9 5l7 7-7 7" moves the carousel on, so the first img switches
        // to the second URL.
        page.FindAll("button").First(b => b.InnerHtml.Contains("M9 5l7 7-7 7")).Click();
        Assert.Equal("http://127.0.0.1/files/b/view", page.Find("img").GetAttribute("src"));
        // Rendering the details page counts exactly one view.
        page.WaitForAssertion(() => Assert.Equal(1, site.Posts.GetPostByIdAsync(post.Id).Result!.ViewCount));
    }

    [Fact]
    public async Task J10_Favourites_HeartOnTheListing_FavoritesPageListsAndRemoves()
    {
        using var site = new Site();
        var seller = await site.SignUpAsync("Seller");
        var post = await site.ListAsync(seller, "Red scooter");
        var fan = await site.SignUpAsync("Fan");
        var details = site.Render<PostDetails>(p => p.Add(d => d.Id, post.Id));

        // The fan signed up last, so the fan is the current user and the click lands in the fan's
        // favourites.
        details.WaitForAssertion(() => Heart(details).Click());
        details.WaitForAssertion(() => Assert.Equal(new[] { post.Id }, site.Users.GetUserAsync(fan.Id).Result!.FavoritePostIds));

        var favorites = site.Render<Favorites>();
        favorites.WaitForAssertion(() => Assert.Contains("Red scooter", favorites.Markup));
        // On the Favorites page the same heart removes the post. The card disappears and the
        // stored list is empty.
        Heart(favorites).Click();
        favorites.WaitForAssertion(() => Assert.DoesNotContain("Red scooter", favorites.Markup));
        Assert.Empty((await site.Users.GetUserAsync(fan.Id))!.FavoritePostIds);
    }

    [Fact]
    public async Task J11_Report_EmptyRefused_StoresAPostComplaint()
    {
        using var site = new Site();
        var seller = await site.SignUpAsync("Seller");
        var post = await site.ListAsync(seller, "Red scooter");
        var reporter = await site.SignUpAsync("Reporter");
        var page = site.Render<PostDetails>(p => p.Add(d => d.Id, post.Id));
        page.WaitForAssertion(() => page.Press("Report Post"));

        // A submit with empty details is refused before anything is stored.
        page.Press("Submit Report");
        Assert.Contains("Please enter details.", site.Snackbars);
        page.Find("textarea").Change("Fake listing");
        page.Press("Submit Report");

        page.WaitForAssertion(() => Assert.Contains("Report submitted successfully.", site.Snackbars));
        var complaint = Assert.Single(await site.Complaints.GetAllComplaintsAsync());
        // The complaint records the reporter's id and the email SignUpAsync derived from the name
        // "Reporter", and it starts as "Pending".
        Assert.Equal((post.Id, "Post", "Fake listing", reporter.Id, "reporter@example.com", "Pending"),
            (complaint.PostIdOrUserId, complaint.ComplainType, complaint.ComplainDetails, complaint.UserId_who_complain, complaint.User_email_who_complain, complaint.ComplainStatus));
    }

    [Fact]
    public async Task J12_AdminToggle_StopsAndActivates_PendingLeavesTheHome()
    {
        // The admin is seeded only as a users document with UserType "Admin". The matching account
        // is created later, with the same id.
        using var site = new Site(documents: new()
        {
            ["users"] = new object[] { new Dictionary<string, object> { ["$id"] = "admin", ["Name"] = "Admin", ["Email"] = "admin@example.com", ["UserType"] = "Admin" } }
        });
        var seller = await site.SignUpAsync("Seller");
        var post = await site.ListAsync(seller, "Red scooter");
        var page = site.Render<PostDetails>(p => p.Add(d => d.Id, post.Id));
        page.WaitForAssertion(() => Assert.Contains("Red scooter", page.Markup));
        // While the seller is signed in, no Stop Post control is shown.
        Assert.DoesNotContain("Stop Post", page.Markup);

        await site.Appwrite.Account.Create("admin", "admin@example.com", "adminpass1", "Admin");
        await site.Users.LoginAsync("admin@example.com", "adminpass1");
        // Logging in as the admin while the page stays rendered makes Stop Post appear without
        // rendering the page again.
        page.WaitForAssertion(() => page.Press("Stop Post"));

        page.WaitForAssertion(() => Assert.Equal("Pending", site.Posts.GetPostByIdAsync(post.Id).Result!.VerifyStatus));
        // A Pending post leaves the search results, and Activate brings it back.
        Assert.Empty(await ((IPostService)site.Posts).SearchPostsAsync(""));
        page.Press("Activate Post");
        page.WaitForAssertion(() => Assert.Equal("Ok", site.Posts.GetPostByIdAsync(post.Id).Result!.VerifyStatus));
        Assert.Single(await ((IPostService)site.Posts).SearchPostsAsync(""));
    }

    [Fact]
    public async Task J13_ContactSeller_AnonymousToLogin_OwnRefused_OtherOpensTheChat()
    {
        using var site = new Site();
        var seller = await site.SignUpAsync("Seller");
        var post = await site.ListAsync(seller, "Red scooter");
        // Logging out makes the first Open anonymous.
        await site.Users.LogoutAsync();
        IRenderedComponent<PostDetails> Open()
        {
            // Open navigates to the post's address before rendering, and this address becomes the
            // returnUrl when login is required.
            site.Navigation.NavigateTo("/post/" + post.Id);
            var page = site.Render<PostDetails>(p => p.Add(d => d.Id, post.Id));
            page.WaitForAssertion(() => Assert.Contains("Red scooter", page.Markup));
            page.Press("Chat with Seller");
            return page;
        }

        Open();
        Assert.StartsWith("http://localhost/login?returnUrl=", site.Navigation.Uri);
        await site.Users.LoginAsync("seller@example.com", "secret123");
        Open();
        // On the seller's own post the chat is refused with a snackbar, and the address stays on
        // the post.
        Assert.Contains("You can't able to chat on own post", site.Snackbars);
        Assert.EndsWith("/post/" + post.Id, site.Navigation.Uri);
        await site.SignUpAsync("Buyer");
        var page = Open();
        // A different signed-in user is sent to the chat with the seller's id and the post's id in
        // the query.
        Assert.Equal($"http://localhost/chat?recipientId={seller.Id}&postId={post.Id}", site.Navigation.Uri);

        // Signing out and in while the page stays open counts.
        await site.Users.LogoutAsync();
        page.Press("Chat with Seller");
        Assert.StartsWith("http://localhost/login?returnUrl=", site.Navigation.Uri);
        await site.Users.LoginAsync("buyer@example.com", "secret123");
        page.Press("Chat with Seller");
        Assert.Equal($"http://localhost/chat?recipientId={seller.Id}&postId={post.Id}", site.Navigation.Uri);
    }

    [Fact]
    public async Task J16_PostsByUser_ListsTheSellersListings_UnknownUserNotFound()
    {
        using var site = new Site();
        var seller = await site.SignUpAsync("Seller");
        await site.ListAsync(seller, "Red scooter");
        await site.ListAsync(seller, "Blue bicycle");

        var page = site.Render<PostsByUser>(p => p.Add(u => u.UserId, seller.Id));
        page.WaitForAssertion(() => Assert.Contains("Blue bicycle", page.Markup));
        Assert.Contains("Red scooter", page.Markup);
        Assert.Contains("Listings by Seller", page.Markup);

        // The router reuses the page for another seller's address (a jump back through the history).
        page.Render(p => p.Add(u => u.UserId, "nobody"));
        // "nobody" matches no user, so the reused page switches to the not-found state.
        page.WaitForAssertion(() => Assert.Contains("User Not Found", page.Markup));
    }

    [Fact]
    public async Task J20_EditPost_OwnerOnly_RequiredFields_AddAndRemoveImages_SavesBackToProfile()
    {
        using var site = new Site();
        var seller = await site.SignUpAsync("Seller");
        var post = await site.ListAsync(seller, "Red scooter");
        await site.SignUpAsync("Other");
        // A user who is not the owner gets the permission message instead of the form.
        var other = site.Render<EditPost>(p => p.Add(e => e.Id, post.Id));
        other.WaitForAssertion(() => Assert.Contains("Post not found or you don't have permission to edit it.", other.Markup));

        await site.Users.LoginAsync("seller@example.com", "secret123");
        var page = site.Render<EditPost>(p => p.Add(e => e.Id, post.Id));
        // ListAsync gave the post one image, and three picks bring it to four.
        page.WaitForAssertion(() => Assert.Single(page.FindAll("img")));
        await site.PickAsync(page, BlackJpeg(), BlackJpeg(), BlackJpeg());
        page.WaitForAssertion(() => Assert.Equal(4, page.FindAll("img").Count));
        // Index 1 is the first newly uploaded image, so it was marked on upload.
        var removed = page.FindAll("img")[1].GetAttribute("src")!;
        Assert.True(IsMarked(site, removed));
        // The second button with the path "M6 18L18 6" removes the image at index 1 from the form
        // only.
        page.FindAll("button").Where(b => b.InnerHtml.Contains("M6 18L18 6")).ElementAt(1).Click();
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("img").Count));
        Assert.True(IsMarked(site, removed)); // still stored: leaving by Cancel keeps it

        // An emptied title is refused. The last button on the page is the save button.
        page.Find("input[type=text]").Change("");
        page.FindAll("button").Last().Click();
        Assert.Contains("Please fill in all required fields correctly.", site.Snackbars);
        page.Find("input[type=text]").Change("Red scooter, serviced");
        page.FindAll("button").Last().Click();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/profile", site.Navigation.Uri));
        var saved = (await site.Posts.GetPostByIdAsync(post.Id))!;
        Assert.Equal(("Red scooter, serviced", 3), (saved.Title, saved.ImageUrls.Count));
        // Saving deleted the removed image's file from storage, so loading it now throws.
        Assert.ThrowsAny<Exception>(() => IsMarked(site, removed));

        // A save that fails (the listing was deleted meanwhile) keeps the form open and says so.
        site.Navigation.NavigateTo("/edit-post/" + post.Id);
        var stale = site.Render<EditPost>(p => p.Add(e => e.Id, post.Id));
        stale.WaitForAssertion(() => Assert.Equal(3, stale.FindAll("img").Count));
        // The post is deleted without its images, so the following save fails because the listing
        // is gone.
        await site.Posts.DeletePostAsync(post.Id, deleteImages: false);
        stale.FindAll("button").Last().Click();
        stale.WaitForAssertion(() => Assert.Contains(site.Snackbars, m => m.StartsWith("Update failed")));
        Assert.EndsWith("/edit-post/" + post.Id, site.Navigation.Uri);
    }
}
