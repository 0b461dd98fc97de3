using Appwrite;

namespace TalleZa.Shared.Services
{
    /// <summary>
    /// One Appwrite client, set up with the project's endpoint and id, and the services over it.
    /// </summary>
    public class AppwriteService
    {
        public static string DatabaseId => AppwriteConstants.DatabaseId;
        public static string PostCollectionId => AppwriteConstants.PostsCollectionId;
        public static string ThumbnailBucketId => AppwriteConstants.StorageBucketId;
        public static string ProjectId => AppwriteConstants.ProjectId;

        /// <summary>
        /// The address that image URLs are built on, the one the browser loads them from.
        /// </summary>
        public static string ServerUrl { get; set; } = AppwriteConstants.Endpoint;

        public Account Account { get; }
        public Databases Databases { get; }
        public Storage Storage { get; }
        public Functions Functions { get; }

        public AppwriteService()
        {
            var client = new Client()
                .SetEndpoint(AppwriteConstants.Endpoint)
                .SetProject(AppwriteConstants.ProjectId);

            Account = new Account(client);
            Databases = new Databases(client);
            Storage = new Storage(client);
            Functions = new Functions(client);
        }
    }
}
