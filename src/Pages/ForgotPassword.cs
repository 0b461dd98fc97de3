/*
 * Runs a two-step password reset page whose markup is built by hand through a RenderTreeBuilder
 * instead of Razor. In step 1 the user enters an email; SendCode looks up the user ID, asks the
 * user service to send a one-time code, and moves to step 2. In step 2 the user enters the code
 * and a new password; VerifyAndReset signs in with the code against the user ID kept from step 1,
 * sets the new password, stores the email and password in credential storage and navigates home.
 * The step, loading flag, error text and userId fields carry state between the two handlers and
 * the render.
 */
using TalleZa.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TalleZa.Shared.Pages
{
    [Route("/forgot-password")]
    public class ForgotPassword : ComponentBase
    {
        /// <summary>
        /// Shared by the label and input frames of each form field: LabelClass is spliced into raw
        /// label markup, and InputClass goes into each input's class attribute, with the code box
        /// appending centering and wide letter spacing.
        /// </summary>
        private const string LabelClass = "block text-sm font-medium text-gray-700 dark:text-gray-300 mb-1";
        private const string InputClass = "appearance-none block w-full px-3 py-2 border border-gray-300 dark:border-gray-600 rounded-lg shadow-sm placeholder-gray-400 focus:outline-none focus:ring-blue-500 focus:border-blue-500 sm:text-sm dark:bg-gray-700 dark:text-white";
        /// <summary>
        /// Raw HTML placed ahead of the button text while a request is pending; both buttons reuse
        /// it under their own sequence numbers.
        /// </summary>
        private const string SpinnerMarkup = "<span class=\"absolute left-0 inset-y-0 flex items-center pl-3\"><i class=\"fas fa-spinner fa-spin\"></i></span>\n                        ";

        [Inject] private ICredentialStorage CredentialStorage { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private IUserService UserService { get; set; } = null!;
        private bool isLoading;
        /// <summary>
        /// 1 shows the email form, and any other value shows the code and new-password form;
        /// SendCode sets it to 2 and the "Resend Code / Change Email" button sets it back to 1.
        /// </summary>
        private int step = 1;
        private string email = "";
        private string code = "";
        private string newPassword = "";
        /// <summary>
        /// While this is empty, no error box is rendered; each handler clears it just before its
        /// service calls and sets it on a validation failure or an exception.
        /// </summary>
        private string errorMessage = "";
        private string userId = ""; // Store ID from step 1

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers below are fixed per source position, as Blazor's diffing expects,
            // and the two step branches use separate ranges (17–33 and 34–67), so the diff can
            // tell which branch each frame came from when the step changes.
            var isFirstStep = step == 1;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "min-h-screen flex items-center justify-center bg-gray-50 dark:bg-gray-900 py-12 px-4 sm:px-6 lg:px-8");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "max-w-md w-full space-y-8 bg-gray-0 dark:bg-gray-700 p-8 rounded-2xl shadow-lg border-1 border-gray-100 dark:border-gray-700");

            // Header
            builder.OpenElement(4, "div");
            builder.OpenElement(5, "h2");
            builder.AddAttribute(6, "class", "mt-2 text-center text-3xl font-extrabold text-gray-900 dark:text-white");
            // Only the heading and subtitle text change with the step; the header frames around
            // them stay the same.
            builder.AddContent(7, isFirstStep ? "Reset Password" : "Verify Code");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\n            ");
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "mt-2 text-center text-sm text-gray-600 dark:text-gray-400");
            builder.AddContent(11, isFirstStep
                ? "Enter your email to receive a 6-digit verification code."
                : "Check your email and enter the code below.");
            builder.CloseElement();
            builder.CloseElement();

            // Error
            if (!string.IsNullOrEmpty(errorMessage))
            {
                // The next render after a handler clears errorMessage drops this box, because it
                // is emitted only while the text is non-empty.
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "bg-red-50 dark:bg-red-900/30 border border-red-200 dark:border-red-800 text-red-600 dark:text-red-400 px-4 py-3 rounded-lg text-sm text-center");
                builder.AddContent(14, errorMessage);
                builder.CloseElement();
            }

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "mt-8 space-y-6");

            if (isFirstStep)
            {
                // Email entry
                builder.OpenElement(17, "div");
                builder.AddMarkupContent(18, $"<label for=\"email\" class=\"{LabelClass}\">Email address</label>\n                    ");
                builder.OpenElement(19, "input");
                builder.AddAttribute(20, "id", "email");
                builder.AddAttribute(21, "type", "email");
                builder.AddAttribute(22, "required");
                builder.AddAttribute(23, "class", InputClass);
                builder.AddAttribute(24, "placeholder", "you@example.com");
                // This is a hand-written equivalent of @bind. The value attribute writes the field
                // out, and the onchange binder writes the browser's value back into email when the
                // input loses focus after an edit. SetUpdatesAttributeName tells the renderer that
                // this event changes "value", so its tracked attribute stays in step with what the
                // user typed.
                builder.AddAttribute(25, "value", BindConverter.FormatValue(email));
                builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => email = value, email));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(27, "button");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendCode));
                // Disabled while isLoading is true. ComponentBase renders when an async handler
                // first yields, so the button is already disabled and shows the spinner during the
                // awaited service call, which blocks a second click.
                builder.AddAttribute(29, "disabled", isLoading);
                builder.AddAttribute(30, "class", "group relative w-full flex justify-center py-2 px-4 border border-transparent text-sm font-medium rounded-lg text-white bg-blue-600 hover:bg-blue-700 focus:outline-none focus:ring-2 focus:ring-offset-2 focus:ring-blue-500 disabled:opacity-50 disabled:cursor-not-allowed");
                if (isLoading)
                {
                    builder.AddMarkupContent(31, SpinnerMarkup);
                    builder.AddMarkupContent(32, "<span>Sending...</span>");
                }
                else
                {
                    builder.AddMarkupContent(33, "<span>Send Code</span>");
                }
                builder.CloseElement();
            }
            else
            {
                // Code entry
                builder.OpenElement(34, "div");
                builder.AddMarkupContent(35, $"<label for=\"code\" class=\"{LabelClass}\">Verification Code</label>\n                    ");
                builder.OpenElement(36, "input");
                builder.AddAttribute(37, "id", "code");
                builder.AddAttribute(38, "type", "text");
                // maxlength only limits typing in the browser; VerifyAndReset checks only that the
                // code is non-empty before passing it on.
                builder.AddAttribute(39, "maxlength", "6");
                builder.AddAttribute(40, "required");
                builder.AddAttribute(41, "class", InputClass + " text-center tracking-widest text-lg");
                builder.AddAttribute(42, "placeholder", "123456");
                builder.AddAttribute(43, "value", BindConverter.FormatValue(code));
                builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, value => code = value, code));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                // New password entry
                builder.OpenElement(45, "div");
                builder.AddMarkupContent(46, $"<label for=\"newPassword\" class=\"{LabelClass}\">New Password</label>\n                    ");
                builder.OpenElement(47, "input");
                builder.AddAttribute(48, "id", "newPassword");
                builder.AddAttribute(49, "type", "password");
                builder.AddAttribute(50, "required");
                builder.AddAttribute(51, "class", InputClass);
                builder.AddAttribute(52, "placeholder", "Min 8 characters");
                builder.AddAttribute(53, "value", BindConverter.FormatValue(newPassword));
                builder.AddAttribute(54, "onchange", EventCallback.Factory.CreateBinder(this, value => newPassword = value, newPassword));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(55, "button");
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VerifyAndReset));
                builder.AddAttribute(57, "disabled", isLoading);
                builder.AddAttribute(58, "class", "group relative w-full flex justify-center py-2 px-4 border border-transparent text-sm font-medium rounded-lg text-white bg-green-600 hover:bg-green-700 focus:outline-none focus:ring-2 focus:ring-offset-2 focus:ring-green-500 disabled:opacity-50 disabled:cursor-not-allowed");
                if (isLoading)
                {
                    builder.AddMarkupContent(59, SpinnerMarkup);
                    builder.AddMarkupContent(60, "<span>Verifying...</span>");
                }
                else
                {
                    // "&amp;" is raw markup, so the button reads "Reset & Login".
                    builder.AddMarkupContent(61, "<span>Reset &amp; Login</span>");
                }
                builder.CloseElement();

                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "text-center mt-2");
                builder.OpenElement(64, "button");
                // Switches back to the email form without clearing the code or password fields.
                // The email stays filled in, and the next SendCode replaces userId.
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { step = 1; }));
                builder.AddAttribute(66, "class", "text-xs text-blue-500 hover:text-blue-700");
                builder.AddContent(67, "Resend Code / Change Email");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(68, "<div class=\"text-center mt-4\"><a href=\"/login\" class=\"font-medium text-blue-600 hover:text-blue-500\">Back to Login</a></div>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Handler for the step 1 button. Validation sets errorMessage and returns before isLoading
        /// changes, so an empty email never shows the spinner. Each call overwrites userId, so step
        /// 2 verifies against the latest lookup. An exception keeps the page on step 1 with the
        /// message, and finally clears isLoading on every path past validation.
        /// </summary>
        private async Task SendCode()
        {
            if (string.IsNullOrEmpty(email)) { errorMessage = "Please enter your email address."; return; }
            
            isLoading = true;
            errorMessage = "";
            
            try 
            {
                // 1. Look up User ID by Email
                userId = await UserService.GetUserIdByEmailAsync(email);
                
                // An unknown address gets the same next step as a known one, so the page doesn't
                // tell which addresses have accounts; no code is sent, and any code is refused.
                if (string.IsNullOrEmpty(userId))
                {
                    // This is the same transition as the known-address path; the finally block
                    // still runs after this return.
                    step = 2;
                    isLoading = false;
                    return;
                }

                // 2. Send Code
                await UserService.SendOneTimeCodeAsync(userId, email);
                // Reached only if sending did not throw; an exception skips this line and leaves
                // the page on step 1.
                step = 2;
            }
            catch (Exception ex)
            {
                errorMessage = $"Failed to send code. Please try again. {ex.Message}";
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Handler for the step 2 button. Checks run in order: first both fields must be non-empty,
        /// then the length. For example, the 7-character "abc1234" sets the length message and
        /// returns without calling any service. A null user, or an exception from any of the three
        /// awaited calls, keeps the form on step 2 with an error.
        /// </summary>
        private async Task VerifyAndReset()
        {
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(newPassword)) { errorMessage = "Please enter both code and new password."; return; }
            if (newPassword.Length < 8) { errorMessage = "Password must be at least 8 characters."; return; }

            isLoading = true;
            errorMessage = "";

            try
            {
                // 1. Verify Code & Login
                var user = await UserService.LoginWithOtpAsync(userId, code);
                
                // The code was checked against userId from SendCode, which is empty when the email
                // lookup found no account; the password update then uses the returned user's own
                // Id.
                if (user != null)
                {
                     // 2. Update Password
                    await UserService.UpdatePasswordAsync(user.Id, newPassword, null); 
                    
                    // 3. Save Credentials
                    await CredentialStorage.SaveCredentialsAsync(email, newPassword);

                    // forceLoad false keeps this a client-side navigation. By this point the step
                    // 1 email and the new password have been stored, the same pair that Login
                    // reads back to prefill its form.
                    Navigation.NavigateTo("/", false);
                }
                else
                {
                    errorMessage = "Verification failed or Code expired.";
                }
            }
            catch (Exception ex)
            {
                errorMessage = $"Verification failed or Code expired. {ex.Message}";
            }
            finally
            {
                isLoading = false;
            }
        }
    }
}
