/*
 * Records one payment made by a user. A new instance gets a GUID Id, the local creation time and
 * the title Premium Membership unless another is set.
 */
namespace TalleZa.Shared.Model
{
    public class PaymentModel
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string? UserId { get; set; }
        public string? Email { get; set; }
        public string Title { get; set; } = "Premium Membership";
        public double Amount { get; set; }
        public string? PaymentID { get; set; }
        public string? Method { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}
