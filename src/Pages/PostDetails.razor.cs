/*
 * Renders one post chosen by the route Id: an image gallery, a spec grid, the description, a price
 * and action card, a link to the seller's posts, and up to four other posts from the same
 * category. OnInitializedAsync loads the post and its related posts. BuildRenderTree then draws a
 * spinner, a not-found message or the content, handing each section to a helper that writes inside
 * its own region. Click handlers only change component fields (active image, dialog visibility,
 * report text, post status), and the next render reads them back. Sign-in state comes from the
 * shared user service, whose OnChange event is subscribed at init and removed in Dispose.
 */
using TalleZa.Shared.Model;
using TalleZa.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace TalleZa.Shared.Pages
{
    [Route("/post/{Id}")]
    public class PostDetails : ComponentBase, IDisposable
    {
        /// <summary>
        /// Route value from "/post/{Id}", passed unchanged to GetPostByIdAsync; it is read only
        /// once, in OnInitializedAsync.
        /// </summary>
        [Parameter] public string Id { get; set; }

        [Inject] private IComplainService ComplainService { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IChatService ChatService { get; set; }
        [Inject] private IUserService UserService { get; set; }
        [Inject] private IPostService PostService { get; set; }

        /// <summary>
        /// Stays null while loading and when no post matches Id; BuildPost and the handlers that
        /// read post.Id are reached only after it is set.
        /// </summary>
        private Post post;
        /// <summary>
        /// Filled only when the post is found, so the related-posts section never appears beside
        /// the not-found message.
        /// </summary>
        private List<Post> relatedPosts = new();
        // Read live, so ContactSeller sees sign-ins and sign-outs made after the page loaded.
        private bool isLoggedIn => UserService.CurrentUser != null;
        private bool isLoading = true;
        /// <summary>
        /// Index into post.ImageUrls for the large image; NextImage, PrevImage and SetImage keep it
        /// between 0 and Count - 1.
        /// </summary>
        private int activeImageIndex;

        private const string CardBorderClass = "bg-gray-50 dark:bg-gray-800 rounded-2xl shadow-sm p-6 border-1 border-gray-200 dark:border-gray-700";
        private const string ImageNavButtonClass = "top-1/2 -translate-y-1/2 bg-black/50 hover:bg-black/70 text-gray-200 rounded-full p-2 transition-all opacity-30 group-hover:opacity-100 focus:opacity-100";
        private const string WarningIconMarkup = "<svg class=\"w-5 h-5 mr-2\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 9v2m0 4h.01m-6.938 4h13.856c1.54 0 2.502-1.667 1.732-3L13.732 4c-.77-1.333-2.694-1.333-3.464 0L3.34 16c-.77 1.333.192 3 1.732 3z\"></path></svg>";

        /// <summary>
        /// Keyed by post.CategoryId. Each label is paired by position with Filter1 to Filter5, so
        /// the first label names Filter1, the second Filter2, and so on; no list is longer than
        /// five, which keeps that pairing inside the five filters.
        /// </summary>
        private static readonly Dictionary<string, string[]> SpecLabels = new()
        {
            ["1"] = new[] { "Brand", "Model", "Buy Year", "Fuel Type", "KM/Mile Driven" },
            ["2"] = new[] { "Bedroom", "Bathroom", "Year", "Listed By", "Parking" },
            ["3"] = new[] { "Brand", "Model" },
            ["4"] = new[] { "Brand", "Model", "Buy Year", "Fuel Type", "KM/Mile Driven" },
            ["5"] = new[] { "Bedroom", "Bathroom", "Year", "Listed By", "Parking" },
            ["6"] = new[] { "Brand", "Model", "Buy Year" },
            ["7"] = new[] { "Brand", "Model", "Buy Year" },
            ["8"] = new[] { "Brand" },
            ["9"] = new[] { "Brand" },
        };

        /// <summary>
        /// Sequence 2 serves both spinner and not-found markup, since only one is ever emitted.
        /// Regions 3 to 5 give each helper its own sequence numbering, so every helper can start
        /// again at 0 without clashing with numbers here.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "min-h-screen bg-gray-50 dark:bg-gray-900 py-6 md:py-12 px-4 sm:px-6 lg:px-8");

            // Until OnInitializedAsync has set post, only a spinner is drawn; a missing post then
            // shows a not-found message.
            if (post == null)
            {
                builder.AddMarkupContent(2, isLoading
                    ? "<div class=\"flex justify-center items-center h-64\"><div class=\"animate-spin rounded-full h-12 w-12 border-b-2 border-blue-600\"></div></div>"
                    : "<div class=\"text-center pt-20\"><h2 class=\"text-2xl font-bold text-gray-900 dark:text-white\">Post Not Found</h2></div>");
            }
            else
            {
                builder.OpenRegion(3);
                BuildPost(builder);
                builder.CloseRegion();
            }

            // Drawn after the post so its fixed, full-screen overlay covers the page; it is
            // visible only after OpenReportDialog has checked for a signed-in user.
            if (isReportDialogVisible)
            {
                builder.OpenRegion(4);
                BuildReportDialog(builder);
                builder.CloseRegion();
            }

            if (relatedPosts != null && relatedPosts.Any())
            {
                builder.OpenRegion(5);
                BuildRelatedPosts(builder);
                builder.CloseRegion();
            }

            builder.CloseElement();
        }

        private void BuildPost(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "max-w-7xl mx-auto grid grid-cols-1 lg:grid-cols-3 gap-8 text-black dark:text-gray-100");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "lg:col-span-2");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "relative bg-gray-50 dark:bg-gray-800 rounded-2xl shadow-sm overflow-hidden border-1 border-gray-100 dark:border-gray-700");

            builder.OpenElement(6, "button");
            // Creating callbacks with this as receiver makes the component re-render after each
            // handler finishes, which is how changes to activeImageIndex and the other fields
            // reach the screen.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFavorite));
            builder.AddAttribute(8, "class", "absolute top-4 right-4 z-10 p-3 rounded-full bg-white/80 dark:bg-gray-800/80 hover:bg-white dark:hover:bg-gray-700 shadow-sm transition-all focus:outline-none");
            builder.OpenElement(9, "svg");
            // IsFavorite drives both the class and the fill, so the heart is drawn solid red for a
            // favorited post and as a grey outline otherwise.
            builder.AddAttribute(10, "class", "w-6 h-6 " + (IsFavorite ? "text-red-500 fill-current" : "text-gray-400"));
            builder.AddAttribute(11, "viewBox", "0 0 24 24");
            builder.AddAttribute(12, "stroke", "currentColor");
            builder.AddAttribute(13, "fill", IsFavorite ? "currentColor" : "none");
            builder.AddMarkupContent(14, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4.318 6.318a4.5 4.5 0 000 6.364L12 20.364l7.682-7.682a4.5 4.5 0 00-6.364-6.364L12 7.636l-1.318-1.318a4.5 4.5 0 00-6.364 0z\"></path>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "relative h-64 md:h-96 group");
            // A null or empty ImageUrls falls through to a single placeholder image with no arrows
            // or thumbnails.
            if (post.ImageUrls != null && post.ImageUrls.Any())
            {
                builder.OpenElement(17, "img");
                builder.AddAttribute(18, "src", post.ImageUrls[activeImageIndex]);
                builder.AddAttribute(19, "alt", post.Title);
                builder.AddAttribute(20, "class", "w-full h-full object-contain transition-opacity duration-300");
                builder.CloseElement();

                // With a single image there is nothing to cycle through, so the arrows are drawn
                // only for two or more.
                if (post.ImageUrls.Count > 1)
                {
                    builder.OpenElement(21, "button");
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrevImage));
                    builder.AddAttribute(23, "class", "absolute left-2 " + ImageNavButtonClass);
                    builder.AddMarkupContent(24, "<svg class=\"w-6 h-6\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M15 19l-7-7 7-7\"></path></svg>");
                    builder.CloseElement();

                    builder.OpenElement(25, "button");
                    builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextImage));
                    builder.AddAttribute(27, "class", "absolute right-2 " + ImageNavButtonClass);
                    builder.AddMarkupContent(28, "<svg class=\"w-6 h-6\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M9 5l7 7-7 7\"></path></svg>");
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(29, "<img src=\"https://dummyimage.com/800x600/e5e7eb/9ca3af&text=No+Image\" class=\"w-full h-full object-cover\">");
            }
            builder.CloseElement();
            builder.CloseElement();

            if (post.ImageUrls != null && post.ImageUrls.Count > 1)
            {
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "flex gap-2 mt-4 overflow-x-auto pb-2 scrollbar-hide");
                for (int i = 0; i < post.ImageUrls.Count; i++)
                {
                    // The lambda must capture this copy, not i; i is one variable shared by every
                    // pass and ends at Count, so with three images every thumbnail would call
                    // SetImage(3), which SetImage ignores as out of range.
                    int index = i;
                    builder.OpenElement(32, "button");
                    builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetImage(index)));
                    builder.AddAttribute(34, "class", "relative w-20 h-20 rounded-lg overflow-hidden flex-shrink-0 border-2 transition-all " + (activeImageIndex == index ? "border-blue-600 ring-2 ring-blue-300" : "border-transparent hover:border-gray-300"));
                    builder.OpenElement(35, "img");
                    builder.AddAttribute(36, "src", post.ImageUrls[index]);
                    builder.AddAttribute(37, "class", "w-full h-full object-cover");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Gathered so that position i lines up with labels[i] below.
            var specValues = new[] { post.Filter1, post.Filter2, post.Filter3, post.Filter4, post.Filter5 };
            // The card needs a category and at least one non-empty value among Type and the
            // filters. When CategoryId has no entry in SpecLabels, only the Type row can appear
            // inside it.
            if (!string.IsNullOrEmpty(post.CategoryId)
                && (!string.IsNullOrEmpty(post.Type) || specValues.Any(v => !string.IsNullOrEmpty(v))))
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "mt-8 bg-gray-50 dark:bg-gray-800 rounded-2xl shadow-sm p-8 border-1 border-gray-200 dark:border-gray-700");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "grid grid-cols-2 sm:grid-cols-3 gap-y-4 gap-x-8");

                if (!string.IsNullOrEmpty(post.Type))
                {
                    AddSpec(builder, 42, "Type", post.Type, " pb-2");
                }

                // Only labels with a non-empty value are drawn. For category "3", with two labels,
                // Filter1 and Filter2 are shown and Filter3 to Filter5 are never read, even when
                // they hold values.
                if (SpecLabels.TryGetValue(post.CategoryId, out var labels))
                {
                    for (int i = 0; i < labels.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(specValues[i]))
                        {
                            AddSpec(builder, 43, labels[i], specValues[i], null);
                        }
                    }
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "mt-4 bg-gray-50 dark:bg-gray-800 rounded-2xl shadow-sm p-8 border-1 border-gray-200 dark:border-gray-700");
            builder.AddMarkupContent(46, "<h2 class=\"text-xl md:text-2xl font-bold text-gray-900 dark:text-white mb-4\">Description</h2>");
            builder.OpenElement(47, "p");
            builder.AddAttribute(48, "class", "text-gray-600 dark:text-gray-300 whitespace-pre-line leading-relaxed");
            // Added as text, not markup, so the description's characters are encoded;
            // whitespace-pre-line keeps its line breaks on screen.
            builder.AddContent(49, post.Description);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "space-y-6");

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", CardBorderClass);
            builder.OpenElement(54, "h1");
            builder.AddAttribute(55, "class", "text-xl md:text-2xl font-extrabold text-gray-900 dark:text-white mb-2");
            builder.AddContent(56, post.Title);
            builder.CloseElement();
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "text-2xl md:text-3xl font-bold text-blue-600 dark:text-blue-400 mb-6");
            builder.AddMarkupContent(59, "₹ ");
            // "N0" rounds to a whole number and adds group separators in the current culture, so
            // 125000 shows as "125,000" under en-US.
            builder.AddContent(60, post.Price.ToString("N0"));
            builder.CloseElement();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "space-y-3 mb-8");
            AddInfoRow(builder, 63, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M17.657 16.657L13.414 20.9a1.998 1.998 0 01-2.827 0l-4.244-4.243a8 8 0 1111.314 0z\"></path><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M15 11a3 3 0 11-6 0 3 3 0 016 0z\"></path>", post.Location);
            AddInfoRow(builder, 64, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M7 7h.01M7 3h5c.512 0 1.024.195 1.414.586l7 7a2 2 0 010 2.828l-7 7a2 2 0 01-2.828 0l-7-7A1.994 1.994 0 013 12V7a4 4 0 014-4z\"></path>", post.CategoryName);
            // The "dd MMM" format shows day and short month only, with no year.
            AddInfoRow(builder, 65, "<path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M8 7V3m8 4V3m-9 8h10M5 21h14a2 2 0 002-2V7a2 2 0 00-2-2H5a2 2 0 00-2 2v12a2 2 0 002 2z\"></path>", "Posted on " + post.CreatedAt.ToString("dd MMM"));
            builder.CloseElement();

            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ContactSeller));
            builder.AddAttribute(68, "class", "w-full bg-blue-600 text-white rounded-xl py-4 font-bold text-lg hover:bg-blue-700 transition-colors shadow-md flex justify-center items-center");
            builder.AddMarkupContent(69, "<svg class=\"w-6 h-6 mr-2\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M8 12h.01M12 12h.01M16 12h.01M9 16H5a2 2 0 01-2-2V6a2 2 0 012-2h14a2 2 0 012 2v8a2 2 0 01-2 2h-5l-5 5v-5z\"></path></svg>\n                        Chat with Seller\n                    ");
            builder.CloseElement();

            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenReportDialog));
            builder.AddAttribute(72, "class", "w-full mt-4 bg-red-100 text-red-600 rounded-xl py-3 font-semibold text-base hover:bg-red-200 transition-colors shadow-sm flex justify-center items-center");
            builder.AddMarkupContent(73, WarningIconMarkup + "\n                        Report Post\n                    ");
            builder.CloseElement();

            // Exact, case-sensitive match on "Admin"; for any other or missing user the status
            // toggle is not rendered.
            if (UserService.CurrentUser?.UserType == "Admin")
            {
                builder.OpenElement(74, "button");
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePostStatus));
                builder.AddAttribute(76, "class", "w-full mt-4 bg-yellow-100 text-yellow-800 rounded-xl py-3 font-semibold text-base hover:bg-yellow-200 transition-colors shadow-sm flex justify-center items-center");
                builder.AddMarkupContent(77, WarningIconMarkup);
                // The label follows TogglePostStatus's rule: "Pending" becomes active, every other
                // status is stopped back to "Pending".
                builder.AddContent(78, post.VerifyStatus == "Pending" ? "Activate Post" : "Stop Post");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(79, "a");
            builder.AddAttribute(80, "href", "/posts-by-user/" + post.UserId);
            builder.AddAttribute(81, "class", CardBorderClass + " flex items-center hover:bg-gray-100 dark:hover:bg-gray-700 transition block decoration-transparent");
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "h-14 w-14 rounded-full bg-gray-200 flex items-center justify-center text-2xl font-bold text-gray-500 mr-4");
            // Avatar initial: the first character of the name, upper-cased. A null or empty name
            // adds no content, so Substring is never called on it.
            builder.AddContent(84, string.IsNullOrEmpty(post.UserName) ? null : post.UserName.Substring(0, 1).ToUpper());
            builder.CloseElement();
            builder.OpenElement(85, "div");
            builder.OpenElement(86, "h3");
            builder.AddAttribute(87, "class", "font-bold text-lg text-gray-900 dark:text-white hover:text-blue-600 transition");
            builder.AddContent(88, post.UserName);
            builder.CloseElement();
            builder.AddMarkupContent(89, "<p class=\"text-sm text-gray-500\">Member since 2026</p>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Wraps the row in a region at the caller's sequence number, so calling it several times
        /// from one loop reuses 43 without clashing with the caller's other numbers. A null
        /// cssClass leaves the outer div without a class attribute.
        /// </summary>
        private static void AddSpec(RenderTreeBuilder builder, int sequence, string label, string value, string cssClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "block text-sm text-gray-500 dark:text-gray-400");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "block font-medium text-gray-900 dark:text-white");
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// iconPaths is inserted as raw markup inside the svg element, while text goes through
        /// AddContent and is encoded.
        /// </summary>
        private static void AddInfoRow(RenderTreeBuilder builder, int sequence, string iconPaths, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex items-center text-gray-500 dark:text-gray-400");
            builder.AddMarkupContent(2, "<svg class=\"w-5 h-5 mr-3\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\">" + iconPaths + "</svg>");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "font-medium");
            builder.AddContent(5, text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Cancel only hides the dialog and keeps reportDetails; the text is cleared when
        /// OpenReportDialog next shows it.
        /// </summary>
        private void BuildReportDialog(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fixed inset-0 bg-black/50 z-50 flex justify-center items-center p-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "bg-gray-50 dark:bg-gray-800 rounded-2xl w-full max-w-md p-6 shadow-xl");
            builder.AddMarkupContent(4, "<h3 class=\"text-xl font-bold mb-4 text-gray-900 dark:text-white\">Report Post</h3>");
            builder.AddMarkupContent(5, "<p class=\"text-gray-600 dark:text-gray-400 mb-4\">Please describe the issue with this post.</p>");

            builder.OpenElement(6, "textarea");
            builder.AddAttribute(7, "rows", "4");
            builder.AddAttribute(8, "class", "w-full border-1 rounded-lg p-3 dark:bg-gray-700 dark:text-white dark:border-gray-600 focus:ring-2 focus:ring-blue-500 mb-4");
            builder.AddAttribute(9, "placeholder", "Enter details...");
            // The value plus onchange binder plus SetUpdatesAttributeName("value") make a two-way
            // binding. onchange fires when the textarea loses focus after an edit, storing the
            // text in reportDetails, and the renderer is told the browser has already updated the
            // value attribute.
            builder.AddAttribute(10, "value", BindConverter.FormatValue(reportDetails));
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => reportDetails = value, reportDetails));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flex justify-end gap-3");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => isReportDialogVisible = false));
            builder.AddAttribute(16, "class", "px-4 py-2 rounded-lg text-gray-600 hover:bg-gray-100 dark:text-gray-300 dark:hover:bg-gray-700");
            builder.AddContent(17, "Cancel");
            builder.CloseElement();
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitReport));
            builder.AddAttribute(20, "class", "px-4 py-2 rounded-lg bg-red-600 text-white hover:bg-red-700");
            builder.AddContent(21, "Submit Report");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildRelatedPosts(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "max-w-7xl mx-auto mt-12 mb-8 bg-gray-50 dark:bg-gray-900 rounded-2xl p-2 border-gray-50 dark:border-gray-700");
            builder.AddMarkupContent(2, "<h2 class=\"text-xl md:text-2xl font-bold text-gray-900 dark:text-white mb-6\">Related Posts</h2>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "grid grid-cols-2 lg:grid-cols-4 gap-2 lg:gap-4");

            // Each card shows the first image, or a placeholder when there is none, along with
            // title, price and location. Clicking anywhere on the card opens that post.
            foreach (var related in relatedPosts)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "cursor-pointer group");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToPost(related.Id)));
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "bg-gray-50 dark:bg-gray-700 rounded-xl shadow-sm overflow-hidden border-1 border-gray-200 dark:border-gray-600 hover:shadow-md transition-shadow");

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "h-40 w-full relative");
                if (related.ImageUrls != null && related.ImageUrls.Any())
                {
                    builder.OpenElement(12, "img");
                    builder.AddAttribute(13, "src", related.ImageUrls.First());
                    builder.AddAttribute(14, "class", "w-full h-full object-cover group-hover:scale-105 transition-transform duration-300");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(15, "<img src=\"https://dummyimage.com/400x300/e5e7eb/9ca3af&text=No+Image\" class=\"w-full h-full object-cover group-hover:scale-105 transition-transform duration-300\">");
                }
                builder.CloseElement();

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "p-3");
                builder.OpenElement(18, "h3");
                builder.AddAttribute(19, "class", "font-bold text-gray-900 dark:text-gray-100 truncate");
                builder.AddContent(20, related.Title);
                builder.CloseElement();
                builder.OpenElement(21, "p");
                builder.AddAttribute(22, "class", "text-blue-600 dark:text-blue-400 font-bold mt-1");
                builder.AddMarkupContent(23, "₹ ");
                builder.AddContent(24, related.Price.ToString("N0"));
                builder.CloseElement();
                builder.OpenElement(25, "p");
                builder.AddAttribute(26, "class", "text-xs text-gray-500 dark:text-gray-400 mt-1");
                builder.AddContent(27, related.Location);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Runs once per component instance. Its first await yields, so a render happens while post
        /// is null and isLoading is true, which draws the spinner.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribed before the first await so a sign-in or sign-out during loading still
            // repaints; Dispose removes the handler again, otherwise the shared service would keep
            // calling into this component after it is gone.
            UserService.OnChange += OnUserChanged;
            post = await PostService.GetPostByIdAsync(Id);
            if (post != null)
            {
                // The returned task is discarded and not awaited, so loading related posts does
                // not wait for the view count to be saved.
                _ = PostService.IncrementPostViewCountAsync(post.Id);
                // Related posts are the same category's search results minus this post, newest
                // CreatedAt first, at most four.
                var allPosts = await PostService.SearchPostsAsync(categoryId: post.CategoryId);
                relatedPosts = allPosts.Where(p => p.Id != post.Id).OrderByDescending(p => p.CreatedAt).Take(4).ToList();
            }
            // Cleared last, so the render after this method finishes shows the post, or, when post
            // is still null, the not-found message instead of the spinner.
            isLoading = false;
        }
        /// <summary>
        /// forceLoad is true because navigating to the same route would reuse this instance and,
        /// with only Id changed, would not run OnInitializedAsync again; a full load rebuilds the
        /// page for the new post.
        /// </summary>
        void NavigateToPost(string postId)
        {
            Navigation.NavigateTo($"/post/{postId}", true);
        }


        // The user service is shared, so its event can come from another circuit's thread.
        void OnUserChanged() => InvokeAsync(StateHasChanged);

        /// <summary>
        /// Must pair with the subscription in OnInitializedAsync, using the same method group so
        /// the right handler is removed.
        /// </summary>
        public void Dispose()
        {
            UserService.OnChange -= OnUserChanged;
        }

        void ContactSeller()
        {
            if (!isLoggedIn)
            {
                Navigation.NavigateTo($"/login?returnUrl={Uri.EscapeDataString(Navigation.Uri)}", false);
                Snackbar.Add("Please login to contact the seller", Severity.Info);
                return;
            }

            if (UserService.CurrentUser.Id == post.UserId)
            {
                Snackbar.Add("You can't able to chat on own post", Severity.Warning);
                return;
            }

            Navigation.NavigateTo($"/chat?recipientId={post.UserId}&postId={post.Id}", false);
        }


        /// <summary>
        /// Reads the current user's list live; a missing user or a null list counts as not
        /// favorited. Dereferences post, so it is only read from BuildPost.
        /// </summary>
        private bool IsFavorite => UserService.CurrentUser?.FavoritePostIds?.Contains(post.Id) ?? false;
        /// <summary>
        /// Wraps around at the end: with three images, index 2 becomes (2 + 1) % 3 = 0. Returns
        /// early when there are no images, which also avoids a modulo by zero.
        /// </summary>
        private void NextImage()
        {
            if (post?.ImageUrls == null || !post.ImageUrls.Any()) return;
            activeImageIndex = (activeImageIndex + 1) % post.ImageUrls.Count;
        }

        /// <summary>
        /// Adding Count first keeps the left side non-negative, because C# % keeps the dividend's
        /// sign and (0 - 1) % 3 would be -1. With three images, index 0 becomes (0 - 1 + 3) % 3 =
        /// 2.
        /// </summary>
        private void PrevImage()
        {
            if (post?.ImageUrls == null || !post.ImageUrls.Any()) return;
            activeImageIndex = (activeImageIndex - 1 + post.ImageUrls.Count) % post.ImageUrls.Count;
        }

        /// <summary>
        /// Indices outside 0 to Count - 1 are ignored, so activeImageIndex is always valid for
        /// ImageUrls.
        /// </summary>
        private void SetImage(int index)
        {
            if (post?.ImageUrls == null || index < 0 || index >= post.ImageUrls.Count) return;
            activeImageIndex = index;
        }

        /// <summary>
        /// Guests go to login with a return URL, the same as in ContactSeller. After the service
        /// call, the explicit render redraws the heart from whatever FavoritePostIds now holds.
        /// </summary>
        private async Task ToggleFavorite()
        {
            if (UserService.CurrentUser == null)
            {
                Navigation.NavigateTo($"/login?returnUrl={Uri.EscapeDataString(Navigation.Uri)}", false);
                Snackbar.Add("Please login to add favorites", Severity.Info);
                return;
            }
            await UserService.ToggleFavoriteAsync(UserService.CurrentUser.Id, post.Id);
            StateHasChanged();
        }

        bool isReportDialogVisible;
        /// <summary>
        /// Starts empty; OpenReportDialog empties it again before each showing so earlier text does
        /// not carry over.
        /// </summary>
        string reportDetails = "";

        void OpenReportDialog()
        {
            if (UserService.CurrentUser == null)
            {
                Navigation.NavigateTo($"/login?returnUrl={Uri.EscapeDataString(Navigation.Uri)}", false);
                Snackbar.Add("Please login to report", Severity.Info);
                return;
            }
            reportDetails = "";
            isReportDialogVisible = true;
        }

        /// <summary>
        /// Blank or whitespace-only text is rejected and the dialog stays open. CurrentUser is read
        /// without a check, relying on the dialog having been opened through OpenReportDialog,
        /// which shows it only to a signed-in user.
        /// </summary>
        async Task SubmitReport()
        {
            if (string.IsNullOrWhiteSpace(reportDetails))
            {
                Snackbar.Add("Please enter details.", Severity.Warning);
                return;
            }

            var complain = new Complain
            {
                PostIdOrUserId = post.Id,
                ComplainType = "Post",
                ComplainDetails = reportDetails,
                UserId_who_complain = UserService.CurrentUser.Id,
                User_email_who_complain = UserService.CurrentUser.Email
            };

            // The dialog closes only after the complaint is saved; when the service throws, it
            // stays open with the entered text so the user can retry.
            try
            {
                await ComplainService.CreateComplaintAsync(complain);
                isReportDialogVisible = false;
                Snackbar.Add("Report submitted successfully.", Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add("Failed to submit report. Please try again.", Severity.Error);
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The status is changed locally before saving; on failure the catch puts back the status
        /// it had before.
        /// </summary>
        async Task TogglePostStatus()
        {
            // Status rule: "Pending" becomes "Ok", and any other value, null included, becomes
            // "Pending".
            var previousStatus = post.VerifyStatus;
            try
            {
                if (post.VerifyStatus == "Pending")
                {
                    post.VerifyStatus = "Ok"; 
                }
                else
                {
                    post.VerifyStatus = "Pending";
                }

                // Sends the whole post object, which already carries the new status.
                await PostService.UpdatePostAsync(post);
                
                Snackbar.Add($"Post status updated to {post.VerifyStatus ?? "Active"}", Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Failed to update status: {ex.Message}", Severity.Error);
                Console.WriteLine($"Error updating post status: {ex}");
                post.VerifyStatus = previousStatus;
            }
        }
    }
}
