/*
 * Encrypts and decrypts byte arrays with Rijndael in CBC mode using a 256-bit key and 256-bit
 * blocks, and makes salted MD5 hex digests. Encrypt and Decrypt each build their own cipher from
 * the same public static key and IV strings, so data round-trips only while those strings are the
 * same for both calls. Padding is zero bytes, and Decrypt leaves them in its output.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ANovel
{
	/// <summary>
	/// AESで暗号化
	/// </summary>
	/// <description>
	/// Aes、MD5を使用して秘匿性を高めるためのクラスです。
	/// アプリ毎に初期ベクトルとキーを変更することで解析、タンパリングを防止します。
	/// 保存したファイルを提供しない場合など、ファイル改編も効果的です。
	/// セーブファイルを予め暗号化しておけばさらにタンパリングが難しくなります。
	/// </description>
	public static class ANEncryption
	{
		//初期ベクトル
		/// <summary>
		/// Aes暗号初期キー
		/// </summary>
		public static string AesInitVector = "AES_INIT_VECTOR_PLACEHOLDER_0000";
		//キー
		/// <summary>
		/// Aes暗号key
		/// </summary>
		public static string AesKey = "AES_KEY_PLACEHOLDER_000000000000";
		/// <summary>
		/// MD5ハッシュ化キー
		/// </summary>
		public static string Md5Key = "MD5_KEY_PLACEHOLDER";
		
		//ビットサイズ
		private static int BlockSize = 256;
		//キーサイズ
		private static int KeySize = 256;
		#region Aes
		/// <summary>
		/// Aesで暗号化を行います。
		/// </summary>
		/// <returns>
		/// 暗号化された配列
		/// </returns>
		/// <param name='binData'>
		/// 入力配列
		/// </param>
		public static byte[] Encrypt(byte[] binData){
			// RijndaelManaged クラスの Keyプロパティにキーを指定
			RijndaelManaged myRijndaelManaged = new RijndaelManaged();
			// Zero padding fills the last block with 0x00 bytes and records no length, so
			// decrypted output keeps those zeros at its end.
			myRijndaelManaged.Padding = PaddingMode.Zeros;
			myRijndaelManaged.Mode = CipherMode.CBC;
			// With KeySize and BlockSize both 256 bits, the UTF-8 bytes of AesKey and
			// AesInitVector must each be 32 bytes long to fit the key and the block.
			myRijndaelManaged.KeySize = KeySize;
			myRijndaelManaged.BlockSize = BlockSize;
			byte[] Key = System.Text.Encoding.UTF8.GetBytes (AesKey);
			byte[] IV = System.Text.Encoding.UTF8.GetBytes (AesInitVector);
			
			// 暗号化
			ICryptoTransform encryptor = myRijndaelManaged.CreateEncryptor(Key, IV);
			MemoryStream msEncrypt = new MemoryStream();
			CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
			
			csEncrypt.Write(binData, 0, binData.Length);
			// FlushFinalBlock pads and encrypts the last partial block; without it that block
			// would never reach the memory stream. Example: 40 input bytes come out as 64 bytes,
			// which is two 32-byte blocks.
			csEncrypt.FlushFinalBlock();
			return msEncrypt.ToArray();
		}
		
		/// <summary>
		/// Aesで復号化を行います。
		/// </summary>
		/// <returns>
		/// 元となる配列
		/// </returns>
		/// <param name='binData'>
		/// 暗号化されている配列
		/// </param>
		public static byte[] Decrypt(byte[] binData){
			// RijndaelManaged クラスの Keyプロパティにキーを指定
			RijndaelManaged myRijndaelManaged = new RijndaelManaged();
			myRijndaelManaged.Padding = PaddingMode.Zeros;
			myRijndaelManaged.Mode = CipherMode.CBC;
			myRijndaelManaged.KeySize = KeySize;
			myRijndaelManaged.BlockSize = BlockSize;
			byte[] Key = System.Text.Encoding.UTF8.GetBytes (AesKey);
			byte[] IV = System.Text.Encoding.UTF8.GetBytes (AesInitVector);

			// 復号化
			ICryptoTransform decryptor = myRijndaelManaged.CreateDecryptor(Key, IV);
			// The buffer is as long as the ciphertext, which equals the padded plaintext length,
			// so the padding zeros fill the slots past the original data.
			byte[] plainBytes = new byte[binData.Length];
			
			MemoryStream msDecrypt = new MemoryStream(binData);
			CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);  
			csDecrypt.Read(plainBytes, 0, plainBytes.Length);
			return plainBytes;
		}
		#endregion
		#region MD5
		/// <summary>
		/// キーと既存データをMD5でハッシュ化
		/// </summary>
		/// <returns>MD5キー</returns>
		/// <param name="key">Reserved01</param>
		public static string GetMD5Hash(string key)
		{
			//入力文字列をバイト配列に変換
			byte[] sourceBytes =
			 System.Text.Encoding.UTF8.GetBytes(Md5Key + key);
		
			//MD5CryptoServiceProviderオブジェクトを作成
			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		
			//ハッシュ値を計算する
			byte[] resultBytes = md5.ComputeHash(sourceBytes);

			//byte配列を16進数の文字列に変換
			System.Text.StringBuilder stringBuilder =
				new System.Text.StringBuilder();
			// Md5Key is put in front of the input before hashing, so the same key hashes
			// differently when Md5Key changes; each of the 16 hash bytes becomes two lowercase hex
			// digits ("x2" turns 10 into "0a"), giving a 32-character string.
			foreach (byte resultByte in resultBytes)
			{
				stringBuilder.Append(resultByte.ToString("x2"));
			}

			return stringBuilder.ToString();
		}
		#endregion
	}
}
