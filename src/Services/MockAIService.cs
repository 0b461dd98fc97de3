/*
 * Answers assistant questions with fixed text after a one-second delay, choosing the reply by
 * keywords found in the query.
 */
namespace TalleZa.Shared.Services
{
    public class MockAIService : IAIService
    {
        public async Task<string> AskAssistantAsync(string query)
        {
            await Task.Delay(1000); // Simulate network delay

            // Lowercasing makes every keyword check case-insensitive, so "Premium" matches
            // "premium". A null query throws here.
            query = query.ToLower();

            // The checks run in order and the first match wins, so "upgrade to sell more" gets the
            // selling answer, not the premium one.
            if (query.Contains("sell") || query.Contains("create post"))
            {
                return "To sell an item, click on the 'Sell' button in the navigation bar. You can post up to 3 items for free per month!";
            }

            if (query.Contains("premium") || query.Contains("upgrade"))
            {
                return "Our Premium plan allows you to post up to 10 items per month for a small fee. Go to your Profile to upgrade.";
            }

            if (query.Contains("promote") || query.Contains("feature"))
            {
                return "You can promote your post to be 'Featured' at the top of search results. This is a paid option available when creating or editing a post.";
            }

            return "I can help you with selling items, upgrading your account, or finding products. What would you like to know?";
        }
    }
}
