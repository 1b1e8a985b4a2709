using common.Communication.DataFormat.PV;
using common.Communication.ISA100.Generic;
using Xunit;

namespace common.Tests.Isa100 {
    public class Isa100StatusByteTests {
        [Theory]
        [InlineData(0x00, Isa100StatusByte.eQuality.Bad)]
        [InlineData(0x4C, Isa100StatusByte.eQuality.Uncertain)]
        [InlineData(0x80, Isa100StatusByte.eQuality.Good)]
        [InlineData(0xC3, Isa100StatusByte.eQuality.GoodCascade)]
        public void QualityIsBitsSevenAndSix(byte raw, Isa100StatusByte.eQuality quality) {
            var status = (Isa100StatusByte)raw;
            Assert.Equal(quality, status.Quality);
            Assert.Equal(quality == Isa100StatusByte.eQuality.Bad, status.IsBad);
            Assert.Equal(quality >= Isa100StatusByte.eQuality.Good, status.IsGood);
        }

        [Fact]
        public void SettingTheQualityKeepsTheOtherBitsAndLeavesBadAlone() {
            var pv = new PvGeneric(Isa100StatusByte.eQuality.Good, 12.5f);
            Assert.True(pv.Status.IsGood);
            Assert.True(Isa100StatusByte.Bad.IsBad);
            Assert.NotSame(Isa100StatusByte.Bad, Isa100StatusByte.Bad);

            var status = (Isa100StatusByte)(byte)0x0F;
            status.Quality = Isa100StatusByte.eQuality.Good;
            Assert.Equal(0x8F, (byte)status);
        }
    }
}
