/*
 * Attribute for classes only that labels a type as a plugin with a name, publisher and
 * description, all set once through the constructor.
 */
using System;

namespace Unity.Licensing.Server.Shared.Plugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
        public string Name { get; }
        public string Publisher { get; }

        public string Description { get; }

        public PluginAttribute(string name, string publisher, string description)
        {
            Name = name;
            Publisher = publisher;
            Description = description;
        }
    }
}
