/*
 * Reads the server unique ID, installed version and secret key, each through a ref parameter, with
 * a bool for success.
 */
namespace RemoteControl.MSPA
{
    using System;

    public interface IMSPAHelper
    {
        bool GetServerUniqueID(ref string serverUniqueID);

        bool GetInstalledVersion(ref Version version);

        bool GetSecretKey(ref string secretKey);
    }
}
