/*
 * Shows the signed-in user's favourite posts as a card grid and lets each card's heart button
 * remove its post. OnInitializedAsync redirects to login with a return address when no user is
 * signed in; otherwise LoadFavorites fetches posts by the user's favourite ids. BuildRenderTree
 * picks one of four views from isLoading, the current user and the posts list, and BuildPostCard
 * renders each card. ToggleFavorite calls the user service and then drops the post from the local
 * list, so the grid shrinks without a reload.
 */
using TalleZa.Shared.Model;
using TalleZa.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TalleZa.Shared.Pages
{
    [Route("/favorites")]
    public class Favorites : ComponentBase
    {
        /// <summary>
        /// Used as the image source for any post that has no image URLs.
        /// </summary>
        private const string NoImageUrl = "https://dummyimage.com/600x400/e5e7eb/9ca3af&text=No+Image";

        #region Services

        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private IUserService UserService { get; set; } = null!;
        [Inject] private IPostService PostService { get; set; } = null!;

        #endregion

        private User? currentUser;
        private List<Post> posts = new List<Post>();
        /// <summary>
        /// Starts true so the first render, which can come before the load finishes, shows the
        /// spinner. It stays true if OnInitializedAsync redirects.
        /// </summary>
        private bool isLoading = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "min-h-screen bg-gray-50 dark:bg-gray-900 pb-20 pt-10");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "max-w-7xl mx-auto px-4 sm:px-6 lg:px-8");
            builder.AddMarkupContent(4, "<h1 class=\"text-xl md:text-2xl font-bold text-gray-900 dark:text-white mb-8\">My Favorites</h1>");

            if (isLoading)
            {
                builder.AddMarkupContent(5, "<div class=\"flex justify-center items-center h-64\"><div class=\"animate-spin rounded-full h-12 w-12 border-b-2 border-blue-600\"></div></div>");
            }
            else if (UserService.CurrentUser == null)
            {
                builder.AddMarkupContent(6,
                    "<div class=\"text-center py-20 bg-white dark:bg-gray-800 rounded-xl shadow-sm\">" +
                    "<h3 class=\"text-xl font-medium text-gray-900 dark:text-white mb-4\">Please Log In</h3>" +
                    "<p class=\"text-gray-500 mb-6\">You need to be logged in to view your favorites.</p>" +
                    "<a href=\"/login\" class=\"inline-block bg-blue-600 text-white px-6 py-2 rounded-full font-bold hover:bg-blue-700 transition-colors\">Login Now</a>" +
                    "</div>");
            }
            else if (!posts.Any())
            {
                builder.AddMarkupContent(7,
                    "<div class=\"text-center py-20 bg-gray-50 dark:bg-gray-800 rounded-xl shadow-sm\">" +
                    "<div class=\"text-6xl mb-4 text-red-500\">❤\uFE0F</div>" +
                    "<h3 class=\"text-xl font-medium text-gray-900 dark:text-white mb-2\">No Favorites Yet</h3>" +
                    "<p class=\"text-gray-500\">Start exploring and heart the items you love!</p>" +
                    "<a href=\"/\" class=\"inline-block mt-4 bg-blue-600 text-white px-6 py-2 rounded-full font-bold hover:bg-blue-700 transition-colors\">Browse Items</a>" +
                    "</div>");
            }
            else
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "grid grid-cols-2 md:grid-cols-4 gap-3 md:gap-6");
                // Each card sits in its own region so the sequence numbers inside BuildPostCard,
                // which restart at 0 for every post, do not clash.
                foreach (var post in posts)
                {
                    builder.OpenRegion(10);
                    BuildPostCard(builder, post);
                    builder.CloseRegion();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildPostCard(RenderTreeBuilder builder, Post post)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "group bg-gray-50 dark:bg-gray-800 rounded-xl shadow-sm hover:shadow-xl transition-all duration-300 border-1 border-gray-200 dark:border-gray-700 overflow-hidden flex flex-col relative h-[310px]");

            if (post.IsFeatured)
            {
                builder.AddMarkupContent(2, "<div class=\"absolute top-2 left-2 bg-yellow-400 text-yellow-900 text-xs font-bold px-2 py-1 rounded shadow-sm z-10\">FEATURED</div>");
            }

            builder.OpenElement(3, "button");
            // The lambda captures this card's post, so each button removes its own item.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleFavorite(post)));
            // Keeps the click from bubbling to any onclick handler on an enclosing element.
            builder.AddEventStopPropagationAttribute(5, "onclick", true);
            builder.AddAttribute(6, "class", "absolute top-2 right-2 z-20 p-2 rounded-full bg-white/80 dark:bg-gray-800/80 hover:bg-white dark:hover:bg-gray-700 shadow-sm transition-all focus:outline-none");
            builder.AddMarkupContent(7, "<svg class=\"w-5 h-5 text-red-500 fill-current\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4.318 6.318a4.5 4.5 0 000 6.364L12 20.364l7.682-7.682a4.5 4.5 0 00-6.364-6.364L12 7.636l-1.318-1.318a4.5 4.5 0 00-6.364 0z\"></path></svg>");
            builder.CloseElement();

            builder.OpenElement(8, "a");
            // The image and the text block both link to the same post page; an Id of 42 gives
            // /post/42.
            builder.AddAttribute(9, "href", "/post/" + post.Id);
            builder.AddAttribute(10, "class", "relative h-48 w-full overflow-hidden bg-gray-200 block");
            builder.OpenElement(11, "img");
            // FirstOrDefault yields null for an empty list, and the placeholder takes its place.
            builder.AddAttribute(12, "src", post.ImageUrls.FirstOrDefault() ?? NoImageUrl);
            builder.AddAttribute(13, "alt", post.Title);
            builder.AddAttribute(14, "class", "w-full h-full object-cover transform group-hover:scale-105 transition-transform duration-500");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "href", "/post/" + post.Id);
            builder.AddAttribute(17, "class", "p-4 flex flex-col flex-1 text-gray-800 dark:text-gray-200 block no-underline");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "flex justify-between items-start mb-2");
            builder.OpenElement(20, "h3");
            builder.AddAttribute(21, "class", "font-semibold truncate w-full");
            builder.AddAttribute(22, "title", post.Title);
            builder.AddContent(23, post.Title);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "font-bold text-gray-700 dark:text-gray-100 mb-2");
            builder.AddMarkupContent(26, "₹ ");
            // N0 formats with group separators and no decimals in the current culture, so 125000
            // shows as 125,000 under en-US.
            builder.AddContent(27, post.Price.ToString("N0"));
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "mt-auto pt-2 border-t border-gray-100 dark:border-gray-700 flex justify-between items-center text-xs text-gray-500 dark:text-gray-400");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "flex items-center");
            builder.AddMarkupContent(32, "<svg class=\"w-3 h-3 mr-1\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M17.657 16.657L13.414 20.9a1.998 1.998 0 01-2.827 0l-4.244-4.243a8 8 0 1111.314 0z\"></path><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M15 11a3 3 0 11-6 0 3 3 0 016 0z\"></path></svg>\n");
            builder.AddContent(33, post.Location);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            currentUser = UserService.CurrentUser;
            if (currentUser == null)
            {
                // The full current URI is escaped so its colons, slashes and question marks travel
                // as one query value.
                Navigation.NavigateTo("/login?returnUrl=" + Uri.EscapeDataString(Navigation.Uri));
                return;
            }

            await LoadFavorites();
        }

        private async Task LoadFavorites()
        {
            isLoading = true;
            // An empty favourites list skips the service call and leaves an empty list, which
            // shows the No Favorites view.
            if (currentUser != null && currentUser.FavoritePostIds.Any())
            {
                posts = await PostService.GetPostsByIdsAsync(currentUser.FavoritePostIds);
            }
            else
            {
                posts = new List<Post>();
            }
            isLoading = false;
        }

        /// <summary>
        /// Every listed post is already a favourite, so toggling it here removes it. The service
        /// call comes first, so if it throws, the card stays in the grid.
        /// </summary>
        private async Task ToggleFavorite(Post post)
        {
            if (UserService.CurrentUser == null) return;

            await UserService.ToggleFavoriteAsync(UserService.CurrentUser.Id, post.Id);
            
            // Removes the card locally instead of reloading. StateHasChanged then re-renders, and
            // an emptied list switches to the No Favorites view.
            posts.Remove(post);
            StateHasChanged();
        }
    }
}
