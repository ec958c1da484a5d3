// Working replacement for the agent's image signing: the signature is the HMAC-SHA256 of the hash
// under a key given at construction.
using System.Linq;
using System.Security.Cryptography;
using Torritix.TrustedDevice.Common.Interfaces;

namespace Torritix.TrustedDevice.Stubs
{
    public class HmacImageSigner : IImageSignatureCreator, IImageSignatureValidator
    {
        private readonly byte[] Key;

        public HmacImageSigner(byte[] key)
        {
            Key = key;
        }

        public byte[] CreateSignature(byte[] hash)
        {
            using (var hmac = new HMACSHA256(Key))
            {
                return hmac.ComputeHash(hash);
            }
        }

        public bool ValidateSignature(byte[] hash, byte[] signature) => CreateSignature(hash).SequenceEqual(signature);
    }
}
