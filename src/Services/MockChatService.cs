/*
 * Keeps chat messages in memory in one static list shared by every instance, so all instances see
 * the same messages and they are lost when the process ends. Sending appends to the list. History,
 * summaries, unread counts and polling are LINQ queries over it, and read-marking changes
 * ReadStatus on the stored objects. Blocking, deleting, chat-level read-marking and the update and
 * total-unread queries do nothing, or return an empty list or zero.
 */
using TalleZa.Shared.Model;

namespace TalleZa.Shared.Services
{
    public class MockChatService : IChatService
    {
        private static List<ChatMessage> _messages = new();

        /// <summary>
        /// Matches messages in either direction between the two users, oldest first. postId and
        /// conversationId are ignored, so the pair's messages about every post come back together.
        /// </summary>
        public async Task<List<ChatMessage>> GetChatHistoryAsync(string userId, string otherUserId, string postId, string? conversationId = null)
        {
            return await Task.FromResult(_messages
                .Where(m => (m.SenderId == userId && m.ReceiverId == otherUserId) ||
                            (m.SenderId == otherUserId && m.ReceiverId == userId))
                .OrderBy(m => m.CreatedAt)
                .ToList());
        }

        /// <summary>
        /// Builds one summary per other user and post. For example, two messages about post P and
        /// one about post Q with the same user give two summaries. OtherUserName is set to the
        /// other user's ID, the title is fixed, Id stays unset, and the unread count covers only
        /// messages sent to this user.
        /// </summary>
        public async Task<List<ConversationSummary>> GetMyConversationsAsync(string userId)
        {
            return await Task.FromResult(_messages
                .Where(m => m.SenderId == userId || m.ReceiverId == userId)
                .GroupBy(m => new { OtherId = m.SenderId == userId ? m.ReceiverId : m.SenderId, m.PostId })
                .Select(g => new ConversationSummary
                {
                    OtherUserId = g.Key.OtherId,
                    PostId = g.Key.PostId,
                    LastMessage = g.OrderByDescending(m => m.CreatedAt).First().Message,
                    LastMessageAt = g.OrderByDescending(m => m.CreatedAt).First().CreatedAt,
                    OtherUserName = g.Key.OtherId,
                    PostTitle = "Item Inquiry",
                    UnreadCount = g.Count(m => m.ReceiverId == userId && !m.ReadStatus),
                    ChatBlocked = false
                })
                .ToList());
        }

        /// <summary>
        /// Stores the caller's object itself, so later changes to it, such as ReadStatus, also show
        /// in the list.
        /// </summary>
        public async Task SendMessageAsync(ChatMessage message)
        {
            _messages.Add(message);
            await Task.CompletedTask;
        }

        public async Task MarkMessagesAsReadAsync(string userId, string otherUserId, string postId)
        {
            // Only messages sent by otherUserId to userId are marked. A null or empty postId marks
            // them across all posts.
            var unreadMsgs = _messages.Where(m => m.ReceiverId == userId && m.SenderId == otherUserId && (string.IsNullOrEmpty(postId) || m.PostId == postId));
            foreach (var msg in unreadMsgs)
            {
                msg.ReadStatus = true;
            }
            await Task.CompletedTask;
        }

        public async Task<int> GetUnreadMessagesCountAsync(string userId)
        {
            return await Task.FromResult(_messages.Count(m => m.ReceiverId == userId && !m.ReadStatus));
        }

        /// <summary>
        /// The strict greater-than leaves out a message at exactly lastMessageTime, so passing the
        /// newest time already seen returns only later messages.
        /// </summary>
        public async Task<List<ChatMessage>> GetNewMessagesAsync(string conversationId, DateTime lastMessageTime)
        {
            return await Task.FromResult(_messages
            .Where(m => m.ConversationId == conversationId && m.CreatedAt > lastMessageTime)
            .OrderBy(m => m.CreatedAt)
            .ToList());
        }

        public async Task BlockChatAsync(string conversationId)
        {
            // In mock service, we'll just return success
            await Task.CompletedTask;
        }

        public async Task DeleteChatAsync(string conversationId)
        {
            // In mock service, we'll just return success
            await Task.CompletedTask;
        }

        public async Task<List<ConversationSummary>> GetUpdatedConversationsAsync(string userId, DateTime? sinceTime)
        {
            // For mock service, we'll always return empty list
            return await Task.FromResult(new List<ConversationSummary>());
        }

        public async Task MarkChatAsReadAsync(string conversationId, string userId)
        {
            // In mock service, we'll just return success
            await Task.CompletedTask;
        }

        public async Task<int> GetTotalUnreadCountAsync(string userId)
        {
            // For mock service, we'll always return 0
            return await Task.FromResult(0);
        }
    }
}
