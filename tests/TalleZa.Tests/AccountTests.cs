using Bunit;
using TalleZa.Shared.Model;
using TalleZa.Shared.Pages;
using TalleZa.Shared.Services;

namespace TalleZa.Tests;

public class AccountTests
{
    [Fact]
    public async Task J05_Register_RefusesBadFields_ThenSignsInAndGoesHome()
    {
        // The first account exists only so that the later duplicate address is refused, and
        // logging out lets Register render for a guest.
        using var site = new Site();
        await site.SignUpAsync("Taken", "taken@example.com");
        await site.Users.LogoutAsync();
        site.Navigation.NavigateTo("/register");
        var page = site.Render<Register>();
        // Submits the form and waits up to Site.SignInWait for the message to appear.
        void Refused(string message)
        {
            page.Find("button.w-full").Click();
            page.WaitForAssertion(() => Assert.Contains(message, page.Markup), Site.SignInWait);
        }

        // Each step fixes only the field that was just refused, so the order follows the page's
        // own checks. At the phone step the password is still "short" and terms are unticked, yet
        // the phone message comes first, so phone is checked before terms and length, and the
        // duplicate address last.
        Refused("Please fill in all fields.");
        page.Find("#name").Change("Asha");
        page.Find("#email-address").Change("taken@example.com");
        page.Find("#password").Change("short");
        page.Find("#phone").Change("12345");
        Refused("Please enter a valid 10-digit phone number.");
        page.Find("#phone").Change("9876543210");
        Refused("You must agree to the Terms of Use and Privacy Policy.");
        page.Find("#terms").Change(true);
        Refused("Password must be at least 8 characters.");
        page.Find("#password").Change("secret123");
        Refused("A user with the same email already exists.");

        page.Find("#email-address").Change("asha@example.com");
        page.Find("button.w-full").Click();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", site.Navigation.Uri), Site.SignInWait);
        Assert.Equal("Asha", site.Users.CurrentUser!.Name);
        Assert.Contains("Account created successfully!", site.Snackbars);
    }

    [Fact]
    public async Task J06_Login_WrongPairRefused_RememberMeSavesAndPrefills_ReturnUrlFollowed()
    {
        using var site = new Site();
        await site.SignUpAsync("Ravi");
        await site.Users.LogoutAsync();
        // The escaped returnUrl %2Fchat decodes to /chat, which the successful sign-in must follow
        // instead of going home.
        site.Navigation.NavigateTo("/login?returnUrl=%2Fchat");
        var page = site.Render<Login>();

        page.Find("#email-address").Change("ravi@example.com");
        page.Find("#password").Change("wrong-pass");
        page.Find("button.w-full").Click();
        page.WaitForAssertion(() => Assert.Contains("Invalid login attempt.", page.Markup), Site.SignInWait);

        page.Find("#password").Change("secret123");
        page.Find("#remember-me").Change(true);
        page.Find("button.w-full").Click();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/chat", site.Navigation.Uri), Site.SignInWait);
        // Remember-me was ticked, so the exact pair that signed in is saved, and only on the
        // successful attempt.
        Assert.Equal(("ravi@example.com", "secret123"), site.Credentials.Saved);

        // A fresh render of Login reads the saved pair back: the address is prefilled and
        // remember-me comes up checked.
        var again = site.Render<Login>();
        Assert.Equal("ravi@example.com", again.Find("#email-address").GetAttribute("value"));
        Assert.True(again.Find("#remember-me").HasAttribute("checked"));
    }

    [Fact]
    public async Task J07_ForgotPassword_UnknownRefused_CodeAndNewPasswordSignIn_NewPasswordWorks()
    {
        using var site = new Site();
        await site.SignUpAsync("Ravi");
        await site.Users.LogoutAsync();
        site.Navigation.NavigateTo("/forgot-password");
        var page = site.Render<ForgotPassword>();

        // An unknown address gets the same next step as a known one, but no code, and any code is refused.
        page.Find("#email").Change("nobody@example.com");
        page.Press("Send Code");
        page.WaitForAssertion(() => Assert.NotNull(page.Find("#code")));
        // No mail may be sent for an unknown address even though the page moved on to the code
        // step.
        Assert.Empty(Appwrite.Mail.Sent);
        page.Find("#code").Change("123456");
        page.Find("#newPassword").Change("brandnew1");
        page.Press("Reset");
        page.WaitForAssertion(() => Assert.Contains("Verification failed or Code expired.", page.Markup));
        // Goes back to the address step; the code and password fields are filled again for the
        // real account.
        page.Press("Change Email");
        page.Find("#email").Change("ravi@example.com");
        page.Press("Send Code");
        page.WaitForAssertion(() => Assert.NotNull(page.Find("#code")));
        // Exactly one mail in total, which also proves the unknown address sent none.
        var (to, code) = Assert.Single(Appwrite.Mail.Sent);
        Assert.Equal("ravi@example.com", to);
        Assert.Matches("^[0-9]{6}$", code);

        page.Find("#code").Change(code);
        page.Find("#newPassword").Change("brandnew1");
        page.Press("Reset");
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", site.Navigation.Uri));
        Assert.Equal("Ravi", site.Users.CurrentUser!.Name);
        await site.Users.LogoutAsync();
        // After the reset the old password gives null rather than throwing, and the new one signs
        // in.
        Assert.Null(await site.Users.LoginAsync("ravi@example.com", "secret123"));
        Assert.NotNull(await site.Users.LoginAsync("ravi@example.com", "brandnew1"));
    }

