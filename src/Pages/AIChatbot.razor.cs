/*
 * Renders a floating chat widget by building its render tree by hand: a toggle button that opens
 * and closes a panel holding the conversation, a typing indicator and an input box. Text typed
 * into the box is kept in currentMessage through a two-way binder. Enter or the send button passes
 * it to SendMessage, which appends it to messages, sets isThinking, awaits the injected AI service
 * and appends the reply. BuildRenderTree reads messages and isThinking on each render. Closing the
 * panel only drops it from the tree, so the history and any unsent text are still there when it is
 * reopened.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using TalleZa.Shared.Services;

namespace TalleZa.Shared.Pages
{
    public class AIChatbot : ComponentBase
    {
        /// <summary>
        /// Decides whether the panel is emitted at all and which icon the floating button shows.
        /// </summary>
        private bool isOpen = false;
        /// <summary>
        /// True from the moment a message is sent until the service call ends; while set, the
        /// typing dots show and further sends are refused.
        /// </summary>
        private bool isThinking = false;
        private string currentMessage = "";
        
        /// <summary>
        /// Filled by the framework's property injection; only AskAssistantAsync is called on it.
        /// </summary>
        [Inject]
        private IAIService AIService { get; set; }
        
        /// <summary>
        /// Starts with one assistant greeting. Each component instance has its own list, held only
        /// in memory.
        /// </summary>
        private List<MessageModel> messages = new List<MessageModel>
        {
            new MessageModel { Text = "Hi! I'm your AI assistant. How can I help you today?", IsUser = false }
        };

        /// <summary>
        /// Each sequence number is fixed to its place in the source so the diff can match frames
        /// between renders. The message loop reuses 14 to 18 for every message, so messages are
        /// matched by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fixed bottom-6 right-6 z-50");

            if (isOpen)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "bg-white dark:bg-gray-800 w-80 h-96 rounded-lg shadow-2xl flex flex-col mb-4 overflow-hidden border border-gray-200 dark:border-gray-700 animate-in fade-in slide-in-from-bottom-5 duration-300");

                // Header with title and close button
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "bg-blue-600 p-4 flex justify-between items-center text-white");
                builder.AddMarkupContent(6, "<div class=\"flex items-center space-x-2\"><svg class=\"w-6 h-6\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M19.428 15.428a2 2 0 00-1.022-.547l-2.384-.477a6 6 0 00-3.86.517l-.318.158a6 6 0 01-3.86.517L6.05 15.21a2 2 0 00-1.806.547M8 4h8l-1 1v5.172a2 2 0 00.586 1.414l5 5c1.26 1.26.367 3.414-1.415 3.414H4.828c-1.782 0-2.674-2.154-1.414-3.414l5-5A2 2 0 009 10.172V5L8 4z\"></path></svg>\n                    <span class=\"font-bold\">AI Assistant</span></div>\n                ");
                builder.OpenElement(7, "button");
                // Shares ToggleChat with the floating button, so either button flips isOpen.
                builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleChat));
                builder.AddAttribute(9, "class", "hover:text-gray-200 focus:outline-none");
                builder.AddMarkupContent(10, "<svg class=\"w-5 h-5\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M6 18L18 6M6 6l12 12\"></path></svg>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(11, "\n\n            \n            ");

                // Message list
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "flex-1 p-4 overflow-y-auto bg-gray-50 dark:bg-gray-900 space-y-3");
                foreach (var message in messages)
                {
                    builder.OpenElement(14, "div");
                    // A user message gets "flex justify-end" and sits on the right; an assistant
                    // message gets "flex justify-start" and sits on the left.
                    builder.AddAttribute(15, "class", "flex " + (message.IsUser ? "justify-end" : "justify-start"));
                    builder.OpenElement(16, "div");
                    // Colors follow the speaker, and the bottom corner on the speaker's side is
                    // left square.
                    builder.AddAttribute(17, "class", "max-w-[80%] rounded-lg px-4 py-2 text-sm " + (message.IsUser ? "bg-blue-600 text-white rounded-br-none" : "bg-gray-200 dark:bg-gray-700 text-gray-800 dark:text-gray-200 rounded-bl-none"));
                    // AddContent inserts Text as plain text, not markup.
                    builder.AddContent(18, message.Text);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Placed after the last message inside the scrolling list, so the dots appear
                // where the reply will land.
                if (isThinking)
                {
                    builder.AddMarkupContent(19, "<div class=\"flex justify-start\"><div class=\"bg-gray-200 dark:bg-gray-700 rounded-lg rounded-bl-none px-4 py-2 flex space-x-1\"><div class=\"w-2 h-2 bg-gray-500 rounded-full animate-bounce\"></div>\n                            <div class=\"w-2 h-2 bg-gray-500 rounded-full animate-bounce delay-100\"></div>\n                            <div class=\"w-2 h-2 bg-gray-500 rounded-full animate-bounce delay-200\"></div></div></div>");
                }
                builder.CloseElement();
                builder.AddMarkupContent(20, "\n\n            \n            ");

                // Input area
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "p-3 bg-white dark:bg-gray-800 border-t border-gray-200 dark:border-gray-700");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "flex space-x-2");
                builder.OpenElement(25, "input");
                builder.AddAttribute(26, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyPress));
                builder.AddAttribute(27, "placeholder", "Ask me anything...");
                builder.AddAttribute(28, "class", "flex-1 bg-gray-100 dark:bg-gray-700 text-gray-800 dark:text-white rounded-full px-4 py-2 text-sm focus:outline-none focus:ring-2 focus:ring-blue-500");
                builder.AddAttribute(29, "value", BindConverter.FormatValue(currentMessage));
                builder.AddAttribute(30, "oninput", EventCallback.Factory.CreateBinder(this, value => currentMessage = value, currentMessage));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(31, "\n                    ");
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendMessage));
                // Blazor writes the attribute when the value is true and omits it when false. For
                // example, "   " or an in-flight request disables the button.
                builder.AddAttribute(34, "disabled", string.IsNullOrWhiteSpace(currentMessage) || isThinking);
                builder.AddAttribute(35, "class", "bg-blue-600 text-white rounded-full p-2 hover:bg-blue-700 disabled:opacity-50 transition-colors");
                builder.AddMarkupContent(36, "<svg class=\"w-5 h-5 transform rotate-90\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M12 19l9 2-9-18-9 18 9-2zm0 0v-8\"></path></svg>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Floating toggle button
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleChat));
            builder.AddAttribute(39, "class", "bg-blue-600 hover:bg-blue-700 text-white rounded-full p-4 shadow-lg transition-transform hover:scale-110 focus:outline-none flex float-right clear-both");
            // Shows one icon while the panel is open and another while it is closed.
            if (isOpen)
            {
                builder.AddMarkupContent(40, "<svg class=\"w-8 h-8\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M19 9l-7 7-7-7\"></path></svg>");
            }
            else
            {
                builder.AddMarkupContent(41, "<svg class=\"w-8 h-8\" fill=\"none\" stroke=\"currentColor\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path stroke-linecap=\"round\" stroke-linejoin=\"round\" stroke-width=\"2\" d=\"M8 10h.01M12 10h.01M16 10h.01M9 16H5a2 2 0 01-2-2V6a2 2 0 012-2h14a2 2 0 012 2v8a2 2 0 01-2 2h-5l-5 5v-5z\"></path></svg>");
            }
            builder.CloseElement();

            // Closes the fixed wrapper opened at sequence 0. Every OpenElement above needs a
            // matching CloseElement, including those inside the isOpen branch.
            builder.CloseElement();
        }

        private void ToggleChat()
        {
            isOpen = !isOpen;
        }

        private async Task HandleKeyPress(KeyboardEventArgs e)
        {
            // Any other key is ignored. The text to send is already in currentMessage from earlier
            // oninput updates.
            if (e.Key == "Enter")
            {
                await SendMessage();
            }
        }

        private async Task SendMessage()
        {
            // Guards the Enter path as well, since a disabled button does not stop keypresses in
            // the input. This is what prevents a second send while a reply is pending.
            if (string.IsNullOrWhiteSpace(currentMessage) || isThinking) return;
            
            // Copied before currentMessage is cleared on the next lines.
            var userMessage = currentMessage;
            messages.Add(new MessageModel { Text = userMessage, IsUser = true });
            currentMessage = "";
            isThinking = true;
            // Renders the user's message, the empty box and the dots before awaiting the service.
            StateHasChanged();
            
            try
            {
                string response = await AIService.AskAssistantAsync(userMessage);
                messages.Add(new MessageModel { Text = response, IsUser = false });
            }
            catch (Exception ex)
            {
                // On failure no assistant message is added, so the user's message stays in the
                // list without a reply; only the exception text is written to the console.
                Console.WriteLine("AI assistant error: " + ex.Message);
            }
            finally
            {
                // A failed call clears the typing dots too, so the next question can be sent.
                isThinking = false;
                // Renders the answer and removes the typing dots once the call ends.
                StateHasChanged();
            }
        }

        /// <summary>
        /// One chat entry. IsUser picks alignment and colors during rendering, and Text is shown
        /// as-is.
        /// </summary>
        private class MessageModel
        {
            public string Text { get; set; }
            public bool IsUser { get; set; }
        }
    }
}
