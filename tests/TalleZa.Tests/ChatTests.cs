/*
 * Tests the chat page and chat service with a seller who lists a post and a buyer who writes about
 * it. BuyerAndSellerAsync signs up the buyer last, so the buyer is the signed-in user when the
 * page opens; each test disposes the site it returns. The page tests type into the text input,
 * wait for the scroller, conversation rows, snackbars and the dialogs of the render root, and then
 * check the stored state through the Chat and Complaints services. The service test checks which
 * conversation a message joins and what the polling queries return.
 */
using Bunit;
using TalleZa.Shared.Model;
using TalleZa.Shared.Pages;

namespace TalleZa.Tests;

public class ChatTests
{
    /// <summary>
    /// The seller is created first and owns the post, so the buyer, signed up last, is the one the
    /// chat page acts for.
    /// </summary>
    private static async Task<(Site Site, User Seller, User Buyer, Post Post)> BuyerAndSellerAsync()
    {
        var site = new Site();
        var seller = await site.SignUpAsync("Seller");
        var post = await site.ListAsync(seller, "Red scooter");
        var buyer = await site.SignUpAsync("Buyer");
        return (site, seller, buyer, post);
    }

    /// <summary>The chat page as the listing's Contact button opens it, beside the dialog provider of MainLayout.</summary>
    private static IRenderedComponent<ChatWindow> OpenChat(Site site, string query, out IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> root)
    {
        site.Navigation.NavigateTo("/chat" + query);
        return site.RenderWithDialogs<ChatWindow>(out root);
    }

    private static void Send(IRenderedComponent<ChatWindow> page, string text)
    {
        var input = page.Find("input[type=text]");
        // The text is typed and then Enter sends it; no send button is clicked here.
        input.Input(text);
        input.KeyPress(Key.Enter);
    }

    [Fact]
    public async Task J14_Chat_SendCreatesTheConversation_OtherSideSeesItUnreadThenRead_PollBringsTheReply()
    {
        var (site, seller, buyer, post) = await BuyerAndSellerAsync();
        await using var disposeSite = site;
        // recipientId and postId open a new conversation row for the post before any message
        // exists.
        var buyerPage = OpenChat(site, $"?recipientId={seller.Id}&postId={post.Id}", out _);

        Send(buyerPage, "Is this still available?");
        buyerPage.WaitForAssertion(() => Assert.Contains("Is this still available?", buyerPage.Find("#chat-scroller").TextContent));
        // Sending stores the conversation, titled from the post.
        Assert.Equal("Red scooter", Assert.Single(await site.Chat.GetMyConversationsAsync(buyer.Id)).PostTitle);
        // The placeholder row becomes the conversation's row: no second row beside it.
        buyerPage.WaitForAssertion(() => Assert.Contains("Is this still available?", Assert.Single(buyerPage.FindAll("div.cursor-pointer")).TextContent));

        // Signing in as the seller switches the site's current user while the buyer's page stays
        // rendered and keeps polling.
        await site.Users.LoginAsync("seller@example.com", "secret123");
        var sellerPage = OpenChat(site, "", out _);
        var row = sellerPage.WaitForElement("div.cursor-pointer");
        Assert.Contains("Buyer", row.TextContent);
        // span.bg-pink-600 marks an unread row; it must go once the row is opened, and the
        // seller's unread total drops to 0.
        Assert.NotNull(row.QuerySelector("span.bg-pink-600"));
        row.Click();
        sellerPage.WaitForAssertion(() => Assert.Contains("Is this still available?", sellerPage.Find("#chat-scroller").TextContent));
        sellerPage.WaitForAssertion(() => Assert.Null(sellerPage.Find("div.cursor-pointer").QuerySelector("span.bg-pink-600")));
        Assert.Equal(0, await site.Chat.GetTotalUnreadCountAsync(seller.Id));

        sellerPage.FindAll("button").First(b => b.TextContent == "When can we meet?").Click();
        // A quick-reply button fills the text, and the send button is found by a fragment of its
        // icon's SVG path.
        sellerPage.FindAll("button").First(b => b.InnerHtml.Contains("M12 19l9 2")).Click();
        sellerPage.WaitForAssertion(() => Assert.Contains("When can we meet?", sellerPage.Find("#chat-scroller").TextContent));
        // The reply reaches the buyer's page only through its poll, so the wait allows several
        // 3-second rounds.
        buyerPage.WaitForAssertion(() => Assert.Contains("When can we meet?", buyerPage.Find("#chat-scroller").TextContent), TimeSpan.FromSeconds(8));

        // A chat that the other side deleted meanwhile refuses the message, and the page stays.
        await site.Chat.DeleteChatAsync(Assert.Single(await site.Chat.GetMyConversationsAsync(buyer.Id)).Id!);
        Send(buyerPage, "Still there?");
        // Only the prefix is checked, since the rest of the snackbar text is left open.
        buyerPage.WaitForAssertion(() => Assert.Contains(site.Snackbars, m => m.StartsWith("Failed to send message")));
    }

