/*
 * Serves the fixed terms-of-use text at /terms-of-use as a single static HTML fragment, with no
 * parameters, injected services or state. It uses the same layout and classes as the privacy page,
 * and the registration form's consent label links to this route.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TalleZa.Shared.Pages;

/// <summary>
/// The path must match the /terms-of-use href in the registration consent label. With no route
/// parameters, every navigation renders the same content.
/// </summary>
[Route("/terms-of-use")]
public class TermsOfUse : ComponentBase
{
    /// <summary>
    /// Building the tree by hand here yields a single frame, so nothing is diffed and a repeated
    /// render changes nothing in the DOM.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The string is inserted as raw HTML rather than encoded text. Quotes and apostrophes in
        // the copy render as they are, but a stray < or & would be read as markup and must be
        // escaped when editing. Inside the raw string literal, double quotes need no escaping, and
        // each line loses the indentation of the closing quotes, so the copy can be indented
        // freely as long as no line starts left of them. The lists use the same list-disc and
        // spacing classes as the privacy page, so both documents look alike.
        builder.AddMarkupContent(0, """
            <div class="container mx-auto px-4 py-8 max-w-4xl"><h1 class="text-3xl font-bold mb-6 text-gray-900 dark:text-white">Terms of Use</h1>
                <div class="prose dark:prose-invert max-w-none text-gray-700 dark:text-gray-300 space-y-4"><p class="mb-4">Last updated: January 9, 2026</p>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">1. Acceptance of Terms</h2>
                    <p>
                        By accessing and using this website ("Market.example"), you accept and agree to be bound by the terms and provision of this agreement. In addition, when using this websites particular services, you shall be subject to any posted guidelines or rules applicable to such services.
                    </p>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">2. Description of Service</h2>
                    <p>
                        Prinovex provides users with access to a marketplace platform for buying and selling goods. You are responsible for obtaining access to the Service and that access may involve third party fees (such as Internet service provider or airtime charges).
                    </p>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">3. User Conduct</h2>
                    <p>
                        You agree to not use the Service to:
                    </p>
                    <ul class="list-disc pl-8 space-y-2"><li>Upload, post, email, transmit or otherwise make available any Content that is unlawful, harmful, threatening, abusive, harassing, tortuous, defamatory, vulgar, obscene, libelous, invasive of another's privacy, hateful, or racially, ethnically or otherwise objectionable;</li>
                        <li>Harm minors in any way;</li>
                        <li>Impersonate any person or entity, or falsely state or otherwise misrepresent your affiliation with a person or entity;</li>
                        <li>Forge headers or otherwise manipulate identifiers in order to disguise the origin of any Content transmitted through the Service;</li></ul>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">4. Content Ownership</h2>
                    <p>
                        You retain all rights and ownership in your Content. Prinovex does not claim any ownership rights in your Content. However, by providing Content to Prinovex, you grant Prinovex a worldwide, non-exclusive, royalty-free, sublicensable and transferable license to use, reproduce, distribute, prepare derivative works of, display, and perform the Content in connection with the Service.
                    </p>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">5. Termination</h2>
                    <p>
                        You agree that Prinovex may, under certain circumstances and without prior notice, immediately terminate your account and access to the Service. Cause for such termination shall include, but not be limited to, (a) breaches or violations of the TOS or other incorporated agreements or guidelines, (b) requests by law enforcement or other government agencies, (c) a request by you (self-initiated account deletions).
                    </p>
                    <h2 class="text-2xl font-semibold mt-8 mb-4 text-gray-800 dark:text-gray-100">6. Contact Us</h2>
                    <p>
                        If you have any questions about these Terms, please contact us at support@market.example.
                    </p></div></div>
            """);
    }
}
