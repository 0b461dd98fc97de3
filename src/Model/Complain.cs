/*
 * Records one complaint against a post or a user, together with who filed it. A new complaint gets
 * a GUID Id, the local creation time and the status Pending.
 */
using System;

namespace TalleZa.Shared.Model
{
    public class Complain
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string? PostIdOrUserId { get; set; }
        public string? ComplainType { get; set; }
        public string? ComplainDetails { get; set; }
        public string? UserId_who_complain { get; set; }
        public string? User_email_who_complain { get; set; }
        public string ComplainStatus { get; set; } = "Pending";
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}
