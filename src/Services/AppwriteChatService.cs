/*
 * Stores chat as two kinds of Appwrite documents: a ChatMain per conversation, holding both users'
 * ids and names, an unread counter for each side and the last message, and a ChatMessage document
 * per message that points back to it through ConversationId. SendMessageAsync finds or creates the
 * conversation, writes the message, and then rewrites the conversation's summary fields and the
 * receiver's counter. Reading goes through ListChatsAsync and ListMessagesAsync, which map
 * documents with the two Map methods. The per-user methods pick a user's side by comparing with
 * UserA_Id, and any other id counts as UserB. Times go into queries and fields as UTC round-trip
 * text.
 */
using Appwrite;
using Appwrite.Models;
using TalleZa.Shared.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TalleZa.Shared.Services
{
    /// <summary>
    /// Chat over two collections: one ChatMain document a conversation, one ChatMessage document a
    /// message. Every time is stored in UTC.
    /// </summary>
    public class AppwriteChatService : IChatService
    {
        private readonly AppwriteService _appwrite;

        public AppwriteChatService(AppwriteService appwrite)
        {
            _appwrite = appwrite;
        }

        public async Task SendMessageAsync(ChatMessage message)
        {
            try
            {
                // A null ConversationId makes the first message look up or create the
                // conversation. A given id must name an existing ChatMain, or GetDocument throws
                // and nothing is written.
                var chat = message.ConversationId == null
                    ? await FindOrCreateChatAsync(message)
                    : MapDocumentToChatMain(await _appwrite.Databases.GetDocument(
                        AppwriteConstants.DatabaseId,
                        AppwriteConstants.ChatMainCollectionId,
                        message.ConversationId));

                // Set before the message document is created, so the stored message and the
                // caller's object both point at the resolved conversation.
                message.ConversationId = chat.Id;

                var document = await _appwrite.Databases.CreateDocument(
                    AppwriteConstants.DatabaseId,
                    AppwriteConstants.ChatsCollectionId,
                    ID.Unique(),
                    new Dictionary<string, object?>
                    {
                        { "SenderId", message.SenderId },
                        { "ReceiverId", message.ReceiverId },
                        { "Message", message.Message },
                        { "PostId", message.PostId },
                        { "ConversationId", message.ConversationId },
                        { "ReadStatus", false }
                    });
                message.Id = document.Id;
                // Taken from the stored document's $createdAt rather than the local clock, so
                // LastMessageAt below uses the same time that GetNewMessagesAsync later compares
                // against.
                message.CreatedAt = MapDocumentToMessage(document).CreatedAt;

                // The receiver's side of the conversation counts one more unread message.
                if (chat.UserA_Id == message.ReceiverId) chat.UnreadCount_UserA++;
                else chat.UnreadCount_UserB++;
                // The receiver is listed at most once, however many unread messages it has;
                // MarkChatAsReadAsync takes it out again.
                if (!chat.UnreadUserIds.Contains(message.ReceiverId)) chat.UnreadUserIds.Add(message.ReceiverId);

                // Both counters and the unread list are written back whole, together with the
                // summary fields that GetUpdatedConversationsAsync sorts by and shows.
                await _appwrite.Databases.UpdateDocument(
                    AppwriteConstants.DatabaseId,
                    AppwriteConstants.ChatMainCollectionId,
                    chat.Id,
                    new Dictionary<string, object?>
                    {
                        { "LastMessage", message.Message },
                        { "LastMessageAt", ToUtcText(message.CreatedAt) },
                        { "UnreadCount_UserA", chat.UnreadCount_UserA },
                        { "UnreadCount_UserB", chat.UnreadCount_UserB },
                        { "UnreadUserIds", chat.UnreadUserIds }
                    });
            }
            catch (Exception ex)
            {
                // Any failure in the lookup, the message write or the conversation update is
                // logged and rethrown. A failure after CreateDocument leaves the message stored
                // while the conversation keeps its old summary.
                Console.WriteLine("SendMessageAsync Error: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The conversation of these two users about this post; the first message creates it, with
        /// the sender as UserA and the post's title and first image.
        /// </summary>
        private async Task<ChatMain> FindOrCreateChatAsync(ChatMessage message)
        {
            // Both Contains queries must hold, so only conversations listing both users come back.
            // Among them, the one about the same post is taken, with a null and an empty PostId
            // counting as equal, so a chat without a post matches another chat without one.
            var existing = (await ListChatsAsync(new List<string>
                {
                    Query.Contains("Participants", message.SenderId),
                    Query.Contains("Participants", message.ReceiverId)
                }))
                .FirstOrDefault(c => (c.PostId ?? "") == (message.PostId ?? ""));
            if (existing != null) return existing;

            Post? post = null;
            // The post supplies the owner, title and first image. With no PostId, or when the post
            // can't be read, post stays null and the error is only logged.
            if (!string.IsNullOrEmpty(message.PostId))
            {
                try
                {
                    var postDoc = await _appwrite.Databases.GetDocument(AppwriteConstants.DatabaseId, AppwriteConstants.PostsCollectionId, message.PostId);
                    post = new Post
                    {
                        Title = postDoc.Data.GetValueOrDefault("Title")?.ToString() ?? "",
                        UserId = postDoc.Data.GetValueOrDefault("UserId")?.ToString() ?? "",
                        ImageUrls = postDoc.Data.GetValueOrDefault("ImageUrls") is IEnumerable<object> urls ? urls.Select(x => x.ToString()!).ToList() : new()
                    };
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Chat post {message.PostId} not found: {ex.Message}");
                }
            }

            // Without a post, the receiver is taken as the owner. Example: buyer B writes to
            // seller S about S's post, giving owner S and customer B. If S writes to B first, the
            // owner is still S and the customer is the receiver, B.
            var postOwnerId = post?.UserId ?? message.ReceiverId;
            // Counters start at zero and the unread list starts empty because SendMessageAsync
            // adds the first message's counts right after this. The sender is always UserA, which
            // is the side the per-user methods compare against.
            var data = new Dictionary<string, object?>
            {
                { "PostId", message.PostId },
                { "PostOwnerId", postOwnerId },
                { "CustomerId", postOwnerId == message.SenderId ? message.ReceiverId : message.SenderId },
                { "LastMessage", "" },
                { "LastMessageAt", ToUtcText(DateTime.UtcNow) },
                { "Participants", new List<string> { message.SenderId, message.ReceiverId } },
                { "UnreadUserIds", new List<string>() },
                { "UserA_Id", message.SenderId },
                { "UserA_Name", await GetUserNameAsync(message.SenderId) },
                { "UnreadCount_UserA", 0 },
                { "UserB_Id", message.ReceiverId },
                { "UserB_Name", await GetUserNameAsync(message.ReceiverId) },
                { "UnreadCount_UserB", 0 },
                { "PostTitle", post?.Title ?? "" },
                { "PostImage", post?.ImageUrls.FirstOrDefault() ?? "" },
                { "ChatBlocked", false }
            };

            var document = await _appwrite.Databases.CreateDocument(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ChatMainCollectionId,
                ID.Unique(),
                data);
            return MapDocumentToChatMain(document);
        }

        /// <summary>
        /// Gives an empty name for a missing user or any read error, so creating a conversation
        /// never fails because of a name.
        /// </summary>
        private async Task<string> GetUserNameAsync(string userId)
        {
            try
            {
                var doc = await _appwrite.Databases.GetDocument(AppwriteConstants.DatabaseId, AppwriteConstants.UsersCollectionId, userId);
                return doc.Data.GetValueOrDefault("Name")?.ToString() ?? "";
            }
            catch
            {
                return "";
            }
        }

        public async Task<List<ConversationSummary>> GetMyConversationsAsync(string userId)
        {
            // With no time, the same query returns the user's latest conversations without the
            // LastMessageAt filter.
            return await GetUpdatedConversationsAsync(userId, null);
        }

        public async Task<List<ConversationSummary>> GetUpdatedConversationsAsync(string userId, DateTime? sinceTime)
        {
            // Newest first by LastMessageAt and at most 100 conversations. Any beyond that appear
            // neither here nor in GetTotalUnreadCountAsync's sum.
            var queries = new List<string>
            {
                Query.Contains("Participants", userId),
                Query.OrderDesc("LastMessageAt"),
                Query.Limit(100)
            };
            // Strictly later than sinceTime, so a conversation whose last message is at exactly
            // that time is not returned again.
            if (sinceTime.HasValue)
                queries.Add(Query.GreaterThan("LastMessageAt", ToUtcText(sinceTime.Value)));

            var chats = await ListChatsAsync(queries);
            return chats.Select(c =>
            {
                // A user who isn't UserA is read as UserB, so the other party, the other name and
                // the unread count come from the opposite side.
                bool isA = c.UserA_Id == userId;
                return new ConversationSummary
                {
                    Id = c.Id,
                    OtherUserId = (isA ? c.UserB_Id : c.UserA_Id) ?? "",
                    OtherUserName = (isA ? c.UserB_Name : c.UserA_Name) ?? "",
                    PostId = c.PostId ?? "",
                    PostTitle = c.PostTitle ?? "",
                    LastMessage = c.LastMessage ?? "",
                    LastMessageAt = c.LastMessageAt,
                    UnreadCount = isA ? c.UnreadCount_UserA : c.UnreadCount_UserB,
                    ChatBlocked = c.ChatBlocked
                };
            }).ToList();
        }

        public async Task<List<ChatMessage>> GetChatHistoryAsync(string userId, string otherUserId, string postId, string? conversationId = null)
        {
            // A conversation id takes precedence over the user pair and the post.
            if (!string.IsNullOrEmpty(conversationId))
            {
                return await ListMessagesAsync(new List<string> { Query.Equal("ConversationId", conversationId) });
            }

            var pair = new List<string> { userId, otherUserId };
            // Query.Equal with a list matches any of its values. These two queries therefore give
            // every message sent either way between the two users, plus each user's messages to
            // itself, which the filter below drops. The post is then matched with null and empty
            // counting as equal.
            var messages = await ListMessagesAsync(new List<string> { Query.Equal("SenderId", pair), Query.Equal("ReceiverId", pair) });
            return messages.Where(m => m.SenderId != m.ReceiverId && (m.PostId ?? "") == (postId ?? "")).ToList();
        }

        public async Task<List<ChatMessage>> GetNewMessagesAsync(string conversationId, DateTime lastMessageTime)
        {
            // Only messages created strictly after lastMessageTime, which is converted to UTC
            // first, so passing the newest message's CreatedAt returns only later ones.
            return await ListMessagesAsync(new List<string>
            {
                Query.Equal("ConversationId", conversationId),
                Query.GreaterThan("$createdAt", ToUtcText(lastMessageTime))
            });
        }

        public async Task MarkMessagesAsReadAsync(string userId, string otherUserId, string postId)
        {
            // Only messages the other user sent to this user that are still unread. The
            // conversation's counters are left alone; MarkChatAsReadAsync resets those.
            var queries = new List<string>
            {
                Query.Equal("ReceiverId", userId),
                Query.Equal("SenderId", otherUserId),
                Query.Equal("ReadStatus", false)
            };
            // An empty postId leaves out the post filter, so unread messages from that sender are
            // marked across all posts.
            if (!string.IsNullOrEmpty(postId))
                queries.Add(Query.Equal("PostId", postId));

            // Makes one update call per message, in the oldest-first order that ListMessagesAsync
            // returns.
            foreach (var message in await ListMessagesAsync(queries))
            {
                await _appwrite.Databases.UpdateDocument(
                    AppwriteConstants.DatabaseId,
                    AppwriteConstants.ChatsCollectionId,
                    message.Id,
                    new Dictionary<string, object> { { "ReadStatus", true } });
            }
        }

        public async Task MarkChatAsReadAsync(string conversationId, string userId)
        {
            var chat = MapDocumentToChatMain(await _appwrite.Databases.GetDocument(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ChatMainCollectionId,
                conversationId));

            // Removing an id that isn't in the list leaves it unchanged, so a repeated call only
            // zeroes the counter again.
            chat.UnreadUserIds.Remove(userId);
            var data = new Dictionary<string, object> { { "UnreadUserIds", chat.UnreadUserIds } };
            // Only the caller's side is zeroed; a user other than UserA zeroes UserB's counter.
            data[chat.UserA_Id == userId ? "UnreadCount_UserA" : "UnreadCount_UserB"] = 0;

            await _appwrite.Databases.UpdateDocument(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ChatMainCollectionId,
                conversationId,
                data);
        }

        public async Task<int> GetUnreadMessagesCountAsync(string userId)
        {
            // Counts unread message documents across all conversations. Limit(1) keeps the
            // returned page small, while Total still reports every match.
            var result = await _appwrite.Databases.ListDocuments(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ChatsCollectionId,
                new List<string> { Query.Equal("ReceiverId", userId), Query.Equal("ReadStatus", false), Query.Limit(1) });
            return (int)result.Total;
        }

        public async Task<int> GetTotalUnreadCountAsync(string userId)
        {
            // Sums the per-conversation counters rather than message flags, so the result can
            // differ from GetUnreadMessagesCountAsync when only one of the two read marks has been
            // applied.
            var conversations = await GetMyConversationsAsync(userId);
            return conversations.Sum(c => c.UnreadCount);
        }

        public async Task BlockChatAsync(string conversationId)
        {
            // Only sets the flag. SendMessageAsync doesn't read it, and callers see it as
            // ConversationSummary.ChatBlocked.
            await _appwrite.Databases.UpdateDocument(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ChatMainCollectionId,
                conversationId,
                new Dictionary<string, object> { { "ChatBlocked", true } });
        }

        public async Task DeleteChatAsync(string conversationId)
        {
            // Messages are deleted first and the conversation last, so a failure partway through
            // leaves the ChatMain in place for a later call to find.
            foreach (var message in await ListMessagesAsync(new List<string> { Query.Equal("ConversationId", conversationId) }))
            {
                await _appwrite.Databases.DeleteDocument(AppwriteConstants.DatabaseId, AppwriteConstants.ChatsCollectionId, message.Id);
            }

            await _appwrite.Databases.DeleteDocument(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ChatMainCollectionId,
                conversationId);
        }

        private async Task<List<ChatMain>> ListChatsAsync(List<string> queries)
        {
            var response = await _appwrite.Databases.ListDocuments(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ChatMainCollectionId,
                queries);
            return response.Documents.Select(MapDocumentToChatMain).ToList();
        }

        /// <summary>
        /// Messages oldest first; a page is large enough for a whole conversation.
        /// </summary>
        private async Task<List<ChatMessage>> ListMessagesAsync(List<string> queries)
        {
            // Adds to the caller's list, which every caller here builds fresh for this one call.
            queries.Add(Query.Limit(5000));
            var response = await _appwrite.Databases.ListDocuments(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ChatsCollectionId,
                queries);
            // Sorted here by CreatedAt, oldest first, because none of the queries asks for an
            // order.
            return response.Documents.Select(MapDocumentToMessage).OrderBy(m => m.CreatedAt).ToList();
        }

        /// <summary>
        /// ToUniversalTime treats a DateTime of Unspecified kind as local time. The "O" format
        /// keeps fractional seconds and the UTC marker.
        /// </summary>
        private static string ToUtcText(DateTime time) => time.ToUniversalTime().ToString("O");

        private ChatMessage MapDocumentToMessage(Document doc)
        {
            // DateTime.TryParse turns a UTC stamp into local time, so CreatedAt is local and
            // ToUtcText converts it back. A missing or unreadable stamp becomes the current time.
            // ReadStatus is true only for a stored boolean true.
            return new ChatMessage
            {
                Id = doc.Id,
                SenderId = doc.Data.GetValueOrDefault("SenderId")?.ToString() ?? "",
                ReceiverId = doc.Data.GetValueOrDefault("ReceiverId")?.ToString() ?? "",
                Message = doc.Data.GetValueOrDefault("Message")?.ToString() ?? "",
                PostId = doc.Data.GetValueOrDefault("PostId")?.ToString(),
                ConversationId = doc.Data.GetValueOrDefault("ConversationId")?.ToString(),
                ReadStatus = doc.Data.GetValueOrDefault("ReadStatus") is bool read && read,
                CreatedAt = DateTime.TryParse(doc.Data.GetValueOrDefault("$createdAt")?.ToString(), out var createdAt) ? createdAt : DateTime.Now
            };
        }

        private ChatMain MapDocumentToChatMain(Document doc)
        {
            // Values not stored as lists become empty lists, missing counters become 0 through
            // Convert.ToInt32, and LastMessageAt falls back to the current time, as CreatedAt does
            // in MapDocumentToMessage.
            return new ChatMain
            {
                Id = doc.Id,
                PostId = doc.Data.GetValueOrDefault("PostId")?.ToString(),
                PostOwnerId = doc.Data.GetValueOrDefault("PostOwnerId")?.ToString(),
                CustomerId = doc.Data.GetValueOrDefault("CustomerId")?.ToString(),
                LastMessage = doc.Data.GetValueOrDefault("LastMessage")?.ToString(),
                LastMessageAt = DateTime.TryParse(doc.Data.GetValueOrDefault("LastMessageAt")?.ToString(), out var lastAt) ? lastAt : DateTime.Now,
                Participants = doc.Data.GetValueOrDefault("Participants") is IEnumerable<object> participants ? participants.Select(x => x.ToString()!).ToList() : new(),
                UnreadUserIds = doc.Data.GetValueOrDefault("UnreadUserIds") is IEnumerable<object> unread ? unread.Select(x => x.ToString()!).ToList() : new(),
                UserA_Id = doc.Data.GetValueOrDefault("UserA_Id")?.ToString(),
                UserA_Name = doc.Data.GetValueOrDefault("UserA_Name")?.ToString(),
                UnreadCount_UserA = Convert.ToInt32(doc.Data.GetValueOrDefault("UnreadCount_UserA") ?? 0),
                UserB_Id = doc.Data.GetValueOrDefault("UserB_Id")?.ToString(),
                UserB_Name = doc.Data.GetValueOrDefault("UserB_Name")?.ToString(),
                UnreadCount_UserB = Convert.ToInt32(doc.Data.GetValueOrDefault("UnreadCount_UserB") ?? 0),
                PostTitle = doc.Data.GetValueOrDefault("PostTitle")?.ToString(),
                PostImage = doc.Data.GetValueOrDefault("PostImage")?.ToString(),
                ChatBlocked = doc.Data.GetValueOrDefault("ChatBlocked") is bool blocked && blocked
            };
        }
    }
}
