using System;
using System.Text;
using VRC;
using Xunit;
using static VRC.VRCFastCrypto;

namespace Security.Tests
{
    /// <summary>
    /// Signing over the native library: keys, signatures, verification, and the managed checks before the native calls.
    /// </summary>
    public class SigningTests
    {
        [Fact]
        public void SignedMessageVerifiesAndATamperedOneOrAnotherKeyFails()
        {
            Assert.Equal(LibResult.Success, GenerateSigningKey(out Keypair keys));
            Assert.Equal(LibResult.Success, GenerateSigningKey(out Keypair otherKeys));
            var message = Encoding.UTF8.GetBytes("wrld_1:12345~group(grp_1)");

            Assert.Equal(LibResult.Success, SignMessage(keys.SigningKey, message, out var signature));
            Assert.Equal(LibResult.Success, VerifyMessage(keys.VerifyKey, message, signature));
            Assert.Equal(LibResult.VerificationFailed, VerifyMessage(otherKeys.VerifyKey, message, signature));
            message[^1] ^= 1;
            Assert.Equal(LibResult.VerificationFailed, VerifyMessage(keys.VerifyKey, message, signature));
        }

        [Fact]
        public void EmptyMessageOrShortSignatureIsRefusedBeforeTheNativeCall()
        {
            // A default key holds no bytes: reaching native code with it would read through a null pointer.
            Assert.Equal(LibResult.InvalidManagedData, SignMessage(default(SigningKey), Array.Empty<byte>(), out var signature));
            Assert.Null(signature);
            Assert.Equal(LibResult.InvalidManagedData, VerifyMessage(default(VerifyKey), Array.Empty<byte>(), new byte[64]));
            Assert.Equal(LibResult.InvalidManagedData, VerifyMessage(default(VerifyKey), new byte[] { 1 }, new byte[63]));
            Assert.Throws<ArgumentException>(() => new VerifyKey(new byte[31]));
        }
    }
}
