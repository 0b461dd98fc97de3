/*
 * Renders a registration form and turns it into an account through the injected user service. The
 * four inputs and the country select each write back to a private field on their change event. The
 * button's click handler, HandleRegister, checks those fields in a fixed order, builds a user on
 * the free membership with no posts, and awaits registration. Success shows a snackbar and moves
 * to the home page. Any failure is stored in errorMessage, which the next render shows as an alert
 * between the fields and the consent checkbox. isLoading is raised for the duration of the call to
 * disable the button and swap its icon for a spinner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalleZa.Shared.Services;
using MudBlazor;

namespace TalleZa.Shared.Pages;

[Route("/register")]
public class Register : ComponentBase
{
    /// <summary>
    /// Only the email input uses this, adding focus and size classes. The other inputs spell out
    /// their own class strings, with rounded corners chosen by their position in the stack.
    /// </summary>
    private const string InputClass = "appearance-none relative block w-full px-3 py-2 border border-gray-300 placeholder-gray-500 text-gray-900 focus:outline-none focus:ring-blue-500 focus:border-blue-500";
    /// <summary>
    /// Shared by the sign-in link in the header and both links in the consent label.
    /// </summary>
    private const string LinkClass = "text-blue-600 hover:text-blue-500 dark:text-blue-400 dark:hover:text-blue-300";

    [Inject] private IUserService UserService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ISnackbar Snackbar { get; set; } = default!;

    /// <summary>
    /// Each string is overwritten by its input's change binder and read in HandleRegister. They
    /// start empty, so submitting an untouched form reports missing fields.
    /// </summary>
    private string name = "";
    private string email = "";
    private string password = "";
    /// <summary>
    /// Starts at +91, matching the first option, so the select and the stored prefix agree before
    /// the user picks anything.
    /// </summary>
    private string countryCode = "+91";
    private string phoneNumber = "";
    /// <summary>
    /// An empty string means no alert is rendered; any other text makes BuildRenderTree emit the
    /// red alert box.
    /// </summary>
    private string errorMessage = "";
    /// <summary>
    /// True only while RegisterAsync is awaited; both the button's disabled attribute and its icon
    /// read it.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// Set only by the checkbox binder; HandleRegister refuses to submit while it is false.
    /// </summary>
    private bool agreedToTerms = false;

    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can match frames between renders.
    /// They rise through the helpers in the order those are called: the fields use 5–78, the alert
    /// 79–84, consent 85–95 and the button 97–106. Because of this, the alert appearing or
    /// vanishing does not disturb the frames around it, and new elements need numbers that keep
    /// this order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "min-h-screen flex items-start justify-center bg-gray-50 dark:bg-gray-900 py-24 px-4 sm:px-6 lg:px-8");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "max-w-md w-full space-y-8 bg-gray-0 dark:bg-gray-700 p-8 rounded-2xl shadow-lg border-1 border-gray-100 dark:border-gray-700");
        // The heading and sign-in link go in as one static markup frame because nothing in them
        // changes between renders.
        builder.AddMarkupContent(4, "<div><h2 class=\"mt-4 text-center text-3xl font-extrabold text-gray-900 dark:text-white\">Create a new account</h2>"
            + "<p class=\"mt-2 text-center text-sm text-gray-600 dark:text-gray-400\">Already have an account? "
            + "<a href=\"/login\" class=\"font-medium " + LinkClass + "\">Sign in</a></p></div>");

        // The two card divs opened above stay open through the helper calls and are closed by the
        // last two CloseElement calls of this method.
        RenderFields(builder);

        // This appears only after HandleRegister stores a message; a submit that passes validation
        // clears it before calling the service.
        if (!string.IsNullOrEmpty(errorMessage))
        {
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "bg-red-100 border border-red-400 text-red-700 px-4 py-3 rounded relative");
            builder.AddAttribute(81, "role", "alert");
            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "block sm:inline");
            builder.AddContent(84, errorMessage);
            builder.CloseElement();
            builder.CloseElement();
        }

        RenderTermsConsent(builder);
        RenderSubmitButton(builder);

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFields(RenderTreeBuilder builder)
    {
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "mt-8 space-y-6");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "rounded-md shadow-sm -space-y-px");

        // Phone row: country code picker and number
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "flex -mt-px");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "w-[90px] flex-shrink-0 z-20");
        builder.AddMarkupContent(13, "<label for=\"country-code\" class=\"sr-only\">Country Code</label>");
        // The select's value is the dialling prefix kept in countryCode and later joined to the
        // phone number.
        builder.OpenElement(14, "select");
        builder.AddAttribute(15, "id", "country-code");
        builder.AddAttribute(16, "name", "country-code");
        builder.AddAttribute(17, "class", "appearance-none rounded-none relative block w-full px-3 py-2 border border-gray-300 bg-gray-50 placeholder-gray-500 text-gray-900 focus:outline-none focus:ring-blue-500 focus:border-blue-500 sm:text-sm");
        // This value attribute, the onchange binder and SetUpdatesAttributeName together are the
        // expanded form of a two-way bind. The binder writes the chosen option's value into
        // countryCode, and naming "value" tells the renderer that the event changes that
        // attribute, so the browser and the render tree stay in step.
        builder.AddAttribute(18, "value", BindConverter.FormatValue(countryCode));
        builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => countryCode = value, countryCode));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(20, "option");
        builder.AddAttribute(21, "value", "+91");
        builder.AddContent(22, "+91 IND");
        builder.CloseElement();
        builder.OpenElement(24, "option");
        builder.AddAttribute(25, "value", "+1");
        builder.AddContent(26, "+1 US");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "flex-1 min-w-0 z-10 relative");
        builder.AddMarkupContent(30, "<label for=\"phone\" class=\"sr-only\">Phone Number</label>");
        builder.OpenElement(31, "input");
        builder.AddAttribute(32, "id", "phone");
        builder.AddAttribute(33, "name", "phone");
        builder.AddAttribute(34, "type", "tel");
        // maxlength limits typing to ten characters in the browser but does not block letters or a
        // shorter number, so HandleRegister checks the length and digits again.
        builder.AddAttribute(35, "maxlength", "10");
        builder.AddAttribute(36, "required");
        builder.AddAttribute(37, "class", "appearance-none rounded-none relative block w-full px-3 py-2 border border-gray-300 placeholder-gray-500 text-gray-900 focus:outline-none focus:ring-blue-500 focus:border-blue-500 sm:text-sm");
        builder.AddAttribute(38, "placeholder", "Phone (10 digits)");
        builder.AddAttribute(39, "value", BindConverter.FormatValue(phoneNumber));
        builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => phoneNumber = value, phoneNumber));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(42, "div");
        builder.AddMarkupContent(43, "<label for=\"name\" class=\"sr-only\">Full Name</label>");
        builder.OpenElement(44, "input");
        builder.AddAttribute(45, "id", "name");
        builder.AddAttribute(46, "name", "name");
        builder.AddAttribute(47, "type", "text");
        builder.AddAttribute(48, "required");
        builder.AddAttribute(49, "class", "appearance-none rounded-t-md relative block w-full px-3 py-2 border border-gray-300 placeholder-gray-500 text-gray-900 focus:outline-none focus:ring-blue-500 focus:border-blue-500 focus:z-10 sm:text-sm");
        builder.AddAttribute(50, "placeholder", "Full Name");
        builder.AddAttribute(51, "value", BindConverter.FormatValue(name));
        builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => name = value, name));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(54, "div");
        builder.AddMarkupContent(55, "<label for=\"email-address\" class=\"sr-only\">Email address</label>");
        builder.OpenElement(56, "input");
        builder.AddAttribute(57, "id", "email-address");
        builder.AddAttribute(58, "name", "email");
        builder.AddAttribute(59, "type", "email");
        builder.AddAttribute(60, "autocomplete", "email");
        builder.AddAttribute(61, "required");
        builder.AddAttribute(62, "class", InputClass + " focus:z-10 sm:text-sm");
        builder.AddAttribute(63, "placeholder", "Email address");
        builder.AddAttribute(64, "value", BindConverter.FormatValue(email));
        builder.AddAttribute(65, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => email = value, email));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(67, "div");
        builder.AddMarkupContent(68, "<label for=\"password\" class=\"sr-only\">Password</label>");
        builder.OpenElement(69, "input");
        builder.AddAttribute(70, "id", "password");
        builder.AddAttribute(71, "name", "password");
        builder.AddAttribute(72, "type", "password");
        builder.AddAttribute(73, "autocomplete", "new-password");
        builder.AddAttribute(74, "required");
        builder.AddAttribute(75, "class", "appearance-none rounded-b-md relative block w-full px-3 py-2 border border-gray-300 placeholder-gray-500 text-gray-900 focus:outline-none focus:ring-blue-500 focus:border-blue-500 focus:z-10 sm:text-sm");
        builder.AddAttribute(76, "placeholder", "Password (min 8 characters)");
        builder.AddAttribute(77, "value", BindConverter.FormatValue(password));
        builder.AddAttribute(78, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => password = value, password));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderTermsConsent(RenderTreeBuilder builder)
    {
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "flex items-center");
        builder.OpenElement(87, "input");
        builder.AddAttribute(88, "id", "terms");
        builder.AddAttribute(89, "name", "terms");
        builder.AddAttribute(90, "type", "checkbox");
        builder.AddAttribute(91, "class", "h-4 w-4 text-blue-600 focus:ring-blue-500 border-gray-300 rounded");
        // The checkbox binds through "checked" rather than "value". A false bool leaves the
        // attribute off so the box renders unticked, and the binder parses the event back into a
        // bool for agreedToTerms.
        builder.AddAttribute(92, "checked", BindConverter.FormatValue(agreedToTerms));
        builder.AddAttribute(93, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => agreedToTerms = value, agreedToTerms));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(95, "<label for=\"terms\" class=\"ml-2 block text-sm text-gray-900 dark:text-gray-300\">"
            + "I agree to the <a href=\"/terms-of-use\" class=\"" + LinkClass + "\">Terms of Use</a>"
            + " and <a href=\"/privacy-policy\" class=\"" + LinkClass + "\">Privacy Policy</a></label>");
        builder.CloseElement();
    }

    private void RenderSubmitButton(RenderTreeBuilder builder)
    {
        builder.OpenElement(97, "div");
        builder.OpenElement(98, "button");
        // The button sits in no form element, so clicking it submits nothing by itself and only
        // runs HandleRegister. As an EventCallback on this component, it re-renders the page after
        // the handler's synchronous part and again when the handler finishes.
        builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRegister));
        // While registration is awaited the browser ignores further clicks; a false value drops
        // the attribute entirely.
        builder.AddAttribute(100, "disabled", isLoading);
        builder.AddAttribute(101, "class", "group relative w-full flex justify-center py-2 px-4 border border-transparent text-sm font-medium rounded-md text-white bg-blue-600 hover:bg-blue-700 focus:outline-none focus:ring-2 focus:ring-offset-2 focus:ring-blue-500 disabled:opacity-50");
        builder.OpenElement(102, "span");
        builder.AddAttribute(103, "class", "absolute left-0 inset-y-0 flex items-center pl-3");
        // The icon slot reads the same flag, so the spinner shows only during the await in
        // HandleRegister.
        if (isLoading)
        {
            builder.AddMarkupContent(104, "<div class=\"animate-spin rounded-full h-5 w-5 border-b-2 border-white\"></div>");
        }
        else
        {
            builder.AddMarkupContent(105, "<svg class=\"h-5 w-5 text-blue-500 group-hover:text-blue-400\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 20 20\" fill=\"currentColor\" aria-hidden=\"true\">"
                + "<path fill-rule=\"evenodd\" d=\"M10 2a4 4 0 00-4 4v1H5a1 1 0 00-.994.89l-1 9A1 1 0 004 18h12a1 1 0 001-1l-1-9A1 1 0 0015 7h-1V6a4 4 0 00-4-4zm2 5V6a2 2 0 10-4 0v1h4zm-6 3a1 1 0 112 0 1 1 0 01-2 0zm7-1a1 1 0 100 2 1 1 0 000-2z\" clip-rule=\"evenodd\"></path></svg>");
        }
        builder.CloseElement();
        // The newlines and spaces around the label are kept in the markup, and HTML collapses them
        // to single spaces.
        builder.AddMarkupContent(106, "\n                    Create Account\n                ");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Validation stops at the first failure, so only one message shows: missing fields first, then
    /// the phone number, then consent, then password length. For example, a complete form with
    /// phone "12345" and the box unticked reports the phone error, not the consent one. A rejected
    /// check returns before isLoading is touched, so the button stays enabled.
    /// </summary>
    private async Task HandleRegister()
    {
        // Validation
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(phoneNumber))
        {
            // IsNullOrWhiteSpace treats a value of only spaces as missing. The fields are not
            // trimmed, so surrounding spaces in a filled value are kept and sent.
            errorMessage = "Please fill in all fields.";
            return;
        }

        // Exactly ten characters, each an ASCII digit, so a sign or a space is refused.
        if (phoneNumber.Length != 10 || !phoneNumber.All(char.IsAsciiDigit))
        {
            errorMessage = "Please enter a valid 10-digit phone number.";
            return;
        }

        if (!agreedToTerms)
        {
            errorMessage = "You must agree to the Terms of Use and Privacy Policy.";
            return;
        }

        // Length counts UTF-16 characters. Because this check comes last, a short password is
        // reported only once the phone and consent are valid.
        if (password.Length < 8)
        {
            errorMessage = "Password must be at least 8 characters.";
            return;
        }

        try
        {
            // Set before the await so the render that happens when RegisterAsync first yields
            // shows a disabled button and spinner. Clearing errorMessage at the same time removes
            // any earlier alert.
            isLoading = true;
            errorMessage = "";

            // Phone is stored as the prefix, one space, then the ten digits; for example,
            // countryCode "+1" with phoneNumber "5551234567" gives "+1 5551234567". The password
            // is passed to the service as typed.
            var newUser = new Model.User 
            {
                Name = name,
                Email = email,
                Password = password,
                Phone = $"{countryCode} {phoneNumber}",
                Membership = Model.MembershipType.Free,
                PostsThisMonth = 0
            };

            // A non-null result counts as success. A null result and a thrown exception are the
            // two failure paths handled below.
            var result = await UserService.RegisterAsync(newUser);
            
            if (result != null)
            {
                // Success snackbar before redirecting
                Snackbar.Add("Account created successfully!", MudBlazor.Severity.Success);

                // forceLoad false moves within the running app without a full page reload, so the
                // app and its injected services are kept across the move.
                Navigation.NavigateTo("/", forceLoad: false); 
            }
            else
            {
                // The typed values stay in their fields, so the user can submit again without
                // re-entering them.
                errorMessage = "Registration failed. Please try again.";
            }
        }
        catch (Exception ex)
        {
            // Errors are told apart only by searching the exception message text. The 409 test
            // runs first, so a message containing both 409 and 401 gets the duplicate-email text.
            if (ex.Message.Contains("409"))
            {
                 errorMessage = "A user with the same email already exists.";
            }
            else if (ex.Message.Contains("authorized") || ex.Message.Contains("401"))
            {
                 // Tells the admin which collection's permissions to set
                 errorMessage = "Error saving user data. Check permissions for 'users' collection in Appwrite Console (create: any/guests).";
            }
            else
            {
                 // Any other failure shows the raw exception message to the user, while the line
                 // below writes the full exception, including its stack trace, to the console.
                 errorMessage = $"Registration Error: {ex.Message}";
            }
            // Log full exception for debugging
            Console.WriteLine(ex); 
        }
        finally
        {
            // Runs after success, a null result and exceptions alike, so the button is enabled
            // again. On the success path this happens after NavigateTo has already been called.
            isLoading = false;
        }
    }
}
