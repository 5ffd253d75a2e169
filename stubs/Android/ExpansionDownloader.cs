// Stands in for the Android APK expansion file downloader library (namespace ExpansionDownloader):
// the download states its callers switch on. Nothing is downloaded here.
namespace ExpansionDownloader
{
    public enum DownloaderState
    {
        FailedUnlicensed = 15,
        FailedFetchingUrl = 16,
        FailedSdCardFull = 17,
        Failed = 19,
    }
}
