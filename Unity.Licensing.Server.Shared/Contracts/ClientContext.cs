using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Unity.Licensing.Server.Shared.Contracts
{
    /// <summary>
    /// Key/value identity of a client. Two of the keys, named by UserIdentifierKey and
    /// MachineIdentifierKey, pick out the user and machine values.
    /// </summary>
    public class ClientContext
    {
        public IReadOnlyDictionary<string, string> EntitlementContext
        {
            get => m_ReadonlyEntitlementContext;
            set
            {
                // A dictionary that is passed in is stored as is, so later changes to it show
                // through the read-only view. Any other value is copied, and null becomes an empty
                // dictionary, so the getter never returns null after a set.
                m_EntitlementContext = value as IDictionary<string, string> ??
                                       new Dictionary<string, string>(value ?? Enumerable.Empty<KeyValuePair<string, string>>());
                // The wrapper shares storage with m_EntitlementContext, so AddContext and
                // RemoveContext show through EntitlementContext.
                m_ReadonlyEntitlementContext = new ReadOnlyDictionary<string, string>(m_EntitlementContext);
            }
        }

        private IReadOnlyDictionary<string, string> m_ReadonlyEntitlementContext { get; set; }
        private IDictionary<string, string> m_EntitlementContext { get; set; }

        internal bool RemoveContext(string contextKey)
        {
            // Throws if EntitlementContext was never set, for example straight after the
            // parameterless constructor.
            return m_EntitlementContext.Remove(contextKey);
        }

        internal void AddContext(string contextKey, string contextValue)
        {
            // Overwrites any existing value. The same throw applies while the dictionary is unset.
            m_EntitlementContext[contextKey] = contextValue;
        }

        public string UserIdentifierKey { get; set; }
        public string MachineIdentifierKey { get; set; }

        /// <summary>
        /// Returns null instead of throwing when the key or its value is missing, because IsValid
        /// is checked first.
        /// </summary>
        [JsonIgnore] public string UserIdentifier => IsValid ? EntitlementContext[UserIdentifierKey] : null;

        [JsonIgnore] public string MachineIdentifier => IsValid ? EntitlementContext[MachineIdentifierKey] : null;

        public ClientContext() { }

        public ClientContext(string userIdentifierKey, string userIdentifierValue,
            string machineIdentifierKey, string machineIdentifierValue)
        {
            UserIdentifierKey = userIdentifierKey;
            MachineIdentifierKey = machineIdentifierKey;

            // If both keys are equal, the initializer throws on the duplicate key.
            EntitlementContext = new Dictionary<string, string>
            {
                { userIdentifierKey, userIdentifierValue },
                { machineIdentifierKey, machineIdentifierValue }
            };
        }

        public ClientContext(string userIdentifierKey, string machineIdentifierKey,
            IDictionary<string, string> keyValues)
        {
            UserIdentifierKey = userIdentifierKey;
            MachineIdentifierKey = machineIdentifierKey;
            // Copies keyValues, so later changes by the caller are not seen. A null keyValues
            // throws.
            EntitlementContext = new Dictionary<string, string>(keyValues);
        }

        /// <summary>
        /// Checks if this client context is valid. Validation that all required data is in place.
        /// In order for this be valid, fulfill all the following conditions:
        /// 0. This client context is not to be null.
        /// 1. This client context are required to have at least one entry.
        /// 2. Both <see cref="MachineIdentifierKey"/> and <see cref="UserIdentifierKey"/> are having values.
        /// 3. Both <see cref="MachineIdentifierKey"/> and <see cref="UserIdentifierKey"/> are not the same.
        /// 4. There are corresponding values for both <see cref="UserIdentifierKey"/> and <see cref="MachineIdentifierKey"/>.
        /// </summary>
        [JsonIgnore]
        public bool IsValid => EntitlementContext != null &&
                               EntitlementContext.Count > 0 &&
                               !string.IsNullOrWhiteSpace(UserIdentifierKey) &&
                               !string.IsNullOrWhiteSpace(MachineIdentifierKey) &&
                               string.Compare(UserIdentifierKey, MachineIdentifierKey,
                                   StringComparison.OrdinalIgnoreCase) != 0 &&
                               EntitlementContext.TryGetValue(UserIdentifierKey, out var userIdValue) &&
                               !string.IsNullOrWhiteSpace(userIdValue) &&
                               EntitlementContext.TryGetValue(MachineIdentifierKey, out var machineValue) &&
                               !string.IsNullOrWhiteSpace(machineValue);

        public override string ToString()
        {
            // Prints "[]" when the context is null, otherwise for example "[user=a, machine=b]".
            return "[" + string.Join(", ", EntitlementContext?.Select(kv => kv.Key + "=" + kv.Value) ?? Array.Empty<string>()) + "]";
        }
    }
}
