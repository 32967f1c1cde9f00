/*
 * Collects certificates from the personal (My) store that have a private key, optionally dropping
 * any that fail the Verify chain check. The one-argument overload uses the current user's store.
 * The store is opened read-only and closed after copying matches into a new collection.
 */
using System.Security.Cryptography.X509Certificates;

namespace CommonLib.util
{
    public class CryptUtils
    {
        public static X509Certificate2Collection getCertsWithPrivateKey(bool validOnly)
        {
            return getCertsWithPrivateKey(StoreLocation.CurrentUser, validOnly);
        }
        public static X509Certificate2Collection getCertsWithPrivateKey(StoreLocation storeLocation, bool validOnly)
        {
            X509Certificate2Collection ret = new X509Certificate2Collection();
            X509Store localStore = new X509Store(StoreName.My, storeLocation);
            localStore.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 x509 in localStore.Certificates)
            {
                if (!x509.HasPrivateKey)
                {
                    continue;
                }
                if (validOnly && !x509.Verify())
                {
                    continue;
                }
                ret.Add(x509);
            }
            localStore.Close();
            return ret;
        }
    }
}
