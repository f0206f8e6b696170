/*
 * Exercises the registry controller against a real key under HKLM: values of each kind are
 * written, read, compared and deleted. It also checks reads of the wrong kind and of missing keys.
 * The constructor creates the test key before each test, and Dispose removes the whole
 * Software\UnitTests tree afterwards, so each test starts from an empty key. xUnit builds a new
 * instance for every test, pairing each constructor call with one Dispose.
 */
using System;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using Xunit;

namespace UnitTests
{
    public class RegistryTests : IDisposable
    {
        /// <summary>
        /// Every test works beneath this path, which Dispose removes along with its parent.
        /// </summary>
        private const string Key = @"Software\UnitTests\Registry";
        private readonly RegistryController _registry = new RegistryController();

        public RegistryTests()
        {
            _registry.CreateKeyIfNotExist(RegistryHive.LocalMachine, Key);
        }

        public void Dispose()
        {
            // Passing false keeps Dispose from throwing when a test has already deleted the key.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\UnitTests", false);
        }

        [Fact]
        public void ValuesAreWrittenReadAndDeleted()
        {
            _registry.SetStringValue(RegistryHive.LocalMachine, Key, "Name", "value");
            _registry.SetIntvalue(RegistryHive.LocalMachine, Key, "Count", 7);

            Assert.True(_registry.DoesKeyExist(RegistryHive.LocalMachine, Key));
            Assert.Equal("value", _registry.GetStringValue(RegistryHive.LocalMachine, Key, "Name"));
            Assert.Equal(7, _registry.GetIntValue(RegistryHive.LocalMachine, Key, "Count"));
            using (RegistryKey key = _registry.GetRegistryKey(RegistryHive.LocalMachine, Key))
            {
                // The overload taking an open key must read the same value as the hive-and-path
                // form.
                Assert.Equal("value", _registry.GetStringValue(key, "Name"));
            }

            _registry.DeleteValue(RegistryHive.LocalMachine, Key, "Name");
            // Deleting an already removed value a second time must not throw.
            _registry.DeleteValue(RegistryHive.LocalMachine, Key, "Name");
            Assert.Null(_registry.GetStringValue(RegistryHive.LocalMachine, Key, "Name"));

            _registry.DeleteKey(RegistryHive.LocalMachine, Key);
            Assert.False(_registry.DoesKeyExist(RegistryHive.LocalMachine, Key));
            // Once the key is gone, reads return null rather than throw.
            Assert.Null(_registry.GetIntValue(RegistryHive.LocalMachine, Key, "Count"));
            Assert.Null(_registry.GetStringValue(RegistryHive.LocalMachine, Key, "Count"));
            // Deleting a value under a missing key must also complete; there is no assertion, so
            // the test only fails if it throws.
            _registry.DeleteValue(RegistryHive.LocalMachine, Key, "Count");
        }

        [Fact]
        public void ReadsRefuseOtherKindsAndMissingKeys()
        {
            _registry.SetIntvalue(RegistryHive.LocalMachine, Key, "Count", 7);
            _registry.SetValue(RegistryHive.LocalMachine, Key, "List", RegistryValueKind.MultiString, new[] { "a", "b" });

            // Reading a DWord as a string, or a multi-string as an int, throws
            // InvalidCastException instead of converting.
            Assert.Throws<InvalidCastException>(() => _registry.GetStringValue(RegistryHive.LocalMachine, Key, "Count"));
            Assert.Throws<InvalidCastException>(() => _registry.GetIntValue(RegistryHive.LocalMachine, Key, "List"));
            using (RegistryKey key = _registry.GetRegistryKey(RegistryHive.LocalMachine, Key))
            {
                Assert.Equal(new[] { "a", "b" }, _registry.GetMultiStringValue(key, "List"));
                Assert.Throws<InvalidCastException>(() => _registry.GetMultiStringValue(key, "Count"));
            }

            // A kind mismatch makes DoesValueExist return false, yet the stored value 7 is still
            // passed out.
            Assert.False(_registry.DoesValueExist(RegistryHive.LocalMachine, Key, "Count", RegistryValueKind.String, out object read));
            Assert.Equal(7, read);
            // The exception is matched by type name, so writing under a missing subkey must fail
            // with a type named OpenSubKeyFailedException.
            Assert.Equal("OpenSubKeyFailedException", Assert.ThrowsAny<Exception>(
                () => _registry.SetStringValue(RegistryHive.LocalMachine, Key + @"\Missing", "Name", "value")).GetType().Name);
        }

        [Fact]
        public void ValuesMatchByKind()
        {
            _registry.SetValue(RegistryHive.LocalMachine, Key, "Text", RegistryValueKind.String, "a");
            _registry.SetValue(RegistryHive.LocalMachine, Key, "Number", RegistryValueKind.DWord, 5);
            _registry.SetValue(RegistryHive.LocalMachine, Key, "Big", RegistryValueKind.QWord, 5L);
            _registry.SetValue(RegistryHive.LocalMachine, Key, "List", RegistryValueKind.MultiString, new[] { "a", "b" });
            _registry.SetValue(RegistryHive.LocalMachine, Key, "Bytes", RegistryValueKind.Binary, new byte[] { 1, 2 });

            // A match needs both the stored kind and the value: "a" stored as String does not
            // match DWord 5.
            Assert.True(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "Text", RegistryValueKind.String, "a"));
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "Text", RegistryValueKind.DWord, 5));
            Assert.True(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "Number", RegistryValueKind.DWord, 5));
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "Big", RegistryValueKind.QWord, 6L));
            Assert.True(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "List", RegistryValueKind.MultiString, new[] { "a", "b" }));
            // Multi-strings match element by element, so order and length both count; binary
            // values compare byte by byte.
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "List", RegistryValueKind.MultiString, new[] { "b", "a" }));
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "List", RegistryValueKind.MultiString, new[] { "a" }));
            Assert.True(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "Bytes", RegistryValueKind.Binary, new byte[] { 1, 2 }));
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "Bytes", RegistryValueKind.Binary, new byte[] { 1, 3 }));
            // A missing value gives false rather than an exception.
            Assert.False(_registry.DoesValueMatch(RegistryHive.LocalMachine, Key, "Missing", RegistryValueKind.String, "a"));
        }
    }
}
