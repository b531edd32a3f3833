/*
 * Gives the InitResult status constants other names. Each is a compile-time copy of the matching
 * InitResult constant, so a comparison with either name gives the same answer.
 */
namespace Common.Core.Interfaces
{
    /// <summary>
    /// Values of InitResult.Status.
    /// </summary>
    public static class ApplicationMode
    {
        public const int Ok = Model.InitResult.SUCCESS_STATUS;
        public const int NoModule = Model.InitResult.MODULE_ERROR;
        public const int ErrorSubject = Model.InitResult.PROJECT_ERROR;
        public const int UpdateAvailable = Model.InitResult.NEED_NEW_VERSION;
        public const int NewVersion = Model.InitResult.NEED_UPDATE_APP;
    }
}
