namespace AngelXNA.Infrastructure.Storage
{
    /// <summary>
    /// A save device that can also save in the background; IsBusy stays true until every
    /// started save has finished.
    /// </summary>
    public interface IAsyncSaveDevice : ISaveDevice
    {
        bool IsBusy { get; }

        void SaveAsync(string containerName, string fileName, FileAction saveAction, object userState);
    }
}
