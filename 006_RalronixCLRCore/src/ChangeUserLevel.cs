using System;

namespace Ralronix.CLR.Core
{
    /// <summary>
    /// Checks a password against stored salted PBKDF2 (HMAC-SHA-256) hashes before allowing a move
    /// to a higher user level.
    /// </summary>
    public class ChangeUserLevel
    {
        // PBKDF2 hashes of the upper-cased passwords, each with its own salt
        private const int c_nHashIterations = 100000;
        private static byte[] s_hshAdvancedPwd = new byte[32];
        private static byte[] s_saltAdvancedPwd = new byte[16];
        private static byte[] s_hshServicePwd = new byte[32];
        private static byte[] s_saltServicePwd = new byte[16];

        /// <summary>
        /// Basic never needs a password; Advanced and Service pass only on an exact hash match. Any
        /// other level returns false. strPassword must not be null, since ToUpper is called on it
        /// first.
        /// </summary>
        public static bool CheckChangeUserLevel( UserLevel lvlDesired, string strPassword )
        {
            // Upper-casing before hashing makes the password check case-insensitive, so "abc" and
            // "ABC" give the same hash.
            string strUpperPwd = strPassword.ToUpper();

            if( lvlDesired == UserLevel.Basic )
            {
                return true;
            }
            
            if( (lvlDesired == UserLevel.Advanced) && HashesEqual(s_hshAdvancedPwd, ComputeHash(strUpperPwd, s_saltAdvancedPwd)) )
            {
                return true;
            }
            
            if( (lvlDesired == UserLevel.Service) && HashesEqual(s_hshServicePwd, ComputeHash(strUpperPwd, s_saltServicePwd))  )
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Byte-by-byte equality with a null and length check; it returns at the first differing
        /// byte.
        /// </summary>
        private static bool HashesEqual( byte[] b1, byte[] b2 )
        {
            if( b1 == null && b2 == null )
            {
                return true;        // shouldn't happen...
            }

            if( b1 == null || b2 == null )
            {
                return false;
            }
            
            if( b1.Length != b2.Length )
            {
                return false;
            }

            for( int ii=0; ii<b1.Length; ++ii )
            {
                if( b1[ii] != b2[ii] )
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The string is encoded through a StreamWriter with its default encoding (UTF-8) before
        /// hashing, so the stored hashes must come from the same encoding of the upper-cased text,
        /// the same salt and the same iteration count.
        /// </summary>
        private static byte[] ComputeHash( string strPwd, byte[] salt )
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            System.IO.StreamWriter writer = new System.IO.StreamWriter(ms);
            writer.Write(strPwd);
            writer.Flush();

            // After Flush the stream length is the encoded byte count, so the buffer holds exactly
            // the written bytes.
            int nDataLen = (int) ms.Length;
            ms.Seek(0, System.IO.SeekOrigin.Begin);
            byte[] bData = new byte[nDataLen];
            ms.Read( bData, 0, nDataLen );
            byte[] hash = new System.Security.Cryptography.Rfc2898DeriveBytes(bData, salt, c_nHashIterations, System.Security.Cryptography.HashAlgorithmName.SHA256).GetBytes(32);

            return hash;
        }

    }
}
