/*
 * Renders the root marketplace page: a keyword and location search bar, a strip of category
 * buttons, a grid of post cards with favourite hearts and paging, and a slide-in filter panel
 * whose fields depend on the selected category. All page state lives in private fields.
 * BuildRenderTree reads those fields, and the event handlers change them before the framework
 * renders again. Every way of searching ends in LoadPosts: the Enter key, the Search button, a
 * category click, Apply, Clear, Retry and Load More. LoadPosts sends the category, text, location,
 * filter fields and price range to the post service, then either replaces or extends the post
 * list. On initialisation the categories load first, then the first page of posts, and then a
 * typewriter loop cycles placeholder phrases until the search box has text or the component is
 * disposed.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using TalleZa.Shared.Model;
using TalleZa.Shared.Services;

namespace TalleZa.Shared.Pages
{
    /// <summary>
    /// Page component for the site root. It implements IDisposable only to raise the flag that the
    /// typewriter loop checks on each step, so the loop stops after the page is torn down.
    /// </summary>
    [Route("/")]
    public class MarketplaceHome : ComponentBase, IDisposable
    {
        /// <summary>
        /// Used only to send a user who is not signed in to the login page when they tap a
        /// favourite heart.
        /// </summary>
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        /// <summary>
        /// Supplies CurrentUser in two places: during render, where IsFavorite colours each heart,
        /// and in ToggleFavorite. A null CurrentUser is treated as not signed in.
        /// </summary>
        [Inject] private IUserService UserService { get; set; } = null!;
        /// <summary>
        /// The source of the category list, fetched once at startup, and of every paged search
        /// result.
        /// </summary>
        [Inject] private IPostService PostService { get; set; } = null!;

        /// <summary>
        /// Posts shown in the grid. A reset load replaces the list and a load-more appends to it.
        /// LoadPosts swaps a null service result for an empty list, so render can call Any()
        /// without a null check.
        /// </summary>
        private List<Post> posts = new List<Post>();
        /// <summary>
        /// Stays empty until OnInitializedAsync fetches it, so the first render shows only the
        /// all-categories button. It is not reloaded after startup.
        /// </summary>
        private List<Category> categories = new List<Category>();
        /// <summary>
        /// Null means no category filter. In that state the all-categories button is highlighted
        /// and the filter panel shows a hint instead of category fields. Otherwise the value picks
        /// both the highlighted button and the switch case that builds the panel's fields.
        /// </summary>
        private string? selectedCategoryId = null;
        /// <summary>
        /// Written on every keystroke through the oninput binder. Besides being sent as the search
        /// text, its emptiness decides whether the typewriter loop keeps running. FilterByCategory
        /// empties it.
        /// </summary>
        private string searchQuery = "";
        /// <summary>
        /// Written on every keystroke like the keyword box. It is sent with each search, and no
        /// handler resets it, so it survives category changes and Clear.
        /// </summary>
        private string locationQuery = "";
        /// <summary>
        /// Starts true so the very first render, before initialisation finishes, shows the spinner
        /// rather than the No items found message.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// True only while a non-reset load is running. It disables the Load More button and swaps
        /// its label for a small spinner, which keeps a second click from asking for the same
        /// offset twice.
        /// </summary>
        private bool isLoadingMore = false;
        /// <summary>
        /// Serves twice: as the limit for each request, and as the test in LoadPosts for whether
        /// another page may exist. A result exactly this size shows Load More.
        /// </summary>
        private int pageSize = 8;
        /// <summary>
        /// Offset of the next page to request. A reset load sets it back to 0, and it grows by
        /// pageSize only after a full page comes back. Example: two full loads of 8 leave it at 16.
        /// </summary>
        private int currentOffset = 0;
        /// <summary>
        /// Set by LoadPosts after every successful fetch and left unchanged when a fetch throws. It
        /// is read only inside the non-empty grid branch.
        /// </summary>
        private bool showLoadMore = false;
        /// <summary>
        /// The banner shows only when this is neither null nor empty. LoadPosts sets it to an empty
        /// string on entry, and that hides the banner just as null does.
        /// </summary>
        private string? errorMessage = null;

        // Filter & Animation State
        private bool showFilterPanel = false;
        /// <summary>
        /// Partial phrase shown as the keyword box's placeholder. The typewriter loop grows or
        /// shrinks it one character per step.
        /// </summary>
        private string typingText = "";
        /// <summary>
        /// Index into phrases. It wraps to 0 after the last entry, using modulo in the loop.
        /// </summary>
        private int currentPhraseIndex = 0;
        /// <summary>
        /// Number of characters of the current phrase shown in typingText. It climbs to the phrase
        /// length while typing and falls to 0 while erasing.
        /// </summary>
        private int currentCharIndex = 0;
        /// <summary>
        /// Direction of the typewriter. It flips to true when a phrase is fully typed and back to
        /// false once the phrase is fully erased.
        /// </summary>
        private bool isDeleting = false;
        /// <summary>
        /// The eleven placeholder phrases, cycled in array order. Each one is typed out, held,
        /// erased and followed by the next, and the cycle returns to the first after the last.
        /// </summary>
        private string[] phrases = new[] { 
            "Buy Sell Car 🚗", 
            "Buy Sell Rent 🏠", 
            "Buy Sell Mobile 📱", 
            "Buy Sell Bike 🏍", 
            "Buy Sell Anything on Ax", 
            "Find Homes", 
            "Find Cars", 
            "Find Mobiles", 
            "Find Furniture", 
            "Find Gadgets :)", 
            "Find Everything on Ax"
        };

        /// <summary>
        /// General-purpose filter values whose meaning depends on the selected category. filter1 is
        /// a brand in some panels and a bedroom count in others, and filter4 is a fuel type or a
        /// listed-by choice. All are strings taken straight from the inputs. filter3 and filter5
        /// are still cleared by ClearFilters and sent with every search.
        /// </summary>
        private string? filterType, filter1, filter2, filter3, filter4, filter5;
        /// <summary>
        /// Price bounds in rupees. Null means no bound on that side, and an emptied number box
        /// binds back to null.
        /// </summary>
        private decimal? minPrice, maxPrice;

        /// <summary>
        /// Builds the whole page from the current field values on every render. Each builder call
        /// has a fixed sequence number, which the renderer uses to match frames between renders.
        /// Numbers inside loops repeat for each item, which the diff allows. When adding markup,
        /// give each new call site its own constant number; never compute one.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Outer page wrapper. The bottom padding leaves room below the last cards and the Load
            // More button.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "min-h-screen bg-gray-50 dark:bg-gray-900 pb-20");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "bg-blue-600 dark:bg-blue-900 py-16 px-4 sm:px-6 lg:px-8 text-center text-white relative overflow-hidden");
            // Decorative tinted layer behind the search bar. It is static markup, so the diff
            // never revisits it.
            __builder.AddMarkupContent(4, "<div class=\"absolute inset-0 bg-blue-700 opacity-50 transform  scale-110\"></div>\r\n        ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "relative z-10 max-w-3xl mx-auto");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "-mt-8 mb-2 bg-gray-100 dark:bg-gray-500 p-2 rounded-xl shadow-lg flex flex-col md:flex-row gap-2 max-w-4xl mx-auto");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "flex-1 relative");
            __builder.AddMarkupContent(11, "<div class=\"absolute inset-y-0 left-0 pl-3 flex items-center pointer-events-none\"><svg class=\"h-5 w-5 text-gray-400\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M21 21l-6-6m2-5a7 7 0 11-14 0 7 7 0 0114 0z\"></path></svg></div>\r\n                    ");
            // Keyword box. onkeyup goes to HandleSearch, which ignores every key except Enter, so
            // typing alone never triggers a request.
            __builder.OpenElement(12, "input");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(13, "onkeyup", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, new System.Func<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs, System.Threading.Tasks.Task>(HandleSearch)));
            __builder.AddAttribute(14, "type", "text");
            __builder.AddAttribute(15, "class", "block w-full pl-10 pr-3 py-2 md:py-3 border-none rounded-full focus:ring-2 focus:ring-blue-500 text-gray-900 dark:text-gray-200 bg-gray-50 dark:bg-gray-700 placeholder-gray-400");
            // The typing loop writes its phrases here while the box is empty.
            __builder.AddAttribute(16, "placeholder", typingText);
            // The value comes from searchQuery, formatted with the invariant culture. The next two
            // calls complete the two-way binding.
            __builder.AddAttribute(17, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(searchQuery, CultureInfo.InvariantCulture));
            // The oninput binder writes the box's text back into searchQuery on every keystroke,
            // not only on blur. The typewriter loop therefore sees the first typed character and
            // stops on its next step.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(18, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => searchQuery = __value), searchQuery, CultureInfo.InvariantCulture));
            // Marks value as the attribute the preceding binder updates, so the renderer treats
            // the browser's current text as already applied instead of rewriting it during a
            // re-render.
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n                ");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "md:w-1/4 relative");
            __builder.AddMarkupContent(22, "<div class=\"absolute inset-y-0 left-0 pl-3 flex items-center pointer-events-none\"><svg class=\"h-5 w-5 text-gray-400\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M17.657 16.657L13.414 20.9a1.998 1.998 0 01-2.827 0l-4.244-4.243a8 8 0 1111.314 0z\"></path>\r\n                            <path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M15 11a3 3 0 11-6 0 3 3 0 016 0z\"></path></svg></div>\r\n                    ");
            // Location box. It has the same Enter-to-search handling and per-keystroke binding as
            // the keyword box, with a fixed placeholder.
            __builder.OpenElement(23, "input");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(24, "onkeyup", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, new System.Func<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs, System.Threading.Tasks.Task>(HandleSearch)));
            __builder.AddAttribute(25, "type", "text");
            __builder.AddAttribute(26, "class", "block w-full pl-10 pr-3 py-2 md:py-3 border-none rounded-full focus:ring-2 focus:ring-blue-500 text-gray-900 dark:text-gray-200 bg-gray-50 dark:bg-gray-700 placeholder-gray-400");
            __builder.AddAttribute(27, "placeholder", "Location");
            __builder.AddAttribute(28, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(locationQuery, CultureInfo.InvariantCulture));
            // Writes locationQuery on every keystroke. The value takes effect only at the next
            // search, through Enter, the Search button or any other action that calls LoadPosts.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(29, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => locationQuery = __value), locationQuery, CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\r\n                ");
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "flex gap-2 w-full md:w-auto");
            // Opens or closes the filter panel. Toggling does not search, so edited filter values
            // wait until Apply or another search action reads them.
            __builder.OpenElement(33, "button");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(34, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleFilterPanel));
            __builder.AddAttribute(35, "class", "bg-gray-100 dark:bg-gray-700 text-gray-700 dark:text-gray-200 px-3 py-2 md:py-3 rounded-xl font-bold hover:bg-gray-200 dark:hover:bg-gray-600 transition-colors shadow-md flex items-center justify-center");
            __builder.AddAttribute(36, "title", "Filters");
            __builder.AddMarkupContent(37, "<svg class=\"h-6 w-6\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 6V4m0 2a2 2 0 100 4m0-4a2 2 0 110 4m-6 8a2 2 0 100-4m0 4a2 2 0 110-4m0 4v2m0-6V4m6 6v10m6-2a2 2 0 100-4m0 4a2 2 0 110-4m0 4v2m0-6V4\"></path></svg>");
            __builder.CloseElement();
            __builder.AddMarkupContent(38, "\r\n                    ");
            // Runs a reset search using every current field, including any filter values already
            // edited in the panel but not yet applied.
            __builder.OpenElement(39, "button");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(40, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PerformSearch));
            __builder.AddAttribute(41, "class", "flex-1 md:flex-none bg-blue-600 text-white px-8 py-2 md:py-3 rounded-xl font-bold hover:bg-blue-700 transition-colors shadow-md");
            __builder.AddMarkupContent(42, "\r\n                        Search\r\n                    ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(43, "\r\n    \r\n    ");
            __builder.OpenElement(44, "div");
            __builder.AddAttribute(45, "class", "max-w-7xl mx-auto px-2 sm:px-4 lg:px-6 -mt-14 md:-mt-8 relative z-20");
            __builder.OpenElement(46, "div");
            // Horizontal category strip. It scrolls sideways on narrow screens and becomes an
            // 11-column grid from the md breakpoint upward.
            __builder.AddAttribute(47, "class", "bg-gray-50 dark:bg-gray-600 rounded-xl shadow-md p-2 sm:p-4 flex flex-nowrap md:grid md:grid-cols-11 lg:grid-cols-11 gap-1 md:gap-2 overflow-x-auto scrollbar-hide");
            // All-categories button. It calls FilterByCategory with null, which also clears the
            // keyword and filter fields. It is highlighted whenever selectedCategoryId is null.
            __builder.OpenElement(48, "button");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(49, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => FilterByCategory(null)));
            __builder.AddAttribute(50, "class", "flex-shrink-0 w-14 md:w-auto flex flex-col items-center p-2 rounded-xl hover:bg-blue-50 dark:hover:bg-gray-700 transition-colors " + (selectedCategoryId == null ? "bg-blue-100 dark:bg-gray-700 text-blue-600 dark:text-blue-400" : "text-gray-600 dark:text-gray-300"));
            __builder.AddMarkupContent(51, "<div class=\"text-2xl mb-0\"><i class=\"fas fa-th-large\"></i></div>");
            __builder.CloseElement();
            // One button per fetched category, in the order the service returned them.
            foreach (Category category in categories)
            {
                __builder.OpenElement(52, "button");
                // Each foreach iteration in C# gets its own category variable. Each button's
                // lambda therefore passes its own Id rather than the last one in the list.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(53, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => FilterByCategory(category.Id)));
                __builder.AddAttribute(54, "title", category.Name);
                // Highlighted when its Id equals selectedCategoryId. Ids are compared as strings
                // with ordinal equality.
                __builder.AddAttribute(55, "class", "relative flex-shrink-0 w-14 md:w-auto flex flex-col items-center p-2 rounded-xl hover:bg-blue-50 dark:hover:bg-gray-700 transition-colors " + (selectedCategoryId == category.Id ? "bg-blue-100 dark:bg-gray-700 text-blue-600 dark:text-blue-400" : "text-gray-600 dark:text-gray-300"));
                // Ids "2" and "5" get an overlaid caption, Sell and Rent respectively. Every other
                // id gets no caption.
                if (category.Id == "2")
                {
                    __builder.AddMarkupContent(56, "<span class=\"absolute bottom-1 inset-x-0 flex justify-center z-10 text-[10px] font-black text-white pointer-events-none uppercase tracking-wider\" style=\"text-shadow: 1px 1px 0 #000, -1px -1px 0 #000, 1px -1px 0 #000, -1px 1px 0 #000;\">Sell</span>");
                }
                else
                {
                    if (category.Id == "5")
                    {
                        __builder.AddMarkupContent(57, "<span class=\"absolute bottom-1 inset-x-0 flex justify-center z-10 text-[10px] font-black text-white pointer-events-none uppercase tracking-wider\" style=\"text-shadow: 1px 1px 0 #000, -1px -1px 0 #000, 1px -1px 0 #000, -1px 1px 0 #000;\">Rent</span>");
                    }
                }
                __builder.OpenElement(58, "div");
                __builder.AddAttribute(59, "class", "text-2xl mb-0");
                __builder.OpenElement(60, "i");
                // The category's Icon string is used whole as the class list of an i element, so
                // it must hold icon-font class names.
                __builder.AddAttribute(61, "class", category.Icon);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(62, "\r\n\r\n    \r\n    ");
            __builder.OpenElement(63, "div");
            __builder.AddAttribute(64, "class", "max-w-7xl mx-auto px-1 md:px-4 lg:px-6 mt-4 text-black dark:text-gray-100");
            // The error banner appears above the results, whatever their state, whenever
            // errorMessage holds text.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                __builder.OpenElement(65, "div");
                __builder.AddAttribute(66, "class", "bg-red-100 border border-red-400 text-red-700 px-4 py-3 rounded relative mb-4 mx-4");
                __builder.AddAttribute(67, "role", "alert");
                __builder.OpenElement(68, "span");
                __builder.AddAttribute(69, "class", "block sm:inline");
                __builder.AddContent(70, errorMessage);
                __builder.CloseElement();
                __builder.AddMarkupContent(71, "\r\n                ");
                __builder.OpenElement(72, "button");
                // Retry calls LoadPosts with its default reset of false. It fetches from the
                // current currentOffset and merges into the existing list instead of starting
                // over. It does not refetch the category list.
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(73, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => LoadPosts()));
                __builder.AddAttribute(74, "class", "ml-4 font-bold underline");
                __builder.AddContent(75, "Retry");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Chooses spinner, empty state or grid. isLoading is set only by reset loads and
            // initialisation, so during a load-more the grid stays visible and only the button
            // shows progress.
            if (isLoading)
            {
                __builder.AddMarkupContent(76, "<div class=\"flex justify-center items-center h-64\"><div class=\"animate-spin rounded-full h-12 w-12 border-b-2 border-blue-600\"></div></div>");
            }
            else
            {
                // Shown when loading has finished with an empty list. That covers searches with no
                // matches and failed reset loads, because LoadPosts clears posts when a reset
                // fails.
                if (!posts.Any())
                {
                    __builder.AddMarkupContent(77, "<div class=\"text-center py-20 bg-white dark:bg-gray-800 rounded-xl\"><div class=\"text-6xl mb-4 text-gray-300\">📦</div>\r\n                <h3 class=\"text-xl font-medium text-gray-900 dark:text-white mb-2\">No items found</h3>\r\n                <p class=\"text-gray-500\">Try adjusting your search or filters.</p></div>");
                }
                else
                {
                    __builder.OpenElement(78, "div");
                    __builder.AddAttribute(79, "class", "grid grid-cols-2 lg:grid-cols-4 gap-2 lg:gap-6");
                    // Each card is an anchor to that post's page, built from its Id. The whole
                    // card is clickable except the heart.
                    foreach (Post post in posts)
                    {
                        __builder.OpenElement(80, "a");
                        __builder.AddAttribute(81, "href", "/post/" + post.Id);
                        __builder.AddAttribute(82, "class", "group bg-white dark:bg-gray-800 rounded-lg md:rounded-xl lg:rounded-2xl shadow-sm hover:shadow-xl transition-all duration-300 border-1 border-gray-200 dark:border-gray-700 overflow-hidden flex flex-col relative w-full h-[210px] md:h-[310px] no-underline");
                        // The FEATURED badge is drawn only for posts flagged IsFeatured. It sits
                        // at top left, away from the heart at top right.
                        if (post.IsFeatured)
                        {
                            __builder.AddMarkupContent(83, "<div class=\"absolute top-2 left-2 bg-yellow-400 text-yellow-900 text-xs font-bold px-2 py-1 rounded shadow-sm z-10\">\r\n                                FEATURED\r\n                            </div>");
                        }
                        // Favourite button placed inside the card's anchor. Its handler receives
                        // the post captured by this iteration's lambda.
                        __builder.OpenElement(84, "button");
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(85, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ToggleFavorite(post)));
                        // Stopping propagation keeps the click from reaching the anchor's
                        // handlers.
                        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 86, "onclick", true);
                        // Preventing the default action stops the browser from following the
                        // card's link. A heart click then only toggles the favourite instead of
                        // also leaving the page.
                        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 87, "onclick", true);
                        __builder.AddAttribute(88, "class", "absolute top-2 right-2 z-20 p-2 rounded-full bg-white/80 dark:bg-gray-800/80 hover:bg-white dark:hover:bg-gray-700 shadow-sm transition-all focus:outline-none");
                        __builder.OpenElement(89, "svg");
                        // IsFavorite runs twice per card on each render, once for the colour class
                        // and once for the fill. Both read CurrentUser's favourites at render
                        // time.
                        __builder.AddAttribute(90, "class", "w-5 h-5 " + (IsFavorite(post.Id) ? "text-red-500 fill-current" : "text-gray-400"));
                        __builder.AddAttribute(91, "viewBox", "0 0 24 24");
                        __builder.AddAttribute(92, "stroke", "currentColor");
                        __builder.AddAttribute(93, "fill", IsFavorite(post.Id) ? "currentColor" : "none");
                        __builder.AddMarkupContent(94, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4.318 6.318a4.5 4.5 0 000 6.364L12 20.364l7.682-7.682a4.5 4.5 0 00-6.364-6.364L12 7.636l-1.318-1.318a4.5 4.5 0 00-6.364 0z\"></path>");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(95, "\r\n                        \r\n                        \r\n                        ");
                        __builder.OpenElement(96, "div");
                        __builder.AddAttribute(97, "class", "relative h-32 md:h-48 w-full overflow-hidden bg-gray-100 dark:bg-gray-700");
                        __builder.OpenElement(98, "img");
                        // The first image URL is the thumbnail. With none, a fixed placeholder
                        // image is used instead.
                        __builder.AddAttribute(99, "src", post.ImageUrls.FirstOrDefault() ?? "https://dummyimage.com/600x400/e5e7eb/9ca3af&text=No+Image");
                        __builder.AddAttribute(100, "alt", post.Title);
                        __builder.AddAttribute(101, "class", "w-full h-full  object-cover transform group-hover:scale-105 transition-transform duration-500");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(102, "\r\n                        \r\n                        \r\n                        ");
                        __builder.OpenElement(103, "div");
                        __builder.AddAttribute(104, "class", "p-2 md:p-4 flex flex-col flex-1 text-gray-800 dark:text-gray-200 bg-gray-0 dark:bg-gray-700");
                        __builder.OpenElement(105, "div");
                        __builder.AddAttribute(106, "class", "flex justify-between items-start mb-1 md:mb-2");
                        __builder.OpenElement(107, "h3");
                        __builder.AddAttribute(108, "class", " md:text-lg font-semibold truncate pr-2 w-full");
                        __builder.AddAttribute(109, "title", post.Title);
                        __builder.AddContent(110, post.Title);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(111, "\r\n\r\n                            ");
                        __builder.OpenElement(112, "p");
                        __builder.AddAttribute(113, "class", "md:text-lg text-blue-600 dark:text-blue-400 font-bold mb-1 md:mb-2");
                        __builder.AddMarkupContent(114, "₹ ");
                        // N0 formats the price with no decimal places and the current culture's
                        // group separators. For example, 250000 shows as 250,000 under a culture
                        // that groups by thousands with commas.
                        __builder.AddContent(115, post.Price.ToString("N0"));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(116, "\r\n                            \r\n                            ");
                        __builder.OpenElement(117, "p");
                        __builder.AddAttribute(118, "class", "hidden md:block text-sm text-gray-500 dark:text-gray-400 truncate mb-auto");
                        // The description is hidden below the md breakpoint and truncated to one
                        // line above it.
                        __builder.AddContent(119, post.Description);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(120, "\r\n\r\n                            ");
                        __builder.OpenElement(121, "div");
                        __builder.AddAttribute(122, "class", "mt-1 md:mt-3 pt-0 md:pt-2 border-t border-gray-100 dark:border-gray-700 flex justify-between items-center text-xs text-gray-500 dark:text-gray-300");
                        __builder.OpenElement(123, "div");
                        __builder.AddAttribute(124, "class", "flex items-center");
                        __builder.AddMarkupContent(125, "<svg class=\"w-3 h-3 mr-1\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M17.657 16.657L13.414 20.9a1.998 1.998 0 01-2.827 0l-4.244-4.243a8 8 0 1111.314 0z\"></path><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M15 11a3 3 0 11-6 0 3 3 0 016 0z\"></path></svg>\r\n                                    ");
                        // The post's location text is shown beside a pin icon in the card footer.
                        __builder.AddContent(126, post.Location);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    // Load More appears only when the last successful fetch returned exactly
                    // pageSize posts.
                    if (showLoadMore)
                    {
                        __builder.OpenElement(127, "div");
                        __builder.AddAttribute(128, "class", "flex justify-center mt-8 mb-8");
                        __builder.OpenElement(129, "button");
                        // Calls LoadMorePosts, which runs a non-reset load at the current offset.
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(130, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => LoadMorePosts()));
                        // Disabled while a load-more is in flight, so repeated clicks cannot queue
                        // requests for the same offset.
                        __builder.AddAttribute(131, "disabled", isLoadingMore);
                        __builder.AddAttribute(132, "class", "bg-white dark:bg-gray-800 text-blue-600 dark:text-blue-400 border border-blue-200 dark:border-gray-700 px-8 py-3 rounded-full font-bold shadow-sm hover:shadow-md transition-all flex items-center gap-2");
                        if (isLoadingMore)
                        {
                            __builder.AddMarkupContent(133, "<div class=\"animate-spin h-5 w-5 border-2 border-blue-600 rounded-full border-t-transparent\"></div>\r\n                           ");
                            __builder.AddMarkupContent(134, "<span>Loading...</span>");
                        }
                        else
                        {
                            __builder.AddMarkupContent(135, "<span>Load More</span>");
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(136, "\r\n\r\n\r\n");
            // The filter panel is always rendered and is only slid off-screen by a CSS translate
            // class. The slide transition therefore animates in both directions, and the panel's
            // inputs keep their DOM state while hidden.
            __builder.OpenElement(137, "div");
            __builder.AddAttribute(138, "class", (showFilterPanel ? "translate-x-0" : "-translate-x-full") + " fixed inset-y-0 left-0 z-50 w-80 bg-gray-50 dark:bg-gray-900 shadow-2xl transform transition-transform duration-300 ease-in-out overflow-y-auto border-r border-gray-200 dark:border-gray-700");
            __builder.OpenElement(139, "div");
            __builder.AddAttribute(140, "class", "p-6 space-y-6");
            __builder.OpenElement(141, "div");
            __builder.AddAttribute(142, "class", "flex justify-between items-center border-b border-gray-100 dark:border-gray-700 pb-4");
            __builder.AddMarkupContent(143, "<h2 class=\"text-xl font-bold text-gray-900 dark:text-white\">Filters</h2>\r\n            ");
            __builder.OpenElement(144, "button");
            // The panel's close button uses the same toggle as the filter button. Closing does not
            // search.
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(145, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleFilterPanel));
            __builder.AddAttribute(146, "class", "text-gray-500 hover:text-gray-700 dark:text-gray-400 dark:hover:text-gray-200 p-1 rounded-full hover:bg-gray-100 dark:hover:bg-gray-800");
            __builder.AddMarkupContent(147, "<svg class=\"w-6 h-6\" fill=\"none\" viewBox=\"0 0 24 24\" stroke=\"currentColor\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M6 18L18 6M6 6l12 12\"></path></svg>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(148, "\r\n        \r\n        \r\n         ");
            __builder.OpenElement(149, "div");
            __builder.AddMarkupContent(150, "<h3 class=\"font-medium mb-3 text-gray-900 dark:text-gray-100\">Budget (₹)</h3>\r\n            ");
            __builder.OpenElement(151, "div");
            __builder.AddAttribute(152, "class", "grid grid-cols-2 gap-3");
            // Minimum price box. It binds to a nullable decimal on change, meaning after the box
            // loses focus or the user commits, not per keystroke. Parsing uses the invariant
            // culture, so a decimal point is read as a dot, and clearing the box gives null.
            __builder.OpenElement(153, "input");
            __builder.AddAttribute(154, "type", "number");
            __builder.AddAttribute(155, "placeholder", "Min");
            __builder.AddAttribute(156, "class", "w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-700 dark:text-white focus:ring-blue-500 focus:border-blue-500");
            __builder.AddAttribute(157, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(minPrice, CultureInfo.InvariantCulture));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(158, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<Nullable<decimal>>(__value => minPrice = __value), minPrice, CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.AddMarkupContent(159, "\r\n                ");
            // Maximum price box, bound the same way as the minimum. Nothing here checks that the
            // minimum does not exceed the maximum; both are passed through as entered.
            __builder.OpenElement(160, "input");
            __builder.AddAttribute(161, "type", "number");
            __builder.AddAttribute(162, "placeholder", "Max");
            __builder.AddAttribute(163, "class", "w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-700 dark:text-white focus:ring-blue-500 focus:border-blue-500");
            __builder.AddAttribute(164, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(maxPrice, CultureInfo.InvariantCulture));
            __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(165, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<Nullable<decimal>>(__value => maxPrice = __value), maxPrice, CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // Category-specific fields appear only when a category is selected. Otherwise a hint
            // asks the user to pick one from the strip.
            if (!string.IsNullOrEmpty(selectedCategoryId))
            {
                __builder.OpenElement(166, "div");
                __builder.AddAttribute(167, "class", "space-y-4");
                __builder.AddMarkupContent(168, "<h3 class=\"font-medium text-gray-900 dark:text-gray-100\">Category Filters</h3>");
                // Picks the field set for the selected category id. Every case binds a Type select
                // to filterType, and cases add Brand, Model, Bedroom, Bathroom, Fuel Type or
                // Listed By inputs mapped onto filter1, filter2 and filter4. Ids without a case
                // get only the heading.
                switch (selectedCategoryId)
                {
                    // Id "1": Type select, Brand into filter1, Model into filter2 and a Fuel Type
                    // select into filter4.
                    case "1":
                        __builder.OpenElement(169, "div");
                        __builder.AddMarkupContent(170, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(171, "select");
                        __builder.AddAttribute(172, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        // Select bound to filterType on change, with no culture. The DOM value is
                        // whatever option is chosen.
                        __builder.AddAttribute(173, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(174, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        // The Any option carries a value attribute with no text, so choosing it
                        // sends no type instead of the word Any. The following options have no
                        // value attribute, so HTML uses their visible text: picking Cars sets
                        // filterType to "Cars".
                        __builder.OpenElement(175, "option");
                        __builder.AddAttribute(176, "value");
                        __builder.AddContent(177, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(178, "\r\n                                ");
                        __builder.OpenElement(179, "option");
                        __builder.AddContent(180, "Cars");
                        __builder.CloseElement();
                        __builder.OpenElement(181, "option");
                        __builder.AddContent(182, "SUVs");
                        __builder.CloseElement();
                        __builder.OpenElement(183, "option");
                        __builder.AddContent(184, "Truck");
                        __builder.CloseElement();
                        __builder.OpenElement(185, "option");
                        __builder.AddContent(186, "Tractor");
                        __builder.CloseElement();
                        __builder.OpenElement(187, "option");
                        __builder.AddMarkupContent(188, "Commercial & Other Vehicles");
                        __builder.CloseElement();
                        __builder.OpenElement(189, "option");
                        __builder.AddContent(190, "Spare Parts");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(191, "\r\n                        ");
                        __builder.OpenElement(192, "div");
                        __builder.AddMarkupContent(193, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Brand</label>");
                        // Brand is free text bound on change. The string goes to the service as
                        // typed, with no trimming.
                        __builder.OpenElement(194, "input");
                        __builder.AddAttribute(195, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(196, "placeholder", "Brand");
                        __builder.AddAttribute(197, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter1));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(198, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter1 = __value), filter1));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(199, "\r\n                              ");
                        __builder.OpenElement(200, "div");
                        __builder.AddMarkupContent(201, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Model</label>");
                        __builder.OpenElement(202, "input");
                        __builder.AddAttribute(203, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(204, "placeholder", "Model");
                        __builder.AddAttribute(205, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter2));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(206, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter2 = __value), filter2));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(207, "div");
                        __builder.AddMarkupContent(208, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Fuel Type</label>\r\n                            ");
                        __builder.OpenElement(209, "select");
                        __builder.AddAttribute(210, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        // Fuel Type is bound to filter4. The same field holds Listed By for the
                        // property cases, so a value left over from another category would be sent
                        // if not cleared. FilterByCategory clears it on every category change.
                        __builder.AddAttribute(211, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter4));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(212, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter4 = __value), filter4));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(213, "option");
                        __builder.AddAttribute(214, "value");
                        __builder.AddContent(215, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(216, "\r\n                                ");
                        __builder.OpenElement(217, "option");
                        __builder.AddContent(218, "Petrol");
                        __builder.CloseElement();
                        __builder.OpenElement(219, "option");
                        __builder.AddContent(220, "Diesel");
                        __builder.CloseElement();
                        __builder.OpenElement(221, "option");
                        __builder.AddContent(222, "CNG");
                        __builder.CloseElement();
                        __builder.OpenElement(223, "option");
                        __builder.AddContent(224, "Hybrid");
                        __builder.CloseElement();
                        __builder.OpenElement(225, "option");
                        __builder.AddContent(226, "Hydrogen");
                        __builder.CloseElement();
                        __builder.OpenElement(227, "option");
                        __builder.AddContent(228, "EV");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    // Id "2": property Type, Bedroom into filter1, Bathroom into filter2 and
                    // Listed By into filter4. filter1 here is a bedroom count, not the brand it
                    // means in id "1".
                    case "2":
                        __builder.OpenElement(229, "div");
                        __builder.AddMarkupContent(230, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(231, "select");
                        __builder.AddAttribute(232, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(233, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(234, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(235, "option");
                        __builder.AddAttribute(236, "value");
                        __builder.AddContent(237, "Any Property");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(238, "\r\n                                ");
                        __builder.OpenElement(239, "option");
                        // Option text that contains an ampersand is added as markup content. The
                        // option's value is its displayed text, e.g. "Flats & Apartments".
                        __builder.AddMarkupContent(240, "Flats & Apartments");
                        __builder.CloseElement();
                        __builder.OpenElement(241, "option");
                        __builder.AddMarkupContent(242, "House & Villa");
                        __builder.CloseElement();
                        __builder.OpenElement(243, "option");
                        __builder.AddMarkupContent(244, "Shops & Offices");
                        __builder.CloseElement();
                        __builder.OpenElement(245, "option");
                        __builder.AddContent(246, "Farm House");
                        __builder.CloseElement();
                        __builder.OpenElement(247, "option");
                        __builder.AddContent(248, "Independent / Builder Floors");
                        __builder.CloseElement();
                        __builder.OpenElement(249, "option");
                        __builder.AddMarkupContent(250, "Land & Plots");
                        __builder.CloseElement();
                        __builder.OpenElement(251, "option");
                        __builder.AddContent(252, "New Projects");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(253, "\r\n                        ");
                        __builder.OpenElement(254, "div");
                        __builder.AddMarkupContent(255, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Bedroom</label>");
                        // Bedroom is a plain text input, so filter1 holds whatever string is
                        // typed, with no numeric check here.
                        __builder.OpenElement(256, "input");
                        __builder.AddAttribute(257, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(258, "placeholder", "No of Bedroom");
                        __builder.AddAttribute(259, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter1));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(260, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter1 = __value), filter1));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(261, "\r\n                        ");
                        __builder.OpenElement(262, "div");
                        __builder.AddMarkupContent(263, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Bathroom</label>");
                        // Bathroom count as free text in filter2.
                        __builder.OpenElement(264, "input");
                        __builder.AddAttribute(265, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(266, "placeholder", "No of Bathroom");
                        __builder.AddAttribute(267, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter2));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(268, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter2 = __value), filter2));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(269, "div");
                        __builder.AddMarkupContent(270, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Listed By</label>\r\n                            ");
                        // Listed By options Builder, Agent and Owner become filter4's value
                        // verbatim.
                        __builder.OpenElement(271, "select");
                        __builder.AddAttribute(272, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(273, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter4));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(274, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter4 = __value), filter4));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(275, "option");
                        __builder.AddAttribute(276, "value");
                        __builder.AddContent(277, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(278, "\r\n                                ");
                        __builder.OpenElement(279, "option");
                        __builder.AddContent(280, "Builder");
                        __builder.CloseElement();
                        __builder.OpenElement(281, "option");
                        __builder.AddContent(282, "Agent");
                        __builder.CloseElement();
                        __builder.OpenElement(283, "option");
                        __builder.AddContent(284, "Owner");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    // Id "3": Type with Mobile, Tablet or Accessories, plus Brand and Model. This
                    // case has no filter4 field.
                    case "3":
                        __builder.OpenElement(285, "div");
                        __builder.AddMarkupContent(286, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(287, "select");
                        __builder.AddAttribute(288, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(289, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(290, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(291, "option");
                        __builder.AddAttribute(292, "value");
                        __builder.AddContent(293, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(294, "\r\n                                ");
                        __builder.OpenElement(295, "option");
                        __builder.AddContent(296, "Mobile");
                        __builder.CloseElement();
                        __builder.OpenElement(297, "option");
                        __builder.AddContent(298, "Tablet");
                        __builder.CloseElement();
                        __builder.OpenElement(299, "option");
                        __builder.AddContent(300, "Accessories");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(301, "\r\n                        ");
                        __builder.OpenElement(302, "div");
                        __builder.AddMarkupContent(303, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Brand</label>");
                        __builder.OpenElement(304, "input");
                        __builder.AddAttribute(305, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(306, "placeholder", "Brand");
                        __builder.AddAttribute(307, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter1));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(308, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter1 = __value), filter1));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(309, "\r\n                        ");
                        __builder.OpenElement(310, "div");
                        __builder.AddMarkupContent(311, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Model</label>");
                        __builder.OpenElement(312, "input");
                        __builder.AddAttribute(313, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(314, "placeholder", "Model");
                        __builder.AddAttribute(315, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter2));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(316, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter2 = __value), filter2));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    // Id "4": Type, Brand, Model and Fuel Type. The fuel list is the same as id
                    // "1" plus Other.
                    case "4":
                        __builder.OpenElement(317, "div");
                        __builder.AddMarkupContent(318, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(319, "select");
                        __builder.AddAttribute(320, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(321, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(322, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(323, "option");
                        __builder.AddAttribute(324, "value");
                        __builder.AddContent(325, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(326, "\r\n                                ");
                        __builder.OpenElement(327, "option");
                        __builder.AddContent(328, "Motorcycles");
                        __builder.CloseElement();
                        __builder.OpenElement(329, "option");
                        __builder.AddContent(330, "Scooters");
                        __builder.CloseElement();
                        __builder.OpenElement(331, "option");
                        __builder.AddContent(332, "Bicycles");
                        __builder.CloseElement();
                        __builder.OpenElement(333, "option");
                        __builder.AddContent(334, "Spare Parts");
                        __builder.CloseElement();
                        __builder.OpenElement(335, "option");
                        __builder.AddContent(336, "Other");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(337, "\r\n                        ");
                        __builder.OpenElement(338, "div");
                        __builder.AddMarkupContent(339, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Brand</label>");
                        __builder.OpenElement(340, "input");
                        __builder.AddAttribute(341, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(342, "placeholder", "Brand");
                        __builder.AddAttribute(343, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter1));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(344, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter1 = __value), filter1));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(345, "\r\n                        ");
                        __builder.OpenElement(346, "div");
                        __builder.AddMarkupContent(347, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Model</label>");
                        __builder.OpenElement(348, "input");
                        __builder.AddAttribute(349, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(350, "placeholder", "Model");
                        __builder.AddAttribute(351, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter2));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(352, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter2 = __value), filter2));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(353, "div");
                        __builder.AddMarkupContent(354, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Fuel Type</label>\r\n                            ");
                        __builder.OpenElement(355, "select");
                        __builder.AddAttribute(356, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(357, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter4));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(358, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter4 = __value), filter4));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(359, "option");
                        __builder.AddAttribute(360, "value");
                        __builder.AddContent(361, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(362, "\r\n                                ");
                        __builder.OpenElement(363, "option");
                        __builder.AddContent(364, "Petrol");
                        __builder.CloseElement();
                        __builder.OpenElement(365, "option");
                        __builder.AddContent(366, "Diesel");
                        __builder.CloseElement();
                        __builder.OpenElement(367, "option");
                        __builder.AddContent(368, "CNG");
                        __builder.CloseElement();
                        __builder.OpenElement(369, "option");
                        __builder.AddContent(370, "Hybrid");
                        __builder.CloseElement();
                        __builder.OpenElement(371, "option");
                        __builder.AddContent(372, "Hydrogen");
                        __builder.CloseElement();
                        __builder.OpenElement(373, "option");
                        __builder.AddContent(374, "EV");
                        __builder.CloseElement();
                        __builder.OpenElement(375, "option");
                        __builder.AddContent(376, "Other");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    // Id "5": same layout as id "2", with a different set of property types that
                    // includes PGs & Guest House.
                    case "5":
                        __builder.OpenElement(377, "div");
                        __builder.AddMarkupContent(378, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(379, "select");
                        __builder.AddAttribute(380, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(381, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(382, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(383, "option");
                        __builder.AddAttribute(384, "value");
                        __builder.AddContent(385, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(386, "\r\n                                ");
                        __builder.OpenElement(387, "option");
                        __builder.AddMarkupContent(388, "Flats & Apartments");
                        __builder.CloseElement();
                        __builder.OpenElement(389, "option");
                        __builder.AddMarkupContent(390, "House & Villa");
                        __builder.CloseElement();
                        __builder.OpenElement(391, "option");
                        __builder.AddMarkupContent(392, "Shops & Offices");
                        __builder.CloseElement();
                        __builder.OpenElement(393, "option");
                        __builder.AddContent(394, "Farm House");
                        __builder.CloseElement();
                        __builder.OpenElement(395, "option");
                        __builder.AddMarkupContent(396, "PGs & Guest House");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(397, "\r\n                        ");
                        __builder.OpenElement(398, "div");
                        __builder.AddMarkupContent(399, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Bedroom</label>");
                        __builder.OpenElement(400, "input");
                        __builder.AddAttribute(401, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(402, "placeholder", "No of Bedroom");
                        __builder.AddAttribute(403, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter1));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(404, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter1 = __value), filter1));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(405, "\r\n                        ");
                        __builder.OpenElement(406, "div");
                        __builder.AddMarkupContent(407, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Bathroom</label>");
                        __builder.OpenElement(408, "input");
                        __builder.AddAttribute(409, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(410, "placeholder", "No of Bathroom");
                        __builder.AddAttribute(411, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter2));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(412, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter2 = __value), filter2));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.OpenElement(413, "div");
                        __builder.AddMarkupContent(414, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Listed By</label>\r\n                            ");
                        __builder.OpenElement(415, "select");
                        __builder.AddAttribute(416, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(417, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter4));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(418, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter4 = __value), filter4));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(419, "option");
                        __builder.AddAttribute(420, "value");
                        __builder.AddContent(421, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(422, "\r\n                                ");
                        __builder.OpenElement(423, "option");
                        __builder.AddContent(424, "Builder");
                        __builder.CloseElement();
                        __builder.OpenElement(425, "option");
                        __builder.AddContent(426, "Agent");
                        __builder.CloseElement();
                        __builder.OpenElement(427, "option");
                        __builder.AddContent(428, "Owner");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    // Id "6": Type, Brand into filter1 and Model into filter2.
                    case "6":
                        __builder.OpenElement(429, "div");
                        __builder.AddMarkupContent(430, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(431, "select");
                        __builder.AddAttribute(432, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(433, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(434, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(435, "option");
                        __builder.AddAttribute(436, "value");
                        __builder.AddContent(437, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(438, "\r\n                                ");
                        __builder.OpenElement(439, "option");
                        __builder.AddContent(440, "Laptop");
                        __builder.CloseElement();
                        __builder.OpenElement(441, "option");
                        __builder.AddContent(442, "Computer");
                        __builder.CloseElement();
                        __builder.OpenElement(443, "option");
                        __builder.AddContent(444, "Printer");
                        __builder.CloseElement();
                        __builder.OpenElement(445, "option");
                        __builder.AddContent(446, "Server");
                        __builder.CloseElement();
                        __builder.OpenElement(447, "option");
                        __builder.AddMarkupContent(448, "Keyboard & Mouse");
                        __builder.CloseElement();
                        __builder.OpenElement(449, "option");
                        __builder.AddContent(450, "Accessories");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(451, "\r\n                        ");
                        __builder.OpenElement(452, "div");
                        __builder.AddMarkupContent(453, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Brand</label>");
                        __builder.OpenElement(454, "input");
                        __builder.AddAttribute(455, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(456, "placeholder", "Brand");
                        __builder.AddAttribute(457, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter1));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(458, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter1 = __value), filter1));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(459, "\r\n                        ");
                        __builder.OpenElement(460, "div");
                        __builder.AddMarkupContent(461, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Model</label>");
                        __builder.OpenElement(462, "input");
                        __builder.AddAttribute(463, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(464, "placeholder", "Model");
                        __builder.AddAttribute(465, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter2));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(466, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter2 = __value), filter2));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    // Id "7": Type, Brand and Model, with a longer Type list.
                    case "7":
                        __builder.OpenElement(467, "div");
                        __builder.AddMarkupContent(468, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(469, "select");
                        __builder.AddAttribute(470, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(471, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(472, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(473, "option");
                        __builder.AddAttribute(474, "value");
                        __builder.AddContent(475, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(476, "\r\n                                ");
                        __builder.OpenElement(477, "option");
                        __builder.AddContent(478, "TV");
                        __builder.CloseElement();
                        __builder.OpenElement(479, "option");
                        __builder.AddContent(480, "Fridge");
                        __builder.CloseElement();
                        __builder.OpenElement(481, "option");
                        __builder.AddContent(482, "Washing Machine");
                        __builder.CloseElement();
                        __builder.OpenElement(483, "option");
                        __builder.AddContent(484, "ACs");
                        __builder.CloseElement();
                        __builder.OpenElement(485, "option");
                        __builder.AddContent(486, "Video-Audio");
                        __builder.CloseElement();
                        __builder.OpenElement(487, "option");
                        __builder.AddContent(488, "Kitchen Appliance");
                        __builder.CloseElement();
                        __builder.OpenElement(489, "option");
                        __builder.AddContent(490, "Games");
                        __builder.CloseElement();
                        __builder.OpenElement(491, "option");
                        __builder.AddContent(492, "Camera");
                        __builder.CloseElement();
                        __builder.OpenElement(493, "option");
                        __builder.AddContent(494, "Accessories");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(495, "\r\n                        ");
                        __builder.OpenElement(496, "div");
                        __builder.AddMarkupContent(497, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Brand</label>");
                        __builder.OpenElement(498, "input");
                        __builder.AddAttribute(499, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(500, "placeholder", "Brand");
                        __builder.AddAttribute(501, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter1));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(502, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter1 = __value), filter1));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(503, "\r\n                        ");
                        __builder.OpenElement(504, "div");
                        __builder.AddMarkupContent(505, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Model</label>");
                        __builder.OpenElement(506, "input");
                        __builder.AddAttribute(507, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(508, "placeholder", "Model");
                        __builder.AddAttribute(509, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter2));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(510, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter2 = __value), filter2));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    // Id "8": Type and Brand only.
                    case "8":
                        __builder.OpenElement(511, "div");
                        __builder.AddMarkupContent(512, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(513, "select");
                        __builder.AddAttribute(514, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(515, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(516, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(517, "option");
                        __builder.AddAttribute(518, "value");
                        __builder.AddContent(519, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(520, "\r\n                                ");
                        __builder.OpenElement(521, "option");
                        __builder.AddMarkupContent(522, "Sofa & Dining");
                        __builder.CloseElement();
                        __builder.OpenElement(523, "option");
                        __builder.AddMarkupContent(524, "Beds & Wardrobes");
                        __builder.CloseElement();
                        __builder.OpenElement(525, "option");
                        __builder.AddMarkupContent(526, "Home Decor & Garden");
                        __builder.CloseElement();
                        __builder.OpenElement(527, "option");
                        __builder.AddContent(528, "Kids Furniture");
                        __builder.CloseElement();
                        __builder.OpenElement(529, "option");
                        __builder.AddContent(530, "Other Household Items");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(531, "\r\n                        ");
                        __builder.OpenElement(532, "div");
                        __builder.AddMarkupContent(533, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Brand</label>");
                        __builder.OpenElement(534, "input");
                        __builder.AddAttribute(535, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(536, "placeholder", "Brand");
                        __builder.AddAttribute(537, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter1));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(538, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter1 = __value), filter1));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    // Id "9": Type and Brand only.
                    case "9":
                        __builder.OpenElement(539, "div");
                        __builder.AddMarkupContent(540, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(541, "select");
                        __builder.AddAttribute(542, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(543, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(544, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(545, "option");
                        __builder.AddAttribute(546, "value");
                        __builder.AddContent(547, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(548, "\r\n                                ");
                        __builder.OpenElement(549, "option");
                        __builder.AddContent(550, "Men");
                        __builder.CloseElement();
                        __builder.OpenElement(551, "option");
                        __builder.AddContent(552, "Women");
                        __builder.CloseElement();
                        __builder.OpenElement(553, "option");
                        __builder.AddContent(554, "Kids");
                        __builder.CloseElement();
                        __builder.OpenElement(555, "option");
                        __builder.AddContent(556, "Books");
                        __builder.CloseElement();
                        __builder.OpenElement(557, "option");
                        __builder.AddMarkupContent(558, "Gym & Fitness");
                        __builder.CloseElement();
                        __builder.OpenElement(559, "option");
                        __builder.AddContent(560, "Musical Instruments");
                        __builder.CloseElement();
                        __builder.OpenElement(561, "option");
                        __builder.AddContent(562, "Sports Equipment");
                        __builder.CloseElement();
                        __builder.OpenElement(563, "option");
                        __builder.AddContent(564, "Others");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(565, "\r\n                        ");
                        __builder.OpenElement(566, "div");
                        __builder.AddMarkupContent(567, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Brand</label>");
                        __builder.OpenElement(568, "input");
                        __builder.AddAttribute(569, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(570, "placeholder", "Brand");
                        __builder.AddAttribute(571, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filter1));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(572, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filter1 = __value), filter1));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    // Id "10": Type select only. No filter1, filter2 or filter4 input is shown.
                    case "10":
                        __builder.OpenElement(573, "div");
                        __builder.AddMarkupContent(574, "<label class=\"block text-xs font-medium text-gray-500 mb-1\">Type</label>\r\n                            ");
                        __builder.OpenElement(575, "select");
                        __builder.AddAttribute(576, "class", "block w-full border-1 border-gray-300 rounded-lg p-2.5 dark:bg-gray-800 dark:border-gray-600 dark:text-white");
                        __builder.AddAttribute(577, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(filterType));
                        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(578, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, new System.Action<string>(__value => filterType = __value), filterType));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.OpenElement(579, "option");
                        __builder.AddAttribute(580, "value");
                        __builder.AddContent(581, "Any");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(582, "\r\n                                ");
                        __builder.OpenElement(583, "option");
                        __builder.AddMarkupContent(584, "Education & Classes");
                        __builder.CloseElement();
                        __builder.OpenElement(585, "option");
                        __builder.AddMarkupContent(586, "Tours & Travel");
                        __builder.CloseElement();
                        __builder.OpenElement(587, "option");
                        __builder.AddMarkupContent(588, "Electronics Repair & Services");
                        __builder.CloseElement();
                        __builder.OpenElement(589, "option");
                        __builder.AddMarkupContent(590, "Health & Beauty");
                        __builder.CloseElement();
                        __builder.OpenElement(591, "option");
                        __builder.AddMarkupContent(592, "Home Renovation & Repair");
                        __builder.CloseElement();
                        __builder.OpenElement(593, "option");
                        __builder.AddMarkupContent(594, "Cleaning & Pest Control");
                        __builder.CloseElement();
                        __builder.OpenElement(595, "option");
                        __builder.AddMarkupContent(596, "Legal & Documentation Services");
                        __builder.CloseElement();
                        __builder.OpenElement(597, "option");
                        __builder.AddMarkupContent(598, "Packers & Movers");
                        __builder.CloseElement();
                        __builder.OpenElement(599, "option");
                        __builder.AddContent(600, "Others");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                }
                // Closes the Category Filters container that every case writes into.
                __builder.CloseElement();
            }
            else
            {
                // Hint shown when no category is selected, since the category field sets are keyed
                // by id.
                __builder.AddMarkupContent(601, "<div class=\"p-4 bg-gray-50 dark:bg-gray-800 rounded-lg text-center text-gray-500 text-sm\">\r\n                Select a category from the list above to see more specific filters.\r\n            </div>");
            }
            __builder.OpenElement(602, "div");
            __builder.AddAttribute(603, "class", "pt-4 border-t border-gray-100 dark:border-gray-700 flex gap-3");
            // Clear resets all filter fields and prices, closes the panel and reloads from the
            // first page.
            __builder.OpenElement(604, "button");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(605, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ClearFiltersAndApply));
            __builder.AddAttribute(606, "class", "flex-1 bg-gray-200 dark:bg-gray-700 text-gray-800 dark:text-white py-3 rounded-xl font-bold hover:bg-gray-300 dark:hover:bg-gray-600 transition shadow-lg");
            __builder.AddContent(607, "Clear");
            __builder.CloseElement();
            __builder.AddMarkupContent(608, "\r\n             ");
            // Apply closes the panel and reloads from the first page with the current filter
            // values.
            __builder.OpenElement(609, "button");
            __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(610, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ApplyFilters));
            __builder.AddAttribute(611, "class", "flex-1 bg-blue-600 text-white py-3 rounded-xl font-bold hover:bg-blue-700 transition shadow-lg");
            __builder.AddContent(612, "Apply");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // The dimmed backdrop is rendered only while the panel is open. It sits below the
            // panel's z-index, and clicking it closes the panel through the same toggle.
            if (showFilterPanel)
            {
                __builder.OpenElement(613, "div");
                __builder.AddAttribute<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(614, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleFilterPanel));
                __builder.AddAttribute(615, "class", "fixed inset-0 bg-black/50 z-40 transition-opacity backdrop-blur-sm");
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Flips panel visibility. It is used by the filter button, the panel's close button and
        /// the backdrop, and never starts a search itself.
        /// </summary>
        private void ToggleFilterPanel()
        {
            showFilterPanel = !showFilterPanel;
        }

        /// <summary>
        /// Closes the panel before awaiting the load. Because the handler yields while the request
        /// runs, the framework renders once in between, so the panel slides away while the spinner
        /// shows.
        /// </summary>
        private async Task ApplyFilters()
        {
            showFilterPanel = false;
            await LoadPosts(reset: true);
        }

        /// <summary>
        /// Resets the filter fields and both price bounds to null. It leaves selectedCategoryId,
        /// searchQuery and locationQuery alone and starts no load; callers follow it with LoadPosts
        /// when needed.
        /// </summary>
        private void ClearFilters()
        {
            filterType = filter1 = filter2 = filter3 = filter4 = filter5 = null;
            minPrice = maxPrice = null;
        }

        /// <summary>
        /// Clear button handler: wipes the filters, hides the panel and reloads from offset 0, in
        /// that order, so the request sends the cleared values.
        /// </summary>
        private async Task ClearFiltersAndApply()
        {
            ClearFilters();
            showFilterPanel = false;
            await LoadPosts(reset: true);
        }

        /// <summary>
        /// Startup order matters. Categories load first, then the first page of posts, then the
        /// typewriter starts without being awaited. If the category fetch throws, the posts load
        /// and the animation are both skipped and only the error message is set.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // isLoading is already true from its initializer. Setting it again keeps the
                // spinner correct if this method's flow is reused.
                isLoading = true;
                errorMessage = null;
                
                // Replaces the empty initial list. The category strip fills in on the next render.
                categories = await PostService.GetCategoriesAsync();
                
                // LoadPosts catches its own exceptions and writes errorMessage itself, so a
                // failing post search does not reach the catch below, and the typewriter still
                // starts.
                await LoadPosts(reset: true);
                
                // Start animation loop (non-blocking)
                _ = TypeWriterEffect(); 
            }
            catch (Exception ex)
            {
                // Covers failures thrown outside LoadPosts, mainly the category fetch. The
                // exception message is included in the banner text.
                errorMessage = $"Failed to initialize: {ex.Message}. Make sure Backend is running and configured.";
                Console.WriteLine(ex);
            }
            finally
            {
                // Clears the spinner even after a failure, so the banner and empty state appear
                // instead of an endless spinner.
                isLoading = false;
            }
        }

        /// <summary>
        /// Set by Dispose and checked at the top of each typewriter step. Nothing resets it.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Typewriter loop. Example with "Find Cars" (9 characters): typing shows "F", "Fi", and so
        /// on every 100 ms until currentCharIndex reaches 9. It then pauses 2 s and erases one
        /// character every 50 ms down to empty. It pauses 500 ms and moves to the next phrase. The
        /// loop returns at once if the keyword box already has text, and OnInitializedAsync is its
        /// one caller here.
        /// </summary>
        private async Task TypeWriterEffect()
        {
            // If the search box is not empty, don't animate
            if (!string.IsNullOrEmpty(searchQuery)) return;

            // Disposal is checked once per step. A pending delay, up to the 2 s end-of-phrase
            // pause, finishes before the loop notices and exits.
            while (!_disposed)
            {
                // Stop animation if user starts typing
                if (!string.IsNullOrEmpty(searchQuery)) break;

                // Re-read on every step, since currentPhraseIndex changes only after a phrase has
                // been fully erased.
                string currentPhrase = phrases[currentPhraseIndex];

                if (isDeleting)
                {
                    // Shows one character fewer. At currentCharIndex 1 this is Substring(0, 0),
                    // the empty string, and the index then reaches 0, which triggers the switch to
                    // the next phrase below.
                    typingText = currentPhrase.Substring(0, currentCharIndex - 1);
                    currentCharIndex--;
                    // The loop resumes after Task.Delay, possibly off the renderer's
                    // synchronisation context, so the re-render request is marshalled through
                    // InvokeAsync.
                    await InvokeAsync(StateHasChanged);
                    await Task.Delay(50); // Faster erase
                }
                else
                {
                    // Shows one character more. Starting from 0, the first step shows the phrase's
                    // first character, and the index ends equal to the number of characters shown.
                    typingText = currentPhrase.Substring(0, currentCharIndex + 1);
                    currentCharIndex++;
                    await InvokeAsync(StateHasChanged);
                    await Task.Delay(100); // Slower typing
                }

                // The phrase is fully typed, so the loop switches to erasing after a 2 s hold. The
                // check runs after the increment, so the full phrase is displayed before the
                // pause.
                if (!isDeleting && currentCharIndex == currentPhrase.Length)
                {
                    isDeleting = true;
                    await Task.Delay(2000); // Pause at end
                }
                else if (isDeleting && currentCharIndex == 0)
                {
                    // Moves to the next phrase, wrapping with modulo: with 11 phrases, index 10
                    // becomes 0. currentCharIndex is already 0, so typing restarts from the first
                    // character.
                    isDeleting = false;
                    currentPhraseIndex = (currentPhraseIndex + 1) % phrases.Length;
                    await Task.Delay(500); // Pause before next phrase
                }
            }
        }

        /// <summary>
        /// Only raises the flag that the typewriter loop checks. There is nothing else to release.
        /// </summary>
        public void Dispose()
        {
            _disposed = true;
        }

        /// <summary>
        /// Shared loader for every search. A reset request shows the main spinner, starts at offset
        /// 0 and replaces the list. A non-reset request shows the Load More spinner and merges new
        /// posts into the existing list. Both send every current search field and then decide, from
        /// the size of the result, whether another page may exist.
        /// </summary>
        private async Task LoadPosts(bool reset = false)
        {
            // An empty string already hides the banner. Clearing it here means a load-more or
            // Retry call also drops an old error before the request starts.
            errorMessage = "";
            try
            {
                // Only a reset moves the offset back to 0. A non-reset call keeps whatever offset
                // the last full page left.
                if (reset)
                {
                    isLoading = true;
                    currentOffset = 0;
                    errorMessage = null;
                }
                else
                {
                    isLoadingMore = true;
                }

                // The request carries the full current state, including filter fields for
                // categories other than the selected one if they were never cleared, with limit
                // pageSize and the current offset.
                var newPosts = await PostService.SearchPostsAsync(
                    categoryId: selectedCategoryId,
                    location: locationQuery,
                    searchQuery: searchQuery,
                    filterType: filterType,
                    filter1: filter1, filter2: filter2, filter3: filter3, filter4: filter4, filter5: filter5,
                    minPrice: minPrice,
                    maxPrice: maxPrice,
                    limit: pageSize,
                    offset: currentOffset
                );
                
                // A null result is treated as an empty page. The list stays non-null and Load More
                // is hidden by the count check below.
                if (newPosts == null)
                {
                    newPosts = new List<Post>();
                }

                // A reset takes the service's list object as the new posts list.
                if (reset)
                {
                    posts = newPosts;
                }
                else
                {
                    // Set union to prevent duplicates if any
                    foreach(var p in newPosts)
                    {
                        // Adds a new post only if no existing post has the same Id. Each check
                        // scans the whole current list, and the check also skips a post repeated
                        // within the same batch, because earlier ones have already been added.
                        if (!posts.Any(exist => exist.Id == p.Id))
                        {
                            posts.Add(p);
                        }
                    }
                }
                
                // The decision uses the size of the fetched page, not how many posts were actually
                // added. Example with pageSize 8: a page of 8 shows Load More and moves the offset
                // from 0 to 8; a page of 5 hides it and leaves the offset unchanged. If exactly 8
                // posts exist, the button shows once, and the next load returns 0 and hides it.
                if (newPosts.Count == pageSize)
                {
                    showLoadMore = true;
                    currentOffset += pageSize;
                }
                else
                {
                    showLoadMore = false;
                }
            }
            catch (Exception ex)
            {
                // Chooses the banner text by looking for "authorized" or "401" in the exception
                // message. Any other failure shows the raw message after a fixed prefix.
                if (ex.Message.Contains("authorized") || ex.Message.Contains("401"))
                {
                     errorMessage = "Please check backend permissions.";
                }
                else
                {
                     errorMessage = "loading posts: " + ex.Message;
                }
                Console.WriteLine(ex);
                // A failed reset empties the grid so stale results are not shown as the new
                // search's results. A failed load-more keeps the current posts, offset and Load
                // More state, so Retry or Load More asks for the same page again.
                if (reset)
                {
                    posts = new List<Post>();
                }
            }
            finally
            {
                // Runs on success and failure alike, so neither spinner can stay on. Both flags
                // are cleared whichever kind of load ran.
                isLoading = false;
                isLoadingMore = false;
            }
        }

        /// <summary>
        /// Load More handler. It fetches the page at currentOffset and merges it into the grid.
        /// </summary>
        private async Task LoadMorePosts()
        {
            await LoadPosts(reset: false);
        }

        /// <summary>
        /// Shared keyup handler for both search boxes. Only the "Enter" key value starts a search;
        /// all other keys are ignored.
        /// </summary>
        private async Task HandleSearch(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await PerformSearch();
            }
        }

        /// <summary>
        /// Search button and Enter key path: a reset load using every current field.
        /// </summary>
        private async Task PerformSearch()
        {
            await LoadPosts(reset: true);
        }

        /// <summary>
        /// Category click handler. It selects the category, or all categories when null, empties
        /// the keyword box and clears every filter and price bound. It keeps the location text,
        /// then reloads from the first page. The filters are cleared because their meaning changes
        /// from one category's panel to the next.
        /// </summary>
        private async Task FilterByCategory(string? categoryId)
        {
            selectedCategoryId = categoryId;
            searchQuery = "";
            ClearFilters();
            await LoadPosts(reset: true);
        }

        /// <summary>
        /// False when there is no signed-in user or the user has no favourites list. Otherwise it
        /// reports whether the post's Id is in that list.
        /// </summary>
        private bool IsFavorite(string postId)
        {
            return UserService.CurrentUser?.FavoritePostIds?.Contains(postId) ?? false;
        }

        /// <summary>
        /// A user who is not signed in is sent to the login page and nothing is changed. The heart
        /// button stops the card's link, so this navigation is the only one that happens.
        /// </summary>
        private async Task ToggleFavorite(Post post)
        {
            if (UserService.CurrentUser == null)
            {
                Navigation.NavigateTo("/login");
                return;
            }

            // The service call gets the current user's Id and the post's Id. The re-render request
            // afterwards redraws every heart from whatever CurrentUser's favourites hold once the
            // call completes.
            await UserService.ToggleFavoriteAsync(UserService.CurrentUser.Id, post.Id);
            StateHasChanged();
        }
    }
}
