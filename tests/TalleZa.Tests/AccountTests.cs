using TalleZa.Shared.Model;

namespace TalleZa.Tests;

public class AccountTests
{
    [Fact]
    public async Task J05_Register_CreatesProfileAndSignsIn_UsedEmailRefused()
    {
        var backend = new Backend();

        var user = await backend.Users.RegisterAsync(new User { Name = "Asha", Email = "asha@example.com", Password = "secret123", Phone = "9876543210" });

        Assert.Equal("Asha", backend.Users.CurrentUser!.Name);
        Assert.Equal(MembershipType.Free, user!.Membership);
        Assert.Equal("9876543210", (await backend.Users.GetUserAsync(user.Id))!.Phone);
        var used = await Assert.ThrowsAsync<Appwrite.AppwriteException>(() =>
            backend.Users.RegisterAsync(new User { Name = "Other", Email = "asha@example.com", Password = "another123" }));
        Assert.Equal(409, used.Code);
    }

    [Fact]
    public async Task J06_Login_RightPairSignsIn_WrongPasswordRefused()
    {
        var backend = new Backend();
        await backend.Users.RegisterAsync(new User { Name = "Ravi", Email = "ravi@example.com", Password = "secret123" });
        await backend.Users.LogoutAsync();

        Assert.Null(await backend.Users.LoginAsync("ravi@example.com", "wrong-pass"));
        Assert.Null(backend.Users.CurrentUser);
        var user = await backend.Users.LoginAsync("ravi@example.com", "secret123");
        Assert.Equal("Ravi", user!.Name);
    }
}
