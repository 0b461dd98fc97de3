/*
 * Defines a single chat message and the per-conversation summary used when listing chats. A new
 * ChatMessage gets a GUID Id, empty sender, receiver and text, and starts unread. A
 * ConversationSummary starts with empty strings, zero unread and not blocked, but its Id has no
 * default.
 */
namespace TalleZa.Shared.Model
{
    public class ChatMessage
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string SenderId { get; set; } = string.Empty;
        public string ReceiverId { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        /// <summary>
        /// DateTime.Now gives local time, so messages created on machines in different time zones
        /// do not compare on one clock.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        public string? PostId { get; set; }
        public string? ConversationId { get; set; }
        public bool ReadStatus { get; set; } = false;
    }

    public class ConversationSummary
    {
        public string Id { get; set; }
        public string OtherUserId { get; set; } = string.Empty;
        public string OtherUserName { get; set; } = string.Empty;
        public string PostId { get; set; } = string.Empty;
        public string PostTitle { get; set; } = string.Empty;
        public string LastMessage { get; set; } = string.Empty;
        public DateTime LastMessageAt { get; set; }
        public int UnreadCount { get; set; } = 0;
        public bool ChatBlocked { get; set; } = false;
    }
}
