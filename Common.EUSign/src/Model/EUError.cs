/*
 * Failure kinds for signing, verifying, reading keys and starting the secure client.
 */
using Newtonsoft.Json;

namespace Common.EUSign.Model
{
    public enum EUError
    {
        SignError,
        VerifyError,
        ReadKeyError,
        CantStartSCClient
    }   
}
