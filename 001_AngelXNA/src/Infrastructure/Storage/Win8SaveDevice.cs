/*
 * Keeps game save files in the app's local folder, under a "SavedGames" subpath named after the
 * game, and offers both event-driven async operations and blocking synchronous ones. Every file
 * name is joined to RootDirectory, and containerName is accepted but not used in any path. The
 * async save, load, delete and exists methods await Windows Runtime storage calls and report their
 * outcome, including any exception, through the matching completed event. The synchronous methods
 * turn Windows Runtime operations into Tasks and block on them with Wait. Their exceptions mostly
 * reach the caller, except where a helper swallows them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;
using Windows.Storage;
using Windows.Storage.Streams;              // For output stream
using System.Runtime.InteropServices;
using AngelXNA.UI;
using Path = Microsoft.Xna.Framework.Storage.Path;
using Directory = Microsoft.Xna.Framework.Storage.Directory;

namespace AngelXNA.Infrastructure.Storage
{
    public class Win8SaveDevice : IAsyncSaveDevice, ISaveDevice
    {
        // Windows/Xbox one
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetDiskFreeSpaceEx(string dirName, ref ulong freeBytesAvail, ref ulong totalBytes, ref ulong totalFreeBytes);

        /// <summary>
        /// Set once by the constructor. Every path below is built from it, and GetFiles uses its
        /// length to make returned names relative, so it must stay unchanged between calls.
        /// </summary>
        public string RootDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// Fixed values with no tracking: the device always reports itself idle and ready, whatever
        /// operations are running.
        /// </summary>
        public bool IsBusy
        {
            get { return false; }
        }

        public bool IsReady
        {
            get { return true; }
        }

        // GetFreeSpace is a method -- it could block and take a while. This reports as much as it can.
        public long FreeSpace
        {
            // Returns the smaller of the free bytes and 10,000,000. With 3,000,000 bytes free it
            // returns 3,000,000, and with 50 GB free it returns 10,000,000.
            get
            {
                // Starting at the cap means that if the native call throws, the cap is reported
                // unchanged.
                ulong totalLocalFree = 10000000;
                ulong QuotaAvailable = 0;
                ulong Quota = 0;        // Win8 doesn't have quota control

                try
                {
                    // Only the first out value, the free bytes available to the caller, is read
                    // afterwards. The other two are filled by position but never used.
                    Win8SaveDevice.GetDiskFreeSpaceEx(Windows.Storage.ApplicationData.Current.LocalFolder.Path, ref totalLocalFree, ref QuotaAvailable, ref Quota);
                }
                catch(Exception e)
                {
                    // A failure is only logged, so the property never throws.
                    AngelXNA.Net.WebRequester.LogException(e);
                }

                if(totalLocalFree < 10000000)
                    return (long) totalLocalFree;

                return 10000000;
            }
        }

        // For saving
        public event SaveCompletedEventHandler SaveCompleted;

        // For loading
        public event LoadCompletedEventHandler LoadCompleted;

        // For deleting files
        public event DeleteCompletedEventHandler DeleteCompleted;

        // For checking if files exist
        public event FileExistsCompletedEventHandler FileExistsCompleted;

        // For getting a list of files
        public event GetFilesCompletedEventHandler GetFilesCompleted;

        public Win8SaveDevice( string gameName )
        {
            // For gameName "Foo" this gives "SavedGames" joined with "Foo", relative to the local
            // folder.
            RootDirectory = Path.Combine("SavedGames", gameName );
        }


        /// <summary>
        /// The method is async void, so callers cannot await it. Completion is known only through
        /// SaveCompleted. The save icon is switched on for the whole attempt and off after the
        /// try/catch.
        /// </summary>
        public async void SaveAsync( string containerName, string fileName, FileAction saveAction, Object userState )
        {
            SaveAsyncIcon.Instance.IsActive = true;
            try
            {
                string path = Path.Combine(RootDirectory, fileName);
                StorageFolder folder = ApplicationData.Current.LocalFolder;

                // ReplaceExisting discards any earlier file of that name, so a null saveAction
                // still leaves an empty file behind.
                StorageFile file = await folder.CreateFileAsync(path, CreationCollisionOption.ReplaceExisting);

                IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.ReadWrite);

                if(saveAction != null)
                {
                    // Writing goes through an output stream taken at offset 0, wrapped as a .NET
                    // Stream for saveAction.
                    IOutputStream outputStream = stream.GetOutputStreamAt(0);

                    stream.Dispose();

                    Stream s = outputStream.AsStreamForWrite();
                    saveAction(s, userState);
                    // Flush pushes any bytes held by the Stream wrapper into outputStream before
                    // that stream is disposed.
                    s.Flush();
                    outputStream.Dispose();
                }

                // error is to damn lazy to separate out from save action
                if(SaveCompleted != null)
                    SaveCompleted(this, new FileActionCompletedEventArgs(null, userState));

                stream.Dispose();
            }
            catch(Exception err)
            {
                // Failures from creating or opening the file, or thrown by saveAction, arrive here
                // and are passed to SaveCompleted as the error.
                if(SaveCompleted != null)
                    SaveCompleted(this, new FileActionCompletedEventArgs(err, userState));
            }
            SaveAsyncIcon.Instance.IsActive = false;
        }

        /// <summary>
        /// Reads the whole file into memory and closes it before loadAction runs. The callback
        /// therefore gets a seekable MemoryStream over the complete contents. A missing file makes
        /// GetFileAsync throw, and LoadCompleted then receives that exception.
        /// </summary>
        public async void LoadAsync( string containerName, string fileName, FileAction loadAction, Object userState )
        {
            try
            {
                string path = Path.Combine(RootDirectory, fileName);
                StorageFolder folder = ApplicationData.Current.LocalFolder;

                StorageFile file = await folder.GetFileAsync(path);

                IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read);
                DataReader dread = new DataReader(stream.GetInputStreamAt(0));
                // The reader must load the bytes before ReadBytes can take them. The size is the
                // file's full length.
                await dread.LoadAsync((uint)stream.Size);

                // The array is sized to the file length, so ReadBytes fills it completely from the
                // loaded bytes.
                byte[] data = new byte[stream.Size];
                dread.ReadBytes(data);
                dread.Dispose();

                stream.Dispose();

                Stream loadStream = new MemoryStream( data, 0, data.Length );
                
                if(loadAction != null)
                    loadAction(loadStream, userState);

                if(LoadCompleted != null)
                    LoadCompleted(this, new FileActionCompletedEventArgs(null, userState));

                // The stream is disposed after LoadCompleted is raised, so loadAction must not
                // keep it for later use.
                loadStream.Dispose();
            }
            catch(Exception err)
            {
                if(LoadCompleted != null)
                    LoadCompleted(this, new FileActionCompletedEventArgs(err, userState));
            }
        }

        // Deletes a file with the given name.
        // containerName is an arbitary string, perhaps a directory name.
        // fileName is an arbitary file name.
        public async void DeleteAsync( string containerName, string fileName, Object userState )
        {
            // A missing file throws from GetFileAsync, so DeleteCompleted reports that exception
            // instead of a silent success.
            try
            {
                string path = Path.Combine(RootDirectory, fileName);
                StorageFolder folder = ApplicationData.Current.LocalFolder;

                StorageFile file = await folder.GetFileAsync(path);
                await file.DeleteAsync();

                if(DeleteCompleted != null)
                    DeleteCompleted(this, new FileActionCompletedEventArgs(null, userState));
            }
            catch(Exception err)
            {
                if(DeleteCompleted != null)
                    DeleteCompleted(this, new FileActionCompletedEventArgs(err, userState));
            }
        }

        public async void FileExistsAsync( string containerName, string fileName, Object userState )
        {
            // Existence is tested by fetching the file. A missing file surfaces as an exception,
            // which the catch reports as false together with that error. Callers should read the
            // exists flag, not treat a non-null error as a device failure.
            try
            {
                string path = Path.Combine(RootDirectory, fileName);
                StorageFolder folder = ApplicationData.Current.LocalFolder;

                StorageFile file = await folder.GetFileAsync(path);

                if(FileExistsCompleted != null)
                    FileExistsCompleted(this, new FileExistsCompletedEventArgs(null, file != null, userState));
            }
            catch (Exception err)
            {
                if (FileExistsCompleted != null)
                    FileExistsCompleted(this, new FileExistsCompletedEventArgs(err, false, userState));
            }

        }

        // Gets all the files in a region.
        // containerName is an arbitrary string, perhaps a directory name.
        public async void GetFilesAsync( string containerName, Object userState )
        {
            IReadOnlyList<StorageFile> files = await ApplicationData.Current.LocalFolder.GetFilesAsync();
        }

        public void GetFilesAsync( string containerName, string pattern, Object userState )
        {
        }

        /// <summary>
        /// A single static 1024-byte scratch buffer shared by all instances. Copy reads into it and
        /// writes out of it.
        /// </summary>
        internal static byte[] s_copyBuf = new byte[1024];

        private static Stream OpenRead( string path )
        {
            // Wraps the two-argument overload and throws the length away.
            int length;

            return OpenRead(path, out length);
        }

        /// <summary>
        /// Blocks on the Windows Runtime operations through AsTask and Wait. A missing file makes
        /// the wait fail with the task's exception, which goes to the caller. Length is the file
        /// size cast to int. The caller owns the returned read stream, which starts at offset 0;
        /// Load and Copy dispose it with using.
        /// </summary>
        private static Stream OpenRead( string path, out int length )
        {
            length = 0;

            StorageFolder folder = ApplicationData.Current.LocalFolder;
            
            Task<StorageFile> getFileTask = folder.GetFileAsync(path).AsTask();
            
            // Wait is skipped when the task has already finished. Result returns immediately
            // either way.
            if(!getFileTask.IsCompleted)
                getFileTask.Wait();

            StorageFile file = getFileTask.Result;

            Task<IRandomAccessStream> openTask = null;

            openTask = file.OpenAsync(FileAccessMode.Read).AsTask();

            if(!openTask.IsCompleted)
                openTask.Wait();

            IRandomAccessStream stream = openTask.Result;

            IInputStream iStream = stream.GetInputStreamAt(0);

            length = (int) stream.Size;

            Stream result = iStream.AsStreamForRead();

            stream.Dispose();

            return result;
        }

        /// <summary>
        /// Creates or replaces the file and returns a write stream at offset 0, blocking the same
        /// way as OpenRead. Save and Copy dispose the result with using.
        /// </summary>
        private static Stream OpenWrite( string path )
        {
            StorageFolder folder = ApplicationData.Current.LocalFolder;

            Task<StorageFile> createTask = folder.CreateFileAsync(path, CreationCollisionOption.ReplaceExisting).AsTask();

            if(!createTask.IsCompleted)
                createTask.Wait();

            StorageFile file = createTask.Result;

            Task<IRandomAccessStream> openTask = null;

            openTask = file.OpenAsync(FileAccessMode.ReadWrite).AsTask();

            if(!openTask.IsCompleted)
                openTask.Wait();

            IRandomAccessStream stream = openTask.Result;

            IOutputStream oStream = stream.GetOutputStreamAt(0);

            Stream result = oStream.AsStreamForWrite();

            stream.Dispose();

            return result;
        }

        /// <summary>
        /// Any failure, such as a missing file or an invalid path, yields false instead of an
        /// exception. A faulted task makes Wait throw, and the catch handles it.
        /// </summary>
        private static bool FileExists( string path )
        {
            StorageFolder folder = ApplicationData.Current.LocalFolder;

            try
            {
                Task<StorageFile> getFileTask = folder.GetFileAsync(path).AsTask();

                if(!getFileTask.IsCompleted)
                    getFileTask.Wait();

                return getFileTask.IsFaulted == false && getFileTask.Result != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// OpenIfExists makes an existing folder a no-op. All exceptions are swallowed, so a failed
        /// creation only shows up later when the file itself is opened.
        /// </summary>
        private static void DirectoryCreate( string path )
        {
            StorageFolder folder = ApplicationData.Current.LocalFolder;

            try
            {
                Task<StorageFolder> createTask = folder.CreateFolderAsync(path, CreationCollisionOption.OpenIfExists).AsTask();

                if(!createTask.IsCompleted)
                    createTask.Wait();
            }
            catch
            {
            }
        }



        #region Synchronous Sons of Bitches (SOB)
        // Gets a stream to save with that belongs to a file with the given name.
        // containerName is an arbitary string, perhaps a directory name.
        // fileName is an arbitary file name.
        public void Save( string containerName, string fileName, FileAction saveAction, Object userState )
        {
    
            // For fileName "slots/a.sav" the "slots" folder under RootDirectory is created first.
            // A bare name like "a.sav" skips this step. Unlike SaveAsync, exceptions here go to
            // the caller and no event is raised.
            string directory = Path.GetDirectoryName(fileName);
            if(!string.IsNullOrEmpty(directory))
            {
                DirectoryCreate(RootDirectory + Path.DirectorySeparatorChar + directory);
            }

            string path = Path.Combine(RootDirectory, fileName);
            using(Stream s = OpenWrite(path))
            {
                saveAction(s, userState);
            }
        }


        // Gets a stream to load with that belongs to a file with the given name.
        // containerName is an arbitary string, perhaps a directory name.
        // fileName is an arbitary file name.
        public void Load( string containerName, string fileName, FileAction loadAction, Object userState )
        {
            // Even on a read, the file's subfolder is created. OpenRead then throws if the file
            // itself is missing.
            string directory = Path.GetDirectoryName(fileName);
            if(!string.IsNullOrEmpty(directory))
            {
                DirectoryCreate(RootDirectory + Path.DirectorySeparatorChar + directory);
            }

            string path = Path.Combine(RootDirectory, fileName);

            int length = 0;

            byte[] b;
            using (Stream disk = OpenRead(path, out length))
            {
                b = new byte[length];
                // Reads repeat until the whole buffer, sized from the file's length, is filled.
                int total = 0;
                while(total < length)
                {
                    int cnt = disk.Read(b, total, length - total);
                    // A read returning zero ends the loop early and leaves the rest of the buffer
                    // as zeros. For a 100-byte file, reads of 64 and then 36 bytes bring total to
                    // 100 and end the loop normally.
                    if(cnt <= 0)
                        break;
                    total += cnt;
                }
                // loadAction gets a fresh MemoryStream over the whole buffer. It is disposed right
                // after the callback, while the file stream is closed by the using.
                MemoryStream m_s = new MemoryStream(b);
                loadAction(m_s, userState);
                m_s.Dispose();
            }
        }

        // Deletes a file with the given name.
        // containerName is an arbitary string, perhaps a directory name.
        // fileName is an arbitary file name.
        public void Delete( string containerName, string fileName )
        {
            // Deletion has two stages: a blocking Windows Runtime delete, then a second attempt if
            // the file can still be found. A missing file makes the first lookup fail inside the
            // try and FileExists return false, so Delete does nothing and does not throw.
            string path = Path.Combine( RootDirectory, fileName );

            StorageFolder folder = ApplicationData.Current.LocalFolder;
            
            try
            {
                Task<StorageFile> getFileTask = folder.GetFileAsync(path).AsTask();
            
                if(!getFileTask.IsCompleted)
                    getFileTask.Wait();

                if(!getFileTask.IsFaulted && getFileTask.Result != null)
                { 
                    // The delete is waited on here. The check below still runs and deletes the
                    // file if it is still found.
                    getFileTask.Result.DeleteAsync().AsTask().Wait();
                }
            }
            catch
            {
            }

            // The second stage uses the storage library's File.Delete with the same relative path,
            // and runs only while the file is still reported as present.
            if(FileExists(path))
                Microsoft.Xna.Framework.Storage.File.Delete(path);
        }

        // Checks if a file with the given name exists.
        // containerName is an arbitary string, perhaps a directory name.
        // fileName is an arbitary file name.
        public bool FileExists( string containerName, string fileName )
        {
            // The file name is joined to RootDirectory, and the private helper does the blocking
            // lookup.
            return FileExists( Path.Combine( RootDirectory, fileName ) );
        }

        // Gets all the files in a region.
        // containerName is an arbitrary string, perhaps a directory name.
        public string[] GetFiles( string containerName )
        {
            // Null directory and pattern mean RootDirectory itself, with every file listed.
            return GetFiles(containerName, null, null);
        }

        public string[] GetFiles( string containerName, string directory )
        {
            return GetFiles(containerName, directory, null);
        }

        public string[] GetFiles( string containerName, string directory, string pattern )
        {
            // Lists RootDirectory, or a subfolder of it when directory is given. An empty or null
            // pattern lists everything.
            string path = RootDirectory;
            if(!string.IsNullOrEmpty(directory))
            {
                path = Path.Combine(path, directory);
            }

            string[] files = string.IsNullOrEmpty(pattern) ? 
                Directory.GetFiles( path ) : Directory.GetFiles( path, pattern );

            for(int i = 0; i < files.Length; ++i)
            {
                // Each entry is cut after RootDirectory's length plus one separator character, so
                // names come back relative to RootDirectory. With a 14-character RootDirectory, an
                // entry of RootDirectory, a separator and "slots/a.sav" is cut at index 15,
                // leaving "slots/a.sav".
                files[i] = files[ i ].Substring( RootDirectory.Length + 1 );
            }

            return files;
        }

        public void Copy( string containerName, string fromFileName, string toFileName, FileAction loadAction )
        {
            // This value is overwritten on the next line, so only the destination file's folder
            // gets created.
            string directory = Path.GetDirectoryName(fromFileName);

            directory = Path.GetDirectoryName(toFileName);

            if(!string.IsNullOrEmpty(directory))
            {
                DirectoryCreate(RootDirectory + Path.DirectorySeparatorChar + directory);
            }

            // Both paths are relative to RootDirectory. The destination is replaced if it exists,
            // and a missing source throws before anything is written.
            using(Stream sFrom = OpenRead(Path.Combine(RootDirectory, fromFileName)))
            using(Stream sTo = OpenWrite(Path.Combine(RootDirectory, toFileName)))
            {
                int cnt = 0;

                // Copies through s_copyBuf until a read returns zero, and that last write of zero
                // bytes changes nothing. A 2500-byte file moves in reads of 1024, 1024 and 452
                // bytes, then a final 0 ends the loop.
                do
                {
                    cnt = sFrom.Read(s_copyBuf, 0, s_copyBuf.Length);
                    sTo.Write(s_copyBuf, 0, cnt);
                }
                while(cnt > 0);
            }
        }
        #endregion
    }
}
