/*
 * Encrypts outgoing byte streams with AES under a key generated when the object is built. The
 * constructor fills 16 key bytes from AlphaNumericRandom and exposes the same bytes as the Key
 * string. It also prepares one encryptor that every Encrypt call reuses. Dispose clears that
 * encryptor and disposes the AES object, so Encrypt needs an undisposed instance.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace aries.extension
{
    /// <summary>
    /// AESによる暗号化
    /// </summary>
    public class NetworkCipher : System.IDisposable
    {
        /// <summary>
        /// 暗号化キー（128）
        /// </summary>
        readonly byte[] _keyBuf = new byte[16];
        /// <summary>
        /// IV（128）
        /// </summary>
        readonly byte[] _ivBuf;

        // 以下の3つが共通鍵暗号
        readonly string _key;
        Aes _aesAlg;
        ICryptoTransform _encryptor;

        public string Key
        {
            get
            {
                return _key;
            }
        }

        public NetworkCipher()
        {
            // 16バイトの乱数な英数文字列からなるキー
            AlphaNumericRandom chars = new AlphaNumericRandom();
            for (int i = 0; i < _keyBuf.Length; i++)
            {
                _keyBuf[i] = chars.Next();
            }
            // _key is the UTF-8 decoding of the same 16 bytes, so Key and the AES key stay in step
            // only while every byte is ASCII.
            _key = Encoding.UTF8.GetString(_keyBuf);

            // IV
            _ivBuf = new byte[_keyBuf.Length];

            // 暗号オブジェクトの作成
            _aesAlg = Aes.Create();
            // 共通鍵暗号化方式に渡すキー
            _aesAlg.Key = _keyBuf;
            // 初期化ベクター
            _aesAlg.IV = _ivBuf;
            // 暗号利用モード
            _aesAlg.Mode = CipherMode.ECB;
            // パディング
            _aesAlg.Padding = PaddingMode.PKCS7;
            // エンコーダオブジェクトの作成
            _encryptor = _aesAlg.CreateEncryptor(_aesAlg.Key, _aesAlg.IV);
        }

        /// <summary>
        /// 暗号化
        /// </summary>
        /// <param name="orgBuffer"></param>
        /// <returns></returns>
        public MemoryStream Encrypt(MemoryStream orgBuffer)
        {
            // The CryptoStream must be disposed before outputStream is read, because disposal
            // writes the final PKCS7-padded block; for example, 20 input bytes become 32 output
            // bytes.
            using (MemoryStream outputStream = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(outputStream, _encryptor, CryptoStreamMode.Write))
                {
                    // GetBuffer returns the whole backing array, which can be longer than the
                    // data, so only Length bytes are written. It throws if orgBuffer's buffer is
                    // not publicly visible.
                    byte[] buf = orgBuffer.GetBuffer();
                    csEncrypt.Write(buf, 0, (int)orgBuffer.Length);
                }
                
                // A new stream is returned because outputStream is disposed on exit. Its position
                // is left at the end, so callers must rewind before reading.
                var ms = new MemoryStream();
                var bytes = outputStream.ToArray();
                ms.Write(bytes, 0, bytes.Length);

                return ms;
            }
        }

        public void Dispose()
        {
            this._encryptor = null;
            try
            {
                if (this._aesAlg != null)
                {
                    this._aesAlg.Dispose();
                    this._aesAlg = null;
                }
            }
            catch
            {
            }
        }
    }
}
