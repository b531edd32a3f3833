/*
 * Fetches user parameters for a login through MP.USERPARAM and keeps each result in a static
 * in-memory cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Core.Model;

namespace Common.Core.Repository
{
    public static class UserRepository
    {
        /// <summary>
        /// Entries are never removed, so a login's parameters stay fixed for the life of the
        /// process.
        /// </summary>
        private static readonly Dictionary<string, UserParameters> _cache = new Dictionary<string, UserParameters>();

        public static async Task<UserParameters> GetUserParameters(string login)
        {
            UserParameters up;
            if (_cache.TryGetValue(login, out up))
            {
                return up;
            }
            up = await WebServiceHelper.Execute<UserParameters>("MP.USERPARAM", new { LOGIN = login });
            // Whatever Execute returns is cached, including null, so a later call for the same
            // login never refetches.
            _cache[login] = up;
            return up;
        }
    }
}
