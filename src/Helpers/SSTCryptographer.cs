using System;
using System.Text;

namespace ZalriTix.Helpers
{
    /// <summary>
    /// Converts between text and a hex string of its UTF-16 bytes.
    /// </summary>
    public class SSTCryptographer
    {
        private string _key;
        public SSTCryptographer()
        {

        }
        public string Key
        {
            set { this._key = value; }
        }
        //To Encrypt input String
        public string Encrypt(string strToEncrypt)
        {
            try
            {
                // Any failure returns an empty string.
                return Encrypt(strToEncrypt, _key);
            }
            catch
            {
                return string.Empty;
            }
        }
        //To Decrypt input string
        public string Decrypt(string strEncrypted)
        {
            try
            {
                return Decrypt(strEncrypted, _key);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// THIS FUNCTION ENCRYPTS THE INPUT STRING 
        /// IT TAKES INPUT STRING & AN ENCRYPTION KEY AS INPUT PARAMETER 
        /// </summary>
        /// <param name="strToEncrypt">STRING THAT NEEDS TO BE ENCRIPTED</param>
        /// <param name="strKey">ENCRYPTION KEY</param>        
        /// <returns>ENCYPTED STRING</returns>
        public string Encrypt(string strToEncrypt, string strKey)
        {
            try
            {
                // Each UTF-16 code unit becomes two bytes, low byte first; for example "A" gives
                // 0x41, 0x00, written "4100".
                var buffer = Encoding.Unicode.GetBytes(strToEncrypt);
                var sb = new StringBuilder(buffer.Length * 2);
                foreach (var b in buffer)
                {
                    // X2 writes every byte as two uppercase hex digits, so the output length is
                    // four times the character count.
                    sb.AppendFormat("{0:X2}", b);
                }
                return sb.ToString();

            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// THIS FUNCTION DECRYPTS THE PASSED STRING 
        /// IT TAKES ENCRYPTED STRING AND DECRYPTION KEY AS INPUT
        /// </summary>
        /// <param name="strEncrypted">INPUT STRING WHICH REQUIRED DECRYPTION</param>
        /// <param name="strKey">DECRYPTION KEY</param>
        /// <returns>DECRYPTED STRING</returns>
        public string Decrypt(string strEncrypted, string strKey)
        {
            try
            {
                //Get the length of string
                var len = strEncrypted.Length;

                //Convert string to byte
                var bytes = new byte[len / 2];
                // An odd length makes the last Substring throw; non-hex digits or null input also
                // throw, and all return an empty string.
                for (var i = 0; i < len; i += 2)
                {
                    bytes[i / 2] = Convert.ToByte(strEncrypted.Substring(i, 2), 16);
                }
                // Reads the bytes back as UTF-16, so "4100" gives "A".
                return Encoding.Unicode.GetString(bytes, 0, bytes.Length);
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
