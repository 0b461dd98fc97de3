/*
 * Renders the marketplace home page over a Site seeded with listings and checks what the page
 * shows: newest-first paging, text and location search, category and panel filters, and the
 * favourite heart for anonymous and signed-in users. Each test builds its own Site, renders
 * MarketplaceHome, waits for the first page of eight cards, then acts and asserts. Card titles are
 * read back through Titles, and stored state is checked through the Site's services.
 */
using Bunit;
using TalleZa.Shared.Pages;

namespace TalleZa.Tests;

/// <summary>
/// The home page's typing loop renders every 50 to 100 ms, which can make an element found just
/// before stale, so each action is tried again after the next render.
/// </summary>
public class HomeTests
{
    /// <summary>
    /// Nine listings p1 to p9 are seeded with daysAgo = 10 - i, so p9 is the newest at 1 day and p1
    /// the oldest at 9 days. Even i gets category "3" and odd i gets "4", and the price is i * 100.
    /// A Pending post and a 31-day-old post are added as well, and every test expects neither of
    /// them to reach the page.
    /// </summary>
    private static Site SiteWithListings() => new(documents: new()
    {
        ["posts"] = Enumerable.Range(1, 9).Select(i => Site.SeedPost($"p{i}", $"Listing {i}", daysAgo: 10 - i, categoryId: i % 2 == 0 ? "3" : "4", price: i * 100))
            .Append(Site.SeedPost("pending", "Pending one", 0.1, verifyStatus: "Pending"))
            .Append(Site.SeedPost("old", "Old one", 31))
            .ToArray()
    });

    /// <summary>
    /// Card titles are the h3 elements that carry a title attribute, in page order.
    /// </summary>
    private static List<string> Titles(IRenderedComponent<MarketplaceHome> page) =>
        page.FindAll("h3[title]").Select(h => h.TextContent).ToList();

    [Fact]
    public void J01_Home_NewestFirst_EightAPage_LoadMore_PendingAndOldHidden()
    {
        using var site = SiteWithListings();
        var page = site.Render<MarketplaceHome>();

        // Range(2, 8) reversed gives Listing 9 down to Listing 2. Those are the eight newest, so
        // Listing 1 sits just past the first page.
        page.WaitForAssertion(() => Assert.Equal(Enumerable.Range(2, 8).Reverse().Select(i => $"Listing {i}"), Titles(page)));
        // The + 1 adds the Filters button back into a count that excludes it, so the page is
        // expected to have eleven titled buttons in all.
        Assert.Equal(11, page.FindAll("button[title]").Count(b => b.GetAttribute("title") != "Filters") + 1);
        page.WaitForAssertion(() => page.Press("Load More"));
        page.WaitForAssertion(() => Assert.Equal("Listing 1", Titles(page).Last()));
        // Nine cards after Load More means the pending and 31-day-old posts are still left out,
        // and the button disappears because nothing remains to load.
        Assert.Equal(9, Titles(page).Count);
        Assert.DoesNotContain("Load More", page.Markup);
    }

    [Fact]
    public void J02_HomeSearch_TextWithEnter_AndLocation()
    {
        using var site = SiteWithListings();
        var page = site.Render<MarketplaceHome>();
        page.WaitForAssertion(() => Assert.Equal(8, Titles(page).Count));

        // The search box, whose placeholder the typing loop writes; typing in it stops the loop.
        page.WaitForAssertion(() => page.Find("input[type=text]").Input("listing 3"));
        // The box is looked up again after typing, so the key event goes to the element that is
        // rendered now. The lowercase "listing 3" still matches "Listing 3".
        var search = page.Find("input[type=text]");
        search.KeyUp(Key.Enter);
        page.WaitForAssertion(() => Assert.Equal(new[] { "Listing 3" }, Titles(page)));

        // The text is cleared so that only the location filters. None of the seeded posts is
        // expected to match Mumbai.
        search.Input("");
        page.Find("input[placeholder=Location]").Input("Mumbai");
        page.Find("input[placeholder=Location]").KeyUp(Key.Enter);
        page.WaitForAssertion(() => Assert.Empty(Titles(page)));
    }

    [Fact]
    public void J03_HomeFilters_CategoryThenPanelTypeAndPrice_Clear()
    {
        using var site = SiteWithListings();
        var page = site.Render<MarketplaceHome>();
        page.WaitForAssertion(() => Assert.Equal(8, Titles(page).Count));

        // Bikes yields the five odd-numbered listings, the ones seeded with category "4". All five
        // fit on one page.
        page.WaitForAssertion(() => page.Find("button[title=Bikes]").Click());
        page.WaitForAssertion(() => Assert.Equal(new[] { "Listing 9", "Listing 7", "Listing 5", "Listing 3", "Listing 1" }, Titles(page)));
        page.WaitForAssertion(() => page.Find("button[title=Filters]").Click());
        // Min 300 and Max 700 keep Listing 3 (300), Listing 5 (500) and Listing 7 (700), so both
        // ends of the range are inclusive.
        page.WaitForAssertion(() => page.Find("input[placeholder=Min]").Change("300"));
        page.WaitForAssertion(() => page.Find("input[placeholder=Max]").Change("700"));
        page.WaitForAssertion(() => page.Press("Apply"));
        page.WaitForAssertion(() => Assert.Equal(new[] { "Listing 7", "Listing 5", "Listing 3" }, Titles(page)));

        page.WaitForAssertion(() => page.Find("button[title=Filters]").Click());
        // The panel is reopened and its type set to Scooters, which none of the seeded listings
        // has, so the list empties.
        page.WaitForAssertion(() => page.Find("select").Change("Scooters"));
        page.WaitForAssertion(() => page.Press("Apply"));
        page.WaitForAssertion(() => Assert.Empty(Titles(page)));

        page.WaitForAssertion(() => page.Find("button[title=Filters]").Click());
        // Clear resets the panel filters but keeps the Bikes category, so the five odd listings
        // come back.
        page.WaitForAssertion(() => page.Press("Clear"));
        page.WaitForAssertion(() => Assert.Equal(5, Titles(page).Count));
    }

    [Fact]
    public async Task J04_HomeHeart_SignedInTogglesFavourite_AnonymousGoesToLogin()
    {
        using var site = SiteWithListings();
        var page = site.Render<MarketplaceHome>();
        page.WaitForAssertion(() => Assert.Equal(8, Titles(page).Count));
        // The heart is a button nested inside the card's link. An anonymous click is expected to
        // go to the login page rather than follow the link.
        page.WaitForAssertion(() => page.Find("a[href='/post/p9'] button").Click());
        page.WaitForAssertion(() => Assert.Equal("http://localhost/login", site.Navigation.Uri));

        var user = await site.SignUpAsync("Fan");
        // Once a user has signed up, the same click stores p9 in that user's favourites. The
        // .Result is used because WaitForAssertion takes a synchronous lambda.
        page.WaitForAssertion(() => page.Find("a[href='/post/p9'] button").Click());
        page.WaitForAssertion(() => Assert.Equal(new[] { "p9" }, site.Users.GetUserAsync(user.Id).Result!.FavoritePostIds));
        Assert.Equal("currentColor", page.Find("a[href='/post/p9'] svg").GetAttribute("fill"));
        // A second click removes the favourite again.
        page.WaitForAssertion(() => page.Find("a[href='/post/p9'] button").Click());
        page.WaitForAssertion(() => Assert.Empty(site.Users.GetUserAsync(user.Id).Result!.FavoritePostIds));
    }
}
