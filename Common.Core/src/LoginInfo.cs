/*
 * Result of a login attempt: a success flag, the user's identity and ticket, failure text,
 * password-change and temporary-password prompts, and a stored password credential.
 */
using Common.Core.WebService;

namespace Common.Core
{
    public class LoginInfo
    {
        public bool Success { get; set; }
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Ticket { get; set; }
        public string FailReason { get; set; }
        public bool NeedChangePassword { get; set; }
        public bool TempPasswordRequired { get; set; }
        public string TempPasswordMessage { get; set; }
        public PasswordCredential MemoryPassword { get; set; }
    }
}
