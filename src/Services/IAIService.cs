/*
 * Defines an assistant that answers a free-text question with a text reply.
 */
namespace TalleZa.Shared.Services
{
    public interface IAIService
    {
        Task<string> AskAssistantAsync(string query);
    }
}
