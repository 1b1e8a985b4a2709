/*
 * Maps firmware versions to attribute registries and resolves service port attributes against them
 * by name or by numeric id. A static constructor fills a version-sorted table with the built-in
 * 3.0.0 registry and each concrete registry type found in the loaded assemblies. It also registers
 * a small set of global attributes in a separate registry. GetRegistry picks the registry for a
 * device version. The GetAttribute overloads then look an attribute up first among the globals and
 * then in that registry, optionally filtered by module. Name lookups retry once with an
 * alternative spelling, and lookups by module and numeric id fall back to a placeholder attribute
 * instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using common.Utilities;

namespace common.ServicePort
{
    public static class ServicePortAttributeRegistry
    {
        /// <summary>
        /// Holds the attributes that apply regardless of version. It is kept apart from
        /// AttributeRegistries and is consulted first by the private GetAttribute, so Reset does
        /// not touch it.
        /// </summary>
        private static IServicePortAttributeRegistry KnownGlobalAttributes { get; }

        /// <summary>
        /// Logger and AttributeRegistries are declared below but assigned here. The static
        /// constructor runs once, on first use of the class.
        /// </summary>
        static ServicePortAttributeRegistry()
        {
            Logger = new Logger("ServicePortAttributeRegistry");
            // Keys are minimum firmware versions, and the SortedDictionary keeps them in ascending
            // order. GetRegistry and GetDefaultRegistry rely on that order when they take the Last
            // entry.
            AttributeRegistries = new SortedDictionary<Version, IServicePortAttributeRegistry>
                                      {
                                          {
                                              new Version(3, 0, 0), new ServicePortAttributeRegistry350()
                                          }
                                      };

            KnownGlobalAttributes = new GlobalAttributes();

            // The global attributes are registered under MODULE_ID_UNKNOWN. The private
            // GetAttribute returns a clone made with the module id parsed for the lookup.
            ServicePortAttribute.RegisterAttribute(KnownGlobalAttributes, eModuleId.MODULE_ID_UNKNOWN,
                                                   "SERVICEPORT_ATTRID_LOG",
                                                   ServicePortAttributeRegistry350.SERVICEPORT_ATTRID_LOG, "Log",
                                                   "{eLogLevel log_level;char log_msg[];}");
            ServicePortAttribute.RegisterAttribute(KnownGlobalAttributes, eModuleId.MODULE_ID_UNKNOWN,
                                                   "SERVICEPORT_ATTRID_LOGLEVEL",
                                                   ServicePortAttributeRegistry350.SERVICEPORT_ATTRID_LOGLEVEL,
                                                   "LogLevel", "{eLogLevel log_level;}");
            ServicePortAttribute.RegisterAttribute(KnownGlobalAttributes, eModuleId.MODULE_ID_UNKNOWN,
                                                   "SERVICEPORT_ATTRID_LIST_ATTRIBUTES",
                                                   ServicePortAttributeRegistry350.SERVICEPORT_ATTRID_LIST_ATTRIBUTES,
                                                   "ListAttr", "{uint8_t attribute_ids[];}");
            ServicePortAttribute.RegisterAttribute(KnownGlobalAttributes, eModuleId.MODULE_ID_UNKNOWN,
                                                   "SERVICEPORT_ATTRID_ALL",
                                                   ServicePortAttributeRegistry350.SERVICEPORT_ATTRID_ALL, "ALL", "");

            // Only assemblies already loaded when this constructor runs are scanned, so registry
            // types in assemblies loaded later are not picked up.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (
                    var type in
                        assembly.GetLoadableTypes()
                            .Where(
                                type =>
                                typeof (IServicePortAttributeRegistry).IsAssignableFrom(type) && (type.IsClass) &&
                                (!type.IsAbstract) && type != typeof (GlobalAttributes)))
                {
                    // Skips types already in the table, such as the seeded 3.0.0 registry. Every
                    // other registry type needs a parameterless constructor and is stored under
                    // its own MinVersion, replacing any entry with the same key.
                    if (!AttributeRegistries.Values.Any(reg => reg.GetType() == type))
                    {
                        var reg = (IServicePortAttributeRegistry) Activator.CreateInstance(type);
                        AttributeRegistries[reg.MinVersion] = reg;
                    }
                }
            }
        }

        private static bool _isLogged;
        private static readonly Logger Logger;

        private static readonly SortedDictionary<Version, IServicePortAttributeRegistry> AttributeRegistries;

        /// <summary>
        /// Returns the registry with the highest minimum version that does not exceed the requested
        /// one. With keys 3.0.0 and, say, 3.5.0, version 3.2.1 yields the 3.0.0 registry. Null
        /// versions and developer firmware get the newest registry instead.
        /// </summary>
        public static IServicePortAttributeRegistry GetRegistry(Version version)
        {
            try
            {
                // Default to the latest registry values if we are a dev firmware (we don't know)
                if (EnvironmentHelper.IsDeveloperFirmware(version))
                {
                    var defaultRegistry = GetDefaultRegistry();
                    // Only log this once to avoid spamming
                    if (!_isLogged)
                    {
                        // The flag makes the warning appear only on the first developer-firmware
                        // request in the process.
                        _isLogged = true;
                        Logger.LogWarning(
                            $"Version {version} was requested - we are running on dev machine - will return default registry, {defaultRegistry.MinVersion}");
                    }

                    return defaultRegistry;
                }

                // If Version is null output the most recent attribute registry
                return version == null
                           ? GetDefaultRegistry()
                           : AttributeRegistries.Last(entry => entry.Key <= version).Value;
            }
            catch (InvalidOperationException)
            {
                // Last throws InvalidOperationException when no key is at or below the version
                // (e.g. 2.9 against a table starting at 3.0.0) or when the table is empty. Either
                // case is reported with the list of known versions.
                throw new ServicePortException(
                    $"No known registry for {version}. Known versions are {string.Join(",", AttributeRegistries.Select(reg => reg.Key))}");
            }
        }

        /// <summary>
        /// This method is primarily for testing to allow us to throw canned attribute registries into the mix.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="registry"></param>
        public static void AddRegistryForVersion(Version version, IServicePortAttributeRegistry registry)
        {
            // Adds or replaces the entry for this key. Because the table is sorted by key, a
            // registry added under a higher version becomes the default.
            AttributeRegistries[version] = registry;
        }

        private static eModuleId? GetObjectId(string moduleId, string attributeId,
                                              HashSet<ServicePortAttribute> knownAttributes)
        {
            eModuleId? objectId;

            try
            {
                // A null or empty module id yields null, which means the lookup is not filtered by
                // module. Enum.Parse is case-sensitive here.
                objectId = string.IsNullOrEmpty(moduleId) ? (eModuleId?) null : (eModuleId) Enum.Parse(typeof (eModuleId), moduleId);
            }
            catch (ArgumentException)
            {
                // The valid module ids offered in the message come from the attributes of the
                // chosen registry, not from every eModuleId value. Throwing KeyNotFoundException
                // lets the same catch clauses handle a bad module and a missing attribute.
                var moduleIds = knownAttributes.Select(attr => attr.ObjectId.ToString()).Distinct();
                throw new KeyNotFoundException(string.Format("{0}.{1} does not exist. Invalid module id. Valid module ids are {2}", moduleId, attributeId, string.Join(",", moduleIds)));
            }
            return objectId;
        }

        public static IServicePortAttributeRegistry GetRegistry(this GS01Base gs01)
        {
            // A null device or missing firmware info passes a null version, which GetRegistry
            // answers with the newest registry.
            return GetRegistry(gs01?.FirmwareInfo?.VersionNumber);
        }

        private static ServicePortAttribute GetAttribute(this IServicePortAttributeRegistry registry, string moduleId,
                                                         string attributeIdString,
                                                         Func<ServicePortAttribute, bool> predicate)
        {
            if (registry == null) throw new ArgumentNullException(nameof(registry));
            if (registry.KnownAttributes == null) throw new NotSupportedException("KnownAttribues is null!");
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            // SingleOrDefault throws if more than one global attribute matches the predicate. A
            // single match takes precedence over any registry attribute with the same id or name.
            var globalAttr = KnownGlobalAttributes.KnownAttributes.SingleOrDefault(predicate);
            var knownAttributes = registry.KnownAttributes;

            // The module id is parsed before the global check, so an unknown module name fails
            // even for a global attribute.
            var objectId = GetObjectId(moduleId, attributeIdString, knownAttributes);
            if (globalAttr != null)
            {
                return globalAttr.Clone(objectId);
            }

            try
            {
                // Without a module, the predicate must match exactly one attribute across all
                // modules. An id shared by two modules makes Single throw, which is reported as
                // KeyNotFoundException below.
                return objectId == null ? knownAttributes.Single(predicate) : knownAttributes.Single(attr => predicate(attr) && attr.ObjectId == objectId);
            }
            catch (InvalidOperationException)
            {
                throw new KeyNotFoundException($"{moduleId ?? "*"}.{attributeIdString} does not exist in {string.Join(",", knownAttributes.Select(attr => attr.AttributeIdString))}");
            }
        }

        public static ServicePortAttribute GetAttribute(this GS01Base gs01, string attributeIdString, string moduleIdString = null)
        {
            // Goes through the string overload, so the alternative-name retry applies.
            return GetRegistry(gs01).GetAttribute(moduleIdString, attributeIdString);
        }

        public static ServicePortAttribute GetAttribute(this GS01Base gs01, eModuleId moduleId, byte attributeId)
        {
            // Unknown ids do not throw here, because the overload below substitutes a placeholder
            // attribute.
            return GetRegistry(gs01).GetAttribute(moduleId, attributeId);
        }

        public static ServicePortAttribute GetAttribute(this IServicePortAttributeRegistry registry, string attributeId)
        {
            return registry.GetAttribute(null, attributeId);
        }

        public static byte GetAttributeId(this IServicePortAttributeRegistry registry, string attributeName)
        {
            // Throws KeyNotFoundException when the name is unknown under both spellings.
            return registry.GetAttribute(attributeName).AttributeId;
        }

        public static ServicePortAttribute GetAttribute(this IServicePortAttributeRegistry registry,
                                                        eModuleId moduleId, byte attributeId)
        {
            try
            {
                return registry.GetAttribute(moduleId.ToString(), attributeId);
            }
            catch (KeyNotFoundException)
            {
                // The placeholder uses the hex and decimal id as both of its names, e.g. id 26
                // gives "0x1A(26)", and has empty schemas.
                var alternativeName = $"0x{attributeId:X02}({attributeId})";
                return new ServicePortAttribute(moduleId, alternativeName, attributeId, alternativeName, string.Empty)
                           {
                               ReadSchema = string.Empty
                           };
            }
        }

        public static ServicePortAttribute GetAttribute(this IServicePortAttributeRegistry registry, string moduleId,
                                                        byte attributeId)
        {
            // The predicate compares numeric ids. The hex text, e.g. "1A" for 26, is only used in
            // error messages.
            return registry.GetAttribute(moduleId, attributeId.ToString("X"), attr => attr.AttributeId == attributeId);
        }

        public static ServicePortAttribute GetAttribute(this IServicePortAttributeRegistry registry,
                                                        string moduleId, string attributeIdString,
                                                        bool allowAlternative = true)
        {
            try
            {
                return registry.GetAttribute(moduleId, attributeIdString,
                                             attr => attr.AttributeIdString == attributeIdString);
            }
            catch (KeyNotFoundException) when (allowAlternative && GetAlternativeName(attributeIdString) != attributeIdString)
            {
                // Attribute names do not follow one naming style, so an alternative spelling is tried once.
                try
                {
                    // The filter guarantees that the alternative differs from the original. The
                    // retry passes allowAlternative as false, so SENSOR names that swap ATTRIBUTE
                    // and ATTRID cannot bounce back and forth.
                    var alternativeName = GetAlternativeName(attributeIdString);
                    return registry.GetAttribute(moduleId, alternativeName, false);
                }
                catch (Exception)
                {
                    // throw the original exception that says something didn't exist
                }
                // Any failure of the retry is dropped, and the original KeyNotFoundException is
                // rethrown with its stack trace intact.
                throw;
            }
        }

        private static string GetAlternativeName(string attributeIdString)
        {
            // Attribute names use either "ATTRID" or "ATTRIBUTE" - this is a hack...
            if (attributeIdString.StartsWith("SENSOR") || attributeIdString.StartsWith("OPTICAL"))
            {
                // Only names starting with SENSOR or OPTICAL are rewritten, and "_ATTRIBUTE_" is
                // checked first. SENSOR_ATTRIBUTE_X becomes SENSOR_ATTRID_X, and the reverse works
                // too. Replace rewrites every occurrence in the name.
                if (attributeIdString.Contains("_ATTRIBUTE_"))
                {
                    return attributeIdString.Replace("_ATTRIBUTE_", "_ATTRID_");
                }
                if (attributeIdString.Contains("_ATTRID_"))
                {
                    return attributeIdString.Replace("_ATTRID_", "_ATTRIBUTE_");
                }
            }

            if (attributeIdString == "ATTRID_COMM_MAC")
            {
                return "APPLICATION_ATTRID_MAC";
            }

            // Returning the input unchanged tells the caller's exception filter that there is no
            // alternative to try.
            return attributeIdString;
        }

        /// <summary>
        /// Return the last registry known at compile time... Clients should not use this.
        /// </summary>
        /// <returns></returns>
        public static IServicePortAttributeRegistry GetDefaultRegistry()
        {
            // Takes the highest key in the sorted table. On an empty table Last throws
            // InvalidOperationException, which GetRegistry reports as ServicePortException.
            return AttributeRegistries.Last().Value;
        }

        /// <summary>
        /// This method is for the sole use of the test folder.  It can be deleted if we refactor how that works - should not be used in production code
        /// </summary>
        internal static void Reset()
        {
            // Drops the registries found by the assembly scan and those added through
            // AddRegistryForVersion, leaving only the 3.0.0 one. The global attributes stay
            // registered.
            AttributeRegistries.Clear();
            AttributeRegistries[new Version(3, 0, 0)] = new ServicePortAttributeRegistry350();
        }

        /// <summary>
        /// Holds only the global attributes. It is excluded from the assembly scan, never placed in
        /// the version table, and returns no subsystem attributes.
        /// </summary>
        private class GlobalAttributes : IServicePortAttributeRegistry
        {
            public HashSet<ServicePortAttribute> KnownAttributes { get; } = new HashSet<ServicePortAttribute>();

            public IEnumerable<ServicePortAttribute> SubsystemAttributes(string subsystem)
            {
                return new List<ServicePortAttribute>();
            }

            public Version MinVersion { get; } = new Version(0, 0, 0, 0);
        }
    }
}
