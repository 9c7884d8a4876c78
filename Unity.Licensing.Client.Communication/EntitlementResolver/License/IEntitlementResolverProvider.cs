/*
 * Entitlement lookup contracts: a resolver lists group ids, and the provider supplies the
 * resolver, group details, reloads and reload pauses.
 */
using Unity.Licensing.Infrastructure;

namespace Unity.Licensing.EntitlementResolver.License;

public interface IEntitlementResolver
{
    IEnumerable<string> GetAllEntitlementGroupIds();
}

public interface IEntitlementResolverProvider
{
    IEntitlementResolver Resolver { get; }
    IDisposable LockFileWatcher();
    Result UpdateResolver();
    IEnumerable<EntitlementGroup> GetAllEntitlementGroupsDetails();
}
