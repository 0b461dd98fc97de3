/*
 * Defines creating a complaint, updating one, and listing all complaints.
 */
using TalleZa.Shared.Model;
using System.Collections.Generic;

namespace TalleZa.Shared.Services
{
    public interface IComplainService
    {
        Task CreateComplaintAsync(Complain complain);
        Task UpdateComplaintAsync(Complain complain);
        Task<List<Complain>> GetAllComplaintsAsync();
    }
}
