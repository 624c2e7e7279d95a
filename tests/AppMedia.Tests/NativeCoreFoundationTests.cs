using System;
using System.Collections.Generic;
using System.Text;
using App.Media;
using Xunit;

namespace AppMedia.Tests {
    public class NativeCoreFoundationTests {
        private static Dictionary<string, object> Sample() {
            return new Dictionary<string, object> {
                { "text", "héllo 大 ✓" },
                { "long", 16000000000L },
                { "int", 42 },
                { "double", 2.5 },
                { "data", new byte[] { 0, 1, 255 } },
                { "array", new object[] { "a", 7L } },
                { "nested", new Dictionary<string, object> { { "inner", "value" } } },
                { "dropped", 'c' }
            };
        }

        private static void AssertSample(Dictionary<object, object> read) {
            Assert.Equal("héllo 大 ✓", read["text"]);
            Assert.Equal(16000000000L, Convert.ToInt64(read["long"]));
            Assert.Equal(42L, Convert.ToInt64(read["int"]));
            Assert.Equal(2.5, Convert.ToDouble(read["double"]));
            Assert.Equal(new byte[] { 0, 1, 255 }, read["data"]);
            object[] array = Assert.IsType<object[]>(read["array"]);
            Assert.Equal("a", array[0]);
            Assert.Equal(7L, Convert.ToInt64(array[1]));
            Assert.Equal("value", Assert.IsType<Dictionary<object, object>>(read["nested"])["inner"]);
            Assert.False(read.ContainsKey("dropped"));
        }

        [Fact]
        public void ManagedObjectsMakeTheRoundTripThroughCoreFoundation() {
            IntPtr dictionary = NativeCoreFoundation.ManagedObjectToCFObject(Sample());
            AssertSample(Assert.IsType<Dictionary<object, object>>(NativeCoreFoundation.CFObjectToManagedObject(dictionary, true)));
        }

        [Theory]
        [InlineData(false, "<?xml")]
        [InlineData(true, "bplist00")]
        public void PropertyListsAreWrittenAndReadBack(bool binary, string header) {
            byte[] bytes = NativeCoreFoundation.CFDataToByteArray(NativeCoreFoundation.CreatePropertyListData(Sample(), binary), true);
            Assert.StartsWith(header, Encoding.UTF8.GetString(bytes));

            object read = NativeCoreFoundation.ReadPropertyListFromData(NativeCoreFoundation.CreateCFDataFromBytes(bytes, -1), true);
            AssertSample(Assert.IsType<Dictionary<object, object>>(read));
        }

        [Fact]
        public void CStringConversionsKeepWideCharacters() {
            IntPtr text = NativeCoreFoundation.CreateCFString("大大大大");
            Assert.Equal("大大大大", NativeCoreFoundation.CFStringToStringWithoutRelease(text));
            Assert.Equal("大大大大", NativeCoreFoundation.CFStringToStringViaCString(text, true));
        }

        [Fact]
        public void StringKeyedDictionariesSkipOtherKeys() {
            IntPtr dictionary = NativeCoreFoundation.CreateCFDictionaryFromDictionary(new Dictionary<object, object> { { "name", "x" }, { 5, "five" } });
            Dictionary<string, object> read = NativeCoreFoundation.CFDictionaryToStringObjectDictionary(dictionary, true);
            Assert.Equal(new[] { "name" }, read.Keys);
        }

        [Fact]
        public void NumbersComeBackAsTheirWidth() {
            Assert.IsType<short>(NativeCoreFoundation.CFNumberToManagedNumber(NativeCoreFoundation.CreateCFNumber((short)-3), true));
            Assert.Equal(-1, NativeCoreFoundation.CFNumberToManagedNumber(NativeCoreFoundation.CreateCFNumber(uint.MaxValue), true));
            Assert.Equal(1.5f, NativeCoreFoundation.CFNumberToManagedNumber(NativeCoreFoundation.CreateCFNumber(1.5f), true));
            Assert.Null(NativeCoreFoundation.CFObjectToManagedObject(IntPtr.Zero));
        }
    }
}
