/*
 * Central table of HTTP route strings for the licensing server, grouped by area, plus a helper
 * that fills one brace placeholder in a route. Most areas keep full absolute paths beside a Parts
 * class, which splits the same paths into a base prefix and relative segments, and a Params class,
 * which names the placeholders. ResolveRoute takes a full path and a Params name and returns a
 * concrete path, using ToRouteParameter to wrap the name in braces.
 */
using System;

namespace Unity.Licensing.Server.Shared
{
    public static class Routes
    {
        /// <summary>
        /// Version prefixes: every path below starts with V1Version, except the v2 sync route and
        /// its base, which start with V2Version.
        /// </summary>
        public const string V1Version = "/v1";
        public const string V2Version = "/v2";
        public const string Status = "/v1/status";

        /// <summary>
        /// Replaces every occurrence of {routeParam} in route with routeValue's string form, then
        /// trims trailing slashes. Example: (License.FloatingLease, License.Params.LeaseToken,
        /// "abc") gives "/v1/license/floating/abc". A null routeValue removes the placeholder, so
        /// the same call gives "/v1/license/floating". A null route throws ArgumentNullException
        /// before the other arguments are evaluated. A null or blank routeParam becomes an empty
        /// search string, which string.Replace rejects with ArgumentException.
        /// </summary>
        public static string ResolveRoute(string route, string routeParam, object routeValue)
        {
            return route?.Replace(routeParam.ToRouteParameter(), routeValue?.ToString()).TrimEnd('/') ??
                   throw new ArgumentNullException(nameof(route));
        }

        /// <summary>
        /// Wraps a name in braces, so "leaseToken" becomes "{leaseToken}" to match the placeholders
        /// in the route constants; null or whitespace gives an empty string.
        /// </summary>
        private static string ToRouteParameter(this string parameter)
        {
            return !string.IsNullOrWhiteSpace(parameter) ? "{" + parameter + "}" : string.Empty;
        }
        /// <summary>
        /// Session and License both extend Parts.Base, adding "/session" and
        /// "/entitlements/license".
        /// </summary>
        public static class Activation
        {
            public const string Session = "/v1/activation/session";
            public const string License = "/v1/activation/entitlements/license";

            public static class Parts
            {
                public const string Base = "/v1/activation";
            }
        }

        /// <summary>
        /// Entitlements equals Parts.Base + "/" + Parts.EntitlementsEndpoint.
        /// </summary>
        public static class Audit
        {
            public const string Entitlements = "/v1/audit/entitlements";

            public static class Parts
            {
                public const string Base = "/v1/audit";
                public const string EntitlementsEndpoint = "entitlements";
            }
        }

        public static class Auth
        {
            public const string Login = "/v1/login";
            public const string LoginSSO = "/v1/login-sso";
            public const string Logout = "/v1/logout";
        }

        /// <summary>
        /// ResolveRoute fills the brace placeholders, such as {leaseToken}, using the matching
        /// Params name. Parts rebuild each full path: Base + "/" + FloatingLeaseEndpoint equals
        /// FloatingLease, SyncV2 uses BaseV2, and UserEntitlements uses BaseEntitlement.
        /// </summary>
        public static class License
        {
            public const string Floating = "/v1/license/floating";
            public const string FloatingLease = "/v1/license/floating/{leaseToken}";
            public const string Borrow = "/v1/license/borrow";
            public const string BorrowLease = "/v1/license/borrow/{leaseToken}";
            public const string Assigned = "/v1/license/assigned";
            public const string SyncV2 = "/v2/license/sync";
            public const string Server = "/v1/license/server";
            public const string UserEntitlements = "/v1/entitlement/externalUserEntitlements/{externalUserId}";

            /// <summary>
            /// Each value is the bare name inside a placeholder above, without braces, so it can be
            /// passed straight to ResolveRoute.
            /// </summary>
            public static class Params
            {
                public const string LeaseToken = "leaseToken";
                public const string ExternalUserId = "externalUserId";
            }

            public static class Parts
            {
                public const string Base = "/v1/license";
                public const string BaseV2 = "/v2/license";
                public const string BaseEntitlement = "/v1/entitlement";
                public const string FloatingEndpoint = "floating";
                public const string FloatingLeaseEndpoint = "floating/{leaseToken}";
                public const string BorrowEndpoint = "borrow";
                public const string BorrowLeaseEndpoint = "borrow/{leaseToken}";
                public const string AssignedEndpoint = "assigned";
                public const string SyncEndpoint = "sync";
                public const string ServerEndpoint = "server";
                public const string ExternalUserEntitlementsEndpoint = "externalUserEntitlements/{externalUserId}";
            }

