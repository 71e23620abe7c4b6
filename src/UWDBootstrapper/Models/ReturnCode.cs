namespace BootstrapperUX.Models
{
    public enum ReturnCode
    {
        SUCCESS = 0,
        FAILED = 1603,
        FILE_SIG_VERIFICATION_ERROR = 1625
    }

    public enum InstallBundleResult
    {
        NONE,
        FAILED,
        EXIT_APP
    }
}
