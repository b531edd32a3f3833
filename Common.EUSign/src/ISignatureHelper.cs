/*
 * Platform hook that supplies the home directory used by the signature library.
 */
using Common.EUSign.Helpers;
using Newtonsoft.Json;

namespace Common.EUSign
{
    public interface ISignatureHelper
    {        
        string GetSignatureHomeDirectory();
    }
}
