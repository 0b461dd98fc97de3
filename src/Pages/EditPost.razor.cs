/*
 * Renders and runs a form for editing one existing listing that belongs to the signed-in user. On
 * start it loads the category list and the post, and keeps the post only when its UserId matches
 * the current user. BuildRenderTree then shows one of three states: loading, not found, or the
 * form built by BuildForm and its field helpers. Field inputs write straight into currentPost
 * through binder callbacks. Uploads append stored URLs to currentPost.ImageUrls, and removals move
 * URLs into removedImageUrls. HandleUpdate checks the required fields, saves the post, deletes the
 * removed image files, and goes to the profile page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TalleZa.Shared.Model;
using TalleZa.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SixLabors.Fonts;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Drawing.Processing;
using SixLabors.ImageSharp.Processing;

namespace TalleZa.Shared.Pages;

[Route("/edit-post/{Id}")]
public class EditPost : ComponentBase
{
    /// <summary>
    /// Filled from the route segment and passed unchanged to GetPostByIdAsync. No format check is
    /// made here.
    /// </summary>
    [Parameter] public string Id { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private IUserService UserService { get; set; }
    [Inject] private IPostService PostService { get; set; }

    /// <summary>
    /// Starts empty, so the category picker renders no tiles until OnInitializedAsync has loaded
    /// the list.
    /// </summary>
    private List<Category> categories = new();
    /// <summary>
    /// Null means the post was not found, belongs to another user, or failed to load.
    /// BuildRenderTree shows the permission message in that case.
    /// </summary>
    private Post currentPost;
    // Images removed from the form; their stored files are deleted once Update saves the post.
    private List<string> removedImageUrls = new();
    /// <summary>
    /// Starts true so the first render, which can happen before the awaited loads finish, shows
    /// "Loading..." instead of touching a null post.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Set only for the length of HandleFileSelected's upload loop; while it is true, BuildForm
    /// draws the spinner line.
    /// </summary>
    private bool isUploading = false;

    /// <summary>
    /// Shared CSS class strings. Label embeds LabelClass; the field helpers use MainFieldClass or
    /// DetailFieldClass; BuildCategoryDetails wraps each category's fields in DetailGridClass.
    /// </summary>
    private const string LabelClass = "block text-sm font-medium text-gray-700 dark:text-gray-300 mb-1";
    private const string MainFieldClass = "block w-full border-gray-300 rounded-lg shadow-sm focus:ring-blue-500 focus:border-blue-500 dark:bg-gray-700 dark:border-gray-600 dark:text-white p-3";
    private const string DetailFieldClass = "block w-full border-gray-300 rounded-lg p-2.5 dark:bg-gray-700 dark:border-gray-600 dark:text-white";
    private const string DetailGridClass = "grid grid-cols-1 md:grid-cols-2 gap-4";

    protected override async Task OnInitializedAsync()
    {
        // With no signed-in user it redirects and returns before the try block, so isLoading stays
        // true and the page keeps showing "Loading..." until navigation replaces it.
        if (UserService.CurrentUser == null)
        {
            Navigation.NavigateTo("/login");
            return;
        }

        try
        {
            isLoading = true;
            // Categories are fetched first; if this call throws, the post is never requested and
            // currentPost stays null.
            categories = await PostService.GetCategoriesAsync();
            
            var post = await PostService.GetPostByIdAsync(Id);
            // Ownership check: a post is only kept when its UserId equals the current user's Id,
            // so a valid Id for someone else's post renders the same message as a missing one.
            if (post != null && post.UserId == UserService.CurrentUser.Id)
            {
                currentPost = post;
                // Later code calls Count, Add, Remove and Any on ImageUrls without null checks, so
                // a stored post with no list gets an empty one here.
                if (currentPost.ImageUrls == null) currentPost.ImageUrls = new();
            }
            else
            {
                currentPost = null;
            }
        }
        catch (Exception ex)
        {
            // Any load error is written to the console and shown as a snackbar; the page then
            // renders the not-found branch because currentPost was not set.
            Console.WriteLine(ex);
            Snackbar.Add("Failed to load post: " + ex.Message, Severity.Error);
        }
        finally
        {
            // Cleared in finally so the render moves past "Loading..." whether the loads succeeded
            // or threw.
            isLoading = false;
        }
    }

    /// <summary>
    /// Uploads newly picked files while keeping the post at no more than 4 images. Each file is
    /// resized in the browser, given a text overlay, re-encoded as JPEG and uploaded, and its
    /// returned URL is appended to currentPost.ImageUrls.
    /// </summary>
    private async Task HandleFileSelected(InputFileChangeEventArgs e)
    {
        int maxFiles = 4;
        // Slots left, e.g. 3 existing images gives 4 - 3 = 1, so at most one more file is
        // accepted.
        int remaining = maxFiles - currentPost.ImageUrls.Count;
        
        if (remaining <= 0)
        {
            Snackbar.Add("Maximum 4 images allowed.", Severity.Warning);
            return;
        }

        IReadOnlyList<IBrowserFile> files;
        try
        {
            // GetMultipleFiles throws InvalidOperationException when the user picked more files
            // than remaining, e.g. 2 files with 1 slot left; the whole selection is then rejected
            // and nothing is uploaded.
            files = e.GetMultipleFiles(remaining);
        }
        catch (InvalidOperationException)
        {
            Snackbar.Add($"You can only upload a maximum of {maxFiles} images total.", Severity.Warning);
            return;
        }

        if (files.Count == 0) return;

        isUploading = true;
        // Forces a render now so the spinner appears before the first await starts the slow work.
        StateHasChanged();

        try
        {
            foreach (var file in files)
            {
                // Re-checks the cap on each pass, since ImageUrls grows inside the loop.
                if (currentPost.ImageUrls.Count >= maxFiles) break;

                // Asks the browser to convert the file to JPEG scaled to fit within 900 by 900
                // pixels, so the bytes sent to the server are already reduced.
                var resized = await file.RequestImageFileAsync("image/jpeg", 900, 900);
                // Reads at most 10 MB. A larger file throws, and the outer catch ends the loop;
                // images uploaded earlier in the loop stay in ImageUrls.
                using var stream = resized.OpenReadStream(10 * 1024 * 1024);
                // Buffers the bytes in memory so they can be read twice: once by ImageSharp and
                // again by the fallback upload if processing fails.
                using var ms = new MemoryStream();
                await stream.CopyToAsync(ms);
                ms.Position = 0;

                try
                {
                    // Decodes the buffered JPEG; a decode error jumps to the fallback below.
                    using var image = await SixLabors.ImageSharp.Image.LoadAsync(ms);

                    // Add branding
                    var fontFamily = SystemFonts.TryGet("Arial", out var family) ? family : SystemFonts.Families.FirstOrDefault();
                    // The overlay is drawn only when some font exists. It tries the named font
                    // first and then the first installed family; with none installed, the image is
                    // uploaded unmarked.
                    if (fontFamily != default)
                    {
                        var font = fontFamily.CreateFont(48, FontStyle.Bold);
                        var text = "Ax";
                        var color = SixLabors.ImageSharp.Color.GhostWhite;
                        // The text is placed 30 px from the left and 80 px above the bottom, e.g.
                        // y = 820 for a 900 px tall image.
                        var location = new SixLabors.ImageSharp.PointF(30, image.Height - 80);

                        image.Mutate(x => x.DrawText(
                            text: text,
                            font: font,
                            color: color,
                            location: location
                        ));
                    }

                    using var outStream = new MemoryStream();
                    // Re-encodes the marked image as JPEG into a fresh stream. The stream is
                    // rewound so the upload reads it from the start.
                    await image.SaveAsJpegAsync(outStream);
                    outStream.Position = 0;

                    // The original file name is passed along even though the content is now JPEG.
                    // The URL returned by the service is what the post stores.
                    string url = await PostService.UploadImageAsync(outStream, file.Name);
                    currentPost.ImageUrls.Add(url);
                }
                catch (Exception imgEx)
                {
                    // Fallback to original image if processing fails
                    Console.WriteLine("Image processing failed: " + imgEx.Message);
                    // Rewinds the buffered browser-resized bytes and uploads them without the
                    // overlay. If this upload also throws, the outer catch stops the remaining
                    // files.
                    ms.Position = 0;
                    string url = await PostService.UploadImageAsync(ms, file.Name);
                    currentPost.ImageUrls.Add(url);
                }
            }
            // Shown once after the loop, including when some files went through the fallback path.
            Snackbar.Add("Images uploaded successfully!", Severity.Success);
        }
        catch (Exception ex)
        {
            Snackbar.Add("Upload failed: " + ex.Message, Severity.Error);
        }
        finally
        {
            // Always clears the spinner and re-renders so the new thumbnails or the error state
            // appear.
            isUploading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Drops the URL from the post and keeps it for deletion. The change, and the deletion of the
    /// stored file, only happen when Update is pressed, so leaving by Cancel keeps the image.
    /// </summary>
    private void RemoveImage(string url)
    {
        // Removes the first matching entry from the post's list. The URL is queued in
        // removedImageUrls so HandleUpdate can delete the stored file after a successful save.
        removedImageUrls.Add(url);
        currentPost.ImageUrls.Remove(url);
    }

    /// <summary>
    /// Saves the edited post after checking required fields and the image count. Removed images are
    /// deleted only after the save succeeds, and then the user is sent to the profile page.
    /// </summary>
    private async Task HandleUpdate()
    {
        // Title and CategoryId must hold non-whitespace text and Price must be above zero, e.g. a
        // price of 0 stops the save here.
        if (string.IsNullOrWhiteSpace(currentPost.Title) || string.IsNullOrWhiteSpace(currentPost.CategoryId) || currentPost.Price <= 0)
        {
            Snackbar.Add("Please fill in all required fields correctly.", Severity.Warning);
            return;
        }

        // A post must keep at least one image, so removing every thumbnail blocks Update until a
        // new one is uploaded.
        if (currentPost.ImageUrls.Count < 1)
        {
            Snackbar.Add("Please upload at least 1 image.", Severity.Warning);
            return;
        }

        // On a failure the form stays open with the edits, and nothing is deleted.
        try
        {
            await PostService.UpdatePostAsync(currentPost);
            // Deletes run one at a time and only after UpdatePostAsync returns. If a delete
            // throws, the catch reports it, no navigation happens, and removedImageUrls is left as
            // it was.
            foreach (var removed in removedImageUrls) await PostService.DeleteImageAsync(removed);
            Snackbar.Add("Post updated successfully!", Severity.Success);
            Navigation.NavigateTo("/profile");
        }
        catch (Exception ex)
        {
            Snackbar.Add("Update failed: " + ex.Message, Severity.Error);
        }
    }

    /// <summary>
    /// Sequence numbers here are fixed literals, as Blazor's diffing expects. The form is placed in
    /// a region so its own numbering starts again from 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "min-h-screen bg-gray-50 dark:bg-gray-900 mt-8 md:pt-12 px-4 pb-14 sm:px-6 lg:px-8");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "max-w-3xl mx-auto bg-gray-50 dark:bg-gray-800 rounded-2xl shadow-xl overflow-hidden border-1 border-gray-200 dark:border-gray-700");
        builder.AddMarkupContent(4, "<div class=\"bg-blue-600 dark:bg-blue-800 px-6 py-4\"><h2 class=\"text-2xl font-bold text-white\">Edit Your Item</h2>\n            <p class=\"text-blue-100 text-sm\">Update the details below.</p></div>");

        // Three exclusive states, checked in this order: still loading, no usable post, or the
        // editable form.
        if (isLoading)
        {
            builder.AddMarkupContent(5, "<div class=\"p-8 text-center\"><span class=\"text-gray-500\">Loading...</span></div>");
        }
        else if (currentPost == null)
        {
            builder.AddMarkupContent(6, "<div class=\"p-8 text-center\"><span class=\"text-red-500\">Post not found or you don't have permission to edit it.</span></div>");
        }
        else
        {
            // Region 7 gives BuildForm a separate sequence space, so its literals 0 to 96 cannot
            // collide with 0 to 7 used here.
            builder.OpenRegion(7);
            BuildForm(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the form inside one container: title, category picker, optional category details,
    /// price and location, description, images with the upload control, and the Cancel and Update
    /// actions. Every input binds back to currentPost.
    /// </summary>
    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "p-8 space-y-6");

        // The helper opens its own region at sequence 2, so its inner numbers do not clash with
        // the ones used below.
        AddMainTextField(builder, 2, "Title", "e.g. iPhone 14 Pro Max - 256GB", currentPost.Title, value => currentPost.Title = value);

        // Category picker
        builder.OpenElement(10, "div");
        builder.AddMarkupContent(11, Label("Category"));
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "grid grid-cols-2 md:grid-cols-5 gap-3");
        // Each tile reuses sequence numbers 14 to 21 in every loop pass; Blazor matches them by
        // position because no keys are set.
        foreach (var cat in categories)
        {
            builder.OpenElement(14, "div");
            // The lambda captures the loop's cat for that tile. A click stores both Id and Name on
            // the post, and the re-render then shows the details panel for that category.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                currentPost.CategoryId = cat.Id;
                currentPost.CategoryName = cat.Name;
            }));
            // The highlighted style is chosen by comparing each tile's Id with the post's
            // CategoryId. For example, with CategoryId "3", only the tile whose Id is "3" gets the
            // blue ring.
            builder.AddAttribute(16, "class", "cursor-pointer border rounded-lg p-3 flex flex-col items-center justify-center transition-all " +
                (currentPost.CategoryId == cat.Id
                    ? "bg-blue-50 border-blue-500 text-blue-700 ring-2 ring-blue-200"
                    : "border-gray-200 hover:border-blue-300 hover:bg-gray-50 dark:border-gray-700 dark:text-gray-300"));
            builder.OpenElement(17, "i");
            builder.AddAttribute(18, "class", cat.Icon + " text-xl mb-2");
            builder.CloseElement();
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "text-xs font-medium");
            builder.AddContent(21, cat.Name);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The details panel is built only after a category is chosen. Its heading shows even when
        // BuildCategoryDetails has no case for the Id.
        if (!string.IsNullOrEmpty(currentPost.CategoryId))
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "bg-blue-50 dark:bg-gray-700/50 p-4 rounded-xl border-1 border-blue-100 dark:border-gray-600 space-y-4");
            builder.AddMarkupContent(24, "<h3 class=\"font-bold text-gray-800 dark:text-gray-200\">Category Details</h3>");
            // Region 25 isolates BuildCategoryDetails, whose cases number their frames from 100
            // upward.
            builder.OpenRegion(25);
            BuildCategoryDetails(builder);
            builder.CloseRegion();
            builder.CloseElement();
        }

        // Price and location
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "grid grid-cols-1 md:grid-cols-2 gap-6");
        builder.OpenElement(32, "div");
        builder.AddMarkupContent(33, Label("Price (?)"));
        builder.OpenElement(34, "input");
        builder.AddAttribute(35, "type", "number");
        builder.AddAttribute(36, "class", MainFieldClass);
        builder.AddAttribute(37, "placeholder", "0.00");
        // Formats the price with invariant culture, e.g. 1234.5 becomes "1234.5". The binder below
        // parses it back with the same culture, so the decimal point works the same in every
        // locale.
        builder.AddAttribute(38, "value", BindConverter.FormatValue(currentPost.Price, CultureInfo.InvariantCulture));
        builder.AddAttribute(39, "onchange", EventCallback.Factory.CreateBinder(this, value => currentPost.Price = value, currentPost.Price, CultureInfo.InvariantCulture));
        // Marks onchange as the handler that updates "value". The renderer then treats the
        // browser-edited value as current and does not overwrite it while diffing.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        // Location sits at sequence 40 in its own region, as the second cell of the price grid.
        AddMainTextField(builder, 40, "Location", "City, Area", currentPost.Location, value => currentPost.Location = value);
        builder.CloseElement();

        // Description
        builder.OpenElement(50, "div");
        builder.AddMarkupContent(51, Label("Description"));
        builder.OpenElement(52, "textarea");
        builder.AddAttribute(53, "rows", "4");
        builder.AddAttribute(54, "class", MainFieldClass);
        builder.AddAttribute(55, "placeholder", "Describe your item...");
        // The textarea is bound like a text input: value rendered from the post, onchange writing
        // it back.
        builder.AddAttribute(56, "value", BindConverter.FormatValue(currentPost.Description));
        builder.AddAttribute(57, "onchange", EventCallback.Factory.CreateBinder(this, value => currentPost.Description = value, currentPost.Description));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Images
        builder.OpenElement(60, "div");
        builder.AddMarkupContent(61, Label("Images (Min 1, Max 4)"));
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "space-y-4");
        // The thumbnail grid is skipped when the list is empty, leaving only the upload control.
        if (currentPost.ImageUrls.Any())
        {
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "grid grid-cols-2 md:grid-cols-4 gap-4");
            // Iterates over a copy, so the list can change between renders without disturbing this
            // loop. Each url is captured by its own remove button.
            foreach (var url in currentPost.ImageUrls.ToList())
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "relative aspect-w-4 aspect-h-3 bg-gray-100 rounded-lg overflow-hidden border border-gray-200");
                builder.OpenElement(68, "img");
                builder.AddAttribute(69, "src", url);
                builder.AddAttribute(70, "class", "w-full h-full object-cover");
                builder.CloseElement();
                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "type", "button");
                // Clicking calls RemoveImage for that URL. The event callback re-renders the
                // component, so the thumbnail disappears at once.
                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveImage(url)));
                builder.AddAttribute(74, "class", "absolute top-1 right-1 bg-red-600 text-white rounded-full p-1 shadow-md hover:bg-red-700 transition-colors");
                builder.AddMarkupContent(75, "<svg class=\"w-3 h-3\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M6 18L18 6M6 6l12 12\"></path></svg>");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "flex flex-col");
        builder.OpenComponent<InputFile>(78);
        // OnChange is InputFile's own parameter. The multiple, accept and class entries are not
        // InputFile parameters and are passed to the rendered input element as attributes.
        builder.AddComponentParameter(79, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleFileSelected));
        builder.AddComponentParameter(80, "multiple", true);
        builder.AddComponentParameter(81, "accept", "image/*");
        builder.AddComponentParameter(82, "class", "block w-full text-sm text-gray-500 file:mr-4 file:py-2.5 file:px-4 file:rounded-full file:border-0 file:text-sm file:font-semibold file:bg-blue-50 file:text-blue-700 hover:file:bg-blue-100 transition-all cursor-pointer");
        builder.CloseComponent();
        // The 10 MB figure matches the limit passed to OpenReadStream in HandleFileSelected.
        builder.AddMarkupContent(83, "<p class=\"text-xs text-gray-500 mt-2\">Max size 10MB per image. Formats: JPG, PNG. Select up to 4 images.</p>");
        builder.CloseElement();

        // The spinner is visible only while isUploading is true, between the two StateHasChanged
        // calls in HandleFileSelected.
        if (isUploading)
        {
            builder.AddMarkupContent(84, "<div class=\"flex items-center text-blue-600 text-sm font-medium animate-pulse\"><svg class=\"animate-spin -ml-1 mr-2 h-4 w-4 text-blue-600\" fill=\"none\" viewBox=\"0 0 24 24\"><circle class=\"opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\n<path class=\"opacity-75\" fill=\"currentColor\" d=\"M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z\"></path></svg>\nUploading images to Appwrite Storage...\n</div>");
        }
        builder.CloseElement();
        builder.CloseElement();

        // Actions
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "flex justify-end pt-4 gap-4");
        // Cancel is a plain link with no handler: no save or delete call is made, and the queued
        // removals are dropped along with the component.
        builder.AddMarkupContent(92, "<a href=\"/profile\" class=\"px-6 py-3 border-1 border-gray-300 dark:border-gray-500 text-gray-700 dark:text-gray-200 rounded-lg hover:bg-gray-50 transition font-medium\">Cancel</a>\n");
        builder.OpenElement(93, "button");
        // Update runs HandleUpdate, which does its own field checks because the form has no
        // built-in validation.
        builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleUpdate));
        builder.AddAttribute(95, "class", "bg-blue-600 text-white px-8 py-3 rounded-lg font-bold shadow-lg hover:bg-blue-700 transition-all flex items-center");
        builder.AddMarkupContent(96, "<svg class=\"w-5 h-5 mr-2\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M4 16v1a3 3 0 003 3h10a3 3 0 003-3v-1m-4-8l-4-4m0 0L8 8m4-4v12\"></path></svg>\nUpdate\n");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Picks extra fields by category Id, matched as the strings "1" to "10"; any other Id renders
    /// nothing. The same generic Post properties carry a different meaning per category. For
    /// example, Filter1 holds the brand under "1" but the bedroom count under "2". Each case
    /// numbers its frames from Id times 100, and each field opens its own region.
    /// </summary>
    private void BuildCategoryDetails(RenderTreeBuilder builder)
    {
        switch (currentPost.CategoryId)
        {
            case "1":
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", DetailGridClass);
                // The select stores the chosen option's text, so Type ends up as, e.g., "SUVs".
                AddSelectField(builder, 102, "Type", currentPost.Type, value => currentPost.Type = value, "Select Type",
                    "Cars", "SUVs", "Truck", "Tractor", "Commercial & Other Vehicles", "Spare Parts");
                AddTextField(builder, 103, "Brand", "Brand", currentPost.Filter1, value => currentPost.Filter1 = value);
                AddTextField(builder, 104, "Model", "Model", currentPost.Filter2, value => currentPost.Filter2 = value);
                AddTextField(builder, 105, "Buy Year", "Buy Year", currentPost.Filter3, value => currentPost.Filter3 = value);
                AddSelectField(builder, 106, "Fuel Type", currentPost.Filter4, value => currentPost.Filter4 = value, "Select Fuel",
                    "Petrol", "Diesel", "CNG", "Hybrid", "Hydrogen", "EV");
                AddTextField(builder, 107, "KM/Mile Driven", "KM/Mile Driven", currentPost.Filter5, value => currentPost.Filter5 = value);
                builder.CloseElement();
                break;
            case "2":
                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", DetailGridClass);
                AddSelectField(builder, 202, "Type", currentPost.Type, value => currentPost.Type = value, "Select Property Type",
                    "Flats & Apartments", "House & Villa", "Shops & Offices", "Farm House", "Independent / Builder Floors", "Land & Plots", "New Projects");
                AddTextField(builder, 203, "No of Bedroom", "No of Bedroom", currentPost.Filter1, value => currentPost.Filter1 = value);
                AddTextField(builder, 204, "No of Bathroom", "No of Bathroom", currentPost.Filter2, value => currentPost.Filter2 = value);
                AddTextField(builder, 205, "Year of Construction", "Year of Construction", currentPost.Filter3, value => currentPost.Filter3 = value);
                AddSelectField(builder, 206, "Listed By", currentPost.Filter4, value => currentPost.Filter4 = value, "Select Lister",
                    "Builder", "Agent", "Owner");
                // Parking is a free-text field whose placeholder asks for Y or N. Nothing here
                // checks the entry.
                AddTextField(builder, 207, "Parking available Y/N", "Y/N", currentPost.Filter5, value => currentPost.Filter5 = value);
                builder.CloseElement();
                break;
            case "3":
                builder.OpenElement(300, "div");
                builder.AddAttribute(301, "class", DetailGridClass);
                AddSelectField(builder, 302, "Type", currentPost.Type, value => currentPost.Type = value, "Select Type",
                    "Mobile", "Tablet", "Accessories");
                AddTextField(builder, 303, "Brand", "Brand", currentPost.Filter1, value => currentPost.Filter1 = value);
                AddTextField(builder, 304, "Model", "Model", currentPost.Filter2, value => currentPost.Filter2 = value);
                builder.CloseElement();
                break;
            case "4":
                builder.OpenElement(400, "div");
                builder.AddAttribute(401, "class", DetailGridClass);
                AddSelectField(builder, 402, "Type", currentPost.Type, value => currentPost.Type = value, "Select Type",
                    "Motorcycles", "Scooters", "Bicycles", "Spare Parts", "Other");
                AddTextField(builder, 403, "Brand", "Brand", currentPost.Filter1, value => currentPost.Filter1 = value);
                AddTextField(builder, 404, "Model", "Model", currentPost.Filter2, value => currentPost.Filter2 = value);
                AddTextField(builder, 405, "Buy Year", "Buy Year", currentPost.Filter3, value => currentPost.Filter3 = value);
                AddSelectField(builder, 406, "Fuel Type", currentPost.Filter4, value => currentPost.Filter4 = value, "Select Fuel",
                    "Petrol", "Diesel", "CNG", "Hybrid", "Hydrogen", "EV", "Other");
                AddTextField(builder, 407, "KM/Mile Driven", "KM/Mile Driven", currentPost.Filter5, value => currentPost.Filter5 = value);
                builder.CloseElement();
                break;
            case "5":
                builder.OpenElement(500, "div");
                builder.AddAttribute(501, "class", DetailGridClass);
                AddSelectField(builder, 502, "Type", currentPost.Type, value => currentPost.Type = value, "Select Property Type",
                    "Flats & Apartments", "House & Villa", "Shops & Offices", "Farm House", "PGs & Guest House");
                AddTextField(builder, 503, "No of Bedroom", "No of Bedroom", currentPost.Filter1, value => currentPost.Filter1 = value);
                AddTextField(builder, 504, "No of Bathroom", "No of Bathroom", currentPost.Filter2, value => currentPost.Filter2 = value);
                AddTextField(builder, 505, "Year of Construction", "Year of Construction", currentPost.Filter3, value => currentPost.Filter3 = value);
                AddSelectField(builder, 506, "Listed By", currentPost.Filter4, value => currentPost.Filter4 = value, "Select Lister",
                    "Builder", "Agent", "Owner");
                AddTextField(builder, 507, "Parking available Y/N", "Y/N", currentPost.Filter5, value => currentPost.Filter5 = value);
                builder.CloseElement();
                break;
            case "6":
                builder.OpenElement(600, "div");
                builder.AddAttribute(601, "class", DetailGridClass);
                AddSelectField(builder, 602, "Type", currentPost.Type, value => currentPost.Type = value, "Select Type",
                    "Laptop", "Computer", "Printer", "Server", "Keyboard & Mouse", "Accessories");
                AddTextField(builder, 603, "Brand", "Brand", currentPost.Filter1, value => currentPost.Filter1 = value);
                AddTextField(builder, 604, "Model", "Model", currentPost.Filter2, value => currentPost.Filter2 = value);
                AddTextField(builder, 605, "Buy Year", "Buy Year", currentPost.Filter3, value => currentPost.Filter3 = value);
                builder.CloseElement();
                break;
            case "7":
                builder.OpenElement(700, "div");
                builder.AddAttribute(701, "class", DetailGridClass);
                AddSelectField(builder, 702, "Type", currentPost.Type, value => currentPost.Type = value, "Select Type",
                    "TV", "Fridge", "Washing Machine", "ACs", "Video-Audio", "Kitchen Appliance", "Games", "Camera", "Accessories");
                AddTextField(builder, 703, "Brand", "Brand", currentPost.Filter1, value => currentPost.Filter1 = value);
                AddTextField(builder, 704, "Model", "Model", currentPost.Filter2, value => currentPost.Filter2 = value);
                AddTextField(builder, 705, "Buy Year", "Buy Year", currentPost.Filter3, value => currentPost.Filter3 = value);
                builder.CloseElement();
                break;
            case "8":
                builder.OpenElement(800, "div");
                builder.AddAttribute(801, "class", DetailGridClass);
                AddSelectField(builder, 802, "Type", currentPost.Type, value => currentPost.Type = value, "Select Type",
                    "Sofa & Dining", "Beds & Wardrobes", "Home Decor & Garden", "Kids Furniture", "Other Household Items");
                AddTextField(builder, 803, "Brand", "Brand", currentPost.Filter1, value => currentPost.Filter1 = value);
                builder.CloseElement();
                break;
            case "9":
                builder.OpenElement(900, "div");
                builder.AddAttribute(901, "class", DetailGridClass);
                AddSelectField(builder, 902, "Type", currentPost.Type, value => currentPost.Type = value, "Select Type",
                    "Men", "Women", "Kids", "Books", "Gym & Fitness", "Musical Instruments", "Sports Equipment", "Others");
                AddTextField(builder, 903, "Brand", "Brand", currentPost.Filter1, value => currentPost.Filter1 = value);
                builder.CloseElement();
                break;
            case "10":
                builder.OpenElement(1000, "div");
                builder.AddAttribute(1001, "class", DetailGridClass);
                // This category has only the Type select. Its Filter fields are not shown and are
                // left as they are on the post.
                AddSelectField(builder, 1002, "Type", currentPost.Type, value => currentPost.Type = value, "Select Type",
                    "Education & Classes", "Tours & Travel", "Electronics Repair & Services", "Health & Beauty",
                    "Home Renovation & Repair", "Cleaning & Pest Control", "Legal & Documentation Services",
                    "Packers & Movers", "Others");
                builder.CloseElement();
                break;
        }
    }

    /// <summary>
    /// The text is placed into raw markup as is, so it must already be valid HTML. Every call here
    /// passes a literal.
    /// </summary>
    private static string Label(string text) => $"<label class=\"{LabelClass}\">{text}</label>";

    /// <summary>
    /// Renders a labelled text input in its own region, so its inner numbers 0 to 7 are local.
    /// Typed changes reach the post through setter when the browser fires change.
    /// </summary>
    private void AddMainTextField(RenderTreeBuilder builder, int sequence, string label, string placeholder, string value, Action<string> setter)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddMarkupContent(1, Label(label));
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "text");
        builder.AddAttribute(4, "class", MainFieldClass);
        builder.AddAttribute(5, "placeholder", placeholder);
        builder.AddAttribute(6, "value", BindConverter.FormatValue(value));
        // The binder converts the changed string and passes it to setter. The current value is
        // supplied so the binder knows the starting value.
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same layout as AddMainTextField, but with the smaller DetailFieldClass and no explicit type
    /// attribute, so the browser's default text input is used.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string placeholder, string value, Action<string> setter)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddMarkupContent(1, Label(label));
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "class", DetailFieldClass);
        builder.AddAttribute(4, "placeholder", placeholder);
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a labelled select in its own region. A prompt option comes first, followed by one
    /// option per string in options. Options have no value attribute, so the browser submits their
    /// text, e.g. choosing "Diesel" stores "Diesel".
    /// </summary>
    private void AddSelectField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setter, string prompt, params string[] options)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddMarkupContent(1, Label(label));
        builder.OpenElement(2, "select");
        builder.AddAttribute(3, "class", DetailFieldClass);
        builder.AddAttribute(4, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(6, "option");
        builder.AddAttribute(7, "value");
        builder.AddContent(8, prompt);
        builder.CloseElement();
        foreach (var option in options)
        {
            // Every option reuses sequences 9 and 10 inside the loop; Blazor matches them by
            // position.
            builder.OpenElement(9, "option");
            builder.AddContent(10, option);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
