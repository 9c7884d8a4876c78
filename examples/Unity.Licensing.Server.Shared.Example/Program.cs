/*
 * Calls the shared contracts library. It resolves the floating-lease route with a token and then
 * with null, and builds a client context from the current user and machine, printing its checks
 * and JSON. It also prints HasMore for page 1 of 25 items at 10 per page, and the Reason of a
 * revocation request parsed from "{}".
 */
using System;
using Newtonsoft.Json;
using Unity.Licensing.Server.Shared;
using Unity.Licensing.Server.Shared.Contracts;
using Unity.Licensing.Server.Shared.Paging;

// A caller of the contracts library: resolves a route, checks a client identity, pages and serialises.
var token = args.Length > 0 ? args[0] : "abc";
Console.WriteLine(Routes.ResolveRoute(Routes.License.FloatingLease, Routes.License.Params.LeaseToken, token));
Console.WriteLine(Routes.ResolveRoute(Routes.License.FloatingLease, Routes.License.Params.LeaseToken, null));

var client = new ClientContext("user", Environment.UserName, "machine", Environment.MachineName);
Console.WriteLine($"{client} valid={client.IsValid} user={client.UserIdentifier} machine={client.MachineIdentifier}");
Console.WriteLine(JsonConvert.SerializeObject(client));

var page = new PagedResult<string>(1, new[] { "lease" }) { PageSize = 10, Total = 25 };
Console.WriteLine($"hasMore={page.HasMore}");
Console.WriteLine($"reason={JsonConvert.DeserializeObject<LeaseRevocationRequest>("{}").Reason}");
