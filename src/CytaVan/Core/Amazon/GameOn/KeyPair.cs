/*
 * Holds an RSA key pair as two Base64 strings and creates new pairs. Generate runs BouncyCastle's
 * RSA generator, DER-encodes the private key as PKCS#8 PrivateKeyInfo and the public key as X.509
 * SubjectPublicKeyInfo, then Base64-encodes both. These are the forms Crypto.Decrypt and
 * Crypto.Encrypt parse.
 */
using System;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Parameters;


namespace CytaVan.Core.Amazon.GameOn
{
	class KeyPair
	{
		public readonly string publicKey;
		public readonly string privateKey;

	    /// <summary>
	    /// Both parameters default to null, so a pair can hold only one key or none.
	    /// </summary>
	    public KeyPair(string publicKey = null, string privateKey = null)
	    {
	        this.publicKey = publicKey;
	        this.privateKey = privateKey;
	    }

		/// <summary>
		/// keySize is in bits; the default of 1024 gives a 128-byte modulus and ciphertext.
		/// </summary>
		public static KeyPair Generate(short keySize = 1024) {
            var keyGen = new RsaKeyPairGenerator();
            keyGen.Init(new KeyGenerationParameters(new SecureRandom(), keySize));
            Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair keyPair = keyGen.GenerateKeyPair();

		    PrivateKeyInfo privateKeyInfo = PrivateKeyInfoFactory.CreatePrivateKeyInfo(keyPair.Private);
		    byte[] privateKeyBytes = privateKeyInfo.ToAsn1Object().GetDerEncoded();
		    var privateKeyString = Convert.ToBase64String(privateKeyBytes);

		    SubjectPublicKeyInfo publicKeyInfo = SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(keyPair.Public);
		    byte[] publicKeyBytes = publicKeyInfo.ToAsn1Object().GetDerEncoded();
		    var publicKeyString = Convert.ToBase64String(publicKeyBytes);

		    return new KeyPair(publicKeyString, privateKeyString);
		}
	}
}
