using Bunit;
using TalleZa.Shared.Pages;

namespace TalleZa.Tests;

public class MiscPageTests
{
    [Fact]
    public void J22_Assistant_OpensAnswersByKeyword_BlankNotSent()
    {
        using var site = new Site();
        var page = site.Render<AIChatbot>();
        page.Find("button").Click();
        var input = page.Find("input[placeholder='Ask me anything...']");

        input.Input("   ");
        input.KeyPress(Key.Enter);
        Assert.Empty(page.FindAll("div.justify-end"));

        page.Find("input[placeholder='Ask me anything...']").Input("How do I upgrade?");
        page.Find("input[placeholder='Ask me anything...']").KeyPress(Key.Enter);
        page.WaitForAssertion(() => Assert.Contains("Our Premium plan allows you to post up to 10 items", page.Markup), TimeSpan.FromSeconds(3));
        Assert.Equal("How do I upgrade?", page.Find("div.justify-end").TextContent);
    }

    [Fact]
    public void J23_PrivacyPolicyAndTermsOfUse_Render()
    {
        using var site = new Site();
        Assert.Contains("Privacy Policy", site.Render<PrivacyPolicy>().Markup);
        Assert.Contains("Terms of Use", site.Render<TermsOfUse>().Markup);
    }
}
