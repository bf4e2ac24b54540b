/*
 * Wraps a native signing library through P/Invoke. The static constructor asks the native side for
 * the key and signature byte lengths. Those lengths are used to validate the key wrappers and to
 * size output buffers. Each managed overload checks its inputs, pins its arrays with fixed, passes
 * the raw pointers to a Cdecl entry point and returns the native LibResult unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace VRC
{
    public static class VRCFastCrypto
    {
        /// <summary>
        /// Byte-sized to match the native return type; in this file InvalidManagedData is returned
        /// only by the managed checks, before any native call.
        /// </summary>
        public enum LibResult : byte
        {
            Success = 0x00,
            InvalidVerifyKey = 0x01,
            VerificationFailed = 0x02,
            InvalidManagedData = 0xFE,
            Panic = 0xFF,
        }

        public readonly struct VerifyKey
        {
            public byte[] Key { get; }

            public VerifyKey(byte[] key)
            {
                // publicKeyLength comes from the native library, so this check relies on the
                // static constructor having run first.
                if (key == null || key.Length != (int) publicKeyLength)
                    throw new ArgumentException("Invalid verify key", nameof(key));
                
                Key = key;
            }
        }
        
        public readonly struct SigningKey
        {
            public byte[] Key { get; }

            public SigningKey(byte[] key)
            {
                if (key == null || key.Length != (int) secretKeyLength)
                    throw new ArgumentException("Invalid signing key", nameof(key));
                
                Key = key;
            }
        }
        
        public readonly struct Keypair
        {
            public SigningKey SigningKey { get; }
            public VerifyKey VerifyKey { get; }

            /// <summary>
            /// Throws ArgumentException from either key constructor if its array is null or has the
            /// wrong length.
            /// </summary>
            public Keypair(byte[] secretKey, byte[] verifyKey)
            {
                this.SigningKey = new SigningKey(secretKey);
                this.VerifyKey = new VerifyKey(verifyKey);
            }
        }
        
        private const string NATIVE_LIB = "vrc_fast_crypto";

        /// <summary>
        /// The out parameters write straight into the static readonly fields, which is only allowed
        /// inside the static constructor.
        /// </summary>
        [DllImport(NATIVE_LIB, EntryPoint = "get_sizes", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetSizes(out ulong publicKeyLength, out ulong secretKeyLength,
            out ulong signatureLength);

        // Gets lengths upon initialization
        private static readonly ulong publicKeyLength;
        private static readonly ulong secretKeyLength;
        private static readonly ulong signatureLength;
        /// <summary>
        /// Runs before the first member access, so every length is set before any key is validated
        /// or any buffer is allocated; if the native library cannot load, that first access fails.
        /// </summary>
        static VRCFastCrypto()
        {
            GetSizes(out publicKeyLength, out secretKeyLength, out signatureLength);
        }

        [DllImport(NATIVE_LIB, EntryPoint = "generate_signing_key", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe LibResult GenerateSigningKey(byte* secretKey, byte* verifyKey);

        public static unsafe LibResult GenerateSigningKey(out Keypair keypair)
        {
            byte[] skBytes = new byte[secretKeyLength];
            byte[] pkBytes = new byte[publicKeyLength];
            // The keypair holds the same arrays that are then pinned, so the native call fills the
            // keys in place; keypair is assigned even when the result is not Success.
            keypair = new Keypair(skBytes, pkBytes);
            fixed (byte* skPtr = skBytes)
            fixed (byte* pkPtr = pkBytes)
                return GenerateSigningKey(skPtr, pkPtr);
        }

        [DllImport(NATIVE_LIB, EntryPoint = "sign_message", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe LibResult SignMessage(byte* signingKey, byte* message, ulong messageLength,
            byte* signature);

        public static unsafe LibResult SignMessage(in SigningKey signingKey, in byte[] message, out byte[] signature)
        {
            // Also keeps fixed from producing a null pointer, which it does for an empty array.
            if (message == null || message.Length == 0)
            {
                signature = null;
                return LibResult.InvalidManagedData;
            }
            
            // Sized from the native-reported length; on a native failure the caller still receives
            // this array.
            signature = new byte[signatureLength];
            
            fixed (byte* signingKeyPtr = signingKey.Key)
            fixed (byte* messagePtr = message)
            fixed (byte* signaturePtr = signature)
                return SignMessage(
                    signingKeyPtr, 
                    messagePtr, (ulong) message.Length, 
                    signaturePtr);
        }
        
        [DllImport(NATIVE_LIB, EntryPoint = "verify_message", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe LibResult VerifyMessage(byte* verifyKey, byte* message, ulong messageLength, byte* signature);
        
        public static unsafe LibResult VerifyMessage(in VerifyKey verifyKey, in byte[] message, in byte[] signature)
        {
            if (message == null || message.Length == 0)
                return LibResult.InvalidManagedData;
            // The key length was already checked by VerifyKey, so only the message and signature
            // need checking here.
            if (signature == null || signature.Length != (int) signatureLength)
                return LibResult.InvalidManagedData;

            fixed (byte* verifyKeyPtr = verifyKey.Key)
            fixed (byte* messagePtr = message)
            fixed (byte* signaturePtr = signature)
                return VerifyMessage(
                    verifyKeyPtr,
                    messagePtr, (ulong) message.Length,
                    signaturePtr);
        }
    }
}
