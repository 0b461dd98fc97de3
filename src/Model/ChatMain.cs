/*
 * Stores the summary record of one conversation. It holds the post it concerns, the two
 * participants in A and B slots with their names and separate unread counters, the last message
 * and when it was sent, and a blocked flag. Participants and UnreadUserIds start as empty lists
 * rather than null, while Id has no default.
 */
using System;

namespace TalleZa.Shared.Model
{
    public class ChatMain
    {
        public string Id { get; set; }
        public string? PostId { get; set; }
        public string? PostOwnerId { get; set; }
        public string? CustomerId { get; set; }
        public string? LastMessage { get; set; }
        public DateTime LastMessageAt { get; set; }
        public List<string> Participants { get; set; } = new();
        public List<string> UnreadUserIds { get; set; } = new();
        public string? UserA_Id { get; set; }
        public string? UserA_Name { get; set; }
        public int UnreadCount_UserA { get; set; }
        public string? UserB_Id { get; set; }
        public string? UserB_Name { get; set; }
        public int UnreadCount_UserB { get; set; }
        public string? PostTitle { get; set; }
        public string? PostImage { get; set; }
        public bool ChatBlocked { get; set; }
    }
}
