/*
 * Gathers the fixed identifiers that the Appwrite services use: the project and endpoint for the
 * client, the database and storage bucket, the ID of each collection, two settings keys and a
 * default expiry length in days. All of them are compile-time constants, so changing one means
 * rebuilding every assembly that uses it.
 */
namespace TalleZa.Shared.Services
{
    public static class AppwriteConstants
    {
        public const string ProjectId = "YOUR_APPWRITE_PROJECT_ID";
        public const string Endpoint = "https://fra.cloud.appwrite.io/v1";

        // ------------------
        // DATABASE & BUCKET
        // ------------------
        public const string DatabaseId = "YOUR_APPWRITE_DATABASE_ID";
        public const string StorageBucketId = "YOUR_APPWRITE_BUCKET_ID";

        // ------------------
        // COLLECTION IDS
        // ------------------
        public const string UsersCollectionId = "users";
        public const string PostsCollectionId = "posts";
        public const string CategoriesCollectionId = "categories";
        public const string ChatsCollectionId = "chats";
        /// <summary>
        /// AppwriteComplainService uses this ID for every create, update and list of complaints.
        /// </summary>
        public const string ComplainCollectionId = "complainpostoruser";
        public const string ChatMainCollectionId = "chat_main";
        public const string AdminRecordCollectionId = "AdminRecord";
        public const string PaymentsCollectionId = "Payments";

        // Settings
        public const string AdminExpiryDaysCollectionId = "admin_expiry_days";
        public const string BoostTopConfigId = "boost_top";
        public const int ExpiryDays = 30;
    }
}