    [Fact]
    public async Task ForgotPassword_RefusesShortPassword_WrongCode_ACodeUsedTwice_AndWhatThePasswordFunctionRefuses()
    {
        using var site = new Site();
        var user = await site.SignUpAsync("Ravi");
        await site.Users.LogoutAsync();
        var page = site.Render<ForgotPassword>();
        page.Find("#email").Change("ravi@example.com");
        page.Press("Send Code");
        page.WaitForAssertion(() => Assert.NotNull(page.Find("#code")));
        var code = Appwrite.Mail.Sent.Last().Code;

        page.Find("#code").Change(code);
        page.Find("#newPassword").Change("short");
        page.Press("Reset");
        // No wait here: the length check is expected on the same render, before any code is
        // checked.
        Assert.Contains("Password must be at least 8 characters.", page.Markup);
        // Picks a code that cannot be the mailed one: if the mailed code is 000000 it enters
        // 111111, otherwise 000000.
        page.Find("#code").Change(code == "000000" ? "111111" : "000000");
        page.Find("#newPassword").Change("brandnew1");
        page.Press("Reset");
        page.WaitForAssertion(() => Assert.Contains("Verification failed or Code expired.", page.Markup));
        // A failed verification leaves nobody signed in.
        Assert.Null(site.Users.CurrentUser);

        // The refused attempts did not use up the mailed code, so it signs in once, but a second
        // use of the same code throws.
        await site.Users.LoginWithOtpAsync(user.Id, code);
        await Assert.ThrowsAsync<Appwrite.AppwriteException>(() => site.Users.LoginWithOtpAsync(user.Id, code));
        // xUnit's ThrowsAsync needs the exact type, so the service must throw a plain Exception
        // when the password function reports no such user.
        await Assert.ThrowsAsync<Exception>(() => site.Users.UpdatePasswordAsync("nobody", "brandnew1"));
    }

    [Fact]
    public async Task J21_EditProfile_ChangesName_PasswordNeedsCurrentLengthMatchAndTheRightCurrent()
    {
        using var site = new Site();
        var user = await site.SignUpAsync("Ravi");
        var page = site.Render<EditProfile>();
        var passwords = page.FindAll("input[type=password]");
        void Submit(string message)
        {
            page.Find("form").Submit();
            page.WaitForAssertion(() => Assert.Contains(message, page.Markup), Site.SignInWait);
        }

        // The only non-password input is the name, and the password inputs are current, new and
        // confirm, in that order.
        page.Find("input:not([type=password])").Change("Ravi Kumar");
        page.FindAll("input[type=password]")[1].Change("brandnew1");
        Submit("Current password is required to set a new password.");
        // The name is saved even though the password part of that same submit was refused.
        Assert.Equal("Ravi Kumar", (await site.Users.GetUserAsync(user.Id))!.Name);
        page.FindAll("input[type=password]")[0].Change("secret123");
        page.FindAll("input[type=password]")[1].Change("short");
        // With the current password present, the checks go length first, then match, then whether
        // the current password is right.
        Submit("Password must be at least 8 characters.");
        page.FindAll("input[type=password]")[1].Change("brandnew1");
        page.FindAll("input[type=password]")[2].Change("different1");
        Submit("New passwords do not match.");
        page.FindAll("input[type=password]")[0].Change("not-mine-1");
        page.FindAll("input[type=password]")[2].Change("brandnew1");
        Submit("Incorrect current password.");

        page.FindAll("input[type=password]")[0].Change("secret123");
        page.Find("form").Submit();
        // A full success returns to /profile, with the new name on the signed-in user and the new
        // password working.
        page.WaitForAssertion(() => Assert.Equal("http://localhost/profile", site.Navigation.Uri));
        Assert.Equal("Ravi Kumar", site.Users.CurrentUser!.Name);
        await site.Users.LogoutAsync();
        Assert.NotNull(await site.Users.LoginAsync("ravi@example.com", "brandnew1"));
    }

