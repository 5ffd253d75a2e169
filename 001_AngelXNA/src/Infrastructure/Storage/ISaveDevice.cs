/*
 * Declares storage addressed by container and file name. Save, Load and Copy take a FileAction, a
 * delegate that receives a Stream and a user data object; Delete, FileExists and GetFiles take
 * none. IsReady and FreeSpace are read-only. The save, load and delete completion delegates share
 * FileActionCompletedEventArgs.
 */
using System.IO;

namespace AngelXNA.Infrastructure.Storage
{	
	public delegate void FileAction(Stream stream, object userData);
	public delegate void GetFilesCompletedEventHandler(object sender, GetFilesCompletedEventArgs args);
	public delegate void SaveCompletedEventHandler(object sender, FileActionCompletedEventArgs args);
	public delegate void LoadCompletedEventHandler(object sender, FileActionCompletedEventArgs args);
	public delegate void DeleteCompletedEventHandler(object sender, FileActionCompletedEventArgs args);
	public delegate void FileExistsCompletedEventHandler(object sender, FileExistsCompletedEventArgs args);

	public interface ISaveDevice
	{
		bool IsReady { get; }
		long FreeSpace { get; }
        
		void Save(string containerName, string fileName, FileAction saveAction, object userState);
		void Load(string containerName, string fileName, FileAction loadAction, object userState);		
        
		void Delete(string containerName, string fileName);

        bool FileExists(string containerName, string fileName);
		string[] GetFiles(string containerName);
		/// <summary>
		/// This overload of GetFiles also takes a pattern string.
		/// </summary>
		string[] GetFiles(string containerName, string pattern);
		
        void Copy(string containerName, string fromFileName, string toFileName, FileAction loadAction);
	}	
}
