/*
 * Reports the form factor and platform of the running device as strings.
 */
namespace TalleZa.Shared.Services
{
    public interface IFormFactor
    {
        string GetFormFactor();
        string GetPlatform();
    }
}
