/*
 * Sends the alternative-login, temporary-password, password-recovery and signing-data requests
 * through WebServiceHelper.Execute and hands back each reply as a string-keyed dictionary. Each
 * method passes an operation-name constant and an anonymous object, and the object's property
 * names become the request parameters. Only LoginAlternative and CheckTempPasswordAlt pass
 * ExecuteParameters with IsAnonymous set. The other three leave ExecuteParameters at Execute's
 * default.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Common.Core.Repository
{
    /// <summary>
    /// Аутентификация по TOTP
    /// </summary>
    public static class AltLoginRepository
    {
        #region Public

        public static Task<Dictionary<string, object>> LoginAlternative(string id, int authType)
        {
            // The request is marked anonymous, unlike CheckTempPassword, which sends the same
            // TEMPPASSWORD parameter without the flag.
            return WebServiceHelper.Execute<Dictionary<string, object>>(LOGINALTERNATIVE,
                new
                {
                    ID = id,
                    AUTH_TYPE = authType
                } ,new ExecuteParameters {IsAnonymous = true});
        }

        //альтернативный вход password
        public static Task<Dictionary<string, object>> CheckTempPasswordAlt(string pass, string ticket)
        {
            // This call also sends a TICKET alongside the temporary password, which the
            // non-anonymous CheckTempPassword does not.
            return WebServiceHelper.Execute<Dictionary<string, object>>(CHECKTEMPPASSALT ,new
                {
                    TEMPPASSWORD = pass,
                    TICKET = ticket
                }, new ExecuteParameters { IsAnonymous = true });
        }

        //password
        public static Task<Dictionary<string, object>> CheckTempPassword(string pass)
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>(CHECKTEMPPASS, new { TEMPPASSWORD = pass });
        }
        //password
        public static Task<Dictionary<string, object>> CheckPasswordRecovery()
        {
            // An empty object is sent because these operations take no parameters.
            // GetAuthDataForSign does the same.
            return WebServiceHelper.Execute<Dictionary<string, object>>(CHECKPASSRECOVERY, new object());
        }


        //подпись
        public static Task<Dictionary<string, object>> GetAuthDataForSign()
        {
            return WebServiceHelper.Execute<Dictionary<string, object>>(GETAUTHGUID, new object());
        }

        #endregion

        #region private

        private const string LOGINALTERNATIVE  = "LOGINALTERNATIVE";

        private const string CHECKTEMPPASSALT = "CHECKTEMPPASSALT";
        private const string CHECKTEMPPASS = "CHECKTEMPPASS";
        private const string CHECKPASSRECOVERY = "CHECKPASSRECOVERY";

        private const string GETAUTHGUID = "GETAUTHGUID";

        #endregion
    }
}
