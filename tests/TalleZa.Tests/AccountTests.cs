using Bunit;
using TalleZa.Shared.Model;
using TalleZa.Shared.Pages;

namespace TalleZa.Tests;

public class AccountTests
{
    [Fact]
    public async Task J05_Register_RefusesBadFields_ThenSignsInAndGoesHome()
    {
        using var site = new Site();
        await site.SignUpAsync("Taken", "taken@example.com");
        await site.Users.LogoutAsync();
        var page = site.Render<Register>();
        void Refused(string message)
        {
            page.Find("button.w-full").Click();
            page.WaitForAssertion(() => Assert.Contains(message, page.Markup));
        }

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
        Refused("already exists");

        page.Find("#email-address").Change("asha@example.com");
        page.Find("button.w-full").Click();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/", site.Navigation.Uri));
        Assert.Equal("Asha", site.Users.CurrentUser!.Name);
        Assert.Contains("Account created successfully!", site.Snackbars);
    }

    [Fact]
    public async Task J06_Login_WrongPairRefused_RememberMeSavesAndPrefills_ReturnUrlFollowed()
    {
        using var site = new Site();
        await site.SignUpAsync("Ravi");
        await site.Users.LogoutAsync();
        site.Navigation.NavigateTo("/login?returnUrl=%2Fchat");
        var page = site.Render<Login>();

        page.Find("#email-address").Change("ravi@example.com");
        page.Find("#password").Change("wrong-pass");
        page.Find("button.w-full").Click();
        page.WaitForAssertion(() => Assert.Contains("Invalid login attempt.", page.Markup));

        page.Find("#password").Change("secret123");
        page.Find("#remember-me").Change(true);
        page.Find("button.w-full").Click();
        page.WaitForAssertion(() => Assert.Equal("http://localhost/chat", site.Navigation.Uri));
        Assert.Equal(("ravi@example.com", "secret123"), site.Credentials.Saved);

        var again = site.Render<Login>();
        Assert.Equal("ravi@example.com", again.Find("#email-address").GetAttribute("value"));
        Assert.True(again.Find("#remember-me").HasAttribute("checked"));
    }
}