    [Fact]
    public async Task PlanLimit_FreeUserCanPostUnderThreeNotAtThree_PremiumUnderTen()
    {
        using var site = new Site();
        var user = await site.SignUpAsync("Ravi");
        // Three posts is the free limit: two still allow another, the third does not, premium
        // allows it again, and an unknown user id is refused.
        await site.Users.IncrementPostCountAsync(user.Id);
        await site.Users.IncrementPostCountAsync(user.Id);
        Assert.True(await site.Users.CanCreatePostAsync(user.Id));

        await site.Users.IncrementPostCountAsync(user.Id);
        Assert.False(await site.Users.CanCreatePostAsync(user.Id));
        await site.Users.UpgradeMembershipAsync(user.Id);
        Assert.True(await site.Users.CanCreatePostAsync(user.Id));
        Assert.False(await site.Users.CanCreatePostAsync("nobody"));
    }

    /// <summary>
    /// Answer is called when sign-in runs, not when it is set, so it can read a code that was
    /// mailed after the setup.
    /// </summary>
    private class CallbackSignIn : IWebAuthService
    {
        public Func<string> Answer { get; set; } = () => "";
        public Task<string> AuthenticateAsync(string url, string callbackScheme) => Task.FromResult(Answer());
    }

    [Fact]
    public async Task J29_GoogleSignIn_StandInSignsNobodyIn_ACallbackWithSecretCreatesTheProfile()
    {
        using (var site = new Site())
            Assert.Null(await site.Users.LoginWithGoogleAsync());

        var google = new CallbackSignIn();
        using var withGoogle = new Site(google);
        // Creates the account and mails it a code; the callback carries that code as its secret
        // together with the userId.
        await withGoogle.Appwrite.Account.Create("g1", "gita@example.com", "google-only", "Gita");
        await withGoogle.Appwrite.Account.CreateEmailToken("g1", "gita@example.com");
        google.Answer = () => $"rlxauth://auth?userId=g1&secret={Appwrite.Mail.Sent.Last().Code}";

        var user = await withGoogle.Users.LoginWithGoogleAsync();

        // Google sign-in makes a Free profile that takes its name and address from the account.
        Assert.Equal(("g1", "Gita", MembershipType.Free), (user!.Id, user.Name, user.Membership));
        Assert.Equal("gita@example.com", (await withGoogle.Users.GetUserAsync("g1"))!.Email);
    }

    /// <summary>
    /// Seeds only the profile document, with no account, so each case creates the account under the
    /// same id "prem".
    /// </summary>
    private static Site SiteWithPremium(string expiry) => new(documents: new()
    {
        ["users"] = new object[]
        {
            new Dictionary<string, object> { ["$id"] = "prem", ["Name"] = "Priya", ["Email"] = "priya@example.com", ["Membership"] = "Premium", ["MembershipExpiry"] = expiry, ["PostsThisMonth"] = 0 }
        }
    });

    [Fact]
    public async Task J30_ExpiredPremium_OneTimeCodeSignInDowngradesToFree_UnexpiredStays()
    {
        // Expiry yesterday must downgrade to Free, and tomorrow must stay Premium. Both the
        // returned user and the stored profile are checked, so the downgrade has to be saved.
        foreach (var (expiry, expected) in new[] { (DateTime.UtcNow.AddDays(-1), MembershipType.Free), (DateTime.UtcNow.AddDays(1), MembershipType.Premium) })
        {
            using var site = SiteWithPremium(expiry.ToString("O"));
            await site.Appwrite.Account.Create("prem", "priya@example.com", "secret123", "Priya");
            await site.Users.SendOneTimeCodeAsync("prem", "priya@example.com");

            var user = await site.Users.LoginWithOtpAsync("prem", Appwrite.Mail.Sent.Last().Code);

            Assert.Equal(expected, user!.Membership);
            Assert.Equal(expected, (await site.Users.GetUserAsync("prem"))!.Membership);
        }
    }

    [Fact]
    public async Task J31_SetUserPremium_PremiumForThirtyDays()
    {
        using var site = new Site();
        var user = await site.SignUpAsync("Ravi");

        await site.Users.SetUserPremiumAsync(user.Id);

        var stored = (await site.Users.GetUserAsync(user.Id))!;
        Assert.Equal(MembershipType.Premium, stored.Membership);
        // Expects a 30-day expiry, allowing 0.1 day (about 2.4 hours) on each side, against local
        // now.
        Assert.InRange(stored.MembershipExpiry!.Value, DateTime.Now.AddDays(29.9), DateTime.Now.AddDays(30.1));
        Assert.Equal(MembershipType.Premium, site.Users.CurrentUser!.Membership);
    }

    [Fact]
    public async Task J24_GetAllUsers_NewestFirst()
    {
        using var site = new Site();
        await site.SignUpAsync("First");
        await site.SignUpAsync("Second");

        // Expects Second, signed up later, to come before First.
        Assert.Equal(new[] { "Second", "First" }, (await site.Users.GetAllUsersAsync()).Select(u => u.Name));
    }
}
