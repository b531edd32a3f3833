/*
 * Result of a password change: whether it succeeded and the failure text.
 */
namespace Common.Core
{
    public class ChangePasswordInfo
    {
        public bool Success { get; set; }
        public string FailReason { get; set; }
    }
}
