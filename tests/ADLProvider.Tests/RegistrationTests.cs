/*
 * Checks that the two registration attributes on ADLProviderPackage write the expected registry
 * keys and values, and that unregistering clears them again. Each test takes the attribute from
 * the package type through AttributeOfThePackage and calls Register on a fresh RecordingContext.
 * It then inspects the key dictionary that Register filled, calls Unregister on the same context,
 * and expects the dictionary to be empty. RecordingContext keeps every key path as a flat
 * dictionary entry. RecordingKey writes values into that dictionary and builds subkey paths by
 * joining names with a backslash.
 */
namespace QuavaNex.VisualStudio.ADLProvider.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using Microsoft.VisualStudio.Shell;
    using Xunit;

    /// <summary>
    /// The package's registration attributes, run against a registry of the test's own.
    /// </summary>
    public class RegistrationTests
    {
        /// <summary>
        /// The package GUID in brace form; the tests expect exactly this string in each Package
        /// value and in the solution persistence value.
        /// </summary>
        private const string PackageGuid = "{b0bac05d-2000-41d1-a6c3-704e6c1a3de2}";

        [Fact]
        public void SourceControlProviderWritesTheProviderKeysAndUnregisterRemovesThem()
        {
            var context = new RecordingContext();
            var attribute = AttributeOfThePackage<SourceControlProviderAttribute>();
            const string providerKey = @"SourceControlProviders\{b0bac05d-0000-41d1-a6c3-704e6c1a3de2}";

            attribute.Register(context);

            // OrderBy makes the check independent of dictionary order. Exactly two keys must
            // exist, the provider key and its Name subkey, so any extra key written by Register
            // fails here.
            Assert.Equal(new[] { providerKey, providerKey + @"\Name" }, context.Keys.Keys.OrderBy(k => k));
            var provider = context.Keys[providerKey];
            // The empty value name is the key's default value.
            Assert.Equal("Managed ADELE Provider", provider[""]);
            Assert.Equal("{b0bac05d-1000-41d1-a6c3-704e6c1a3de2}", provider["Service"]);
            Assert.Equal(PackageGuid, provider["Package"]);
            var name = context.Keys[providerKey + @"\Name"];
            Assert.Equal(PackageGuid, name["Package"]);
            // "#100" names a string of the package's VSPackage resources.
            Assert.Equal("#100", name[""]);
            // Reads the VSPackage resources embedded in the package assembly, confirming that
            // resource 100 exists and holds the name that the "#100" reference points to.
            var resources = new ResourceManager("VSPackage", typeof(ADLProviderPackage).Assembly);
            Assert.Equal("ADELE Provider", resources.GetString("100"));

            // The dictionary can end empty through RemoveKey on the provider key, which also takes
            // the Name subkey, or through one RemoveKey per key. RemoveValue and RemoveKeyIfEmpty
            // throw, so any use of them fails the test.
            attribute.Unregister(context);

            Assert.Empty(context.Keys);
        }

        [Fact]
        public void SolutionPropsWritesThePersistenceKeyAndUnregisterRemovesIt()
        {
            var context = new RecordingContext();
            var attribute = AttributeOfThePackage<ProvideSolutionPropsAttribute>();

            attribute.Register(context);

            // Assert.Single checks that exactly one key was written and returns it; that key must
            // hold a single value, the package GUID, whatever its value name.
            var key = Assert.Single(context.Keys);
            Assert.Equal(@"SolutionPersistence\ADELEProviderSolutionProperties", key.Key);
            Assert.Equal(PackageGuid, Assert.Single(key.Value).Value);

            attribute.Unregister(context);

            Assert.Empty(context.Keys);
        }

        private static T AttributeOfThePackage<T>()
        {
            // Only attributes declared directly on ADLProviderPackage are searched (inherit is
            // false). Single throws if the attribute is missing or applied more than once, which
            // fails the test.
            return (T)typeof(ADLProviderPackage).GetCustomAttributes(typeof(T), false).Single();
        }

        /// <summary>
        /// Keeps created keys and their values; removing a key removes its subkeys, as the registry does.
        /// </summary>
        private sealed class RecordingContext : RegistrationAttribute.RegistrationContext
        {
            /// <summary>
            /// Maps each full key path, with backslash separators, to its values by value name; a
            /// subkey is its own top-level entry, not a nested one.
            /// </summary>
            public readonly Dictionary<string, Dictionary<string, object>> Keys = new Dictionary<string, Dictionary<string, object>>();

            public override Type ComponentType
            {
                get { return typeof(ADLProviderPackage); }
            }

            public override string ComponentPath { get { return null; } }

            public override string InprocServerPath { get { return null; } }

            public override string CodeBase { get { return null; } }

            public override string RootFolder { get { return null; } }

            public override RegistrationMethod RegistrationMethod { get { return RegistrationMethod.Default; } }

            public override TextWriter Log { get { return TextWriter.Null; } }

            public override RegistrationAttribute.Key CreateKey(string name)
            {
                // Reopening an existing path keeps the values it already has, so later SetValue
                // calls add to the key instead of clearing it.
                if (!Keys.ContainsKey(name))
                {
                    Keys[name] = new Dictionary<string, object>();
                }
                return new RecordingKey(this, name);
            }

            public override void RemoveKey(string name)
            {
                // Example: RemoveKey("A") drops "A" and "A\Name" but not "AB", because a prefix
                // must end at a backslash. ToList snapshots the matches first, since removing from
                // the dictionary while enumerating its keys would throw.
                foreach (string key in Keys.Keys.Where(k => k == name || k.StartsWith(name + @"\")).ToList())
                {
                    Keys.Remove(key);
                }
            }

            public override void RemoveValue(string keyname, string valuename) { throw new NotSupportedException(); }

            public override void RemoveKeyIfEmpty(string name) { throw new NotSupportedException(); }

            /// <summary>
            /// Paths pass through unchanged, so the recorded keys are the exact strings the
            /// attributes build.
            /// </summary>
            public override string EscapePath(string str) { return str; }
        }

        private sealed class RecordingKey : RegistrationAttribute.Key
        {
            private readonly RecordingContext _context;
            private readonly string _name;

            public RecordingKey(RecordingContext context, string name)
            {
                _context = context;
                _name = name;
            }

            public override RegistrationAttribute.Key CreateSubkey(string name)
            {
                // Example: subkey "Name" under the provider key becomes the entry providerKey +
                // "\Name", which the first test asserts.
                return _context.CreateKey(_name + @"\" + name);
            }

            public override void SetValue(string valueName, object value)
            {
                // A value name that is written twice keeps the last value. Writing to a key whose
                // entry was already removed throws KeyNotFoundException.
                _context.Keys[_name][valueName] = value;
            }

            /// <summary>
            /// Nothing to flush here, because SetValue has already stored each value in the
            /// dictionary.
            /// </summary>
            public override void Close()
            {
            }
        }
    }
}
