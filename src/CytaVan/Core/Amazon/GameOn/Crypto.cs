/*
 * Encrypts and decrypts short UTF-8 strings with RSA, using Base64 keys in the forms
 * KeyPair.Generate produces. Encrypt parses a DER SubjectPublicKeyInfo public key and Decrypt
 * parses a PKCS#8 private key, both through BouncyCastle. Each key is then turned into .NET RSA
 * parameters and used with RSACryptoServiceProvider, and ciphertext travels as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CytaVan.Core.Amazon.GameOn
{
	class Crypto
	{
		public static string Encrypt(string publicKey, string payload) {
			var rsaKeyParams = (RsaKeyParameters)Org.BouncyCastle.Security.PublicKeyFactory.CreateKey (Convert.FromBase64String (publicKey));
			var rsaParams = Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters (rsaKeyParams);
			
			using (var rsa = new RSACryptoServiceProvider ()) {
				rsa.ImportParameters (rsaParams);
				// Passing false selects PKCS#1 v1.5 padding, which limits the plaintext to the key
				// size in bytes minus 11. For a 1024-bit key that is 117 UTF-8 bytes; a longer
				// payload throws.
				var encryptedPayload = rsa.Encrypt (Encoding.UTF8.GetBytes (payload), false);
				return Convert.ToBase64String (encryptedPayload);
			}
		}

	    public static string Decrypt(string privateKey, string encryptedPayload)
	    {
		    // The cast needs an RSA private key that carries CRT parameters; any other key type
		    // throws InvalidCastException.
		    var rsaKeyParams = (RsaPrivateCrtKeyParameters)Org.BouncyCastle.Security.PrivateKeyFactory.CreateKey(Convert.FromBase64String(privateKey));
		    var rsaParams = Org.BouncyCastle.Security.DotNetUtilities.ToRSAParameters(rsaKeyParams);

		    using (var rsa = new RSACryptoServiceProvider())
		    {
			    rsa.ImportParameters(rsaParams);
		        var payload = rsa.Decrypt(Convert.FromBase64String(encryptedPayload), false);
		        return Encoding.UTF8.GetString(payload);
		    }
	    }
	}
}
