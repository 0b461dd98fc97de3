/*
 * Renders the assistant chat widget and the two policy pages. The widget is checked with the
 * default assistant, and then with FailsOnce registered as the IAIService, to show that a failed
 * answer lets the widget recover and answer the next question.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using TalleZa.Shared.Pages;
using TalleZa.Shared.Services;

namespace TalleZa.Tests;

public class MiscPageTests
{
    [Fact]
    public void J22_Assistant_OpensAnswersByKeyword_BlankNotSent()
    {
        using var site = new Site();
        var page = site.Render<AIChatbot>();
        // The first button opens the chat panel.
        page.Find("button").Click();
        var input = page.Find("input[placeholder='Ask me anything...']");

        input.Input("   ");
        input.KeyPress(Key.Enter);
        // A whitespace-only message is not sent, so no right-aligned user bubble (div.justify-end)
        // appears.
        Assert.Empty(page.FindAll("div.justify-end"));

        page.Find("input[placeholder='Ask me anything...']").Input("How do I upgrade?");
        page.Find("input[placeholder='Ask me anything...']").KeyPress(Key.Enter);
        // The answer can take a moment, so the wait is stretched to three seconds.
        page.WaitForAssertion(() => Assert.Contains("Our Premium plan allows you to post up to 10 items", page.Markup), TimeSpan.FromSeconds(3));
        Assert.Equal("How do I upgrade?", page.Find("div.justify-end").TextContent);

        // A failed call clears the typing dots and lets the next question through.
        using var offline = new Site();
        // FailsOnce is registered before rendering so that the widget gets it instead of the
        // default service.
        offline.Services.AddSingleton<IAIService>(new FailsOnce());
        var failing = offline.Render<AIChatbot>();
        failing.Find("button").Click();
        failing.Find("input[placeholder='Ask me anything...']").Input("How do I sell?");
        failing.Find("input[placeholder='Ask me anything...']").KeyPress(Key.Enter);
        // After the failure, the typing dots (.animate-bounce) must be gone.
        failing.WaitForAssertion(() => Assert.Empty(failing.FindAll(".animate-bounce")));
        failing.Find("input[placeholder='Ask me anything...']").Input("How do I upgrade?");
        failing.Find("input[placeholder='Ask me anything...']").KeyPress(Key.Enter);
        failing.WaitForAssertion(() => Assert.Contains("Our Premium plan allows you to post up to 10 items", failing.Markup), TimeSpan.FromSeconds(3));
    }

    /// <summary>An assistant whose first call fails, as on a network error; later calls get MockAIService's answers.</summary>
    private class FailsOnce : IAIService
    {
        /// <summary>
        /// This is set by the first call. Every later call is answered by a new MockAIService.
        /// </summary>
        private bool failed;

        public Task<string> AskAssistantAsync(string query)
        {
            if (failed) return new MockAIService().AskAssistantAsync(query);
            failed = true;
            // The exception is returned as a faulted task rather than thrown, so it surfaces only
            // when the caller awaits it.
            return Task.FromException<string>(new HttpRequestException("offline"));
        }
    }

    [Fact]
    public void J23_PrivacyPolicyAndTermsOfUse_Render()
    {
        using var site = new Site();
        Assert.Contains("Privacy Policy", site.Render<PrivacyPolicy>().Markup);
        Assert.Contains("Terms of Use", site.Render<TermsOfUse>().Markup);
    }
}
