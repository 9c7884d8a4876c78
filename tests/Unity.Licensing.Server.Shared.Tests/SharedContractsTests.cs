/*
 * Checks the shared server contracts: filling route placeholders, when a ClientContext is valid
 * and how it prints, when PagedResult reports more pages, and how the contracts behave in
 * Newtonsoft.Json round trips. Each test builds the contract values directly and compares the
 * results.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Unity.Licensing.Server.Shared;
using Unity.Licensing.Server.Shared.Contracts;
using Unity.Licensing.Server.Shared.Paging;
using Xunit;

namespace Unity.Licensing.Server.Shared.Tests
{
    public class SharedContractsTests
    {
        [Fact]
        public void ResolveRoute_ReplacesOrErasesThePlaceholder()
        {
            // A token fills the placeholder; a null token removes it together with its slash; a
            // null route throws ArgumentNullException.
            Assert.Equal("/v1/license/floating/abc",
                Routes.ResolveRoute(Routes.License.FloatingLease, Routes.License.Params.LeaseToken, "abc"));
            Assert.Equal("/v1/license/floating",
                Routes.ResolveRoute(Routes.License.FloatingLease, Routes.License.Params.LeaseToken, null));
            Assert.Throws<ArgumentNullException>(() =>
                Routes.ResolveRoute(null, Routes.License.Params.LeaseToken, "abc"));
        }

        [Theory]
        [InlineData("user", "machine", "a", "b", true)]
        [InlineData("user", "USER", "a", "b", false)]
        [InlineData(" ", "machine", "a", "b", false)]
        [InlineData("user", "machine", "a", " ", false)]
        [InlineData("user", "other", "a", "b", false)]
        public void ClientContext_IsValidOnlyUnderItsRules(string userKey, string machineKey,
            string userValue, string machineValue, bool valid)
        {
            var context = new ClientContext(userKey, machineKey,
                new Dictionary<string, string> { { "user", userValue }, { "machine", machineValue } });

            Assert.Equal(valid, context.IsValid);
            Assert.Equal(valid ? userValue : null, context.UserIdentifier);
            Assert.Equal(valid ? machineValue : null, context.MachineIdentifier);
        }

        [Fact]
        public void ClientContext_ToStringListsThePairs()
        {
            // The four-argument constructor takes key and value pairs and prints them in order; an
            // empty context prints "[]" and is not valid.
            Assert.Equal("[user=a, machine=b]", new ClientContext("user", "a", "machine", "b").ToString());
            Assert.Equal("[]", new ClientContext().ToString());
            Assert.False(new ClientContext().IsValid);
        }

        [Theory]
        [InlineData(1, 10, 25, true)]
        [InlineData(2, 10, 25, false)]
        [InlineData(1, 0, 25, false)]
        public void PagedResult_HasMoreWhenALaterPageExists(int pageIndex, int pageSize, int total, bool hasMore)
        {
            var page = new PagedResult<int>(pageIndex, new[] { 1 }) { PageSize = pageSize, Total = total };

            Assert.Equal(hasMore, page.HasMore);
        }

        [Fact]
        public void Contracts_RoundTripThroughJson()
        {
            // The serialized form leaves out IsValid and UserIdentifier, yet deserializing
            // restores both identifiers from the stored pairs.
            var json = JsonConvert.SerializeObject(new ClientContext("user", "a", "machine", "b"));
            var back = JsonConvert.DeserializeObject<ClientContext>(json);

            Assert.DoesNotContain("IsValid", json);
            Assert.DoesNotContain("\"UserIdentifier\"", json);
            Assert.Equal("a", back.UserIdentifier);
            Assert.Equal("b", back.MachineIdentifier);

            // A missing reason deserializes to "N/A", while a given reason survives the round
            // trip.
            Assert.Equal("N/A", JsonConvert.DeserializeObject<LeaseRevocationRequest>("{}").Reason);
            Assert.Equal("gone", JsonConvert.DeserializeObject<LeaseRevocationRequest>(
                JsonConvert.SerializeObject(new LeaseRevocationRequest("gone"))).Reason);

            // LeaseToken and ExpirationTime must come back unchanged after serializing and
            // deserializing a lease.
            var lease = JsonConvert.DeserializeObject<LicenseLease>(JsonConvert.SerializeObject(
                new LicenseLease(LicenseLeaseState.Created, "t", new DateTime(2030, 1, 2))));
            Assert.Equal("t", lease.LeaseToken);
            Assert.Equal(new DateTime(2030, 1, 2), lease.ExpirationTime);
        }
    }
}
