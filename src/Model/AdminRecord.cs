/*
 * Holds one plan record pairing a plan name with a post limit and a price in rupees.
 */
namespace TalleZa.Shared.Model
{
    public class AdminRecord
    {
        public string? Id { get; set; }
        public string? PlanName { get; set; }
        public int PostLimit { get; set; }
        public double PriceInRupees { get; set; }
    }
}
