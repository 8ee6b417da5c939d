using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace EncDec
{
	/// <summary>
	/// Encrypts and decrypts the strings the station service and the console keep in the registry and in files:
	/// a key of keySize bits derived from the pass phrase and salt (hash algorithm, iterations),
	/// Rijndael in CBC mode with the 16-character init vector, the cipher text as Base64.
	/// </summary>
	public class EncDec
	{
		public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			byte[] plainTextBytes=Encoding.UTF8.GetBytes(plainText);
			using(ICryptoTransform encryptor=CreateCipher(passPhrase,saltValue,hashAlgorithm,passwordIterations,initVector,keySize).CreateEncryptor())
			using(MemoryStream memoryStream=new MemoryStream())
			{
				using(CryptoStream cryptoStream=new CryptoStream(memoryStream,encryptor,CryptoStreamMode.Write))
				{
					cryptoStream.Write(plainTextBytes,0,plainTextBytes.Length);
					cryptoStream.FlushFinalBlock();
				}
				return Convert.ToBase64String(memoryStream.ToArray());
			}
		}

		public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			byte[] cipherTextBytes=Convert.FromBase64String(cipherText);
			using(ICryptoTransform decryptor=CreateCipher(passPhrase,saltValue,hashAlgorithm,passwordIterations,initVector,keySize).CreateDecryptor())
			using(MemoryStream memoryStream=new MemoryStream(cipherTextBytes))
			using(CryptoStream cryptoStream=new CryptoStream(memoryStream,decryptor,CryptoStreamMode.Read))
			using(MemoryStream plain=new MemoryStream())
			{
				cryptoStream.CopyTo(plain);
				return Encoding.UTF8.GetString(plain.ToArray());
			}
		}

		private static RijndaelManaged CreateCipher(string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			PasswordDeriveBytes password=new PasswordDeriveBytes(passPhrase,Encoding.ASCII.GetBytes(saltValue),hashAlgorithm,passwordIterations);
			RijndaelManaged symmetricKey=new RijndaelManaged();
			symmetricKey.Mode=CipherMode.CBC;
			symmetricKey.Key=password.GetBytes(keySize/8);
			symmetricKey.IV=Encoding.ASCII.GetBytes(initVector);
			return symmetricKey;
		}
	}
}
