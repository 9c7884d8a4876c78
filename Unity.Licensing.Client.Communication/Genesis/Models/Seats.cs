/*
 * Data shapes for a seats query by organization id and its answer. The response list starts empty
 * rather than null, so callers can enumerate it without a null check.
 */
namespace Unity.Licensing.Genesis.Models;

public class GetSeatsRequest
{
    public string orgId { get; set; }
}

public class GetSeatsResponse
{
    public List<Seat> Seats { get; set; } = new();
}

public class Seat
{
    public string OrganizationId { get; set; }
    public string OrganizationName { get; set; }
    public string SubscriptionName { get; set; }
    public string SeatId { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int ActivationsLeft { get; set; }
}
