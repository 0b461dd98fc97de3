/*
 * Defines the chat operations. These cover loading a conversation's history, sending, listing and
 * refreshing conversation summaries, marking messages or whole chats read, counting unread
 * messages, polling for newer messages, and blocking or deleting a conversation. History and
 * message read-marking identify a chat by two users and a post, while most of the others take a
 * conversation ID.
 */
using TalleZa.Shared.Model;

namespace TalleZa.Shared.Services
{
    public interface IChatService
    {
        Task<List<ChatMessage>> GetChatHistoryAsync(string userId, string otherUserId, string postId, string? conversationId = null);
        Task SendMessageAsync(ChatMessage message);
        Task<List<ConversationSummary>> GetMyConversationsAsync(string userId);
        Task MarkMessagesAsReadAsync(string userId, string otherUserId, string postId);
        Task<int> GetUnreadMessagesCountAsync(string userId);
        Task<List<ChatMessage>> GetNewMessagesAsync(string conversationId, DateTime lastMessageTime);
        Task BlockChatAsync(string conversationId);
        Task DeleteChatAsync(string conversationId);
        /// <summary>
        /// A null sinceTime means no lower bound on time.
        /// </summary>
        Task<List<ConversationSummary>> GetUpdatedConversationsAsync(string userId, DateTime? sinceTime);
        Task MarkChatAsReadAsync(string conversationId, string userId);
        Task<int> GetTotalUnreadCountAsync(string userId);
    }
}
