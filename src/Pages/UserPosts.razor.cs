/*
 * Shows one user's profile and listings for the id taken from the route. OnParametersSetAsync
 * fills targetUser and userPosts from the two injected services while isLoading is raised.
 * BuildRenderTree then chooses between a spinner, a not-found message and the profile by testing
 * targetUser first and isLoading second. The profile shows an initial-letter avatar, the name and
 * the join month, then either an empty notice or a grid of post cards. Clicking a card opens that
 * post's page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalleZa.Shared.Model;
using TalleZa.Shared.Services;

namespace TalleZa.Shared.Pages;

[Route("/posts-by-user/{UserId}")]
public class PostsByUser : ComponentBase
{
    /// <summary>
    /// Shown on a card whose ImageUrls is null or empty; it is an external URL, so it loads from
    /// that host.
    /// </summary>
    private const string NoImageUrl = "https://dummyimage.com/600x400/e5e7eb/9ca3af&text=No+Image";

    [Inject] private IPostService PostService { get; set; } = default!;
    [Inject] private IUserService UserService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    
    /// <summary>
    /// Filled by the router from the {UserId} route segment and passed unchanged to both service
    /// calls.
    /// </summary>
    [Parameter] public string UserId { get; set; } = default!;

    /// <summary>
    /// Replaced, not appended to, on each load. It starts empty, so a profile with no fetched posts
    /// shows the empty notice.
    /// </summary>
    private List<Post> userPosts = new();
    private User? targetUser;
    /// <summary>
    /// Starts true so the first render, which happens before OnParametersSetAsync finishes, shows the
    /// spinner and not "User Not Found".
    /// </summary>
    private bool isLoading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "min-h-screen bg-gray-50 dark:bg-gray-900 py-12 px-4 sm:px-6 lg:px-8");
        // targetUser is tested before isLoading, so while a reload for a different UserId runs,
        // the previous user's profile stays on screen until the new lookup returns.
        if (targetUser == null)
        {
            RenderMissingUser(builder);
        }
        else
        {
            RenderProfile(builder, targetUser);
        }
        builder.CloseElement();
    }

    private void RenderMissingUser(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "flex flex-col items-center justify-center pt-20");
        // With no user, isLoading separates "still fetching" from "lookup returned null or UserId
        // was empty".
        if (isLoading)
        {
            builder.AddMarkupContent(4, "<div class=\"animate-spin rounded-full h-12 w-12 border-b-2 border-blue-600\"></div>");
        }
        else
        {
            builder.AddMarkupContent(5, "<h2 class=\"text-2xl font-bold text-gray-900 dark:text-white mb-4\">User Not Found</h2>");
            builder.AddMarkupContent(6, "<p class=\"text-gray-500 mb-6\">The user you are looking for does not exist.</p>");
            builder.AddMarkupContent(7, "<a href=\"/\" class=\"px-6 py-3 bg-blue-600 text-white rounded-full font-bold shadow-md hover:bg-blue-700 transition\">Go Home</a>");
        }
        builder.CloseElement();
    }

    private void RenderProfile(RenderTreeBuilder builder, User user)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "max-w-4xl mx-auto space-y-6");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "bg-gray-50 dark:bg-gray-800 rounded-2xl shadow-sm p-6 border-1 border-gray-200 dark:border-gray-700 flex flex-col md:flex-row items-center md:items-start space-y-4 md:space-y-0 md:space-x-6");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "h-24 w-24 rounded-full bg-blue-100 dark:bg-gray-700 flex items-center justify-center text-4xl font-bold text-blue-600 dark:text-blue-400");
        // A null or empty name shows a "?" avatar. Otherwise the first character is uppercased
        // with the current culture; for example, "oak" gives "O".
        if (!string.IsNullOrEmpty(user.Name))
        {
            builder.AddContent(14, user.Name.Substring(0, 1).ToUpper());
        }
        else
        {
            builder.AddMarkupContent(15, "<span>?</span>");
        }
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "flex-1 text-center md:text-left");
        builder.OpenElement(19, "h1");
        builder.AddAttribute(20, "class", "text-3xl font-bold text-gray-900 dark:text-white");
        builder.AddContent(21, user.Name);
        builder.CloseElement();
        builder.OpenElement(23, "p");
        builder.AddAttribute(24, "class", "text-gray-500");
        builder.AddContent(25, "Member since ");
        // Formats CreatedAt as an abbreviated month name and four-digit year in the current
        // culture.
        builder.AddContent(26, user.CreatedAt.ToString("MMM yyyy"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.OpenElement(29, "h2");
        builder.AddAttribute(30, "class", "text-xl font-bold text-gray-900 dark:text-white mb-4");
        builder.AddContent(31, "Listings by ");
        builder.AddContent(32, user.Name);
        builder.CloseElement();
        // Posts are fetched only for an existing user, so an empty list here means the service
        // returned none for this user.
        if (!userPosts.Any())
        {
            builder.AddMarkupContent(33, "<div class=\"bg-gray-50 dark:bg-gray-800 rounded-xl shadow-sm p-8 text-center border border-gray-100 dark:border-gray-700\"><div class=\"text-4xl mb-3\">📭</div><p class=\"text-gray-500 mb-4\">This user hasn't posted anything yet.</p></div>");
        }
        else
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "grid grid-cols-1 md:grid-cols-2 lg:grid-cols-3 gap-6");
            foreach (var post in userPosts)
            {
                RenderPostCard(builder, post);
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderPostCard(RenderTreeBuilder builder, Post post)
    {
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "bg-gray-50 dark:bg-gray-800 rounded-xl shadow-sm overflow-hidden border-1 border-gray-200 dark:border-gray-700 cursor-pointer hover:shadow-md transition-shadow");
        // The lambda captures this card's post, so each card navigates to its own Id. The
        // EventCallback also re-renders the page after the click.
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToPost(post.Id)));

        builder.OpenElement(39, "img");
        // Uses the first URL when the list is non-null and non-empty, and the placeholder
        // otherwise.
        builder.AddAttribute(40, "src", post.ImageUrls != null && post.ImageUrls.Any() ? post.ImageUrls.First() : NoImageUrl);
        builder.AddAttribute(41, "alt", post.Title);
        builder.AddAttribute(42, "class", "w-full h-40 object-cover");
        builder.CloseElement();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "p-4");
        builder.OpenElement(46, "h3");
        builder.AddAttribute(47, "class", "font-bold text-lg truncate mb-1 text-gray-900 dark:text-white");
        builder.AddContent(48, post.Title);
        builder.CloseElement();
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "flex justify-between items-center mb-2");
        builder.OpenElement(52, "p");
        builder.AddAttribute(53, "class", "text-blue-600 font-bold");
        builder.AddMarkupContent(54, "₹");
        // "N0" rounds to a whole number and adds group separators for the current culture; for
        // example, 12500 gives "12,500" under en-US. The currency sign is fixed markup placed
        // before it.
        builder.AddContent(55, post.Price.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The user is looked up first, and posts are only fetched when that user exists. At most 100
    /// posts are requested. It runs again when the router reuses the page for another UserId.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Raised again on every parameter change. The finally below lowers it even if a service
        // call throws, though the exception still propagates.
        isLoading = true;
        try
        {
            if (!string.IsNullOrEmpty(UserId))
            {
                targetUser = await UserService.GetUserAsync(UserId);
                if (targetUser != null)
                {
                    userPosts = await PostService.GetUserPostsAsync(UserId, 100);
                }
            }
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Builds the post detail route from the captured id and navigates within the app.
    /// </summary>
    private void NavigateToPost(string postId)
    {
        Navigation.NavigateTo($"/post/{postId}");
    }
}
