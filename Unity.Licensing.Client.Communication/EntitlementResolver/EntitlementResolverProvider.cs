/*
 * Builds the set of entitlement groups that the license files on disk currently grant, and
 * publishes it as a replaceable resolver snapshot. The constructor loads once, then watches both
 * folders; any create, change, delete or rename triggers a full reload. Each reload builds a fresh
 * list and swaps one volatile reference, so readers see the whole old set or the whole new set.
 * LockFileWatcher holds a counter that suspends the event-driven reloads while it is above zero.
 */
using Microsoft.Extensions.Logging;
using Unity.Licensing.Client.Services.Helpers;
using Unity.Licensing.EntitlementResolver.License;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Platform;

namespace Unity.Licensing.EntitlementResolver;

/// <summary>
/// Fixed snapshot of groups; the provider swaps in a whole new object instead of changing this
/// list.
/// </summary>
public class EntitlementGroupResolver : IEntitlementResolver
{
    public EntitlementGroupResolver(IReadOnlyList<EntitlementGroup> groups)
    {
        Groups = groups;
    }

    public IReadOnlyList<EntitlementGroup> Groups { get; }

    public IEnumerable<string> GetAllEntitlementGroupIds() => Groups.Select(g => g.Identifier);
}

/// <summary>
/// Holds the entitlement groups of the license files in the license folders: ULF files beside
/// <see cref="UnityPaths.UlfLicensePath"/> and entitlement files in the client's license folder.
/// Only files whose signature and data check out are taken. A change in those folders reloads
/// them, unless the watcher is locked.
/// </summary>
public class EntitlementResolverProvider : IEntitlementResolverProvider, IDisposable
{
    private readonly ILicensePublicKeyCertificateStore m_CertificateStore;
    private readonly IContextProvider m_ContextProvider;
    private readonly IContextValidator m_ContextValidator;
    private readonly IRuntimeInfo m_RuntimeInfo;
    private readonly ILogger<EntitlementResolverProvider> m_Logger;
    private readonly List<FileSystemWatcher> m_Watchers = new();
    /// <summary>
    /// Count of undisposed LockFileWatcher handles; it is changed with Interlocked and read with
    /// Volatile.Read because watcher events arrive on other threads.
    /// </summary>
    private int m_WatcherLocks;
    /// <summary>
    /// Starts empty so Resolver is never null, even when the first load fails.
    /// </summary>
    private volatile EntitlementGroupResolver m_Resolver = new(Array.Empty<EntitlementGroup>());

    public EntitlementResolverProvider(ILicensePublicKeyCertificateStore certificateStore, IContextProvider contextProvider,
        IContextValidator contextValidator, IRuntimeInfo runtimeInfo, ILogger<EntitlementResolverProvider> logger)
    {
        m_CertificateStore = certificateStore;
        m_ContextProvider = contextProvider;
        m_ContextValidator = contextValidator;
        m_RuntimeInfo = runtimeInfo;
        m_Logger = logger;
        // Runs before any watcher exists, and its Result is ignored, so a failed first load leaves
        // the empty resolver in place.
        UpdateResolver();
        foreach (var folder in new[] { UlfFolder, LicensingClientPaths.LicensesFolder })
        {
            // A FileSystemWatcher needs an existing folder, so each folder is created first.
            Directory.CreateDirectory(folder);
            var watcher = new FileSystemWatcher(folder);
            watcher.Created += OnLicenseFolderChanged;
            watcher.Changed += OnLicenseFolderChanged;
            watcher.Deleted += OnLicenseFolderChanged;
            watcher.Renamed += OnLicenseFolderChanged;
            watcher.EnableRaisingEvents = true;
            m_Watchers.Add(watcher);
        }
    }

    private static string UlfFolder => Path.GetDirectoryName(UnityPaths.UlfLicensePath)!;

    public IEntitlementResolver Resolver => m_Resolver;

    public IEnumerable<EntitlementGroup> GetAllEntitlementGroupsDetails() => m_Resolver.Groups;

    public IDisposable LockFileWatcher()
    {
        Interlocked.Increment(ref m_WatcherLocks);
        // Reloads resume only after every handle handed out so far has been disposed.
        return new WatcherLock(this);
    }

    public Result UpdateResolver()
    {
        try
        {
            var groups = new List<EntitlementGroup>();
            foreach (var path in LicenseFiles(UlfFolder, "*.ulf"))
            {
                // Blocks on the async read. A failed read result is carried into valid, so that
                // file is logged and skipped just like one that fails validation.
                var ulf = UlfLicensingUtilities.ReadUlfLicense(path, m_CertificateStore).GetAwaiter().GetResult();
                Result valid = ulf.Success
                    ? UlfLicensingUtilities.ValidateLicenseData(ulf.Value, m_CertificateStore, m_ContextProvider, m_ContextValidator, m_RuntimeInfo)
                    : ulf;
                if (valid.Success)
                {
                    groups.Add(ulf.Value.ToEntitlementGroup());
                }
                else
                {
                    m_Logger.LogWarning("Skipped license file {Path}: {Error}", path, valid.Error);
                }
            }

            foreach (var path in LicenseFiles(LicensingClientPaths.LicensesFolder, "*.xml"))
            {
                // IOException is not caught here: it reaches the outer catch, aborts the whole
                // reload and keeps the previous snapshot. Other errors skip only this file.
                try
                {
                    var license = UnityLicense.GetLicense(path, m_CertificateStore.UnityPublicCertificate);
                    // Only groups that pass IsValidInContext, meaning not expired and with context
                    // matching this machine, are kept; the others are dropped without a log entry.
                    groups.AddRange(license.EntitlementGroups.Where(m_ContextValidator.IsValidInContext));
                }
                catch (Exception ex) when (ex is not IOException)
                {
                    m_Logger.LogWarning("Skipped license file {Path}: {Error}", path, ex.Message);
                }
            }

            // This single reference write publishes the new set; any exception before it leaves
            // readers on the old one.
            m_Resolver = new EntitlementGroupResolver(groups);
            return Result.Ok();
        }
        catch (Exception ex)
        {
            return Result.Fail(ex.Message);
        }
    }

    /// <summary>
    /// A missing folder yields no files instead of an exception, for example when it was deleted
    /// after its watcher was made.
    /// </summary>
    private static IEnumerable<string> LicenseFiles(string folder, string pattern) =>
        Directory.Exists(folder) ? Directory.GetFiles(folder, pattern) : Array.Empty<string>();

    private void OnLicenseFolderChanged(object sender, FileSystemEventArgs e)
    {
        // Events that arrive while locked are dropped, not queued, so a change made under the lock
        // is picked up only at some later reload.
        if (Volatile.Read(ref m_WatcherLocks) == 0)
        {
            // One file edit can raise several events, and each one runs a full reload; concurrent
            // reloads each write a complete snapshot, and the last to finish wins.
            UpdateResolver();
        }
    }

    public void Dispose()
    {
        // Stops change events; the current snapshot stays readable afterwards.
        m_Watchers.ForEach(w => w.Dispose());
    }

    /// <summary>
    /// Keeps its owner through the primary constructor so that Dispose can decrement the owner's
    /// counter.
    /// </summary>
    private sealed class WatcherLock(EntitlementResolverProvider owner) : IDisposable
    {
        public void Dispose() => Interlocked.Decrement(ref owner.m_WatcherLocks);
    }
}
