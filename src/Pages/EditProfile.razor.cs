/*
 * Renders a profile form for the signed-in user and saves changes through the user service.
 * OnInitialized reads the current user and copies the stored name into a private form model, or
 * sends the visitor to the login page. The render tree shows a loading message until that user is
 * set, then an EditForm whose fields bind to the model. A valid submit runs HandleValidSubmit,
 * which saves a changed name, checks and saves an optional new password, and reports through
 * errorMessage and isSaving, which the form reads on its next render.
 */
using TalleZa.Shared.Model;
using TalleZa.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace TalleZa.Shared.Pages
{
    [Route("/edit-profile")]
    public class EditProfile : ComponentBase
    {
        /// <summary>
        /// Shared styling for every input and label that BuildField emits, so all four fields look
        /// alike.
        /// </summary>
        private const string InputClass = "w-full px-4 py-2 border-1 border-gray-300 dark:border-gray-600 rounded-lg focus:ring-2 focus:ring-blue-500 dark:bg-gray-700 dark:text-white";
        private const string LabelClass = "block text-sm font-medium text-gray-700 dark:text-gray-300 mb-1";

        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private IUserService UserService { get; set; } = null!;
        [Inject] private ISnackbar Snackbar { get; set; } = null!;

        /// <summary>
        /// Null until OnInitialized finds a signed-in user. BuildRenderTree uses it to choose
        /// between the loading message and the form, and HandleValidSubmit uses its Id and Name.
        /// </summary>
        private User? currentUser;
        private EditProfileModel model = new();
        /// <summary>
        /// Set by HandleValidSubmit and shown above the buttons when non-empty; cleared at the
        /// start of each submit.
        /// </summary>
        private string errorMessage = "";
        /// <summary>
        /// True while a submit is running; it disables the submit button and swaps its label for a
        /// spinner.
        /// </summary>
        private bool isSaving = false;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "min-h-screen bg-gray-50 dark:bg-gray-900 mt-8 md:pt-12 px-4 pb-14 sm:px-6 lg:px-8");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "max-w-md mx-auto bg-gray-50 dark:bg-gray-800 rounded-xl shadow-md p-8 border-1 border-gray-200 dark:border-gray-700");
            builder.AddMarkupContent(4, "<h2 class=\"text-2xl font-bold text-gray-900 dark:text-white mb-6 text-center\">Edit Profile</h2>");

            // Stays true after the redirect to login as well, so a visitor with no user sees only
            // the loading text.
            if (currentUser == null)
            {
                builder.AddMarkupContent(5, "<div class=\"text-center\"><p class=\"text-gray-500 mb-4\">Loading user data...</p><div class=\"animate-spin rounded-full h-8 w-8 border-b-2 border-blue-600 mx-auto\"></div></div>");
            }
            else
            {
                builder.OpenComponent<EditForm>(6);
                builder.AddComponentParameter(7, nameof(EditForm.Model), model);
                // Runs only after the DataAnnotations checks pass, which here means only that Name
                // is not empty.
                builder.AddComponentParameter(8, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                // The form context is ignored and the method group becomes the RenderFragment, so
                // every render of the form calls BuildFormContent and reads the current model,
                // errorMessage and isSaving.
                builder.AddComponentParameter(9, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            // Each BuildField call gets its own region because the helper reuses sequence numbers
            // 0 to 13; the region keeps them from clashing with this method's numbers and with the
            // other fields.
            builder.OpenRegion(1);
            BuildField(builder, "Display Name", null, model.Name, value => model.Name = value, () => model.Name);
            builder.CloseRegion();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "border-t border-gray-200 dark:border-gray-700 my-6 pt-6");
            builder.AddMarkupContent(4, "<h3 class=\"text-lg font-medium text-gray-900 dark:text-white mb-4\">Change Password</h3>");
            builder.AddMarkupContent(5, "<p class=\"text-sm text-gray-500 mb-4\">Leave blank if you don't want to change your password.</p>");

            builder.OpenRegion(6);
            BuildField(builder, "Current Password (Required to change)", "password", model.OldPassword, value => model.OldPassword = value, () => model.OldPassword);
            builder.CloseRegion();

            builder.OpenRegion(7);
            BuildField(builder, "New Password", "password", model.NewPassword, value => model.NewPassword = value, () => model.NewPassword);
            builder.CloseRegion();

            builder.OpenRegion(8);
            BuildField(builder, "Confirm New Password", "password", model.ConfirmPassword, value => model.ConfirmPassword = value, () => model.ConfirmPassword);
            builder.CloseRegion();

            builder.CloseElement();

            // An empty string means no error, so the banner is left out.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "bg-red-100 border border-red-400 text-red-700 px-4 py-3 rounded relative mb-4");
                builder.AddContent(11, errorMessage);
                builder.CloseElement();
            }

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flex gap-4");

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "submit");
            // Blazor omits the disabled attribute when the value is false, so the button is
            // enabled whenever no save is running.
            builder.AddAttribute(16, "disabled", isSaving);
            builder.AddAttribute(17, "class", "flex-1 bg-blue-600 text-white py-3 rounded-lg font-bold hover:bg-blue-700 transition flex justify-center items-center");
            if (isSaving)
            {
                builder.AddMarkupContent(18, "<div class=\"animate-spin rounded-full h-5 w-5 border-b-2 border-white mr-2\"></div><span>Saving...</span>");
            }
            else
            {
                builder.AddMarkupContent(19, "<span>Save Changes</span>");
            }
            builder.CloseElement();

            builder.AddMarkupContent(20, "<a href=\"/profile\" class=\"flex-1 bg-gray-200 dark:bg-gray-700 text-gray-800 dark:text-gray-200 py-3 rounded-lg font-bold hover:bg-gray-300 dark:hover:bg-gray-600 transition text-center\">Cancel</a>");

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one labelled input with its validation message. value and setValue give two-way
        /// binding to a model property, and field names that same property so the EditContext and
        /// the ValidationMessage can track it. A null type leaves a plain text box, while
        /// "password" masks the input.
        /// </summary>
        private void BuildField(RenderTreeBuilder builder, string label, string? type, string value, Action<string> setValue, Expression<Func<string>> field)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-4");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", LabelClass);
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenComponent<InputText>(5);
            if (type != null)
            {
                builder.AddComponentParameter(6, "type", type);
            }
            builder.AddComponentParameter(7, "class", InputClass);
            builder.AddComponentParameter(8, nameof(InputText.Value), value);
            // Passing this as the receiver makes the component re-render after each value change.
            builder.AddComponentParameter(9, nameof(InputText.ValueChanged), EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(10, nameof(InputText.ValueExpression), field);
            builder.CloseComponent();

            builder.OpenComponent<ValidationMessage<string>>(11);
            builder.AddComponentParameter(12, nameof(ValidationMessage<string>.For), field);
            builder.AddAttribute(13, "class", "text-red-500 text-sm mt-1");
            builder.CloseComponent();

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // CurrentUser is read once. With no signed-in user the page redirects and leaves
            // model.Name empty and currentUser null.
            currentUser = UserService.CurrentUser;
            if (currentUser == null)
            {
                Navigation.NavigateTo("/login");
                return;
            }

            // Seeds the form with the stored name so HandleValidSubmit can tell whether it
            // changed.
            model.Name = currentUser.Name;
        }

        /// <summary>
        /// Saves a changed name first, then checks and saves a new password if one was typed. A
        /// failed check sets errorMessage and returns early without navigating. The snackbar and
        /// the move to /profile happen only when no check fails and nothing throws.
        /// </summary>
        private async Task HandleValidSubmit()
        {
            errorMessage = "";
            isSaving = true;

            try
            {
                if (currentUser == null) return;

                // Update Name if changed
                if (model.Name != currentUser.Name)
                {
                    // The name update is sent before any password check, so a password rejected
                    // below does not undo it.
                    await UserService.UpdateProfileAsync(currentUser.Id, model.Name);
                }

                // Update Password if provided
                if (!string.IsNullOrEmpty(model.NewPassword))
                {
                    // Validation: Need old password and match
                    if (string.IsNullOrEmpty(model.OldPassword))
                    {
                        errorMessage = "Current password is required to set a new password.";
                        isSaving = false;
                        return;
                    }
                    // Counts characters, so a 7-character value such as "abc1234" is rejected and
                    // an 8-character one passes.
                    if (model.NewPassword.Length < 8)
                    {
                        errorMessage = "Password must be at least 8 characters.";
                        isSaving = false;
                        return;
                    }
                    if (model.NewPassword != model.ConfirmPassword)
                    {
                        errorMessage = "New passwords do not match.";
                        isSaving = false;
                        return;
                    }

                    // Any exception thrown here, such as one for a wrong current password, is
                    // handled by the catch block below.
                    await UserService.UpdatePasswordAsync(currentUser.Id, model.NewPassword, model.OldPassword);
                }

                Snackbar.Add("Profile updated successfully!", Severity.Success);
                Navigation.NavigateTo("/profile");
            }
            catch (Exception ex)
            {
                errorMessage = "Error updating profile: " + ex.Message;
                // Messages that mention invalid credentials or a 401 status are replaced by a
                // shorter text about the current password. Any other message is shown after the
                // prefix.
                if (ex.Message.Contains("Invalid credentials") || ex.Message.Contains("401"))
                {
                    errorMessage = "Incorrect current password.";
                }
            }
            finally
            {
                // Runs on every path, including the early returns, so the button is enabled again
                // after any outcome.
                isSaving = false;
            }
        }

        /// <summary>
        /// Form state bound by BuildField. Only Name carries a validation attribute. The password
        /// rules are checked by hand in HandleValidSubmit, so blank password fields pass form
        /// validation.
        /// </summary>
        private class EditProfileModel
        {
            [Required]
            public string Name { get; set; } = "";
            
            public string OldPassword { get; set; } = "";
            public string NewPassword { get; set; } = "";
            public string ConfirmPassword { get; set; } = "";
        }
    }
}
