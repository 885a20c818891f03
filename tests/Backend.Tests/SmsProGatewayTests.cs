using Weldador;
using Xunit;

namespace Backend.Tests
{
    public class SmsProGatewayTests
    {
        [Fact]
        public void SmsPduRoundTripsTheGsmAlphabetWithExtensionCharacters()
        {
            string text = "@£$¥èéùìòÇØøÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./09:;<=>?¡AZÄÖÑÜ§¿azäöñüà €{}[]~|^\\";
            string message = text;
            byte reference = 1;
            int concatReference = 1;
            string[] pduList = SmsPdu.EncodeTextSmsSubmitPduList(ref message, "+15550001", 5,
                SmsPdu.AddressType.International, "", ref reference, ref concatReference, 1, false, false, false);

            Assert.Single(pduList);
            // The encoder leaves out the SMSC octet that the decoder reads first.
            SmsPdu.Pdu pdu = SmsPdu.DecodePdu("00" + pduList[0]);
            Assert.True(pdu.validPdu);
            Assert.Equal(text, pdu.smsSubmit.shortMessage);
        }

        [Fact]
        public void SmsPduDecodesTheNationalTablesItsHeaderSelects()
        {
            // A header selecting the Turkish locking (IEI 25) and single-shift (IEI 24) tables, then
            // the septets 07 and 1B 47, which the default tables read as "ì?".
            SmsPdu.Pdu pdu = SmsPdu.DecodePdu("0051000281210000AA0B0625010124010187CD11");
            Assert.Equal("ıĞ", pdu.smsSubmit.shortMessage);
        }
    }
}
