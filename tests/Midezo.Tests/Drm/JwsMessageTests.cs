using ObvoRa;
using Xunit;

namespace Midezo.Tests.Drm
{
    public class JwsMessageTests
    {
        [Fact]
        public void SerializedMessageParsesAndVerifiesWithTheSigningKey()
        {
            JwsMessage sent = JwsMessage.Create("{\"ISBN\":\"9780000000002\"}", DrmTestKeys.Sign);

            JwsMessage received;
            Assert.True(JwsMessage.TryParse(sent.Serialize(), out received));

            Assert.Equal("{\"typ\":\"JWT\", \"alg\":\"RS256\"}", received.Header);
            Assert.Equal("{\"ISBN\":\"9780000000002\"}", received.Message);
            Assert.True(received.ValidateSignature(DrmTestKeys.Verify));
        }

        [Fact]
        public void AlteredMessageFailsTheSignatureCheck()
        {
            string[] parts = JwsMessage.Create("{\"ISBN\":\"1\"}", DrmTestKeys.Sign).Serialize().Split('.');
            parts[1] = "{\"ISBN\":\"2\"}".ConvertToByteArray().EncodeBase64();

            JwsMessage received;
            Assert.True(JwsMessage.TryParse(string.Join(".", parts), out received));
            Assert.False(received.ValidateSignature(DrmTestKeys.Verify));
        }
    }
}
