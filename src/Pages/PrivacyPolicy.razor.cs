/*
 * Serves a fixed privacy policy page at /privacy-policy and has no inputs, injected services or
 * state. The whole page is one block of static HTML handed to the renderer, so every visit
 * produces the same output. The registration form's consent label links to this route, so the path
 * here and that link have to change together.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TalleZa.Shared.Pages;

/// <summary>
/// The route template has no parameters, so nothing about the request can change what this page
/// shows.
/// </summary>
[Route("/privacy-policy")]
public class PrivacyPolicy : ComponentBase
{
    /// <summary>
    /// Overrides the render method directly rather than compiling from a template. The component
    /// holds no fields, so a re-render yields an identical tree and the renderer finds nothing to
    /// update.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // AddMarkupContent inserts the string as raw HTML, not encoded text, so the tags become
        // real elements and any new copy must be valid markup, with a literal < or & escaped by
        // hand. The raw string literal lets the inner quotes stay unescaped, and the indentation
        // of the closing quotes is trimmed from every line. Sequence number 0 is the only frame,
        // so there is no ordering to keep when editing the text.
        builder.AddMarkupContent(0, """
            <div class="container mx-auto px-4 py-8 max-w-4xl"><h1 class="text-3xl font-bold mb-6 text-gray-900 dark:text-white">Privacy Policy</h1>
                <div class="prose dark:prose-invert max-w-none text-gray-700 dark:text-gray-300 space-y-4"><p class="mb-4">Last updated: January 9, 2026</p>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">1. Information We Collect</h2>
                    <p>
                        We collect information you provide directly to us. For example, we collect information when you create an account, subscribe to our newsletter, request customer support or otherwise communicate with us. The types of information we may collect include your name, email address, password, postal address, phone number and any other information you choose to provide.
                    </p>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">2. How We Use Your Information</h2>
                    <p>
                        We use the information we collect to provide, maintain, and improve our services, such as to:
                    </p>
                    <ul class="list-disc pl-8 space-y-2"><li>Process your transactions and manage your account;</li>
                        <li>Send you technical notices, updates, security alerts and support and administrative messages;</li>
                        <li>Respond to your comments, questions and requests and provide customer service;</li>
                        <li>Communicate with you about products, services, offers, promotions, rewards, and events offered by Prinovex and others, and provide news and information we think will be of interest to you;</li></ul>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">3. Sharing of Information</h2>
                    <p>
                        We may share information about you as follows or as otherwise described in this Privacy Policy:
                    </p>
                    <ul class="list-disc pl-8 space-y-2"><li>With vendors, consultants and other service providers who need access to such information to carry out work on our behalf;</li>
                        <li>In response to a request for information if we believe disclosure is in accordance with any applicable law, regulation or legal process, or as otherwise required by any applicable law, rule or regulation;</li>
                        <li>If we believe your actions are inconsistent with the spirit or language of our user agreements or policies, or to protect the rights, property and safety of Prinovex or others;</li></ul>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">4. Security</h2>
                    <p>
                        Prinovex takes reasonable measures to help protect information about you from loss, theft, misuse and unauthorized access, disclosure, alteration and destruction.
                    </p>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">5. Contact Us</h2>
                    <p>
                        If you have any questions about this Privacy Policy, please contact us at privacy@market.example.
                    </p></div></div>
            """);
    }
}
