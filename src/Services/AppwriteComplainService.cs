/*
 * Stores and reads complaints in an Appwrite database collection, working through the Databases
 * client of the injected AppwriteService. Creating a complaint writes six fields under an ID from
 * ID.Unique(). Updating sends only the status. Listing fetches the documents newest first and maps
 * each one back into a Complain.
 */
using Appwrite;
using Appwrite.Models;
using TalleZa.Shared.Model;
using System.Collections.Generic;

namespace TalleZa.Shared.Services
{
    public class AppwriteComplainService : IComplainService
    {
        private readonly AppwriteService _appwrite;

        public AppwriteComplainService(AppwriteService appwrite)
        {
            _appwrite = appwrite;
        }

        public async Task CreateComplaintAsync(Complain complain)
        {
            // The model's own Id and CreatedAt are not sent. The document takes its ID from
            // ID.Unique(), and its $createdAt is set by the database, so a later read gives
            // different values.
            var data = new Dictionary<string, object>
            {
                { "PostIdOrUserId", complain.PostIdOrUserId },
                { "ComplainType", complain.ComplainType },
                { "ComplainDetails", complain.ComplainDetails },
                { "UserId_who_complain", complain.UserId_who_complain },
                { "User_email_who_complain", complain.User_email_who_complain },
                { "ComplainStatus", complain.ComplainStatus }
            };

            await _appwrite.Databases.CreateDocument(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ComplainCollectionId,
                ID.Unique(),
                data
            );
        }

        public async Task UpdateComplaintAsync(Complain complain)
        {
            // Only the status is sent, so the other stored fields are left as they are.
            // complain.Id must be the document ID, which MapDocumentToComplain supplies for
            // complaints read back from the list.
            var data = new Dictionary<string, object>
            {
                { "ComplainStatus", complain.ComplainStatus }
            };

            await _appwrite.Databases.UpdateDocument(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ComplainCollectionId,
                complain.Id,
                data
            );
        }

        public async Task<List<Complain>> GetAllComplaintsAsync()
        {
            // Sorts by the system $createdAt attribute in descending order so the newest complaint
            // comes first. No limit or offset query is given, so the database's default decides
            // how many documents come back.
            var list = await _appwrite.Databases.ListDocuments(
                AppwriteConstants.DatabaseId,
                AppwriteConstants.ComplainCollectionId,
                new List<string> { Query.OrderDesc("$createdAt") } // Recent first
            );

            return list.Documents.Select(MapDocumentToComplain).ToList();
        }

        /// <summary>
        /// Missing text fields become empty strings, and a missing status becomes Pending.
        /// CreatedAt is parsed from $createdAt in Data. If that key is absent or cannot be parsed,
        /// the current local time is used instead, so such a document appears to have been created
        /// just now.
        /// </summary>
        private Complain MapDocumentToComplain(Document doc)
        {
            return new Complain
            {
                Id = doc.Id,
                PostIdOrUserId = doc.Data.GetValueOrDefault("PostIdOrUserId", "")?.ToString(),
                ComplainType = doc.Data.GetValueOrDefault("ComplainType", "")?.ToString(),
                ComplainDetails = doc.Data.GetValueOrDefault("ComplainDetails", "")?.ToString(),
                UserId_who_complain = doc.Data.GetValueOrDefault("UserId_who_complain", "")?.ToString(),
                User_email_who_complain = doc.Data.GetValueOrDefault("User_email_who_complain", "")?.ToString(),
                ComplainStatus = doc.Data.GetValueOrDefault("ComplainStatus", "Pending")?.ToString(),
                CreatedAt = DateTime.TryParse(doc.Data.GetValueOrDefault("$createdAt", "")?.ToString(), out var date) ? date : DateTime.Now
            };
        }
    }
}
