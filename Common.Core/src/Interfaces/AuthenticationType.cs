/*
 * Sign-in methods whose explicit numbers are passed as ints to the login calls.
 */
namespace Common.Core.Interfaces
{
    public enum AuthenticationType
    {
        Password = 0,
        Sms = 1,
        Email = 2,
        Qr = 3,
        Google = 4,
        Facebook = 5,
        Signature = 6
    }
}
