/*
 * Extension methods let an FtpClient copy, delete, download, upload, move and rename files and
 * folder trees, blocking on FluentFTP's async transfers. Public entry points read the server
 * object with GetObjectInfo and build a NetworkResource tree with ListItems, then walk it
 * recursively in the private Copy or Download. Stream transfers wait on their task; a cancelled
 * token, or an AggregateException whose inner exception is a TaskCanceledException, is rethrown as
 * OperationCanceledException. Local names pass through GetLocalPath so they stay inside their
 * target folder. The token is checked between items.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;

using FTP_Manager.Views;
using Xamarin.Forms;
using FluentFTP;
using System.Threading;
using System.Security.Authentication;

namespace FTP_Manager.Utilities
{
    public static class FtpClientExtension
    {
        /// <summary>
        /// Size threshold in bytes: 256 × 1024 × 1024 = 268,435,456. A file larger than this is
        /// copied through a temp file instead of memory. A file of exactly this size still goes
        /// through memory, since the test is strictly greater.
        /// </summary>
        private const int _memorySize = 256 * 1024 * 1024; //256 MB

        /// <summary>
        /// Joins folderPath and name, resolves both with Path.GetFullPath and requires the result
        /// to lie strictly below the folder. For folderPath "/tmp/x" and name "../y" the full path
        /// is "/tmp/y", which does not start with "/tmp/x/", so IOException is thrown. A name that
        /// resolves to the folder itself fails the length test. The unresolved joined path is
        /// returned, not the full one.
        /// </summary>
        private static string GetLocalPath(string folderPath, string name)
        {
            string localPath = folderPath + @"/" + name;

            // The trailing separator makes the prefix test match whole segments, so a sibling such
            // as "/tmp/xy" does not pass as inside "/tmp/x".
            string basePath = Path.GetFullPath(folderPath + @"/");
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(localPath);

            if (!fullPath.StartsWith(basePath, StringComparison.Ordinal) || fullPath.Length <= basePath.Length)
                throw new IOException("Invalid file name: " + name);

            return localPath;
        }

        /// <summary>
        /// Creates the Temp subfolder of the system temp path if needed, then opens the named file
        /// inside it for reading and writing. The name is checked by GetLocalPath.
        /// </summary>
        private static Stream OpenTempFile(string name)
        {
            Directory.CreateDirectory(Path.GetTempPath() + @"/Temp");

            return File.Open(GetLocalPath(Path.GetTempPath() + @"/Temp", name),
                FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }

        /// <summary>
        /// The stream is disposed first so the file is closed. Then the whole Temp folder is
        /// removed together with its contents.
        /// </summary>
        private static void CloseTempFile(Stream stream)
        {
            stream.Dispose();
            Directory.Delete(Path.GetTempPath() + @"/Temp", true);
        }

        /// <summary>
        /// Copies one remote file to filePath on the same server by downloading it and uploading
        /// the bytes again; each Wait blocks until its transfer ends. Files over _memorySize are
        /// staged in a temp file and others in a MemoryStream. The staging stream is released in
        /// finally, whether the copy succeeds, fails or is cancelled.
        /// </summary>
        private static void CopyItem(this FtpClient client, NetworkResource item, string filePath, CancellationToken token)
        {
            //Optimization for copy a big file
            if (item.Size > _memorySize)
            {
                Stream tempFile = OpenTempFile(item.Name);

                try
                {
                    client.DownloadAsync(tempFile, item.Path, 0, new Progress<FtpProgress>(), token).Wait();
                    
                    // The download leaves the stream at its end, so it is rewound here; without
                    // this the upload would read no bytes.
                    tempFile.Position = 0;

                    // FtpRemoteExists.Overwrite replaces a file already at filePath.
                    client.UploadAsync(tempFile, filePath, FtpRemoteExists.Overwrite, false, new Progress<FtpProgress>(), token).Wait();
                }
                catch (Exception e)
                {
                    // Task.Wait wraps failures in AggregateException, so cancellation shows up as
                    // its inner exception. It is rethrown as OperationCanceledException, while
                    // other errors keep their original exception.
                    if (e.InnerException is TaskCanceledException || token.IsCancellationRequested)
                        throw new OperationCanceledException();
                    else
                        throw;
                }
                finally
                {
                    CloseTempFile(tempFile);
                }
            }
            else
            {
                //Get file from FTP server and save in MemoryStream            
                MemoryStream file = new MemoryStream();
                

                try
                {                    
                    client.DownloadAsync(file, item.Path, 0, new Progress<FtpProgress>(), token).Wait();                    
                 
                    file.Position = 0;

                    //Send file in FTP server
                    client.UploadAsync(file, filePath, FtpRemoteExists.Overwrite, false, new Progress<FtpProgress>(), token).Wait();
                       
                }
                catch (Exception e)
                {
                    // Same mapping as the temp-file branch, and it also matches a
                    // TaskCanceledException thrown directly.
                    if (e is TaskCanceledException || e.InnerException is TaskCanceledException || token.IsCancellationRequested)
                        throw new OperationCanceledException();
                    else
                        throw;
                }
                finally
                {
                   file.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies a resource tree built by ListItems. A top-level file goes straight into
        /// destDirPath under its own name. For folders, sourcePath stays the same through every
        /// recursive call, so each nested item's destination is derived from its own path, from
        /// sourcePath, and from destDirPath joined with the source's name.
        /// </summary>
        private static void Copy(this FtpClient client, NetworkResource item, string sourcePath, string destDirPath, CancellationToken token)
        {
            //Check item file
            if (item.Type == NetworkResource.ResourceType.File)
            {
                //Get dest file path
                string destFilePath = NetworkResource.GetFullPath(destDirPath, item.Name);

                CopyItem(client, item, destFilePath, token);
            }
            else
            {

                //Create dest folder with relative path                
                string destPath = NetworkResource.ReplacePathSegment(item.Path, sourcePath, NetworkResource.GetFullPath(destDirPath, NetworkResource.GetName(sourcePath)));

                // The folder is created only when missing, so copying into an existing folder
                // merges into it.
                if (!client.DirectoryExists(destPath))
                    client.CreateDirectory(destPath);

                //Foreach item in source folder
                foreach (NetworkResource itemSource in item.Resources)
                {
                    // A cancel is noticed before each child, so it stops between files. A file
                    // already in transfer is stopped through the token passed to CopyItem.
                    token.ThrowIfCancellationRequested();

                    //Check item file
                    if (itemSource.Type == NetworkResource.ResourceType.File)
                    {
                        //Get dest file path
                        string destFilePath = NetworkResource.ReplacePathSegment(itemSource.Path, sourcePath, NetworkResource.GetFullPath(destDirPath, NetworkResource.GetName(sourcePath)));

                        CopyItem(client, itemSource, destFilePath, token);
                    }
                    else
                    {
                        // Subfolders recurse with the original sourcePath and destDirPath rather
                        // than their own, which keeps each destination relative to the top-level
                        // source.
                        Copy(client, itemSource, sourcePath, destDirPath, token);
                    }
                }
            }
        }


        /// <summary>
        /// Writes one remote file into folderPath under its own name; FileMode.Create replaces a
        /// local file with that name. The local stream is disposed in finally on success, failure
        /// or cancel.
        /// </summary>
        private static void DownloadItem(this FtpClient client, NetworkResource item, string folderPath, CancellationToken token)
        {

            //Create file on local
            Stream file = File.Open(GetLocalPath(folderPath, item.Name),
                            FileMode.Create, FileAccess.Write);

            try
            {
                client.DownloadAsync(file, item.Path, 0, new Progress<FtpProgress>(), token).Wait();
            }
            catch (Exception e)
            {
                if (e.InnerException is TaskCanceledException || token.IsCancellationRequested)
                    throw new OperationCanceledException();
                else
                    throw;
            }
            finally
            {
                //Close file 
                file.Dispose();                
            }
        }


        /// <summary>
        /// Mirrors a resource tree into folderPath. A file is written directly, while a folder
        /// becomes a local subfolder whose children are written or recursed into. Each nested
        /// file's remote path is shown on loadingView before its download begins.
        /// </summary>
        private static void Download(this FtpClient client, NetworkResource item, string folderPath, CancellationToken token, LoadingView loadingView)
        {
            //Check item file
            if (item.Type == NetworkResource.ResourceType.File)
            {
                DownloadItem(client, item, folderPath, token);
            }
            else
            {

                // The folder name is checked by GetLocalPath like a file name, so a remote folder
                // name leading outside folderPath throws IOException before anything is created.
                string folderLocalPath = GetLocalPath(folderPath, item.Name);

                //Create folder
                if(!Directory.Exists(folderLocalPath))
                    Directory.CreateDirectory(folderLocalPath);

                //Foreach item in source folder
                foreach (NetworkResource itemSource in item.Resources)
                {
                    token.ThrowIfCancellationRequested();

                    //Check item file
                    if (itemSource.Type == NetworkResource.ResourceType.File)
                    {
                        loadingView.ProcessingExtraTextSafe = itemSource.Path;
                        DownloadItem(client, itemSource, folderLocalPath, token);
                    }
                    else
                    {
                        Download(client, itemSource, folderLocalPath, token, loadingView);
                    }
                }
            }
        }

        /// <summary>
        /// Fills item.Resources with the server's listing of path and recurses into every
        /// subfolder, so the tree holds all descendants before any transfer starts. A File resource
        /// is left unchanged. Entries of any type other than file or directory are left out.
        /// </summary>
        private static void ListItems(this FtpClient client, NetworkResource item, string path, bool isHiddenFiles, CancellationToken token)
        {

            if (item.Type == NetworkResource.ResourceType.Folder)
            {
                //Get list items
                FtpListItem[] items = client.GetListing(path);

                foreach(FtpListItem i in items)
                {
                    token.ThrowIfCancellationRequested();

                    // Entries naming the listed path itself, or NetworkResource.BackPath of it,
                    // are skipped so they are neither added nor recursed into.
                    if (i.FullName == path || i.FullName == NetworkResource.BackPath(path))
                       continue;


                    // With isHiddenFiles false, names starting with a dot are dropped; for a
                    // folder, its whole subtree is dropped with it.
                    if (!isHiddenFiles && i.Name.StartsWith("."))                    
                        continue;
                    

                    NetworkResource resource = null;

                    //Check Directory
                    if(i.Type == FtpFileSystemObjectType.File)
                    {
                        //Create file
                        resource = NetworkResource.File(i.FullName, i.Size);

                        //Add file
                        item.Resources.Add(resource);
                    }
                    else if(i.Type == FtpFileSystemObjectType.Directory)
                    {
                        //Create folder
                        resource = NetworkResource.Folder(i.FullName);

                        //Add folder
                        item.Resources.Add(resource);


                        //Recursion
                        client.ListItems(resource, i.FullName, isHiddenFiles, token);
                    }
                }
            }
            
        }
        

        /// <summary>
        /// Connects client to server.Host according to the URI scheme. ftp connects without
        /// encryption, ftps and ftpes use the given mode, and any other scheme throws before
        /// connecting. When isAutoConnect is set and an encrypted attempt fails for a reason other
        /// than authentication, it retries over plain ftp.
        /// </summary>
        public static void Connect(this FtpClient client, Uri server, bool isAutoConnect, FtpEncryptionMode mode)
        {
            //Check protocol request
            if (server.Scheme != "ftp" && server.Scheme != "ftps" && server.Scheme != "ftpes")
                throw new Exception("Protocol not supported");
            
            //Set encrypt mode
            if (server.Scheme == "ftps" || server.Scheme == "ftpes")
                client.EncryptionMode = mode;
            else
                client.EncryptionMode = FtpEncryptionMode.None;
            
            
            try
            {
                client.Host = server.Host;
                //Connect to server
                client.Connect();
            }
            catch(Exception e)
            {
                //A rejected certificate or failed TLS handshake is no missing protocol: it never falls back to plain ftp
                if (isAutoConnect && server.Scheme != "ftp" && !(e is AuthenticationException || e.InnerException is AuthenticationException))
                {
                    client.Connect(new Uri(server.ToString().Replace(server.Scheme + "://", "ftp://")), isAutoConnect, mode);
                    return;
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Copies the file or folder at sourcePath into destDirPath on the same server. ListItems
        /// first lists the full tree, which does nothing for a file, and then the private Copy
        /// transfers it.
        /// </summary>
        public static void Copy(this FtpClient client, string sourcePath, string destDirPath, bool isHiddenFiles, CancellationToken token)
        {   
            FtpListItem itemSource = client.GetObjectInfo(sourcePath);
            NetworkResource sourceNetRes = null;
            
            //Create NetResource and get list items
            if (itemSource.Type == FtpFileSystemObjectType.Directory)
            {
                sourceNetRes = NetworkResource.Folder(itemSource.FullName);
            }
            else
            {
                //A link is read as a file: the server follows it
                sourceNetRes = NetworkResource.File(itemSource.FullName, itemSource.Size);
            }

            client.ListItems(sourceNetRes, itemSource.FullName, isHiddenFiles, token);

            //Copy
            client.Copy(sourceNetRes, sourcePath, destDirPath, token);
        }

        /// <summary>
        /// Deletes a file, or deletes a folder depth-first. Each child file is deleted directly and
        /// each child folder through this method, and the folder itself goes last with
        /// DeleteDirectory. Cancellation is checked before each child, so a cancel can leave a
        /// folder partly emptied.
        /// </summary>
        public static void Delete(this FtpClient client, string path, CancellationToken token)
        {
            //Get file info
            FtpListItem item = client.GetObjectInfo(path);

            //Check item type
            if (item.Type == FtpFileSystemObjectType.File)
            {
                client.DeleteFile(item.FullName);
            }
            else
            {
                //Get list items
                FtpListItem[] items = client.GetListing(item.FullName);

                //Foreach items for delete
                foreach(FtpListItem i in items)
                {
                    token.ThrowIfCancellationRequested();

                    // Entries naming path itself or BackPath of it are neither deleted nor
                    // recursed into.
                    if (i.FullName == path || i.FullName == NetworkResource.BackPath(path))
                        continue;


                    if(i.Type == FtpFileSystemObjectType.File)
                    {
                        client.DeleteFile(i.FullName);
                    }
                    else
                    {
                        //Recursion
                        client.Delete(i.FullName, token);
                    }
                }
                
                client.DeleteDirectory(item.FullName);

            }
        }

        /// <summary>
        /// Downloads the file or folder at path into the local folderPath. ListItems first lists
        /// the tree, honouring isHiddenFiles; then the private Download writes it and reports
        /// progress on loadingView.
        /// </summary>
        public static void Download(this FtpClient client, string path, string folderPath, bool isHiddenFiles, CancellationToken token, LoadingView loadingView)
        {
            //Get file info
            FtpListItem item = client.GetObjectInfo(path);
            NetworkResource itemRem = null;
            
            //Create NetResource and get ListItems
            if (item.Type == FtpFileSystemObjectType.Directory)
            {
                itemRem = NetworkResource.Folder(item.FullName);
            }
            else
            {
                //A link is read as a file: the server follows it
                itemRem = NetworkResource.File(item.FullName, item.Size);
            }

            client.ListItems(itemRem, item.FullName, isHiddenFiles, token);

            client.Download(itemRem, folderPath, token, loadingView);




        }
        
        /// <summary>
        /// Moves a file or folder into path under its current name, overwriting what is there. The
        /// token is checked only after the move finishes, so a cancel cannot interrupt it. An item
        /// of any other type is left in place.
        /// </summary>
        public static void Move(this FtpClient client, FileSystemItem item, string path, CancellationToken token)
        {
            if(item.Type == FileSystemItem.ItemType.File)
            {
                client.MoveFile(item.FullName, NetworkResource.GetFullPath(path, NetworkResource.GetName(item.FullName)), FtpRemoteExists.Overwrite);
            }
            else if(item.Type == FileSystemItem.ItemType.Folder)
            {
                client.MoveDirectory(item.FullName, NetworkResource.GetFullPath(path, NetworkResource.GetName(item.FullName)), FtpRemoteExists.Overwrite);
            }

            token.ThrowIfCancellationRequested();
              
        }


        /// <summary>
        /// Renames in place: the new path keeps the item's directory from GetDir and puts newName
        /// in place of its name. An existing item with that name is overwritten.
        /// </summary>
        public static void Rename(this FtpClient client, FileSystemItem item, string newName)
        {

            if(item.Type == FileSystemItem.ItemType.File)
            {
                client.MoveFile(item.FullName, NetworkResource.GetFullPath(NetworkResource.GetDir(item.FullName), newName), FtpRemoteExists.Overwrite);
            }
            else if(item.Type == FileSystemItem.ItemType.Folder)
            {
                client.MoveDirectory(item.FullName, NetworkResource.GetFullPath(NetworkResource.GetDir(item.FullName), newName), FtpRemoteExists.Overwrite);
            }

        }
        
        /// <summary>
        /// Uploads one local file to remotePath, replacing any remote file there. The local stream
        /// is opened read-only and disposed in finally.
        /// </summary>
        public static void Upload(this FtpClient client, string remotePath, string path, CancellationToken token)
        {
            //Create local stream 
            Stream file = File.Open(path,
                            FileMode.Open, FileAccess.Read);

            try
            {
                client.UploadAsync(file, remotePath, FtpRemoteExists.Overwrite, false, new Progress<FtpProgress>(), token).Wait();
                
            }
            catch (Exception e)
            {
                if (e.InnerException is TaskCanceledException || token.IsCancellationRequested)
                    throw new OperationCanceledException();
                else
                    throw;
            }
            finally
            {
                //Close file 
                file.Dispose();
            }
        }

        /// <summary>
        /// Uploads the local folder folderPath into the remote folder path. A remote folder with
        /// the local folder's name is created under path if missing. Subfolders are then uploaded
        /// by recursion and files are sent into that folder. Subfolders are gathered before files,
        /// so each level handles all its folders first. No hidden-file filter applies here.
        /// </summary>
        public static void Upload(this FtpClient client, string path, string folderPath, CancellationToken token, LoadingView loadingView)
        {
            //Check exist folder, if not then create folder
            if(!client.DirectoryExists(NetworkResource.GetFullPath(path, NetworkResource.GetName(folderPath))))
                client.CreateDirectory(NetworkResource.GetFullPath(path, NetworkResource.GetName(folderPath)));


            FileSystemItems fileSystemItems = new FileSystemItems();

            //Get nested folders
            IEnumerable<string> dirPaths = Directory.EnumerateDirectories(folderPath);
            
            foreach (string dir in dirPaths)
            {
                fileSystemItems.Add(FileSystemItem.Folder(dir));
            }


            //Get nested files
            IEnumerable<string> filePaths = Directory.EnumerateFiles(folderPath);

            foreach(string filePath in filePaths)
            {
                fileSystemItems.Add(FileSystemItem.File(filePath, Convert.ToUInt64(new FileInfo(filePath).Length)));
            }
            
            foreach(FileSystemItem fileSystemItem in fileSystemItems)
            {

                //Check item folder
                if (fileSystemItem.Type == FileSystemItem.ItemType.Folder)
                {
                    //Upload folder
                    client.Upload(NetworkResource.GetFullPath(path, NetworkResource.GetName(folderPath)), fileSystemItem.FullName, token, loadingView);
                }
                else if (fileSystemItem.Type == FileSystemItem.ItemType.File)
                {
                    //Create local stream 
                    Stream file = File.Open(fileSystemItem.FullName,
                            FileMode.Open, FileAccess.Read);

                    try
                    {
                        // Shows the local path of the file being sent; files in nested folders are
                        // reported the same way through the recursion.
                        loadingView.ProcessingExtraTextSafe = fileSystemItem.FullName;

                        //Upload file
                        client.UploadAsync(file, NetworkResource.GetFullPath(NetworkResource.GetFullPath(path, NetworkResource.GetName(folderPath)), fileSystemItem.Name), FtpRemoteExists.Overwrite, false, new Progress<FtpProgress>(), token).Wait();

                    }
                    catch (Exception e)
                    {
                        if (e.InnerException is TaskCanceledException || token.IsCancellationRequested)
                            throw new OperationCanceledException();
                        else
                            throw;
                    }
                    finally
                    {
                        //Close file 
                        file.Dispose();
                    }
                }

            }
        }
    }
}
