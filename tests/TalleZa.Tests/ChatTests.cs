using TalleZa.Shared.Model;
using TalleZa.Shared.Services;

namespace TalleZa.Tests;

public class ChatTests
{
    private readonly Site _site = new();
    private readonly AppwriteChatService _chat;
    private User _seller = null!, _buyer = null!;
    private Post _post = null!;

    public ChatTests()
    {
        _chat = _site.Chat;
    }

    private async Task SetUpAsync()
    {
        _seller = (await _site.Users.RegisterAsync(new User { Name = "Seller", Email = "seller@example.com", Password = "secret123" }))!;
        _buyer = (await _site.Users.RegisterAsync(new User { Name = "Buyer", Email = "buyer@example.com", Password = "secret123" }))!;
        _post = await _site.Posts.CreatePostAsync(new Post
        {
            Title = "Bike", CategoryId = "4", UserId = _seller.Id, UserName = "Seller", Price = 100, VerifyStatus = "Ok",
            ImageUrls = new() { "http://x/files/f1/view" }
        });
    }

    private Task<ChatMessage> SendAsync(User from, User to, string text, string? conversationId = null) =>
        SendAsync(new ChatMessage { SenderId = from.Id, ReceiverId = to.Id, Message = text, PostId = _post.Id, ConversationId = conversationId });

    private async Task<ChatMessage> SendAsync(ChatMessage message)
    {
        await _chat.SendMessageAsync(message);
        return message;
    }

    [Fact]
    public async Task J14_Chat_FirstMessageCreatesConversation_OtherSideSeesItUnreadThenReplyArrives()
    {
        await SetUpAsync();
        var before = DateTime.UtcNow.AddSeconds(-5);

        var first = await SendAsync(_buyer, _seller, "Is this still available?");

        Assert.NotNull(first.ConversationId);
        var sellerView = Assert.Single(await _chat.GetMyConversationsAsync(_seller.Id));
        Assert.Equal((first.ConversationId, _buyer.Id, "Buyer", "Bike", 1), (sellerView.Id, sellerView.OtherUserId, sellerView.OtherUserName, sellerView.PostTitle, sellerView.UnreadCount));

        var history = await _chat.GetChatHistoryAsync(_seller.Id, _buyer.Id, _post.Id, sellerView.Id);
        await _chat.MarkMessagesAsReadAsync(_seller.Id, _buyer.Id, _post.Id);
        await _chat.MarkChatAsReadAsync(sellerView.Id, _seller.Id);
        Assert.Equal("Is this still available?", Assert.Single(history).Message);
        Assert.Equal(0, Assert.Single(await _chat.GetMyConversationsAsync(_seller.Id)).UnreadCount);

        var reply = await SendAsync(_seller, _buyer, "Yes", sellerView.Id);
        var update = Assert.Single(await _chat.GetUpdatedConversationsAsync(_buyer.Id, before));
        Assert.Equal(("Yes", 1), (update.LastMessage, update.UnreadCount));
        Assert.Equal("Yes", Assert.Single(await _chat.GetNewMessagesAsync(update.Id, first.CreatedAt)).Message);
        Assert.Empty(await _chat.GetUpdatedConversationsAsync(_buyer.Id, DateTime.UtcNow.AddSeconds(1)));
        Assert.Equal(first.ConversationId, reply.ConversationId);
    }

    [Fact]
    public async Task J15_ChatActions_BlockMarksTheConversation_DeleteRemovesIt()
    {
        await SetUpAsync();
        var message = await SendAsync(_buyer, _seller, "Hello");

        await _chat.BlockChatAsync(message.ConversationId!);
        Assert.True(Assert.Single(await _chat.GetMyConversationsAsync(_seller.Id)).ChatBlocked);

        await _chat.DeleteChatAsync(message.ConversationId!);
        Assert.Empty(await _chat.GetMyConversationsAsync(_seller.Id));
        Assert.Empty(await _chat.GetChatHistoryAsync(_seller.Id, _buyer.Id, _post.Id));
    }

    [Fact]
    public async Task J28_UnreadCounts_CountReceivedUnreadMessages()
    {
        await SetUpAsync();
        var first = await SendAsync(_buyer, _seller, "One");
        await SendAsync(_buyer, _seller, "Two", first.ConversationId);

        Assert.Equal(2, await _chat.GetUnreadMessagesCountAsync(_seller.Id));
        Assert.Equal(2, await _chat.GetTotalUnreadCountAsync(_seller.Id));
        Assert.Equal(0, await _chat.GetUnreadMessagesCountAsync(_buyer.Id));

        await _chat.MarkMessagesAsReadAsync(_seller.Id, _buyer.Id, "");
        await _chat.MarkChatAsReadAsync(first.ConversationId!, _seller.Id);
        Assert.Equal(0, await _chat.GetUnreadMessagesCountAsync(_seller.Id));
        Assert.Equal(0, await _chat.GetTotalUnreadCountAsync(_seller.Id));
    }
}
