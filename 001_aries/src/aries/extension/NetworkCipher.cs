/*
 * Creates a fresh random 16-byte AES key for each instance and uses it to encrypt whole memory
 * streams in ECB mode with PKCS7 padding. The key bytes are exposed as a UTF-8 string through Key.
 * Dispose releases the underlying Aes object.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace aries.extension
{

    public class NetworkCipher : IDisposable
    {
        /// <summary>
        /// Sixteen bytes, so the Aes object runs with a 128-bit key.
        /// </summary>
        private readonly byte[] _keyBuf = new byte[16];

        private readonly string _key;

        private readonly byte[] _ivBuf;

        private Aes _aesAlg;

        private ICryptoTransform _encryptor;

        public string Key
        {
            get { return _key; }
        }

        public NetworkCipher()
        {
            AlphaNumericRandom rnd = new AlphaNumericRandom();
            for (int i = 0; i < _keyBuf.Length; ++i)
            {
                _keyBuf[i] = rnd.Next();
            }
            _key = System.Text.Encoding.UTF8.GetString(_keyBuf);
            _ivBuf = new byte[_keyBuf.Length];

            _aesAlg = Aes.Create();
            _aesAlg.Key = _keyBuf;
            _aesAlg.IV = _ivBuf;
            _aesAlg.Mode = CipherMode.ECB;
            _aesAlg.Padding = PaddingMode.PKCS7;

            _encryptor = _aesAlg.CreateEncryptor(_aesAlg.Key, _aesAlg.IV);
        }

        // 暗号化されたストリームを返します
        public MemoryStream Encrypt(MemoryStream orgBuffer)
        {
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, _encryptor, CryptoStreamMode.Write))
                {
                    // GetBuffer can return an array longer than the data it holds, so only Length
                    // bytes are written.
                    byte[] orgBytes = orgBuffer.GetBuffer();
                    csEncrypt.Write(orgBytes, 0, (int)orgBuffer.Length);
                }

                // Disposing the CryptoStream above flushes the final padded block, so ToArray must
                // come after it. The returned stream is left positioned at its end, so the caller
                // must rewind it before reading.
                MemoryStream encBuf = new MemoryStream();
                byte[] encBytes = msEncrypt.ToArray();
                encBuf.Write(encBytes, 0, encBytes.Length);
                return encBuf;
            }
        }

        public void Dispose()
        {
            _encryptor = null;

            try
            {
                if (_aesAlg != null)
                {
                    _aesAlg.Dispose();
                    _aesAlg = null;
                }
            }
            catch
            {
            }
        }
    }
}
