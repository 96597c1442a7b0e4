/*
 * Provides static RSA helpers for signing, verifying, encrypting and decrypting with
 * XML-serialized keys, plus Rijndael helpers for strings, byte buffers and streams. CreateAsymKeys
 * writes a key pair to public.key and private.key, and GetAsymPublicKey and GetAsymPrivateKey read
 * that XML back for the RSA methods. SymEncrypt and SymDecrypt share initVector and exchange
 * Base64 text. The image, XAML and stream methods share imageInitVector and pick the caller's key
 * or imageKey through useIndividualSymmetricKey. Each encrypt and decrypt pair must use the same
 * key, and the buffer and stream methods return the ASCII bytes of "error" instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Controls;


namespace TORVALIX.Security.Cryptography
{
    public class Encryption
    {

        /// <summary>
        /// Must encode to 16 bytes, matching RijndaelManaged's default 128-bit block size, or
        /// CreateEncryptor and CreateDecryptor throw.
        /// </summary>
        static string initVector = "1234567890abcdef";
        static string imageInitVector = "1234567890abcdef";
        /// <summary>
        /// Used as the key only when useIndividualSymmetricKey is false.
        /// </summary>
        static string imageKey = "abcdefgh01234567";
        /// <summary>
        /// While this is true, every image, XAML and stream method encrypts with the caller's
        /// symmetricKey.
        /// </summary>
        static bool useIndividualSymmetricKey = true;


        #region Asymmetric key

        /// <summary>
        /// Checks a Base64 RSA signature against the ASCII bytes of orig with an MD5 hash, so it
        /// accepts output of AsymSign made with the matching private key. Malformed Base64 or key
        /// XML throws rather than returning false.
        /// </summary>
        public static bool AsymVerify(string orig, string sig, string publicKey)
        {
            //
            // creates a verifier object
            //
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            //
            // set publick key on verifier
            //
            rsa.FromXmlString(publicKey);

            //Decode the signature
            byte[] Signature = Convert.FromBase64String(sig);

            //Get the bytes of the original text
            byte[] comp = System.Text.Encoding.ASCII.GetBytes(orig);

            // VerifyData hashes the data itself, which is the same result AsymSign gets by hashing
            // first and then calling SignHash.
            return rsa.VerifyData(comp, "MD5", Signature);
        }

        public static string AsymSign(string message, string privateKey)
        {
            //
            // create a signer object
            //
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // 
            // get the private key on the signer
            //
            rsa.FromXmlString(privateKey);

            //Compute the hash of the message
            byte[] originalData = System.Text.Encoding.ASCII.GetBytes(message);
            // ASCII encoding turns each non-ASCII character into '?', so signer and verifier must
            // both encode the same way for signatures to match.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hash = md5.ComputeHash(originalData);

            //sign it
            byte[] signature = rsa.SignHash(hash, "MD5");

            //Needs base64 encode
            return Convert.ToBase64String(signature);
        }


        /// <summary>
        /// Passing false selects PKCS#1 v1.5 padding, which caps the input at the key's byte length
        /// minus 11. For example, a 1024-bit key gives 128 − 11 = 117 ASCII characters; longer text
        /// throws a CryptographicException.
        /// </summary>
        public static string AsymEncrypt(string plainText, string publicKey)
        {
            //
            // create a public key encrypter
            //
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            //
            // get the public key
            //
            rsa.FromXmlString(publicKey);

            // Despite the variable name, these bytes are the RSA ciphertext that gets
            // Base64-encoded.
            byte[] plainBytes = rsa.Encrypt(System.Text.Encoding.ASCII.GetBytes(plainText), false);

            string cypherText = Convert.ToBase64String(plainBytes);

            return cypherText;

        }

        /// <summary>
        /// Needs key XML that contains the private parameters and the same padding choice (false)
        /// used by AsymEncrypt.
        /// </summary>
        public static string AsymDecrypt(string cypherText, string privateKey)
        {
            //
            // create a private key decrypter
            //
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            //
            // set the private key on the decrypter
            //
            rsa.FromXmlString(privateKey);

            byte[] cypherBytes = rsa.Decrypt(Convert.FromBase64String(cypherText), false);

            string plainText = System.Text.Encoding.ASCII.GetString(cypherBytes);


            return plainText;

        }

        /// <summary>
        /// File.CreateText replaces any existing file and writes UTF-8.
        /// </summary>
        public static void StringToFile(string outfile, string data)
        {
            StreamWriter sr = File.CreateText(outfile);
            sr.Write(data);
            sr.Close();

        }

        /// <summary>
        /// Returns the whole file as one string; the RSA key helpers below use it to read the XML
        /// written by StringToFile.
        /// </summary>
        internal static string StringFromFile(string infile)
        {

            StreamReader sr = new StreamReader(infile);
            return sr.ReadToEnd();


        }

        //create a public/private key pair and store in public.key & private.key
        public static void CreateAsymKeys()
        {
            //
            // create RSA Service object
            //
            CspParameters cspParams = new CspParameters();
            // Each call makes a new key pair. ToXmlString(true) adds the private parameters, and
            // both files go to the current working directory, replacing earlier keys.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams);
            //
            // get public key
            //
            String publicKey = rsa.ToXmlString(false);
            //
            // get private key
            //
            String privateKey = rsa.ToXmlString(true);
            //
            // write public key to file
            //
            StringToFile("public.key", publicKey);
            //
            // write private key to a file
            //
            StringToFile("private.key", privateKey);
        }


        #endregion

        #region Symmetric key

        /// <summary>
        /// Encrypts the UTF-8 bytes of message with Rijndael in CBC mode and default PKCS7 padding.
        /// The key's UTF-8 bytes must be 16, 24 or 32 long. Output rounds up to whole 16-byte
        /// blocks, so a 5-byte message becomes 16 bytes, or 24 Base64 characters, and a 16-byte
        /// message becomes 32 bytes, since a full padding block is added. FlushFinalBlock must run
        /// before ToArray, or the padded last block is missing.
        /// </summary>
        public static string SymEncrypt(string message, string key)
        {
            //
            // get bytes
            //
            Byte[] inputBytes = Encoding.ASCII.GetBytes(initVector);
            // By the code, inputBytes holds the IV and vector holds the message bytes, despite
            // their names.
            Byte[] vector = Encoding.UTF8.GetBytes(message);
            Byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            //
            // create symmetric algorithm
            //
            RijndaelManaged rijndael = new RijndaelManaged();
            //
            // set encryption mode
            //
            rijndael.Mode = CipherMode.CBC;
            //
            // create encryptor using input bytes and key bytes
            //
            ICryptoTransform encryptor = rijndael.CreateEncryptor(keyBytes, inputBytes);
            //
            // create a memory stream
            //
            MemoryStream memoryStream = new MemoryStream();
            //
            // create a crypto stream using the memory and encryptor
            //
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            //
            // encrypt the text
            //
            cryptoStream.Write(vector, 0, vector.Length);
            //
            // flush and close the crypto stream
            //
            cryptoStream.FlushFinalBlock();
            //
            // convert stream to a byte array
            //
            byte[] encryptedBytes = memoryStream.ToArray();
            //
            // close streams
            //
            memoryStream.Close();
            cryptoStream.Close();
            //
            // convert bytes to base64 string. I need this for data transport
            //
            String cypherText = Convert.ToBase64String(encryptedBytes);
            //
            // return to caller
            //
            return cypherText;
        }

   /// <summary>
   /// Reverses SymEncrypt using the same initVector and key bytes. A buffer of ciphertext length
   /// always suffices because the padded plaintext is never longer, and decryptedCount limits the
   /// UTF-8 decode to the bytes actually produced.
   /// </summary>
   public static string SymDecrypt(string cipherText, string key)
	{

      //
      // get bytes from strings
      //
      Byte[] inputBytes = Encoding.ASCII.GetBytes(initVector);
      //
      // the cipher text needs to be converted from base64 to byte[]
      //
      Byte[] vector = Convert.FromBase64String(cipherText);
      //
      // get bytes from key
      //
      Byte[] keyBytes = Encoding.UTF8.GetBytes(key);
      //
      // create symmetric object
      //
      RijndaelManaged rijndael = new RijndaelManaged();
      //
      // set encryption mode
      //
      rijndael.Mode = CipherMode.CBC;
      //
      // create a decryptor object using input bytes and key bytes
      //
      ICryptoTransform decryptor = rijndael.CreateDecryptor(keyBytes, inputBytes);
      //
      // create a memory stream using cypher text
      //
      MemoryStream memoryStream = new MemoryStream(vector);
      //
      // create a crypto stream using the memory and decryptor
      //
      CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
      //
      // create the results array of bytes
      //
      byte[] plainText = new byte[vector.Length];
      //
      // read the decrypted bytes
      //
      int decryptedCount = cryptoStream.Read(plainText, 0, plainText.Length);
      //
      // close the streams
      //
      memoryStream.Close();
      cryptoStream.Close();
      //
      // convert bytes to string
      //
      String result = Encoding.UTF8.GetString(plainText, 0, decryptedCount);
      //
      // return the string to caller
      //
      return result;
	}

        #endregion

        #region utility

        /// <summary>
        /// Reads the public.key file that CreateAsymKeys writes in the current working directory.
        /// </summary>
        public static string GetAsymPublicKey()
        {
            string key = StringFromFile("public.key");
            return key;
        }

        public static string GetAsymPrivateKey()
        {
            string key = StringFromFile("private.key");
            return key;
        }

        /// <summary>
        /// Sixteen characters, each in the ASCII range, encode to 16 bytes under ASCII or UTF-8,
        /// which is a valid 128-bit Rijndael key.
        /// </summary>
        public static string CreateSymKey()
        {
            return GenerateRandomString(16);
        }

        static string GenerateRandomString(int intLenghtOfString)
        {
            //
            //init
            //
            StringBuilder sb = new StringBuilder();
            // A one-byte buffer is refilled for every character.
            byte[] randomBytes = new byte[1];

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                for (int i = 0; i < intLenghtOfString; i++)
                {
                    rng.GetBytes(randomBytes);
                    // Maps each random byte into codes 33 through 127; for example, byte 200 gives
                    // 200 % 95 + 33 = 43, which is '+'.
                    Char c = Convert.ToChar(randomBytes[0] % 95 + 33);
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }



        #endregion

        #region handle image files

        /// <summary>
        /// Decrypts with RijndaelManaged defaults (CBC, PKCS7), matching EncryptImage. The returned
        /// array keeps the ciphertext's length, and positions past what Read produced stay zero,
        /// unlike DecrypXAML, which trims.
        /// </summary>
        public static byte[] DecrypImage(byte[] encryptedImage, string symmetricKey)
        {
            
            try
            {
                //
                // get bytes from strings
                //
                Byte[] retVal = null;

                // ASCII bytes of the chosen key must be 16, 24 or 32 long; other lengths throw and
                // end in the "error" result.
                Byte[] key = System.Text.Encoding.ASCII.GetBytes(useIndividualSymmetricKey?symmetricKey:imageKey);

                Byte[] MSIVector = System.Text.Encoding.ASCII.GetBytes(imageInitVector);

                RijndaelManaged MSEncrypt = new RijndaelManaged();
                MemoryStream MSMemoryStream = new MemoryStream(encryptedImage);
                CryptoStream MSCryptoStream = new CryptoStream(MSMemoryStream, MSEncrypt.CreateDecryptor(key, MSIVector), CryptoStreamMode.Read);
                
                retVal = new byte[encryptedImage.Length];

                MSCryptoStream.Read(retVal, 0, retVal.Length);

                MSCryptoStream.Close();

                return retVal;
            }
            catch
            {
                byte[] exceptRetVal = System.Text.Encoding.ASCII.GetBytes("error");
                return exceptRetVal;
            }
        }

        /// <summary>
        /// Copies the caller's stream one byte at a time through the encryptor, then closes that
        /// stream, so callers must not use it afterwards.
        /// </summary>
        public static byte[] EncryptImage(Stream ImageStream, string symmetricKey)
        {

            try
            {
                //
                // get bytes from strings
                //
                int intReadImageByte = 0;
                Byte[] retVal = null;

                Byte[] key = System.Text.Encoding.ASCII.GetBytes(useIndividualSymmetricKey ? symmetricKey : imageKey);

                Byte[] MSIVector = System.Text.Encoding.ASCII.GetBytes(imageInitVector);

                RijndaelManaged MSEncrypt = new RijndaelManaged();
                MemoryStream MSMemoryStream = new MemoryStream();
                CryptoStream MSCryptoStream = new CryptoStream(MSMemoryStream, MSEncrypt.CreateEncryptor(key, MSIVector), CryptoStreamMode.Write);

                while ((intReadImageByte = ImageStream.ReadByte()) != -1)
                {
                    MSCryptoStream.WriteByte((byte)intReadImageByte);
                }

                ImageStream.Close();
                // Closing the CryptoStream writes the final padded block into the memory stream,
                // so this must come before ToArray, which still works on the closed MemoryStream.
                MSCryptoStream.Close();

                retVal = MSMemoryStream.ToArray();
                return retVal;

            }
            catch
            {

                byte[] exceptRetVal = System.Text.Encoding.ASCII.GetBytes("error");
                return exceptRetVal;
            }
        }

        /// <summary>
        /// Like DecrypImage, but it copies only the arrSize bytes that Read returned. For example,
        /// a 32-byte ciphertext of 20 bytes of XAML yields a 20-byte result without the zero tail.
        /// </summary>
        public static byte[] DecrypXAML(byte[] encryptedXAML, string symmetricKey)
        {

            try
            {
                //
                // get bytes from strings
                //
                Byte[] retVal = null;

                Byte[] key = System.Text.Encoding.ASCII.GetBytes(useIndividualSymmetricKey ? symmetricKey : imageKey);

                Byte[] MSIVector = System.Text.Encoding.ASCII.GetBytes(imageInitVector);

                RijndaelManaged MSEncrypt = new RijndaelManaged();
                MemoryStream MSMemoryStream = new MemoryStream(encryptedXAML);

                CryptoStream MSCryptoStream = new CryptoStream(MSMemoryStream, MSEncrypt.CreateDecryptor(key, MSIVector), CryptoStreamMode.Read);

                retVal = new byte[encryptedXAML.Length];
                int arrSize = MSCryptoStream.Read(retVal, 0, retVal.Length);
                
                MSCryptoStream.Close();

                byte[] destByteRet = new byte[arrSize];
                for (int i = 0; i < arrSize; ++i)
                    destByteRet[i] = retVal[i];
                
                return destByteRet;
            }

            catch
            {
                byte[] exceptRetVal = System.Text.Encoding.ASCII.GetBytes("error");
                return exceptRetVal;
            }

        }

        /// <summary>
        /// Same steps as EncryptImage, with the same key choice, vector and closing of the caller's
        /// stream; its output is meant for DecrypXAML or DecrypStreamBytes.
        /// </summary>
        public static byte[] EncryptXAML(Stream XAMLStream, string symmetricKey)
        {
            try
            {
                int intReadXAMLByte = 0;
                Byte[] retVal = null;

                Byte[] key = System.Text.Encoding.ASCII.GetBytes(useIndividualSymmetricKey ? symmetricKey : imageKey);

                Byte[] MSIVector = System.Text.Encoding.ASCII.GetBytes(imageInitVector);

                RijndaelManaged MSEncrypt = new RijndaelManaged();
                MemoryStream MSMemoryStream = new MemoryStream(); 
                CryptoStream MSCryptoStream = new CryptoStream(MSMemoryStream, MSEncrypt.CreateEncryptor(key, MSIVector), CryptoStreamMode.Write);

                while ((intReadXAMLByte = XAMLStream.ReadByte()) != -1)
                {
                    MSCryptoStream.WriteByte((byte)intReadXAMLByte);
                }

                XAMLStream.Close();
                MSCryptoStream.Close();

                retVal = MSMemoryStream.ToArray();
                
                return retVal;

            }
            catch
            {

                byte[] exceptRetVal = System.Text.Encoding.ASCII.GetBytes("error");
                return exceptRetVal;
            }
        }

		/// <summary>
		/// Same steps and result trimming as DecrypXAML, for an arbitrary encrypted byte buffer.
		/// </summary>
		public static byte[] DecrypStreamBytes(byte[] encryptedStreamBytes, string symmetricKey)
		{

			try
			{
				//
				// get bytes from strings
				//
				Byte[] retVal = null;

				Byte[] key = System.Text.Encoding.ASCII.GetBytes(useIndividualSymmetricKey ? symmetricKey : imageKey);

				Byte[] MSIVector = System.Text.Encoding.ASCII.GetBytes(imageInitVector);

				RijndaelManaged MSEncrypt = new RijndaelManaged();
				MemoryStream MSMemoryStream = new MemoryStream(encryptedStreamBytes);

				CryptoStream MSCryptoStream = new CryptoStream(MSMemoryStream, MSEncrypt.CreateDecryptor(key, MSIVector), CryptoStreamMode.Read);

				retVal = new byte[encryptedStreamBytes.Length];
				int arrSize = MSCryptoStream.Read(retVal, 0, retVal.Length);

				MSCryptoStream.Close();

				byte[] destByteRet = new byte[arrSize];
				for (int i = 0; i < arrSize; ++i)
					destByteRet[i] = retVal[i];

				return destByteRet;
			}

			catch
			{
				byte[] exceptRetVal = System.Text.Encoding.ASCII.GetBytes("error");
				return exceptRetVal;
			}
		}


		/// <summary>
		/// Decrypts a whole stream into a new MemoryStream positioned at 0; failure instead yields
		/// a stream over the "error" bytes.
		/// </summary>
		public static Stream DecrypStream(Stream encryptedStream, string symmetricKey)
		{

			try
			{
				//
				// get bytes from strings
				//
				Byte[] key = System.Text.Encoding.ASCII.GetBytes(useIndividualSymmetricKey ? symmetricKey : imageKey);

				Byte[] MSIVector = System.Text.Encoding.ASCII.GetBytes(imageInitVector);

				// Rewinds to the start, so the caller's position is ignored. The stream must be
				// seekable for Position and Length to work.
				encryptedStream.Position = 0;
				RijndaelManaged MSEncrypt = new RijndaelManaged();

				CryptoStream MSCryptoStream = new CryptoStream(encryptedStream, MSEncrypt.CreateDecryptor(key, MSIVector), CryptoStreamMode.Read);

				byte[] retVal = new byte[encryptedStream.Length];
				int arrSize = MSCryptoStream.Read(retVal, 0, retVal.Length);

				// Closing the CryptoStream also closes encryptedStream, so the caller cannot reuse
				// it.
				MSCryptoStream.Close();

				byte[] destByteRet = new byte[arrSize];
				for (int i = 0; i < arrSize; ++i)
					destByteRet[i] = retVal[i];

				MemoryStream ret = new MemoryStream(destByteRet);
				return ret;
			}

			catch
			{
				byte[] exceptRetVal = System.Text.Encoding.ASCII.GetBytes("error");
				MemoryStream ret = new MemoryStream(exceptRetVal);
				return ret;
			}
		}

        #endregion

    }
}
