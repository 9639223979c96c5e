/*
 * Checks that ActionResult and ActionResult<T> survive a DataContractSerializer round trip, as
 * used by WCF, with their success flag, code, message and data intact.
 */
using System.IO;
using System.Runtime.Serialization;
using SysaLix.Common;
using Xunit;

namespace Tests.Foundation
{
    public class ActionResultTests
    {
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, value);
                // Writing leaves the stream at its end, so it must be rewound or ReadObject would
                // find nothing to read.
                ms.Position = 0;
                return (T)serializer.ReadObject(ms);
            }
        }

        [Fact]
        public void ResultsKeepTheirValuesAcrossWcfSerialization()
        {
            var fault = RoundTrip(new ActionResult(-3, "not ready"));
            Assert.False(fault.Success);
            Assert.Equal(-3, fault.Code);
            Assert.Equal("not ready", fault.Message);

            var data = RoundTrip(new ActionResult<int[]>(new[] { 1, 2 }));
            Assert.True(data);
            Assert.Equal(new[] { 1, 2 }, data.Data);
        }
    }
}
