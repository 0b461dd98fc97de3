/*
 * Renders a signed-in user's profile page, listing their recent posts and letting them delete,
 * repost, or pay to boost a post, upgrade to premium, and log out. Initialization reads the
 * current user from the user service, loads up to 30 of their posts and the membership limits and
 * price, or redirects to login when no user is present. Payments run in the browser: the component
 * passes a single DotNetObjectReference and the name of a [JSInvokable] callback to a script, and
 * that callback records the payment and applies the upgrade or boost. Repost and boost share one
 * flow: copy the post, create it, bump the post count, delete the old post, drop the count, then
 * swap the list entry.
 */
using TalleZa.Shared.Model;
using TalleZa.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace TalleZa.Shared.Pages
{
    [Route("/profile")]
    public partial class UserProfile : ComponentBase, IDisposable
    {
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private IDialogService DialogService { get; set; }
        [Inject] private ICredentialStorage CredentialStorage { get; set; }
        [Inject] private ISnackbar Snackbar { get; set; }
        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IPostService PostService { get; set; }
        [Inject] private IUserService UserService { get; set; }

        /// <summary>
        /// Null until initialization; the handlers assume a user with the null-forgiving operator,
        /// so if it is null the dereference throws inside their try blocks and surfaces as an error
        /// snackbar.
        /// </summary>
        private User? currentUser;
        private List<Post> myPosts = new();
        /// <summary>
        /// Defaults of 3 and 10 apply only until initialization replaces them with the service
        /// values, and they stay in place when no user is signed in.
        /// </summary>
        private int postLimit = 3;
        private int premiumLimit = 10;
        
        // Upgrade Modal State
        private bool showUpgradeModal = false;
        private decimal premiumPrice = 500m; // Default value

        /// <summary>
        /// One reference serves both payment flows, and the callback name passed with it picks
        /// which [JSInvokable] method the script calls back.
        /// </summary>
        private DotNetObjectReference<UserProfile>? objRef;
        
        // Boost State
        private Post? postToBoost;
        /// <summary>
        /// Filled by InitiateBoostTop from the boost configuration and read again by
        /// OnBoostTopPaymentSuccess, so the recorded amount matches the amount charged.
        /// </summary>
        private double boostPrice = 0;
        private int boostExpiryDays = 0;

        /// <summary>
        /// Creates the JS reference before any await so it exists by the time a payment button can
        /// be used.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Initialize JS Object Reference for callbacks
            objRef = DotNetObjectReference.Create(this);
            
            // Retrieve user (Synchronous method)
            currentUser = UserService.CurrentUser;
            
            // Only a signed-in user gets posts and limits fetched, and the membership-specific
            // post limit overrides the default of 3.
            if (currentUser != null)
            {
                // Fetch user's posts
                myPosts = await PostService.GetUserPostsAsync(currentUser.Id, 30);
                
                postLimit = await UserService.GetPostLimitForMembership(currentUser.Membership);
                premiumLimit = await UserService.GetPostLimitForMembership(MembershipType.Premium);
                premiumPrice = await UserService.GetPriceForMembership(MembershipType.Premium);
            }
            else
            {
                // The current address is escaped so it survives as a single query value, letting
                // the login page send the user back to the profile afterwards.
                Navigation.NavigateTo("/login?returnUrl=" + Uri.EscapeDataString(Navigation.Uri));
            }
        }

        private void OpenUpgradeModal()
        {
            showUpgradeModal = true;
        }

        private void CloseUpgradeModal()
        {
            showUpgradeModal = false;
        }

        private async Task InitiatePayment()
        {
            try
            {
                // The amount goes out in the smallest currency unit: a premium price of 500
                // becomes 50000 after the multiply by 100 and the cast to long.
                var options = new
                {
                    key = "YOUR_RAZORPAY_KEY_ID", // Test Key
                    amount = (long)(premiumPrice * 100), // Paise
                    currency = "INR",
                    name = "Premium Member",
                    description = "Upgrade to Premium (30 Days)",
                    image = "https://your-logo-url.com/logo.png",
                    prefill = new { name = currentUser!.Name, email = currentUser.Email, contact = currentUser.Phone ?? "" },
                    theme = new { color = "#3B82F6" }
                };

                // The modal closes only after the script call returns, and a failed call leaves it
                // open with an error message.
                await JSRuntime.InvokeVoidAsync("openRazorpay", options, objRef, "OnPaymentSuccess");
                CloseUpgradeModal();
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error launching payment: {ex.Message}", Severity.Error);
            }
        }

        // Callback method for JS Interop
        [JSInvokable]
        public async Task OnPaymentSuccess(string paymentId)
        {
            // Upgrades the membership before saving the payment record, so if the upgrade throws,
            // no payment record is written by this method.
            try
            {
                // Payment captured! Now upgrade the user.
                await UserService.UpgradeMembershipAsync(currentUser!.Id);
                
                // Record Payment with actual ID and amount
                var paymentRecord = new PaymentModel
                {
                    UserId = currentUser!.Id,
                    Email = currentUser.Email,
                    Title = "Premium Membership",
                    Amount = (double)premiumPrice,
                    PaymentID = paymentId,
                    Method = "Razorpay"
                };
                await UserService.CreatePaymentRecordAsync(paymentRecord);
                
                // Refresh local state
                currentUser = UserService.CurrentUser;
                // Re-reads the user from the service so the new membership drives the post limit
                // shown on the page.
                postLimit = await UserService.GetPostLimitForMembership(currentUser!.Membership);
                
                Snackbar.Add("Upgrade Successful! You are now a Premium Member.", Severity.Success);
                // The component calls StateHasChanged explicitly because this method is entered
                // from JavaScript rather than from a component event, so Blazor does not rerender
                // on its own.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error activating premium: {ex.Message}", Severity.Error);
            }
        }

        public void Dispose()
        {
            // Releases the reference so the script can no longer call back into a disposed
            // component.
            objRef?.Dispose();
        }

        private async Task Promote(string postId)
        {
        }
        
        private async Task Logout()
        {
            // Ends the service session before clearing stored credentials, and the forced
            // navigation reloads the app so no in-memory user state survives.
            await UserService.LogoutAsync();
            await CredentialStorage.ClearCredentialsAsync();
            Snackbar.Add("Logged out successfully", Severity.Success);
            Navigation.NavigateTo("/", true); // Force reload
        }

        private async Task OnDelete(Post post)
        {
             // The dialog result is a nullable bool; cancelling or dismissing gives false or null,
             // and only an explicit true deletes.
             var confirm = await DialogService.ShowMessageBox("Delete Post", "Are you sure to delete?", "Delete", null, "Cancel");
             if (confirm == true)
             {
                 try 
                 {
                     // A plain delete also removes the post's images, unlike repost and boost,
                     // which keep them for the copy.
                     await PostService.DeletePostAsync(post.Id, deleteImages: true);
                     
                     // Decrement count/limit
                     await UserService.DecrementPostCountAsync(currentUser!.Id);
                     
                     // Removes the instance that was passed in, so the list updates without
                     // reloading from the service.
                     myPosts.Remove(post);
                     Snackbar.Add("Post deleted successfully", Severity.Success);
                     StateHasChanged();
                 }
                 catch (Exception ex)
                 {
                     Snackbar.Add($"Error deleting post: {ex.Message}", Severity.Error);
                 }
             }
        }

        private async Task OnRepost(Post post)
        {
             // 1. Confirm
             var confirm = await DialogService.ShowMessageBox(
                 "Repost", 
                 "Reposting will create a new copy of this post at the top of the feed and delete this old one. Continue?", 
                 "Repost", null, "Cancel");
                 
             // Returns without any change unless the user confirmed.
             if (confirm != true) return;
             
             // 2. Check Limit
             if (currentUser!.PostsThisMonth > postLimit)
             {
                 // Blocks only when the monthly count is strictly above the limit; with a limit of
                 // 3, a count of 4 is blocked and a count of 3 proceeds.
                 Snackbar.Add($"You have reached your post limit of {postLimit}. Upgrade to Premium to repost.", Severity.Error);
                 return;
             }
             
             try 
             {
                 // 3. Create New Post (Copy)
                 var newPost = new Post 
                 {
                     Title = post.Title,
                     Description = post.Description,
                     Price = post.Price,
                     Location = post.Location,
                     CategoryId = post.CategoryId,
                     CategoryName = post.CategoryName,
                     UserId = post.UserId,
                     UserName = post.UserName,
                     IsFeatured = post.IsFeatured,
                     VerifyStatus = post.VerifyStatus,
                     Type = post.Type,
                     Filter1 = post.Filter1, Filter2 = post.Filter2, Filter3 = post.Filter3,
                     Filter4 = post.Filter4, Filter5 = post.Filter5,
                     ImageUrls = post.ImageUrls
                 };
                 
                 // The post count is incremented after the create and decremented after the
                 // delete, so a full run leaves it unchanged. If a later step throws, the earlier
                 // steps stay in effect.
                 var createdPost = await PostService.CreatePostAsync(newPost); 
                 await UserService.IncrementPostCountAsync(currentUser!.Id);

                 // 4. Delete Old Post (Repost = Replace)
                 await PostService.DeletePostAsync(post.Id, deleteImages: false);
                 // The old post is deleted without its images because the copy reuses the same
                 // ImageUrls.
                 await UserService.DecrementPostCountAsync(currentUser!.Id);
                 
                 // 5. Update UI
                 myPosts.Remove(post);
                 // A returned post goes to the front of the list to match its new place at the top
                 // of the feed. A null result triggers a full reload of up to 30 posts.
                 if (createdPost != null)
                 {
                     myPosts.Insert(0, createdPost);
                 }
                 else
                 {
                     // Fallback refresh if create somehow returned null without throwing
                     myPosts = await PostService.GetUserPostsAsync(currentUser.Id, 30); 
                 }
                 
                 Snackbar.Add("Post Reposted Successfully!", Severity.Success);
                 StateHasChanged();
             }
             catch (Exception ex)
             {
                 Snackbar.Add($"Error reposting: {ex.Message}", Severity.Error);
             }
        }

        /// <summary>
        /// Loads the price and expiry before opening the payment; a non-positive price stops here
        /// with an error, and the post chosen remains stored in postToBoost.
        /// </summary>
        private async Task InitiateBoostTop(Post post)
        {
            try
            {
                var config = await UserService.GetBoostTopConfigAsync();
                boostPrice = config.Price;
                boostExpiryDays = config.ExpiryDays;
                
                postToBoost = post;

                if (boostPrice <= 0)
                {
                    Snackbar.Add("Unable to fetch Boost configuration.", Severity.Error);
                    return;
                }

                var options = new
                {
                    key = "YOUR_RAZORPAY_KEY_ID", // Test Key
                    amount = (long)(boostPrice * 100), // Paise
                    currency = "INR",
                    name = "Boost Post",
                    description = "Boost Post to Top",
                    image = "https://your-logo-url.com/logo.png",
                    prefill = new { name = currentUser!.Name, email = currentUser.Email, contact = currentUser.Phone ?? "" },
                    theme = new { color = "#3B82F6" }
                };

                // Calls back into OnBoostTopPaymentSuccess, which reads postToBoost and boostPrice
                // set above, so these fields must not change between the two calls.
                await JSRuntime.InvokeVoidAsync("openRazorpay", options, objRef, "OnBoostTopPaymentSuccess");
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error launching payment: {ex.Message}", Severity.Error);
            }
        }

        [JSInvokable]
        public async Task OnBoostTopPaymentSuccess(string paymentId)
        {
            // A callback that arrives with no pending boost does nothing, which also covers a
            // second call after a completed boost.
            if (postToBoost == null) return;

            try
            {
                var paymentRecord = new PaymentModel
                {
                    UserId = currentUser!.Id,
                    Email = currentUser.Email,
                    Title = "Boost Post to Top",
                    Amount = boostPrice,
                    PaymentID = paymentId,
                    Method = "Razorpay"
                };
                // The payment is recorded before the post is copied, so a later failure still
                // leaves the payment on record.
                await UserService.CreatePaymentRecordAsync(paymentRecord);

                var newPost = new Post 
                {
                    Title = postToBoost.Title,
                    Description = postToBoost.Description,
                    Price = postToBoost.Price,
                    Location = postToBoost.Location,
                    CategoryId = postToBoost.CategoryId,
                    CategoryName = postToBoost.CategoryName,
                    UserId = postToBoost.UserId,
                    UserName = postToBoost.UserName,
                    IsFeatured = postToBoost.IsFeatured,
                    VerifyStatus = postToBoost.VerifyStatus,
                    Type = postToBoost.Type,
                    Filter1 = postToBoost.Filter1, Filter2 = postToBoost.Filter2, Filter3 = postToBoost.Filter3,
                    Filter4 = postToBoost.Filter4, Filter5 = postToBoost.Filter5,
                    ImageUrls = postToBoost.ImageUrls
                };
                 
                 var createdPost = await PostService.CreatePostAsync(newPost); 
                 await UserService.IncrementPostCountAsync(currentUser!.Id);

                 // Keeps the images because the new copy points at the same ImageUrls.
                 await PostService.DeletePostAsync(postToBoost.Id, deleteImages: false);
                 await UserService.DecrementPostCountAsync(currentUser!.Id);
                 
                 myPosts.Remove(postToBoost);
                 
                 if (createdPost != null)
                 {
                     myPosts.Insert(0, createdPost);
                 }
                 else
                 {
                     myPosts = await PostService.GetUserPostsAsync(currentUser.Id, 30); 
                 }
                 
                 // The pending boost is cleared only on success; after an exception it stays set.
                 postToBoost = null;
                 Snackbar.Add("Post Boosted to Top Successfully!", Severity.Success);
                 StateHasChanged();
            }
            catch (Exception ex)
            {
                Snackbar.Add($"Error processing boost: {ex.Message}", Severity.Error);
            }
        }
    }
}
