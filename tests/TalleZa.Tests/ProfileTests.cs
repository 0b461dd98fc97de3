/*
 * Tests UserProfile for a seeded free seller who is signed in and has saved credentials. They
 * cover the plan and usage display, reposting and deleting expired listings, logout, and the two
 * payment flows. Paying only issues the openRazorpay JS call, so each test checks that nothing
 * changed yet. It then calls the page's success callback directly and checks the stored result.
 */
using Bunit;
using TalleZa.Shared.Model;
using TalleZa.Shared.Pages;

namespace TalleZa.Tests;

public class ProfileTests
{
    /// <summary>
    /// The users document gives the seller the id "seller", a free membership and PostsThisMonth 2.
    /// An account with the same id is created so that login resolves to that document. The Site is
    /// returned undisposed, and callers dispose it with await using.
    /// </summary>
    private static async Task<Site> SellerWithListingsAsync(params object[] posts)
    {
        var site = new Site(documents: new()
        {
            ["users"] = new object[] { new Dictionary<string, object> { ["$id"] = "seller", ["Name"] = "Seller", ["Email"] = "seller@example.com", ["Membership"] = "free", ["PostsThisMonth"] = 2 } },
            ["posts"] = posts
        });
        await site.Appwrite.Account.Create("seller", "seller@example.com", "secret123", "Seller");
        await site.Users.LoginAsync("seller@example.com", "secret123");
        await site.Credentials.SaveCredentialsAsync("seller@example.com", "secret123");
        return site;
    }

    [Fact]
    public async Task J17_Profile_PlanAndUsage_ExpiredRepostAndDelete_LogoutClearsCredentials()
    {
        // The listings are 2, 40 and 35 days old. The two older ones are expected to show as
        // expired.
        await using var site = await SellerWithListingsAsync(Site.SeedPost("fresh", "Fresh bike", 2), Site.SeedPost("stale", "Stale sofa", 40), Site.SeedPost("gone", "Gone lamp", 35));
        var page = site.RenderWithDialogs<UserProfile>(out var root);

        page.WaitForAssertion(() => Assert.Contains("Stale sofa", page.Markup));
        Assert.Contains("FREE MEMBER", page.Markup);
        // "2 / 3" is the seeded monthly count against the free limit of 3.
        Assert.Contains("2 / 3", page.Markup);
        Assert.Equal(2, page.FindAll("span").Count(s => s.TextContent == "Post Expired"));

        // Press hits the first Repost button, and root.Confirm answers the confirmation dialog.
        page.Press("Repost");
        root.Confirm("Repost");
        page.WaitForAssertion(() => Assert.Contains("Post Reposted Successfully!", site.Snackbars));
        var posts = await site.Posts.GetUserPostsAsync("seller");
        // Reposting recreated "Gone lamp" as the newest post under a new id, so the id "gone" no
        // longer resolves and only one expired post remains.
        Assert.Equal(new[] { "Gone lamp", "Fresh bike", "Stale sofa" }, posts.Select(p => p.Title));
        Assert.Null(await site.Posts.GetPostByIdAsync("gone"));
        Assert.Single(page.FindAll("span"), s => s.TextContent == "Post Expired");

        page.Press("Delete");
        root.Confirm("Delete");
        page.WaitForAssertion(() => Assert.Null(site.Posts.GetPostByIdAsync("stale").Result));
        // Deleting removed "stale" and lowered the monthly count from 2 to 1.
        Assert.Equal(1, (await site.Users.GetUserAsync("seller"))!.PostsThisMonth);

        page.Press("Logout");
        page.WaitForAssertion(() => Assert.Null(site.Users.CurrentUser));
        // Logout clears the saved credentials to empty strings.
        Assert.Equal(("", ""), site.Credentials.Saved);
    }

    [Fact]
    public async Task J18_Upgrade_ModalFromPlans_BillingAnswersUnpaid_PaidAnswerMakesPremiumAndRecordsPayment()
    {
        await using var site = await SellerWithListingsAsync();
        var page = site.RenderWithDialogs<UserProfile>(out _);
        page.WaitForAssertion(() => page.Press("Upgrade to Premium"));

        Assert.Contains("₹500", page.Markup);
        Assert.Contains("Increase Post Limit to 10", page.Markup);
        // Pay only opens checkout through JS interop. The third argument names the callback that
        // the page expects on success, and the membership stays Free until that callback runs.
        page.Press("Pay");
        var checkout = site.JSInterop.Invocations["openRazorpay"].Single();
        Assert.Equal("OnPaymentSuccess", checkout.Arguments[2]);
        Assert.Equal(MembershipType.Free, (await site.Users.GetUserAsync("seller"))!.Membership);

        // The callback is run through InvokeAsync, so it executes on the renderer's dispatcher.
        await page.InvokeAsync(() => page.Instance.OnPaymentSuccess("pay_123"));

        var user = (await site.Users.GetUserAsync("seller"))!;
        Assert.Equal(MembershipType.Premium, user.Membership);
        // The expiry must be about 30 days ahead, within a tenth of a day either way.
        Assert.InRange(user.MembershipExpiry!.Value, DateTime.Now.AddDays(29.9), DateTime.Now.AddDays(30.1));
        var payment = Assert.Single(await site.Users.GetAllPaymentsAsync());
        Assert.Equal(("seller", "pay_123", 500d, "Premium Membership"), (payment.UserId, payment.PaymentID, payment.Amount, payment.Title));
        Assert.Contains("PREMIUM MEMBER", page.Markup);
    }

    [Fact]
    public async Task J19_BoostToTop_PriceFromConfig_BillingAnswersUnpaid_PaidAnswerRecreatesOnTop()
    {
        await using var site = await SellerWithListingsAsync(Site.SeedPost("older", "Older bike", 3), Site.SeedPost("newer", "Newer bike", 1));
        var page = site.RenderWithDialogs<UserProfile>(out _);
        page.WaitForAssertion(() => Assert.Contains("Older bike", page.Markup));

        // Listings show newest first, so the last Boost Top button belongs to "older", as the
        // assertion below confirms.
        page.FindAll("button").Last(b => b.TextContent == "Boost Top").Click();
        page.WaitForAssertion(() => Assert.Single(site.JSInterop.Invocations["openRazorpay"]));
        Assert.Equal("OnBoostTopPaymentSuccess", site.JSInterop.Invocations["openRazorpay"].Single().Arguments[2]);
        Assert.Equal("older", (await site.Posts.GetUserPostsAsync("seller")).Last().Id);

        // The paid boost recreates "older" at the top under a new id and records a payment of 99.
        await page.InvokeAsync(() => page.Instance.OnBoostTopPaymentSuccess("pay_456"));

        var posts = await site.Posts.GetUserPostsAsync("seller");
        Assert.Equal(new[] { "Older bike", "Newer bike" }, posts.Select(p => p.Title));
        Assert.Null(await site.Posts.GetPostByIdAsync("older"));
        var payment = Assert.Single(await site.Users.GetAllPaymentsAsync());
        Assert.Equal(("pay_456", 99d, "Boost Post to Top"), (payment.PaymentID, payment.Amount, payment.Title));
    }
}
