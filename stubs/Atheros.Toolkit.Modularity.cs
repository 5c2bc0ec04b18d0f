// Stand-in for the host application's module loading (Atheros.Toolkit.Modularity): the host finds
// a module by its attribute and calls Initialize with the module's properties.
using System;

namespace Atheros.Toolkit.Modularity
{
    /// <summary>
    /// Names the module that the host loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleRegistrationAttribute : Attribute
    {
        public ModuleRegistrationAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// A module that the host initializes when it loads it.
    /// </summary>
    public interface IModuleAware
    {
        void Initialize(IModuleProperties properties);
    }

    /// <summary>
    /// The properties that the host's configuration gives a module.
    /// </summary>
    public interface IModuleProperties
    {
        T GetProperty<T>(string name, T defaultValue);
    }
}
