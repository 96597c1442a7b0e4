namespace TORVALIX.Security.Cryptography
{
    /// <summary>
    /// Fixed settings for activation, feedback, diagnostics and updates.
    /// </summary>
    public class LicenseVariables
    {
        /// <summary>
        /// The RSA public key, in XML form.
        /// </summary>
        public static string publicKey = "<RSAKeyValue><Modulus>vN4lcqywYA8IpbrcmIaj9jiz7CnVJbVrCPqag0/CbWdYFOYQhDIAz3XTshM1JcBfF5q3x3jd+evcnaK+1mDHeS..1561..obfus.obfusurkyjSCfdOKTJ1cv7WRG376LNUp9Hqy6k4AwV3LaZEZLUgzCZQESjYTUhPj190yxrAK6ewa2Fmm78=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Address of the activation web service.
        /// </summary>
        public static string activationUrl = "http://clickonce.licensing.example/activation/beta/";

        /// <summary>
        /// Must stay the same as the key used to write license.dat. A different key makes existing
        /// files unreadable, which ReadLicense reports as no license.
        /// </summary>
        public static string symKey = "<symmetric-license-key>";               // symmetric key for decrypting license files

        public static string feedbackUrl = "http://services.licensing.example/feedback/";
        public static string errorUrl = "http://services.licensing.example/diagnostics/new_trace.php";
        public static string updateQueryUrl = "http://services.licensing.example/update/query.php";
        /// <summary>
        /// {0} is the serial number and {1} the version.
        /// </summary>
        public static string updateDownloadUrl = "http://downloads.example/download.php?sn={0}&v={1}";

        public static string programVersion = "2.0.2080.0";
    }
}
