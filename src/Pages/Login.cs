/*
 * Renders a sign-in form by hand through a RenderTreeBuilder and handles the sign-in attempt. On
 * first load it fills the email and password from credential storage, and it ticks "Remember me"
 * when a saved email exists. HandleLogin passes the bound fields to the user service. On success
 * it saves or clears the stored credentials according to the checkbox, then goes to the ReturnUrl
 * query value if that resolves inside the app's base address, and otherwise to the root. A failure
 * only sets errorMessage, which appears above the button on the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalleZa.Shared.Services;

namespace TalleZa.Shared.Pages
{
    [Route("/login")]
    public class Login: ComponentBase
    {
        private const string LinkClass = "font-medium text-blue-600 hover:text-blue-500 dark:text-blue-400 dark:hover:text-blue-300";
        private const string FieldClass = "appearance-none rounded-none relative block w-full px-3 py-2 border border-gray-300 placeholder-gray-500 text-gray-900 focus:outline-none focus:ring-blue-500 focus:border-blue-500 focus:z-10 sm:text-sm";

        /// <summary>
        /// Filled from the "ReturnUrl" query string parameter; it is used only after
        /// TryGetLocalReturnUrl has resolved and checked it.
        /// </summary>
        [SupplyParameterFromQuery]
        public string? ReturnUrl { get; set; }

        [Inject] private ICredentialStorage CredentialStorage { get; set; } = null!;
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private IUserService UserService { get; set; } = null!;

        private string email = "";
        private string password = "";
        /// <summary>
        /// Starts false and becomes true in OnInitializedAsync when a saved email is found;
        /// HandleLogin reads it to choose between saving and clearing credentials.
        /// </summary>
        private bool rememberMe = false;
        private string errorMessage = "";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "min-h-screen flex items-start justify-center bg-gray-50 dark:bg-gray-900 py-24 px-4 sm:px-6 lg:px-8");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "max-w-md w-full space-y-8 bg-gray-0 dark:bg-gray-700 p-8 rounded-2xl shadow-lg border-1 border-gray-100 dark:border-gray-700");

            // Header
            builder.AddMarkupContent(4,
                "<div><h2 class=\"mt-4 text-center text-3xl font-extrabold text-gray-900 dark:text-white\">\r\n                Sign in to your account\r\n            </h2>\r\n" +
                $"            <p class=\"mt-2 text-center text-sm text-gray-600 dark:text-gray-400\">\r\n                Or <a href=\"/register\" class=\"{LinkClass}\">Create new account!</a></p></div>\r\n     \r\n        ");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "mt-8 space-y-6");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "rounded-md shadow-sm -space-y-px");

            // Email field
            builder.OpenElement(9, "div");
            builder.AddMarkupContent(10, "<label for=\"email-address\" class=\"sr-only\">Email address</label>\r\n                    ");
            builder.OpenElement(11, "input");
            builder.AddAttribute(12, "id", "email-address");
            builder.AddAttribute(13, "name", "email");
            builder.AddAttribute(14, "type", "email");
            builder.AddAttribute(15, "autocomplete", "email");
            builder.AddAttribute(16, "required");
            // Both inputs share the field styling, with a rounded top on the email and a rounded
            // bottom on the password, so the pair renders as one stacked block.
            builder.AddAttribute(17, "class", FieldClass + " rounded-t-md");
            builder.AddAttribute(18, "placeholder", "Email address (demo@example.com)");
            // Same hand-written two-way binding as @bind; values prefilled by OnInitializedAsync
            // appear here on the render after that method completes.
            builder.AddAttribute(19, "value", BindConverter.FormatValue(email));
            builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, value => email = value, email));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(21, "\r\n                ");

            // Password field
            builder.OpenElement(22, "div");
            builder.AddMarkupContent(23, "<label for=\"password\" class=\"sr-only\">Password</label>\r\n                    ");
            builder.OpenElement(24, "input");
            builder.AddAttribute(25, "id", "password");
            builder.AddAttribute(26, "name", "password");
            builder.AddAttribute(27, "type", "password");
            builder.AddAttribute(28, "autocomplete", "current-password");
            builder.AddAttribute(29, "required");
            builder.AddAttribute(30, "class", FieldClass + " rounded-b-md");
            builder.AddAttribute(31, "placeholder", "Password (password)");
            builder.AddAttribute(32, "value", BindConverter.FormatValue(password));
            builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, value => password = value, password));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(34, "\r\n            \r\n            ");

            // Remember me
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "flex items-center justify-between");
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "flex items-center");
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "id", "remember-me");
            builder.AddAttribute(41, "name", "remember-me");
            builder.AddAttribute(42, "type", "checkbox");
            builder.AddAttribute(43, "class", "h-4 w-4 text-blue-600 focus:ring-blue-500 border-gray-300 rounded");
            // For a bool, the binder turns the checkbox's change event into true or false, and
            // SetUpdatesAttributeName("checked") marks "checked" rather than "value" as the
            // attribute the event updates.
            builder.AddAttribute(44, "checked", BindConverter.FormatValue(rememberMe));
            builder.AddAttribute(45, "onchange", EventCallback.Factory.CreateBinder(this, value => rememberMe = value, rememberMe));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n                    ");
            builder.AddMarkupContent(47, "<label for=\"remember-me\" class=\"ml-2 block text-sm text-gray-900 dark:text-gray-300\">\r\n                        Remember me\r\n                    </label>");
            builder.CloseElement();
            builder.CloseElement();

            // Error
            if (!string.IsNullOrEmpty(errorMessage))
            {
                // Rendered only after a failed attempt sets errorMessage; nothing in this
                // component clears it again.
                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "text-red-500 text-sm text-center");
                builder.AddContent(50, errorMessage);
                builder.CloseElement();
            }

            // Sign-in button
            builder.OpenElement(51, "div");
            builder.OpenElement(52, "button");
            // Sign-in runs through this onclick callback, and the component re-renders once
            // HandleLogin completes.
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLogin));
            builder.AddAttribute(54, "type", "submit");
            builder.AddAttribute(55, "class", "group relative w-full flex justify-center py-2 px-4 border border-transparent text-sm font-medium rounded-md text-white bg-blue-600 hover:bg-blue-700 focus:outline-none focus:ring-2 focus:ring-offset-2 focus:ring-blue-500");
            builder.AddMarkupContent(56,
                "<span class=\"absolute left-0 inset-y-0 flex items-center pl-3\">" +
                "<svg class=\"h-5 w-5 text-blue-500 group-hover:text-blue-400\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" aria-hidden=\"true\">" +
                "<path fill-rule=\"evenodd\" d=\"M5 9V7a5 5 0 0110 0v2a2 2 0 012 2v5a2 2 0 01-2 2H5a2 2 0 01-2-2v-5a2 2 0 012-2zm8-2v2H7V7a3 3 0 016 0z\" clip-rule=\"evenodd\"></path></svg></span>" +
                "\r\n                    Sign in\r\n                ");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(57, "\r\n            \r\n            ");

            // Forgot password link
            builder.AddMarkupContent(58,
                $"<div class=\"flex items-center justify-between\"><div class=\"text-sm\"><a href=\"/forgot-password\" class=\"{LinkClass}\">\r\n                        Forgot your password?\r\n                    </a></div></div>");

            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// ComponentBase renders once before this await finishes, so the fields can briefly appear
        /// empty and then fill in on the following render. The pair is written by HandleLogin when
        /// Remember me is ticked and by ForgotPassword after a reset. An empty saved email leaves
        /// all three fields at their defaults, even if a password was stored.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var (savedEmail, savedPassword) = await CredentialStorage.GetCredentialsAsync();
            if (!string.IsNullOrEmpty(savedEmail))
            {
                email = savedEmail;
                password = savedPassword;
                rememberMe = true;
            }
        }

        /// <summary>
        /// No validation runs first, so empty fields go to LoginAsync as they are. On success the
        /// credential store is updated before navigation: a ticked box saves the current pair, and
        /// an unticked one clears any earlier pair.
        /// </summary>
        private async Task HandleLogin()
        {
            var user = await UserService.LoginAsync(email, password); 
            if (user != null)
            {
                if (rememberMe)
                {
                    await CredentialStorage.SaveCredentialsAsync(email, password);
                }
                else
                {
                    await CredentialStorage.ClearCredentialsAsync();
                }
                
                // Falls back to the root whenever ReturnUrl is missing or resolves outside the
                // base address.
                if (TryGetLocalReturnUrl(out var target))
                {
                    Navigation.NavigateTo(target, false);
                }
                else
                {
                    Navigation.NavigateTo("/", false);
                }
            }
            else
            {
                errorMessage = "Invalid login attempt.";
            }
        }

        /// <summary>
        /// Uses the same redirect rules as HandleLogin but never reads or writes the credential
        /// store, because no email or password is involved.
        /// </summary>
        private async Task HandleGoogleLogin()
        {
            var user = await UserService.LoginWithGoogleAsync();
            if (user != null)
            {
                if (TryGetLocalReturnUrl(out var target))
                {
                    Navigation.NavigateTo(target, false);
                }
                else
                {
                    Navigation.NavigateTo("/", false);
                }
            }
            else
            {
                errorMessage = "Google login failed.";
            }
        }

        /// <summary>
        /// Resolves ReturnUrl against NavigationManager.BaseUri and accepts it only if the absolute
        /// result still starts with the base, compared case-insensitively. With a base ending in
        /// /app/, "orders/5" resolves under /app/ and passes, while "/orders" resolves to the host
        /// root and fails. An absolute or protocol-relative URL on another host also fails the
        /// prefix test. On success, target holds the full absolute URI, which NavigateTo accepts.
        /// </summary>
        private bool TryGetLocalReturnUrl(out string target)
        {
            // Set before any check, so the out parameter is assigned on every false return.
            target = "";
            if (string.IsNullOrEmpty(ReturnUrl)
                || !Uri.TryCreate(Navigation.BaseUri, UriKind.Absolute, out var baseUri)
                || !Uri.TryCreate(baseUri, ReturnUrl, out var resolved)
                || !resolved.AbsoluteUri.StartsWith(baseUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            target = resolved.AbsoluteUri;
            return true;
        }
    }
}
