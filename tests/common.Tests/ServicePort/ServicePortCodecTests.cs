/*
 * Tests ServicePortCodec, the schema parser CodeParser, ServicePortErrorCode and the attribute
 * registry with small inputs. The codec tests encode a message and then parse the result back. The
 * schema tests hand a C-like schema and raw bytes to CodeParser.ParseSchema through one helper,
 * which fills a dictionary keyed by field name. Each later field shows how many bytes the field
 * before it used. The last test runs in its own app domain, because the codec and the registry
 * scan the loaded assemblies only once per domain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using common.ServicePort;
using common.ServicePort.common;
using common.ServicePort.Messages;
using common.Utilities;
using Xunit;

namespace common.Tests.ServicePort
{
    public class ServicePortCodecTests
    {
        [Fact]
        public void StartAndEscapeBytesInThePayloadAreEscapedAndComeBack()
        {
            var msg = new ServicePortMessage(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, 0x0C, eServicePortOperation.Write, new byte[] { 0x01, 0xF1, 0xF2, 0x02 });

            var wire = ServicePortCodec.Encode(msg);

            // The expected frame keeps 0x0C where the constructor got it, and each 0xF1 or 0xF2 of
            // the payload becomes 0xF2 plus a second byte. Parsing this frame must give the
            // original four bytes back.
            Assert.Equal(new byte[] { 0xF1, 0x44, 0x0C, 0x02, 0x06, 0x01, 0xF2, 0x0E, 0xF2, 0x0D, 0x02 }, wire);
            var decoded = new ServicePortCodec().Parse(new List<byte>(wire));
            Assert.Equal(eModuleId.MODULE_ID_COMMUNICATION_CONFIG, decoded.ObjectId);
            Assert.Equal(eServicePortOperation.Write, decoded.Operation);
            Assert.Equal(new byte[] { 0x01, 0xF1, 0xF2, 0x02 }, decoded.Data);
        }

        [Fact]
        public void AFixedSizeArrayOfATypeWithoutAnArrayParserIsParsedWholeAndTheNextFieldFollowsIt()
        {
            // The bytes are read in order: 1,0,0,0 and 2,0,0,0 give the two little-endian uint32
            // values 1 and 2. Then 1 and 0 give on and off, one byte each, and 7 lands in tail
            // only if the array used exactly those bytes.
            var parsed = Parse("typedef enum {\n    off,\n    on,\n} switch_t;\nuint32_t counts[2];\nswitch_t switches[2];\nuint8_t tail;", 1, 0, 0, 0, 2, 0, 0, 0, 1, 0, 7);

            Assert.Equal(new uint[] { 1, 2 }, ((IEnumerable<object>)parsed["counts"]).Select(v => ((uint32_t)v).Value));
            Assert.Equal(new[] { "on", "off" }, ((IEnumerable<GsEnum>)parsed["switches"]).Select(v => v.Name));
            Assert.Equal(7, ((uint8_t)parsed["tail"]).Value);
        }

        [Fact]
        public void ADefineReplacesOnlyWholeNamesAndADefineInACommentIsNotApplied()
        {
            // LEN inside data_LEN must stay as it is, and only the active define counts. So the
            // array reads 1 and 2, and tail gets 9. If the commented define of 3 were applied, the
            // array would swallow the 9.
            var parsed = Parse("// #define LEN 3\n#define LEN 2\nuint8_t data_LEN[LEN];\nuint8_t tail;", 1, 2, 9);

            Assert.Equal(new byte[] { 1, 2 }, ((IEnumerable<uint8_t>)parsed["data_LEN"]).Select(v => v.Value));
            Assert.Equal(9, ((uint8_t)parsed["tail"]).Value);
        }

        [Fact]
        public void AnEnumValueInHexWithLettersIsRead()
        {
            // 0x1F has a hex letter in it. The value 0x1F must match second, not first with 0x0A.
            var parsed = Parse("typedef enum {\n    first = 0x0A,\n    second = 0x1F\n} hex_value_t;\nhex_value_t value;", 0x1F);

            Assert.Equal("second", ((enum_t)parsed["value"]).Value.Name);
        }

        [Fact]
        public void TheLastEnumEntryWithoutATrailingCommaIsRegistered()
        {
            enum_t.RegisterEnum("typedef enum {\n    red,\n    green\n} last_entry_t;");

            // red gets 0 and green gets 1, even though no comma follows green.
            Assert.Equal(1, enum_t.GetEnum("last_entry_t").GetValue("green").Value);
        }

        [Fact]
        public void AnEnumWhoseLargestValueIs255TakesOneByte()
        {
            // 255 still fits in one byte, so the enum reads only 0xFF and tail gets the 7 that
            // follows.
            var parsed = Parse("typedef enum {\n    low = 0,\n    top = 255\n} one_byte_t;\none_byte_t level;\nuint8_t tail;", 0xFF, 7);

            Assert.Equal("top", ((enum_t)parsed["level"]).Value.Name);
            Assert.Equal(7, ((uint8_t)parsed["tail"]).Value);
        }

        private static ObservableDictionary<string, object> Parse(string schema, params byte[] data)
        {
            var parsed = new ObservableDictionary<string, object>();
            // The index is passed by ref and starts at the first data byte.
            var ix = 0;
            CodeParser.ParseSchema(data, schema, parsed, ref ix, "");
            return parsed;
        }

        [Fact]
        public void ErrorCodesThatAreEqualFindEachOtherInAHashSet()
        {
            var plain = new ServicePortErrorCode(5);
            var withModule = new ServicePortErrorCode(eModuleId.MODULE_ID_COMMON, 5);

            // An error code built without a module equals one built with MODULE_ID_COMMON. The
            // HashSet lookup also needs both to give the same hash code.
            Assert.Equal(plain, withModule);
            Assert.Contains(withModule, new HashSet<ServicePortErrorCode> { plain });
        }

        [Fact]
        public void TheCodecAndRegistryLoadWhenAnAssemblyHoldsATypeWhoseDependencyIsMissing()
        {
            // Derived.dll holds a type derived from a type of MissingBase.dll, which is never written; the codec and the
            // registry scan the loaded assemblies once in an app domain, so they run in one of their own
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // MissingBase is only built in memory and never saved, so the saved Derived.dll refers
            // to an assembly that cannot be found on disk.
            var missingBase = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("MissingBase"), AssemblyBuilderAccess.Run);
            var baseType = missingBase.DefineDynamicModule("MissingBase").DefineType("MissingBase.Base", TypeAttributes.Public).CreateType();
            var derived = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Derived"), AssemblyBuilderAccess.Save, dir);
            derived.DefineDynamicModule("Derived", "Derived.dll").DefineType("Derived.Derived", TypeAttributes.Public, baseType).CreateType();
            derived.Save("Derived.dll");
            // The new domain takes the current setup, so it finds the test and library assemblies.
            var domain = AppDomain.CreateDomain("registry", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("derived", Path.Combine(dir, "Derived.dll"));
                domain.DoCallBack(LoadDerivedAndGetTheRegistry);
                // The callback stores the registry's MinVersion there. If it fails, it stores the
                // name of the inner exception type, which then shows in the failed assertion.
                Assert.Equal("3.0.0", domain.GetData("registry"));
            }
            finally
            {
                // The domain is unloaded before the folder that holds the Derived.dll it loaded is
                // deleted.
                AppDomain.Unload(domain);
                Directory.Delete(dir, true);
            }
        }

        private static void LoadDerivedAndGetTheRegistry()
        {
            Assembly.LoadFrom((string)AppDomain.CurrentDomain.GetData("derived"));
            try
            {
                // Making a codec runs the codec's type initialization in this domain. That
                // initialization is the scan this test is about.
                new ServicePortCodec();
                AppDomain.CurrentDomain.SetData("registry", ServicePortAttributeRegistry.GetDefaultRegistry().MinVersion.ToString());
            }
            catch (TypeInitializationException e)
            {
                AppDomain.CurrentDomain.SetData("registry", e.InnerException?.GetType().Name);
            }
        }
    }
}
