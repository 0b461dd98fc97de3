/*
 * Builds a chat page with a conversation list on one side and the open conversation on the other,
 * writing the markup directly with RenderTreeBuilder. On start it needs a signed-in user: it loads
 * that user's conversations, starts a timer that polls every 3 seconds, and opens the conversation
 * that the query string names, creating an unsaved placeholder row if none matches. Each poll
 * fetches the conversations that changed since the previous poll and moves them to the top of the
 * list. When the open conversation is among them, the poll appends its new messages and marks them
 * read. Selecting a row copies its fields into the active* fields, and the header, composer, send,
 * block, delete and report actions all read those fields. Whenever messages change, the
 * _shouldScroll flag is set, and the next OnAfterRenderAsync clears it and scrolls the message
 * list once through JavaScript.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using TalleZa.Shared.Services;
using TalleZa.Shared.Model;
using Microsoft.JSInterop;

namespace TalleZa.Shared.Pages
{
    [Route("/chat")]
    public class ChatWindow : ComponentBase, IDisposable
    {
        /// <summary>
        /// Dependency injection fills these before any lifecycle method runs, so default! only
        /// silences the nullable warning for the time before injection.
        /// </summary>
        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private ISnackbar Snackbar { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private IComplainService ComplainService { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private IUserService UserService { get; set; } = default!;
        [Inject] private IChatService ChatService { get; set; } = default!;

        /// <summary>
        /// Read from the query string, for example /chat?RecipientId=...&amp;PostId=...; together
        /// with PostId it picks the conversation that OnInitializedAsync opens.
        /// </summary>
        [SupplyParameterFromQuery]
        public string? RecipientId { get; set; }

        /// <summary>
        /// SelectConversation overwrites this, so after any selection it holds the open
        /// conversation's post rather than the value from the query.
        /// </summary>
        [SupplyParameterFromQuery]
        public string? PostId { get; set; }
        
        // Data
        private List<ConversationSummary> conversations = new();
        /// <summary>
        /// Messages of the open conversation in arrival order. RefreshChat uses the CreatedAt of
        /// the last entry as the cursor for fetching newer messages and skips any Id already
        /// present.
        /// </summary>
        private List<ChatMessage> currentMessages = new();
        
        // UI State
        private User? currentUser;
        /// <summary>
        /// Null means no conversation is open, and narrow screens then show the list instead of the
        /// chat panel.
        /// </summary>
        private string? activeOtherUserId;
        /// <summary>
        /// Null for a conversation that is not stored yet. SendMessage sets it from
        /// msg.ConversationId after the first send. While it is null, Block and Delete return at
        /// once and polling never fetches messages.
        /// </summary>
        private string? activeChatDocId;      // Chat document ID
        private string? activePostId;
        private string activeUserName = "Chat";
        private string activePostTitle = "";
        /// <summary>
        /// Disables the text input and the send button and changes the placeholder text. It is set
        /// from the summary on selection and set to true after a successful block; polling updates
        /// the summary's ChatBlocked but not this field.
        /// </summary>
        private bool activeChatBlocked = false;
        private string newMessage = "";
        /// <summary>
        /// One-shot scroll request: set after messages load or arrive, then cleared and acted on in
        /// the next OnAfterRenderAsync.
        /// </summary>
        private bool _shouldScroll = false;
        /// <summary>
        /// Thread-pool timer created in OnInitializedAsync; its callback hops onto the renderer
        /// through InvokeAsync. Dispose stops it.
        /// </summary>
        private System.Threading.Timer? refreshTimer;
        /// <summary>
        /// UTC time of the last successful conversation poll. RefreshChat asks for changes since 5
        /// seconds before it.
        /// </summary>
        private DateTime? lastPollTime;

        /// <summary>
        /// Quick replies shown above the input; clicking one fills the input through SetMessage but
        /// does not send.
        /// </summary>
        private List<string> suggestions = new List<string>
        {
            "Is this still available?", "What's your best price?", "Can I see more info?", "When can we meet?"
        };

        /// <summary>
        /// Sequence numbers are literal constants tied to each call site, so the renderer can match
        /// elements between renders. Loops reuse the same numbers for every item, which the diff
        /// handles. The report overlay is emitted last, and only while isReportDialogVisible is
        /// true.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "min-h-screen bg-gray-50 dark:bg-gray-900 flex flex-col md:flex-row h-screen  pt-4 pb-20 md:pb-8 px-2 md:px-4 gap-4");

            RenderConversationList(builder);
            builder.AddMarkupContent(39, "\n\n    \n    ");
            RenderChatPanel(builder);

            if (isReportDialogVisible)
            {
                RenderReportDialog(builder);
            }

            builder.CloseElement();
        }

        // Sidebar with all conversations
        private void RenderConversationList(RenderTreeBuilder builder)
        {
            builder.OpenElement(2, "div");
            // Narrow screens show either the list or the chat panel. With a conversation open this
            // adds "hidden md:flex", which hides the list below the md breakpoint but keeps it
            // visible on wider screens.
            builder.AddAttribute(3, "class", "w-full md:w-1/3 bg-gray-50 dark:bg-gray-800 rounded-2xl shadow-sm border-1 border-gray-200 dark:border-gray-700 flex flex-col overflow-hidden " + (activeOtherUserId != null ? "hidden md:flex" : "flex"));
            builder.AddMarkupContent(4, "<div class=\"p-3 md:p-4 border-b border-gray-100 dark:border-gray-700\"><h2 class=\"md:text-xl font-bold text-gray-900 dark:text-gray-600\">Messages</h2></div>\n        ");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex-1 overflow-y-auto");

            if (!conversations.Any())
            {
                builder.AddMarkupContent(7, "<div class=\"p-8 text-center text-gray-400\">\n                    No conversations yet.\n                </div>");
            }
            else
            {
                foreach (var conv in conversations)
                {
                    // Both the user and the post must match, because the same other user can have
                    // a separate conversation for each post.
                    bool isSelected = activeOtherUserId == conv.OtherUserId && activePostId == conv.PostId;
                    bool hasUnread = conv.UnreadCount > 0;

                    builder.OpenElement(8, "div");
                    // foreach gives each iteration its own conv variable, so every row's lambda
                    // selects its own summary. EventCallback awaits the returned Task and then
                    // re-renders.
                    builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectConversation(conv)));
                    builder.AddAttribute(10, "class", "w-full flex items-center p-2 hover:bg-gray-50 dark:hover:bg-gray-700 transition-colors border-b border-gray-200 dark:border-gray-700 cursor-pointer " + (isSelected ? "bg-blue-50 dark:bg-gray-700" : ""));

                    // Avatar with the first letter of the name
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "h-8 md:h-10 w-8 md:w-10 rounded-full bg-blue-100 flex items-center justify-center text-blue-600 font-bold mr-4 flex-shrink-0 relative");
                    // Shows "?" only when the name is null. For an empty name, FirstOrDefault
                    // returns the default char, which is rendered instead of "?".
                    builder.AddContent(13, conv.OtherUserName?.FirstOrDefault().ToString().ToUpper() ?? "?");
                    builder.CloseElement();
                    builder.AddMarkupContent(14, "\n                        ");

                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "text-left flex-1 min-w-0");

                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "flex justify-between items-center mb-1");

                    builder.OpenElement(19, "h3");
                    builder.AddAttribute(20, "class", "font-bold " + (hasUnread ? "text-gray-900 dark:text-white" : "text-gray-900 dark:text-gray-400") + " truncate text-base");
                    builder.AddContent(21, conv.OtherUserName);
                    builder.CloseElement();
                    builder.AddMarkupContent(22, "\n                                ");

                    builder.OpenElement(23, "div");
                    builder.AddAttribute(24, "class", "flex flex-col items-end");
                    builder.OpenElement(25, "span");
                    builder.AddAttribute(26, "class", "text-xs text-gray-400 flex-shrink-0 ml-2");
                    // LastMessageAt is shown relative to now, for example "5 min".
                    builder.AddContent(27, GetRelativeTime(conv.LastMessageAt));
                    builder.CloseElement();
                    if (hasUnread)
                    {
                        // Only a dot is shown for unread messages; the count itself is not
                        // displayed.
                        builder.AddMarkupContent(28, "<span class=\"w-2 h-3 bg-pink-600 text-pink-600 text-[4px] font-bold px-1.5 py-0.5 rounded-full mt-1\"></span>");
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.AddMarkupContent(29, "\n                            ");

                    builder.OpenElement(30, "p");
                    builder.AddAttribute(31, "class", "text-xs font-semibold text-blue-600 dark:text-blue-400 truncate mb-1");
                    builder.OpenElement(32, "span");
                    builder.AddAttribute(33, "class", "bg-blue-100 dark:bg-blue-900 px-2 py-0.5 rounded-full hover:underline hover:text-blue-800 dark:hover:text-blue-300");
                    builder.AddContent(34, conv.PostTitle);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(35, "\n                            ");

                    builder.OpenElement(36, "p");
                    builder.AddAttribute(37, "class", "text-sm " + (hasUnread ? "font-bold text-gray-800 dark:text-gray-200" : "text-gray-500 dark:text-gray-400") + " truncate");
                    builder.AddContent(38, conv.LastMessage);
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // Right side: the open conversation or a placeholder
        private void RenderChatPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(40, "div");
            // Mirrors the list's visibility. With nothing open, the panel is hidden on narrow
            // screens and shows the placeholder text on wider ones.
            builder.AddAttribute(41, "class", "w-full md:w-2/3 bg-gray-50 dark:bg-gray-800 rounded-2xl shadow-sm border-1 border-gray-200 dark:border-gray-700 flex flex-col overflow-hidden " + (activeOtherUserId == null ? "hidden md:flex" : "flex pb-0"));

            if (activeOtherUserId == null)
            {
                builder.AddMarkupContent(42, "<div class=\"flex-1 flex flex-col items-center justify-center text-gray-400\"><svg class=\"w-16 h-16 mb-4\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M8 12h.01M12 12h.01M16 12h.01M9 16H5a2 2 0 01-2-2V6a2 2 0 012-2h14a2 2 0 012 2v8a2 2 0 01-2 2h-5l-5 5v-5z\"></path></svg>\n                <p>Select a conversation to start chatting</p></div>");
            }
            else
            {
                // Header, messages and composer render in this order, and only while a
                // conversation is open.
                RenderChatHeader(builder);
                RenderMessages(builder);
                RenderComposer(builder);
            }

            builder.CloseElement();
        }

        private void RenderChatHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "p-3 md:p-4 border-b border-gray-200 dark:border-gray-700 flex items-center justify-between bg-gray-50 dark:bg-gray-900");

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "flex items-center");

            builder.OpenElement(47, "button");
            // The back button is md:hidden, so it appears only on narrow screens. BackToContacts
            // clears the ids, which brings the list back.
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToContacts));
            builder.AddAttribute(49, "class", "md:hidden mr-4 text-gray-500");
            builder.AddMarkupContent(50, "<svg class=\"w-6 h-6\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M15 19l-7-7 7-7\"></path></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(51, "\n                    ");

            builder.OpenElement(52, "div");
            builder.OpenElement(53, "a");
            // Links to the other user's posts.
            builder.AddAttribute(54, "href", "/posts-by-user/" + activeOtherUserId);
            builder.AddAttribute(55, "class", "px-2 py-1 rounded-full bg-blue-100 dark:bg-gray-500 flex items-center justify-center font-bold text-lg text-gray-900 dark:text-gray-200 leading-tight hover:text-blue-600 transition decoration-transparent block");
            builder.AddContent(56, activeUserName);
            builder.CloseElement();

            // The post line appears only when the conversation belongs to a post.
            if (!string.IsNullOrEmpty(activePostId))
            {
                builder.OpenElement(57, "p");
                builder.AddAttribute(58, "class", "text-xs text-blue-600 font-medium");
                builder.OpenElement(59, "button");
                // The lambda reads the activePostId field when clicked, not when rendered, so it
                // always uses the current conversation's post.
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToPost(activePostId)));
                builder.AddAttribute(61, "class", "hover:underline font-bold");
                builder.AddContent(62, activePostTitle);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\n                \n                ");

            builder.OpenElement(64, "button");
            // Block, Report and Delete buttons are always rendered in the header. BlockChat and
            // DeleteChat return without doing anything while the conversation has no document id.
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BlockChat));
            builder.AddAttribute(66, "title", "Block Chat");
            builder.AddAttribute(67, "class", "text-orange-400 hover:text-red-700 hover:bg-red-50 p-2 rounded-full transition-colors mr-2");
            builder.AddMarkupContent(68, "<svg class=\"w-6 h-6\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M18.364 18.364A9 9 0 005.636 5.636m12.728 12.728A9 9 0 015.636 5.636m12.728 12.728L5.636 5.636\"></path></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(69, "\n               \n                ");

            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenReportDialog));
            builder.AddAttribute(72, "title", "Report User");
            builder.AddAttribute(73, "class", "text-orange-400 hover:text-red-700 hover:bg-red-50 p-2 rounded-full transition-colors");
            builder.AddMarkupContent(74, "<svg class=\"w-6 h-6\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 9v2m0 4h.01m-6.938 4h13.856c1.54 0 2.502-1.667 1.732-3L13.732 4c-.77-1.333-2.694-1.333-3.464 0L3.34 16c-.77 1.333.192 3 1.732 3z\"></path></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(75, "\n                 ");

            builder.OpenElement(76, "button");
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteChat));
            builder.AddAttribute(78, "title", "Delete Chat");
            builder.AddAttribute(79, "class", "text-red-500 hover:text-red-700 hover:bg-red-50 p-2 rounded-full transition-colors mr-2");
            builder.AddMarkupContent(80, "<svg class=\"w-6 h-6\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M19 7l-.867 12.142A2 2 0 0116.138 21H7.862a2 2 0 01-1.995-1.858L5 7m5 4v6m4-6v6m1-10V4a1 1 0 00-1-1h-4a1 1 0 00-1 1v3M4 7h16\"></path></svg>");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderMessages(RenderTreeBuilder builder)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "flex-1 justify-content-end overflow-y-auto p-4 space-y-2 bg-gray-50 dark:bg-gray-900");
            // This id must match the element id that OnAfterRenderAsync passes to scrollToBottom.
            builder.AddAttribute(83, "id", "chat-scroller");

            foreach (var m in currentMessages)
            {
                // With currentUser null, the comparison is against null and every message is drawn
                // as someone else's.
                bool isMine = m.SenderId == currentUser?.Id;

                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "flex " + (isMine ? "justify-end" : "justify-start"));

                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "max-w-[75%] rounded-2xl px-4 py-2 " + (isMine
                    ? "bg-blue-600 text-white rounded-br-none"
                    : "bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-gray-200 border border-gray-200 dark:border-gray-700 rounded-bl-none shadow-sm"));

                builder.OpenElement(88, "p");
                builder.AddContent(89, m.Message);
                builder.CloseElement();
                builder.AddMarkupContent(90, "\n                            ");

                builder.OpenElement(91, "p");
                builder.AddAttribute(92, "class", "text-[10px] opacity-70 mt-1 text-right");
                // Each bubble's time goes through the same relative format as the list.
                builder.AddContent(93, GetRelativeTime(m.CreatedAt));
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderComposer(RenderTreeBuilder builder)
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "bg-gray-50 dark:bg-gray-800 border-t border-gray-100 dark:border-gray-700");

            // Quick reply suggestions
            builder.OpenElement(96, "div");
            // Suggestions are hidden below the md breakpoint.
            builder.AddAttribute(97, "class", "hidden md:block px-4 pt-4 pb-2 flex gap-2 overflow-x-auto");
            foreach (var suggestion in suggestions)
            {
                builder.OpenElement(98, "button");
                builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetMessage(suggestion)));
                builder.AddAttribute(100, "class", "whitespace-nowrap px-4 py-2 bg-gray-50 dark:bg-gray-700 border border-gray-200 dark:border-gray-600 rounded-full text-xs font-medium text-gray-700 dark:text-gray-200 hover:bg-gray-100 dark:hover:bg-gray-600 transition-colors shadow-sm");
                builder.AddContent(101, suggestion);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(102, "\n\n                ");

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "p-4 pt-2");
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "flex space-x-2");

            builder.OpenElement(107, "input");
            builder.AddAttribute(108, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyPress));
            builder.AddAttribute(109, "type", "text");
            // A blocked chat disables both the input and the send button, so neither Enter nor a
            // click can send.
            builder.AddAttribute(110, "disabled", activeChatBlocked);
            builder.AddAttribute(111, "class", "flex-1 border-1 border-gray-200 rounded-full px-4 py-2 focus:ring-2 focus:ring-blue-500 focus:border-blue-500 dark:bg-gray-700 dark:border-gray-600 dark:text-white disabled:opacity-50 disabled:cursor-not-allowed");
            builder.AddAttribute(112, "placeholder", activeChatBlocked ? "Chat is blocked" : "Type a message...");
            // Two-way binding. oninput writes newMessage on every keystroke, so it is current when
            // Enter is pressed. SetUpdatesAttributeName tells the renderer that the event updates
            // "value", so a re-render does not overwrite what the user is typing.
            builder.AddAttribute(113, "value", BindConverter.FormatValue(newMessage));
            builder.AddAttribute(114, "oninput", EventCallback.Factory.CreateBinder(this, value => newMessage = value, newMessage));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(115, "\n                        ");

            builder.OpenElement(116, "button");
            // The same SendMessage runs from this button and from the Enter key.
            builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendMessage));
            builder.AddAttribute(118, "disabled", activeChatBlocked);
            builder.AddAttribute(119, "class", "bg-blue-600 text-white rounded-full p-2 w-10 h-10 flex items-center justify-center hover:bg-blue-700 transition disabled:opacity-50 disabled:cursor-not-allowed");
            builder.AddMarkupContent(120, "<svg class=\"w-5 h-5 transform rotate-90\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 19l9 2-9-18-9 18 9-2zm0 0v-8\"></path></svg>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Modal overlay drawn over the whole page. The textarea binds on onchange, so
        /// reportDetails updates when the textarea loses focus, not on each keystroke.
        /// </summary>
        private void RenderReportDialog(RenderTreeBuilder builder)
        {
            builder.OpenElement(121, "div");
            builder.AddAttribute(122, "class", "fixed inset-0 bg-black/50 z-50 flex justify-center items-center p-4");
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "bg-gray-50 dark:bg-gray-800 rounded-2xl w-full max-w-md p-6 shadow-xl");
            builder.AddMarkupContent(125, "<h3 class=\"text-xl font-bold mb-4 text-gray-900 dark:text-white\">Report User</h3>\n                 ");
            builder.AddMarkupContent(126, "<p class=\"text-gray-600 dark:text-gray-400 mb-4\">Please describe the issue with this user.</p>\n                 \n                 ");

            builder.OpenElement(127, "textarea");
            builder.AddAttribute(128, "rows", "4");
            builder.AddAttribute(129, "class", "w-full border rounded-lg p-3 dark:bg-gray-700 dark:text-white dark:border-gray-600 focus:ring-2 focus:ring-blue-500 mb-4");
            builder.AddAttribute(130, "placeholder", "Enter details...");
            builder.AddAttribute(131, "value", BindConverter.FormatValue(reportDetails));
            builder.AddAttribute(132, "onchange", EventCallback.Factory.CreateBinder(this, value => reportDetails = value, reportDetails));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(133, "\n                 \n                 ");

            builder.OpenElement(134, "div");
            builder.AddAttribute(135, "class", "flex justify-end gap-3");

            builder.OpenElement(136, "button");
            // Cancel only hides the overlay; the text is cleared the next time OpenReportDialog
            // runs.
            builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => isReportDialogVisible = false));
            builder.AddAttribute(138, "class", "px-4 py-2 rounded-lg text-gray-600 hover:bg-gray-100 dark:text-gray-300 dark:hover:bg-gray-700");
            builder.AddContent(139, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(140, "\n                     ");

            builder.OpenElement(141, "button");
            builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitReport));
            builder.AddAttribute(143, "class", "px-4 py-2 rounded-lg bg-red-600 text-white hover:bg-red-700");
            builder.AddContent(144, "Submit Report");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Order matters. The user check comes first, then the initial load, then lastPollTime,
        /// then the timer, and the query-driven selection comes last.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            currentUser = UserService.CurrentUser;
            if (currentUser == null)
            {
                // The current URI is escaped into returnUrl so the login page can send the user
                // back. The early return means no timer is created for an anonymous user.
                Navigation.NavigateTo($"/login?returnUrl={Uri.EscapeDataString(Navigation.Uri)}");
                return;
            }

            // Initial Load
            conversations = await ChatService.GetMyConversationsAsync(currentUser.Id);
            // Set right after the initial load, so the first poll asks for changes since 5 seconds
            // before that load.
            lastPollTime = DateTime.UtcNow; // Start tracking from now

             // Setup Polling
             refreshTimer = new System.Threading.Timer(async _ => 
                {
                     await InvokeAsync(async () =>
                     {
                         await RefreshChat();
                     });
                }, null, 0, 3000); // Check every 3 seconds

            // Handle Navigation
            if (!string.IsNullOrEmpty(RecipientId))
            {
                // Null and empty PostId count as equal through ?? "". For example, RecipientId=u7
                // with no PostId matches a conversation with u7 whose PostId is null or "".
                var match = conversations.FirstOrDefault(c => 
                    c.OtherUserId == RecipientId && (c.PostId ?? "") == (PostId ?? ""));

                // With no match, a placeholder summary with a null Id is put at the top of the
                // list. It is saved only when the first message is sent.
                if (match == null)
                {
                    // Fetch real user details
                    var recipient = await UserService.GetUserAsync(RecipientId);
                    // If the user lookup returns null, the raw RecipientId is used as the display
                    // name.
                    string recipientName = recipient?.Name ?? RecipientId;

                    match = new ConversationSummary
                    {
                        OtherUserId = RecipientId,
                        PostId = PostId,
                        OtherUserName = recipientName,
                        PostTitle = "New Chat"
                    };
                    conversations.Insert(0, match); 
                }

                // Opens the matched or placeholder row. For a placeholder, activeChatDocId becomes
                // null, so the calls that need a document id are skipped.
                await SelectConversation(match);
            }
        }

        /// <summary>
        /// Sidebar updates come first. Then, only when there were updates, the open conversation's
        /// new messages are fetched and read state is sent. It also runs right after each send.
        /// </summary>
        private async Task RefreshChat()
        {
            if (currentUser == null) return;

            try 
            {
                // 1. Poll for Conversation Updates (Sidebar)
                var deltaTime = lastPollTime?.AddSeconds(-5); // Buffer
                var updates = await ChatService.GetUpdatedConversationsAsync(currentUser.Id, deltaTime); 
                
                // Set only after the fetch returns, so a failed fetch leaves the old time and the
                // next tick covers the gap.
                lastPollTime = DateTime.UtcNow; // Update tracker

                if (updates != null && updates.Any())
                {
                    foreach(var update in updates)
                    {
                        // Rows are matched by document Id. A placeholder with a null Id matches
                        // only after SendMessage has given it an id; otherwise the update is
                        // inserted as a new row.
                        var existing = conversations.FirstOrDefault(c => c.Id == update.Id);
                        if (existing != null)
                        {
                            // Update in place
                            // Remove and re-add to move to top
                            conversations.Remove(existing);
                            
                            // Only these four fields are refreshed; the row keeps its own name and
                            // post title.
                            existing.LastMessage = update.LastMessage;
                            existing.LastMessageAt = update.LastMessageAt;
                            existing.UnreadCount = update.UnreadCount;
                            existing.ChatBlocked = update.ChatBlocked;
                            
                            conversations.Insert(0, existing);
                        }
                        else
                        {
                            conversations.Insert(0, update);
                        }
                    }

                    // 2. Poll for Active Chat
                    // If the user is IN a chat, we need to check if THIS conversation had updates.
                    if (activeChatDocId != null)
                    {
                        // Check if our active chat is in the updates list
                        var activeChatUpdated = updates.Any(u => u.Id == activeChatDocId);
                        
                        // Also fetch if no chat history is loaded yet; use the timestamp of the last loaded message
                        if (activeChatUpdated || !currentMessages.Any())
                        {
                             // The cursor is the last loaded message's time, or one day ago when
                             // none are loaded. In that case, messages older than a day are not
                             // fetched here.
                             var lastMsgTime = currentMessages.Any() ? currentMessages.Last().CreatedAt : DateTime.UtcNow.AddDays(-1);
                             
                             var newMsgs = await ChatService.GetNewMessagesAsync(activeChatDocId, lastMsgTime);

                            if (newMsgs != null && newMsgs.Any())
                            {
                                foreach (var msg in newMsgs)
                                {
                                    // Skips ids already shown, so a message returned again by an
                                    // overlapping fetch is not added twice.
                                    if (!currentMessages.Any(m => m.Id == msg.Id))
                                    {
                                        currentMessages.Add(msg);
                                    }
                                }
                                 // Read state is sent only when new messages actually arrived.
                                 _shouldScroll = true;
                                 // The ! relies on activeOtherUserId being set whenever
                                 // activeChatDocId is; SelectConversation sets both and
                                 // BackToContacts clears both.
                                 await ChatService.MarkMessagesAsReadAsync(currentUser.Id, activeOtherUserId!, activePostId);
                                 if (!string.IsNullOrEmpty(activeChatDocId))
                                 {
                                    await ChatService.MarkChatAsReadAsync(activeChatDocId, currentUser.Id);
                                 }
                            }
                         }
                    }
                    
                    // Re-renders only when the poll returned something; an empty poll leaves the
                    // screen as is.
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the timer keeps running and the next tick
                // retries.
                Console.WriteLine("Polling error: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the summary into the active* fields that the header, composer and actions read,
        /// replaces currentMessages with the full history, and marks the conversation read. The
        /// await before the history assignment means the old messages stay on screen until the load
        /// finishes.
        /// </summary>
        private async Task SelectConversation(ConversationSummary summary)
        {
            activeChatDocId = summary.Id;
            activeOtherUserId = summary.OtherUserId;
            activePostId = summary.PostId;
            activeUserName = summary.OtherUserName;
            activePostTitle = summary.PostTitle ?? "";
            activeChatBlocked = summary.ChatBlocked;
            PostId = summary.PostId; 

            // Load messages using Doc ID
            currentMessages = await ChatService.GetChatHistoryAsync(currentUser.Id, activeOtherUserId, summary.PostId, activeChatDocId);
            
            // Mark as Read
            await ChatService.MarkMessagesAsReadAsync(currentUser.Id, activeOtherUserId, summary.PostId);
            // A placeholder has no document id, so only the per-message read call runs for it.
            if (!string.IsNullOrEmpty(activeChatDocId))
            {
                await ChatService.MarkChatAsReadAsync(activeChatDocId, currentUser.Id);
            }
            
            // Clears the unread dot locally right away; the next poll that includes this row
            // overwrites it with the server's count.
            if (summary.UnreadCount > 0) summary.UnreadCount = 0;
            
            _shouldScroll = true;
        }

        /// <summary>
        /// The flag is cleared before the awaits, so a render that happens during the 50 ms delay
        /// does not scroll a second time. The JavaScript function scrollToBottom receives the
        /// message list's element id.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_shouldScroll)
            {
                _shouldScroll = false;
                await Task.Delay(50);
                await JSRuntime.InvokeVoidAsync("scrollToBottom", "chat-scroller");
            }
        }

        /// <summary>
        /// Compares against local DateTime.Now. For example, 90 seconds ago gives "1 min", 5.5
        /// hours gives "5 hr", and 24 hours or more gives day and abbreviated month. A timestamp in
        /// the future has a negative difference and shows "Just now".
        /// </summary>
        private string GetRelativeTime(DateTime dateTime)
        {
            var diff = DateTime.Now - dateTime;
            if (diff.TotalMinutes < 1) return "Just now";
            if (diff.TotalMinutes < 60) return $"{(int)diff.TotalMinutes} min";
            if (diff.TotalHours < 24) return $"{(int)diff.TotalHours} hr";
            return dateTime.ToString("dd MMM");
        }

        /// <summary>
        /// Stops the polling timer when the component is removed.
        /// </summary>
        public void Dispose()
        {
            refreshTimer?.Dispose();
        }

        /// <summary>
        /// An empty post id does nothing.
        /// </summary>
        private void NavigateToPost(string postId)
        {
            if (!string.IsNullOrEmpty(postId))
            {
                Navigation.NavigateTo($"/post/{postId}");
            }
        }

        /// <summary>
        /// Clearing activeOtherUserId switches narrow screens back to the list, and clearing
        /// activeChatDocId stops polling from fetching messages. The name, title and messages stay
        /// until the next selection overwrites them.
        /// </summary>
        private void BackToContacts()
        {
            activeOtherUserId = null;
            activePostId = null;
            activeChatDocId = null;
        }

        /// <summary>
        /// Only fills the input; the user still presses send.
        /// </summary>
        private void SetMessage(string suggestion)
        {
            newMessage = suggestion;
        }

        /// <summary>
        /// Enter adds no text to a single-line input, so newMessage already holds everything typed
        /// through earlier oninput events.
        /// </summary>
        private async Task HandleKeyPress(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await SendMessage();
            }
        }

        /// <summary>
        /// Returns early on blank text or when no conversation is open.
        /// </summary>
        private async Task SendMessage()
        {
            if (string.IsNullOrWhiteSpace(newMessage) || string.IsNullOrEmpty(activeOtherUserId))
                return;

            // CreatedAt uses local time, the same clock GetRelativeTime compares against.
            var msg = new ChatMessage
            {
                SenderId = currentUser.Id,
                ReceiverId = activeOtherUserId,
                Message = newMessage,
                PostId = activePostId,
                ConversationId = activeChatDocId, 
                CreatedAt = DateTime.Now
            };

            try
            {
                // The code reads msg.ConversationId afterwards, so for a new conversation the id
                // is taken from the message object after this call.
                await ChatService.SendMessageAsync(msg);
            }
            catch (Exception ex)
            {
                // E.g. the other side deleted the chat meanwhile; the typed text stays.
                Snackbar.Add($"Failed to send message: {ex.Message}", Severity.Error);
                // Returning here keeps newMessage, so the user can retry.
                return;
            }
            
            // If new conversation, update active ID
            if (activeChatDocId == null && !string.IsNullOrEmpty(msg.ConversationId))
            {
                // With the id adopted, Block and Delete work and polling can fetch this
                // conversation's messages.
                activeChatDocId = msg.ConversationId;
                // The open placeholder row takes the id too, so the poll updates it and Delete removes it.
                var placeholder = conversations.FirstOrDefault(c => c.Id == null && c.OtherUserId == activeOtherUserId && c.PostId == activePostId);
                // A placeholder is found by its null Id plus the same user and post.
                if (placeholder != null) placeholder.Id = activeChatDocId;
            }

            // The sent message is not added locally. It appears once RefreshChat returns this
            // conversation among the updates, or when no messages were loaded before.
            newMessage = "";
            await RefreshChat();
            // Requests a scroll after the refresh, even if nothing new arrived.
            _shouldScroll = true;
        }
        // Report Logic
        private bool isReportDialogVisible = false;
        /// <summary>
        /// Text of the report, bound to the textarea and cleared each time the dialog opens.
        /// </summary>
        private string reportDetails = "";

        /// <summary>
        /// Resets the text before showing the dialog, so each report starts empty.
        /// </summary>
        private void OpenReportDialog()
        {
            reportDetails = "";
            isReportDialogVisible = true;
        }

        /// <summary>
        /// The Report button lives in the chat header, which renders only while a conversation is
        /// open, so activeOtherUserId names the reported user. Blank details only show a warning.
        /// </summary>
        private async Task SubmitReport()
        {
            if (string.IsNullOrWhiteSpace(reportDetails))
            {
                Snackbar.Add("Please enter details.", Severity.Warning);
                return;
            }

            // The complaint targets the other user's id with type "User" and records who filed it.
            var complaint = new Complain
            {
                PostIdOrUserId = activeOtherUserId, // Reporting the user
                ComplainType = "User",
                ComplainDetails = reportDetails,
                UserId_who_complain = currentUser?.Id,
                User_email_who_complain = currentUser?.Email
            };

            try 
            {
                await ComplainService.CreateComplaintAsync(complaint);
                // The dialog closes only on success; on failure it stays open with the text kept
                // for another try.
                isReportDialogVisible = false;
                Snackbar.Add("Report submitted successfully.", Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add("Failed to submit report. Please try again.", Severity.Error);
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Needs a stored conversation, then asks for confirmation.
        /// </summary>
        private async Task BlockChat()
        {
            if (activeChatDocId == null) return;
            
            bool? result = await DialogService.ShowMessageBox(
                "Block Chat", 
                "Are you sure you want to block this chat? No one will be able to send messages.", 
                yesText: "Block", cancelText: "Cancel");

            // ShowMessageBox returns true for the yes button and null when cancelled or closed, so
            // anything but true stops here.
            if (result != true) return;

            try
            {
                await ChatService.BlockChatAsync(activeChatDocId);
                // Only the local flag changes; the list row's ChatBlocked is refreshed by a later
                // poll.
                activeChatBlocked = true;
                Snackbar.Add("Chat Blocked", Severity.Success);
            }
            catch(Exception ex)
            {
                Snackbar.Add($"Failed to block chat: {ex.Message}", Severity.Error);
            }
        }

        /// <summary>
        /// Needs a stored conversation and confirmation, as BlockChat does.
        /// </summary>
        private async Task DeleteChat()
        {
            if (activeChatDocId == null) return;

            bool? result = await DialogService.ShowMessageBox(
                "Delete Chat", 
                "Are you sure you want to delete this chat? This action cannot be undone.", 
                yesText: "Delete", cancelText: "Cancel");

            if (result != true) return;

            try
            {
                await ChatService.DeleteChatAsync(activeChatDocId);
                Snackbar.Add("Chat Deleted", Severity.Success);
                
                // Remove from list and clear view
                var conv = conversations.FirstOrDefault(c => c.Id == activeChatDocId);
                // The row is removed only after the service call succeeds; if it is not in the
                // list, nothing is removed.
                if (conv != null) conversations.Remove(conv);
                
                // Closes the panel and clears the ids, so narrow screens return to the list.
                BackToContacts();
                StateHasChanged();
            }
            catch(Exception ex)
            {
                 Snackbar.Add($"Failed to delete chat: {ex.Message}", Severity.Error);
            }
        }
    }
}
