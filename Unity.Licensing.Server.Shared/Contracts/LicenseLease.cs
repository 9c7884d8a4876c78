/*
 * Immutable result of a lease operation: the lease state, its token and its expiration time, all
 * fixed at construction.
 */
using System;

namespace Unity.Licensing.Server.Shared.Contracts
{
    public class LicenseLease
    {
        public LicenseLease(LicenseLeaseState state, string leaseToken, DateTime expirationTime)
        {
            State = state;
            LeaseToken = leaseToken;
            ExpirationTime = expirationTime;
        }
        
        public LicenseLeaseState State { get; }
        public string LeaseToken { get; }
        public DateTime ExpirationTime { get; }
    }
}