            /// <summary>
            /// Query-string keys: they match no placeholder in these paths, so ResolveRoute does
            /// not apply to them.
            /// </summary>
            public static class QueryParams
            {
                public const string ToolSet = "toolset";
                public const string ValidForDays = "days";
            }
        }

        public static class Report
        {
            public const string FloatingUsage = "/v1/report/usage/license/floating";
            public const string AssignedUsage = "/v1/report/usage/license/assigned";

            public static class Parts
            {
                public const string Base = "/v1/report";
                public const string FloatingUsageEndpoint = "usage/license/floating";
                public const string AssignedUsageEndpoint = "usage/license/assigned";
            }
        }
        
        public static class Admin
        {
            public const string AdminStatus = "/v1/admin/status";

            public static class AuditReport
            {
                public const string EntitlementsUsage = "/v1/admin/audit/usage/license/entitlements";
                /// <summary>
                /// This path and LicenseUsage end in a slash, as do their Parts segments;
                /// ResolveRoute would trim that slash from its result.
                /// </summary>
                public const string FloatingLicenseUsage = "/v1/admin/audit/usage/license/floating/";
                public const string LicenseUsage = "/v1/admin/audit/usage/license/";

                public static class Parts
                {
                    public const string Base = "/v1/admin/audit";
                    public const string EntitlementsUsageEndpoint = "usage/license/entitlements";
                    public const string FloatingUsageEndpoint = "usage/license/floating/";
                    public const string LicenseUsageEndpoint = "usage/license/";
                }

                public static class QueryParams
                {
                    public const string LeaseType = "leaseType";
                }
            }

            /// <summary>
            /// ListActiveLeases equals Parts.Base; RevokeActiveLease adds a {leaseToken}
            /// placeholder, which ResolveRoute fills using Params.LeaseToken.
            /// </summary>
            public static class LeaseManagement
            {
                public const string ListActiveLeases = "/v1/admin/lease";
                public const string RevokeActiveLease = "/v1/admin/lease/{leaseToken}";

                public static class Params
                {
                    public const string LeaseToken = "leaseToken";
                    public const string LeaseTypes = "leaseTypes";
                }

                public static class Parts
                {
                    public const string Base = "/v1/admin/lease";
                }
            }

            public static class Report
            {
                public const string EntitlementGroupUsage = "/v1/admin/report/entitlementGroups";
                public const string OverviewReport = "/v1/admin/report/license-overview";
                public const string DownloadLogs = "/v1/admin/report/download-logs";
                public const string EntitlementGroupFilter = "/v1/admin/report/entitlementGroupsFilter";
                public const string RealtimeUsageData = "/v1/admin/report/realtime-usage";
                public const string ReportLeases = "/v1/admin/report/leases";
                public const string ReportLeasesDownload = "/v1/admin/report/leases/download";

                public static class Parts
                {
                    public const string Base = "/v1/admin/report";
                }
            }

            /// <summary>
            /// ToolsetId equals Parts.Base + "/" + Parts.ToolsetIdEndpoint, and Params.ToolsetId
            /// names its placeholder.
            /// </summary>
            public static class Toolsets
            {
                public const string ToolsetsBase = "/v1/admin/toolsets";
                public const string ToolsetId = "/v1/admin/toolsets/{toolsetId}";

                public static class Params
                {
                    public const string ToolsetId = "toolsetId";
                }

                public static class Parts
                {
                    public const string Base = "/v1/admin/toolsets";
                    public const string ToolsetIdEndpoint = "{toolsetId}";
                }
            }

            /// <summary>
            /// Only pieces are given here: Parts.Base joined with BatchUploadEndpoint or
            /// UserUuidEndpoint gives a path, and Params.UserUuid names the {userUuid} placeholder.
            /// </summary>
            public static class Users
            {
                public static class Params
                {
                    public const string UserUuid = "userUuid";
                }

                public static class Parts
                {
                    public const string Base = "/v1/admin/users";
                    public const string BatchUploadEndpoint = "batchUpload";
                    public const string UserUuidEndpoint = "{userUuid}";
                }
            }
        }
        /// <summary>
        /// SeatAssign is Base, SubscriptionIdEndpoint, SeatsEndpoint and AssignEndpoint joined with
        /// slashes; pass Params.SubscriptionId to ResolveRoute to fill {subId}.
        /// </summary>
        public static class Subscription
        {
            public const string SeatAssign = "/v1/subscription/{subId}/seats/assign";

            public static class Params
            {
                public const string SubscriptionId = "subId";
            }

            public static class Parts
            {
                public const string Base = "/v1/subscription";
                public const string SubscriptionIdEndpoint = "{subId}";
                public const string SeatsEndpoint = "seats";
                public const string AssignEndpoint = "assign";
            }
        }
    }
}
