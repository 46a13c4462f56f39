/*
 * Stores the online password and a license-check record in PlayerPrefs as Base64 text of
 * RSA-encrypted UTF-8 bytes. Every call builds a provider over the same named key container. The
 * key pair kept in that container is what lets a later run decrypt what an earlier run wrote.
 * SetLicenseCheck and GetLicenseCheck share the license:machine:ticks layout.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Mibelia
{
    public class Crypto : MonoBehaviour
    {
        readonly string passwordKey = "MibevikOnlinePlayerPassword";
        readonly string licenseCheckKey = "MibevikLicenseCheck";

        /// <summary>
        /// An empty stored value means no password. Otherwise the text is Base64-decoded and
        /// decrypted with OAEP padding (the true argument), which throws if the key or data do not
        /// match.
        /// </summary>
        public void GetPassword(out String pw)
        {
            if (PlayerPrefs.GetString(passwordKey) == "")
            {
                pw = "";
                return;
            }

            RSACryptoServiceProvider rsa = GetCryptoProvider();

            char[] decryptedText = Encoding.UTF8.GetString(rsa.Decrypt(System.Convert.FromBase64String(PlayerPrefs.GetString(passwordKey)), true)).ToCharArray();

            pw = new string(decryptedText);
        }

        public void SetPassword(string pw)
        {
            RSACryptoServiceProvider rsa = GetCryptoProvider();

            byte[] encryptedText = rsa.Encrypt(Encoding.UTF8.GetBytes(pw), true);

            PlayerPrefs.SetString(passwordKey, Convert.ToBase64String(encryptedText));
        }

        public void ClearPassword()
        {
            PlayerPrefs.SetString(passwordKey, "");
        }

        /// <summary>
        /// Records the current UTC time in ticks, bound to a license and a machine id.
        /// </summary>
        public void SetLicenseCheck(string license, string machine)
        {
            RSACryptoServiceProvider rsa = this.GetCryptoProvider();
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(license);
            stringBuilder.Append(':');
            stringBuilder.Append(machine);
            stringBuilder.Append(':');
            stringBuilder.Append(DateTime.UtcNow.Ticks.ToString());
            byte[] bytes = rsa.Encrypt(Encoding.UTF8.GetBytes(stringBuilder.ToString()), true);
            PlayerPrefs.SetString(this.licenseCheckKey, Convert.ToBase64String(bytes));
        }

        /// <summary>
        /// Returns DateTime.MinValue in four cases: any stored value is empty, the decrypted text
        /// does not split into exactly three parts, the license or machine id differs from the
        /// saved ones, or the ticks do not parse. A license or id containing ':' therefore never
        /// matches.
        /// </summary>
        public DateTime GetLicenseCheck()
        {
            RSACryptoServiceProvider rsa = this.GetCryptoProvider();
            string machineId = PlayerPrefs.GetString("MibevikMachineId", "");
            string license = PlayerPrefs.GetString("MibevikOnlineLicense", "");
            string storedCheck = PlayerPrefs.GetString(this.licenseCheckKey, "");
            DateTime result;
            result = new DateTime(DateTime.MinValue.Ticks);
            if (storedCheck == "" || license == "" || machineId == "")
            {
                return result;
            }

            string[] array = Encoding.UTF8.GetString(rsa.Decrypt(System.Convert.FromBase64String(PlayerPrefs.GetString(this.licenseCheckKey)), true)).Split(':', StringSplitOptions.None);
            if (array == null || array.Length != 3)
            {
                return result;
            }


            if (array[0] == license && array[1] == machineId)
            {
                long num = 0L;
                if (long.TryParse(array[2], out num))
                {
                    return new DateTime(num);
                }
            }
            return result;
        }

        /// <summary>
        /// Naming a key container makes the provider load that container's key pair, creating and
        /// storing one on first use.
        /// </summary>
        RSACryptoServiceProvider GetCryptoProvider()
        {
            CspParameters cspParameters = new CspParameters();
            cspParameters.KeyContainerName = "thisisreallynotOptimal...8478";

            return new RSACryptoServiceProvider(cspParameters);
        }
    }
}
