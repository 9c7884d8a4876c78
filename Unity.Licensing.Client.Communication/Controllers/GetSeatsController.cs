/*
 * Lists an organization's seats for an IPC client. It forwards the request's orgId to the Genesis
 * licensing service and waits synchronously for the result. It then converts each returned seat to
 * the IPC Seat type, marking the seats whose id matches an entitlement group id held by the local
 * resolver. The service's result code is passed through unchanged. On failure the seat list is
 * empty and the status carries the service error.
 */
using System;
using Unity.Licensing.Client.Services;
using Unity.Licensing.Client.Services.Licensing;
using Unity.Licensing.EntitlementResolver.License;

namespace Unity.Licensing.Client.Communication.Controllers
{
    using System.Collections.Generic;
    using System.Linq;
    using Unity.Licensing.Infrastructure;
    using Unity.Licensing.Ipc.Messages;

    internal class GetSeatsController : Controller<GetSeatsRequest>
    {
        private readonly IGenesisLicensingService m_GenesisLicensingService;
        private readonly IEntitlementResolverProvider m_EntitlementResolverProvider;

        public GetSeatsController(IGenesisLicensingService genesisLicensingService, IEntitlementResolverProvider entitlementResolverProvider)
        {
            m_GenesisLicensingService = genesisLicensingService;
            m_EntitlementResolverProvider = entitlementResolverProvider;
        }

        public override Response HandleRequest(GetSeatsRequest request, CancellationToken ct = new CancellationToken())
        {
            // Only orgId is carried over into the Genesis request.
            var getSeatsRequest = new Genesis.Models.GetSeatsRequest()
            {
                orgId = request.orgId
            };

            // The async call is blocked on here, and ConfigureAwait(false) keeps its continuation
            // off any captured context.
            var result = m_GenesisLicensingService.GetSeats(getSeatsRequest, ct)
                .ConfigureAwait(false).GetAwaiter().GetResult();

            var responseSeats = new List<Seat>();

            if (result.Success)
            {
                var resolver = m_EntitlementResolverProvider.Resolver;
                // The resolver's ids are gathered once into a list, so each seat's lookup scans
                // this list instead of querying the resolver again.
                var seatIdsOnCurrentMachine = resolver.GetAllEntitlementGroupIds().ToList();
                responseSeats.AddRange(result.Value.Seats.Select(seat =>
                {
                    return FromGenesisSeat(seat, seatIdsOnCurrentMachine);
                }));
            }

            // ResponseCode is the service's own code on both success and failure; only the status
            // text depends on Success.
            return new GetSeatsResponse()
            {
                Seats = responseSeats,
                ResponseCode = result.Code,
                ResponseStatus = result.Success
                    ? "Successfully processed get seats call"
                    : result.Error,
            };
        }

        /// <summary>
        /// Copies the seat fields one for one. The activation flag uses the list's default string
        /// equality, which is exact and case-sensitive.
        /// </summary>
        private static Seat FromGenesisSeat(Genesis.Models.Seat seat, ICollection<string> seatIdsOnCurrentMachine)
        {
            return new Seat()
            {
                OrganizationId = seat.OrganizationId,
                OrganizationName = seat.OrganizationName,
                SubscriptionName = seat.SubscriptionName,
                SeatId = seat.SeatId,
                StartDate = seat.StartDate,
                EndDate = seat.EndDate,
                ActivationsLeft = seat.ActivationsLeft,
                IsActivatedOnThisMachine = seatIdsOnCurrentMachine.Contains(seat.SeatId),
            };
        }
    }
}