    [Fact]
    public async Task J15_ChatActions_ReportUser_BlockAndDeleteAfterConfirming()
    {
        var (site, seller, buyer, post) = await BuyerAndSellerAsync();
        await using var disposeSite = site;
        var page = OpenChat(site, $"?recipientId={seller.Id}&postId={post.Id}", out var root);
        Send(page, "Hello");
        page.WaitForAssertion(() => Assert.Contains("Hello", page.Find("#chat-scroller").TextContent));

        // The page's 3-second poll can hold the renderer, so each click is awaited by what it shows.
        page.Find("button[title='Report User']").Click();
        page.WaitForElement("textarea");
        page.Press("Submit Report");
        // A report with empty details is refused with a snackbar and nothing is stored.
        page.WaitForAssertion(() => Assert.Contains("Please enter details.", site.Snackbars));
        page.Find("textarea").Change("Spam");
        page.Press("Submit Report");
        page.WaitForAssertion(() => Assert.Contains("Report submitted successfully.", site.Snackbars));
        var complaint = Assert.Single(await site.Complaints.GetAllComplaintsAsync());
        // The complaint names the reported seller, type "User", the details and the buyer who
        // reported.
        Assert.Equal((seller.Id, "User", "Spam", buyer.Id), (complaint.PostIdOrUserId, complaint.ComplainType, complaint.ComplainDetails, complaint.UserId_who_complain));

        page.Find("button[title='Block Chat']").Click();
        // Confirm clicks the dialog's button in the root, because the dialog is not part of the
        // page's markup.
        root.Confirm("Block");
        // A blocked chat disables the text input, and the stored conversation is flagged blocked.
        page.WaitForAssertion(() => Assert.True(page.Find("input[type=text]").HasAttribute("disabled")));
        Assert.True(Assert.Single(await site.Chat.GetMyConversationsAsync(buyer.Id)).ChatBlocked);

        page.Find("button[title='Delete Chat']").Click();
        root.Confirm("Delete");
        page.WaitForAssertion(() => Assert.Contains("Chat Deleted", site.Snackbars));
        // Deleting removes the conversation, its row on the page and its message history.
        Assert.Empty(await site.Chat.GetMyConversationsAsync(buyer.Id));
        page.WaitForAssertion(() => Assert.Empty(page.FindAll("div.cursor-pointer")));
        Assert.Empty(await site.Chat.GetChatHistoryAsync(buyer.Id, seller.Id, post.Id));
    }

    [Fact]
    public async Task J28_UnreadCounts_CountReceivedUnreadMessages()
    {
        var (site, seller, buyer, post) = await BuyerAndSellerAsync();
        await using var disposeSite = site;
        var first = new ChatMessage { SenderId = buyer.Id, ReceiverId = seller.Id, Message = "One", PostId = post.Id };
        await site.Chat.SendMessageAsync(first);
        // SendMessageAsync has set first.ConversationId, so the second message joins the same
        // conversation.
        await site.Chat.SendMessageAsync(new ChatMessage { SenderId = buyer.Id, ReceiverId = seller.Id, Message = "Two", PostId = post.Id, ConversationId = first.ConversationId });

        Assert.Equal(2, await site.Chat.GetUnreadMessagesCountAsync(seller.Id));
        Assert.Equal(2, await site.Chat.GetTotalUnreadCountAsync(seller.Id));
        // Messages count as unread only for their receiver; the buyer sent both.
        Assert.Equal(0, await site.Chat.GetUnreadMessagesCountAsync(buyer.Id));

        // Both read-marking calls run before the counts are checked, so the test does not show
        // which of them clears which count.
        await site.Chat.MarkMessagesAsReadAsync(seller.Id, buyer.Id, "");
        await site.Chat.MarkChatAsReadAsync(first.ConversationId!, seller.Id);
        Assert.Equal(0, await site.Chat.GetUnreadMessagesCountAsync(seller.Id));
        Assert.Equal(0, await site.Chat.GetTotalUnreadCountAsync(seller.Id));
    }

    [Fact]
    public async Task ChatService_OneConversationAPairAndPost_PollsReturnOnlyWhatIsLater()
    {
        var (site, seller, buyer, post) = await BuyerAndSellerAsync();
        await using var disposeSite = site;
        var other = await site.ListAsync(seller, "Blue bicycle");
        var first = new ChatMessage { SenderId = buyer.Id, ReceiverId = seller.Id, Message = "Hi", PostId = post.Id };
        await site.Chat.SendMessageAsync(first);
        var again = new ChatMessage { SenderId = seller.Id, ReceiverId = buyer.Id, Message = "Hello", PostId = post.Id };
        await site.Chat.SendMessageAsync(again);
        var elsewhere = new ChatMessage { SenderId = buyer.Id, ReceiverId = seller.Id, Message = "And the bicycle?", PostId = other.Id };
        await site.Chat.SendMessageAsync(elsewhere);

        // A message with no ConversationId joins the pair's conversation for the same post even
        // when the sender and receiver are swapped, while another post gets its own conversation.
        Assert.Equal(first.ConversationId, again.ConversationId);
        Assert.NotEqual(first.ConversationId, elsewhere.ConversationId);
        Assert.Equal(new[] { "Hi", "Hello" }, (await site.Chat.GetChatHistoryAsync(buyer.Id, seller.Id, post.Id)).Select(m => m.Message));
        // Only messages created after the given time come back, so "Hi", sent at that time, is
        // left out.
        Assert.Equal(new[] { "Hello" }, (await site.Chat.GetNewMessagesAsync(first.ConversationId!, first.CreatedAt)).Select(m => m.Message));
        // Since the reply's time, only the bicycle conversation changed. With null, all of the
        // seller's conversations come back.
        Assert.Equal(new[] { "And the bicycle?" }, (await site.Chat.GetUpdatedConversationsAsync(seller.Id, again.CreatedAt.ToUniversalTime())).Select(c => c.LastMessage));
        Assert.Equal(2, (await site.Chat.GetUpdatedConversationsAsync(seller.Id, null)).Count);
    }
}
