/*
 * Lifecycle states of a license lease; Unknown is zero and so is the default value.
 */
namespace Unity.Licensing.Server.Shared.Contracts
{
    public enum LicenseLeaseState
    {
        Unknown = 0,
        Created = 1,
        Renewed = 2,
        Revoked = 3
    }
}
