namespace SimStore.SimStore2020
{
    /// <summary>
    /// The Visual C++ runtime packages that DependencyChecker looks for.
    /// </summary>
    public enum RedistributablePackageVersion
    {
        VC2015to2019x86,
        VC2015to2019x64,
        VC2017x86,
        VC2017x64,
        VC2015x86,
        VC2015x64
    }

    public enum SyncErrorID
    {
        Not_Logged_In,
        Failed_to_sync_collection,
        Failed_to_download_file,
        File_checksum_mismatch
    }

    public interface ILicenseChecker
    {
        bool IsLicenseValid(string file);
    }

    public delegate void SigningInProgressEventHandler(object sender, SigningInProgressEvntArgs e);

    public class SigningInProgressEvntArgs : System.EventArgs
    {
        public bool isInProgress { get; set; }
        public string UserName { get; set; }
        public string EmailID { get; set; }
    }
}

namespace SimStore.SimStore2020.ViewModels
{
    /// <summary>
    /// Raised when the sign-in has ended and the window may close.
    /// </summary>
    public delegate void ProcessEndDelegate();
}
