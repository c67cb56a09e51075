/*
 * Maps a remote share to a free local drive letter through the Windows networking API, runs one
 * file operation on it and then disconnects; static helpers do the same kinds of checks and copies
 * on paths that need no mapping. An instance holds the share path, the credentials and a drive
 * letter that the constructor picks once. Each public instance method maps that letter and, if the
 * mapping call returns 1200 to 1202, picks another letter and maps again. It then runs a write
 * probe, a read probe or a copy, and force-cancels the mapping in a finally block. Results are
 * uint codes that mix the return values of WNetAddConnection2 with this class's own constants.
 * Most methods log caught exceptions at Trace level and return a code; a throwIfFails argument
 * rethrows instead, and the overloads that take a list of extensions have logIfFails, which only
 * turns logging on or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using NLog;

namespace GARLALIX
{
	public class NetworkHelper 
	{
        /// <summary>
        /// Result codes this class defines, kept apart from the small values returned by
        /// WNetAddConnection2. The int constants convert to uint where a uint method returns them.
        /// </summary>
        public const int NO_AVAILABLE_DRIVE = 99999;
        public const int IO_EXCEPTION = 99998;
        public const int DIRECTORY_NOT_FOUND = 99997;
        public const int UNAUTHORIZED_ACCESS = 99996;
        public const int SUCCESS = 0;
        /// <summary>
        /// Codes that the copy methods and callers compare against the results of
        /// WNetAddConnection2 and the copy logic. CopyFromCloud and CopyFromLocalNetwork return
        /// FILE_NOT_FOUND when no file matched.
        /// </summary>
        public const uint FILE_NOT_FOUND = 2;
        public const uint PATH_NOT_FOUND = 3;
        public const uint ERROR_ACCES_DENIED = 5;
        public const uint BAD_NET_NAME = 67;
        public const uint NOT_AUTHENTICATED = 1244;
        /// <summary>
        /// Only RESOURCETYPE_DISK is written into the resource, in the constructor.
        /// </summary>
        public const uint RESOURCETYPE_ANY = 0;
        public const uint RESOURCETYPE_DISK = 1;
        /// <summary>
        /// Flags for the connect and cancel calls. Only CONNECT_UPDATE_PROFILE is passed, and only
        /// to the force-cancel calls.
        /// </summary>
        private const uint CONNECT_UPDATE_PROFILE = 0x00000001;
        private const uint CONNECT_INTERACTIVE = 0x00000008;
        private const uint CONNECT_PROMPT = 0x00000010;
        private const uint CONNECT_REDIRECT = 0x00000080;
        private const uint CONNECT_COMMANDLINE = 0x00000800;
        private const uint CONNECT_CMD_SAVECRED = 0x00001000;

        /// <summary>
        /// The struct is passed by ref to every WNetAddConnection2 call. lpLocalName is rewritten
        /// whenever a new letter is chosen, so it always matches localDrive before a mapping
        /// attempt.
        /// </summary>
        private NETRESOURCE networkResource;
        private string username;
        private string password;
        private string localDrive;

        /// <summary>
        /// Returns 0 (SUCCESS) when the mapping is made. Any other value is passed on to callers as
        /// the method's result.
        /// </summary>
        [DllImport("mpr.dll")]
        public static extern uint WNetAddConnection2(ref NETRESOURCE lpNetResource, string lpPassword, string lpUsername, uint dwFlags);

        /// <summary>
        /// Called with force true after each operation, and with force false when looking for a
        /// letter that can be taken back from an existing mapping.
        /// </summary>
        [DllImport("mpr.dll")]
        private static extern uint WNetCancelConnection2(string lpName, uint dwFlags, bool bForce);

        /// <summary>
        /// Shared candidate list for GetAnotherDriveLetter. Each call removes the rejected letter
        /// for good, so the list shrinks over the life of the instance.
        /// </summary>
        private string potentialDriveLetters = "ZYXWVUTSRQPONMLKJIHGF";

        /// <summary>
        /// The drive letter is fixed here, before any mapping is tried. If no letter is found,
        /// localDrive stays null and every cloud method returns NO_AVAILABLE_DRIVE at once.
        /// </summary>
        public NetworkHelper(string path, string user, string pwd)
        {
            // Letter in "X:" form, or null.
            localDrive = GetAvailableDriveLetter();
            username = user;
            password = pwd;
            networkResource.dwType = RESOURCETYPE_DISK;
            networkResource.lpLocalName = localDrive;
            networkResource.lpRemoteName = path;
            networkResource.lpProvider = null;
        }

        /// <summary>
        /// Works in two passes from Z down to F. The first pass takes the first letter that no
        /// current drive uses. The second pass tries a plain, non-forced disconnect on each letter
        /// and takes the first one where that call succeeds.
        /// </summary>
        private string GetAvailableDriveLetter()
        {
            string result = null;
            // DriveInfo names look like "C:\", so the first character is the drive letter.
            var allDrives = DriveInfo.GetDrives().Select(x => x.Name[0]).ToArray();

            // A local list is used here, so the shared field is left unchanged. For example, if Z
            // and Y are in use, the loop returns "X:".
            string potentialDriveLetters = "ZYXWVUTSRQPONMLKJIHGF"; 
            foreach (char c in potentialDriveLetters)
            {
                if (!(allDrives.Contains(c))) // if drive is unused
                {
                    result = c + ":";
                    break;
                }
            }

            // Reached only when every letter from Z to F is taken. A successful cancel here
            // removes an existing connection on that letter, which frees it for this instance.
            if (result == null)
            {
                potentialDriveLetters = "ZYXWVUTSRQPONMLKJIHGF";
                foreach (char c in potentialDriveLetters)
                {
                    string d = c + ":";
                    // With force false, the call succeeds only when the connection can be dropped
                    // without forcing it.
                    uint returnCode = WNetCancelConnection2(d, 0, false);

                    if (returnCode == SUCCESS)
                    {
                        result = d;
                        break;
                    }
                }
            }

            if (result == null)
            {
                App.Logger.Log(LogLevel.Trace, "NetworkHelper was unable to obtain an available drive.");
            }
            
            return result;
        }

        /// <summary>
        /// Called after the mapping attempt returned 1200 to 1202 on charToAvoid. It tries letters
        /// in turn with a trial mapping and leaves localDrive and lpLocalName set to the last
        /// letter it tried. The caller then maps the returned letter again.
        /// </summary>
        private string GetAnotherDriveLetter(char charToAvoid)
        {
            // The letter is removed from the instance field, so it is skipped in later calls as
            // well.
            potentialDriveLetters = potentialDriveLetters.Replace(charToAvoid.ToString(), "");
            string result = null;
            var allDrives = DriveInfo.GetDrives().Select(x => x.Name[0]).ToArray();
            foreach (char c in potentialDriveLetters)
            {
                if (!(allDrives.Contains(c))) // if drive is unused
                {
                    // Sets both the field and the struct before the trial, so the recursive call
                    // and the caller see the same letter.
                    networkResource.lpLocalName = localDrive = c + ":";
                    uint OperationResult = WNetAddConnection2(ref networkResource, password, username, 0);
                    if(OperationResult >= 1200 && OperationResult <= 1202) // if drive already maps to a network drive
                    {
                        result = GetAnotherDriveLetter(c); // try next letter
                        break;
                    }

                    // Any trial result outside 1200–1202, success or another error, accepts the
                    // letter. The trial mapping is force-cancelled so that the caller can map it
                    // for real.
                    WNetCancelConnection2(localDrive, CONNECT_UPDATE_PROFILE, true);
                    result = c + ":";
                    break;
                }
            }

            // Same take-back pass as in GetAvailableDriveLetter, run over the full letter list and
            // not the reduced one.
            if (result == null)
            {
                string allDriveLetters = "ZYXWVUTSRQPONMLKJIHGF";
                foreach (char c in allDriveLetters)
                {
                    string d = c + ":";
                    uint returnCode = WNetCancelConnection2(d, 0, false);

                    if (returnCode == SUCCESS)
                    {
                        result = d;
                        break;
                    }
                }
            }

            if(result == null)
            {
                App.Logger.Log(LogLevel.Trace, "NetworkHelper was unable to obtain an available drive.");
            }

            return result;
        }

        /// <summary>
        /// Tests write access by creating a file with a random name in dirPath. Returns SUCCESS or
        /// one of the class's error codes. This method needs no mapping.
        /// </summary>
        public static int IsDirectoryWritable(string dirPath, bool throwIfFails = false)
        {
            try
            {
                // With DeleteOnClose, the file is removed when the stream is disposed. The empty
                // block only opens and closes the file, and the buffer size of 1 keeps the
                // allocation tiny.
                using (FileStream fs = File.Create(
                    Path.Combine(
                        dirPath,
                        Path.GetRandomFileName()
                    ),
                    1,
                    FileOptions.DeleteOnClose)
                )
                { }
                return SUCCESS;
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the original exception with its stack trace. Otherwise the
                // exception type decides the code; DirectoryNotFoundException is checked before
                // the general case.
                if (throwIfFails)
                    throw;
                else if (ex is DirectoryNotFoundException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    return DIRECTORY_NOT_FOUND;
                }
                else if (ex is UnauthorizedAccessException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    return UNAUTHORIZED_ACCESS;
                }
                else
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    return IO_EXCEPTION;
                }
            }
        }

        /// <summary>
        /// Maps the share, runs the same create-and-delete probe as IsDirectoryWritable on the
        /// mapped root, then unmaps. Returns SUCCESS, a WNetAddConnection2 code or a class error
        /// code.
        /// </summary>
        public uint IsCloudDirectoryWritable(bool throwIfFails = false)
        {
            if(localDrive == null)
            {
                return NO_AVAILABLE_DRIVE;
            }

            // Uses the credentials and the resource that the constructor set.
            uint result = WNetAddConnection2(ref networkResource, password, username, 0);
            // Codes 1200–1202 mean the letter is treated as taken, so exactly one retry is made on
            // a letter from GetAnotherDriveLetter. A second failure on the new letter is reported
            // through the check below.
            if (result >= 1200 && result <= 1202)
            {
                localDrive = GetAnotherDriveLetter(localDrive[0]);
                if(localDrive == null)
                {
                    return NO_AVAILABLE_DRIVE;
                }
                networkResource.lpLocalName = localDrive;
                result = WNetAddConnection2(ref networkResource, password, username, 0);
            }

            // An early return here skips the finally block, so no cancel is needed when the
            // mapping failed.
            if (result != SUCCESS)
            {
                App.Logger.Log(LogLevel.Trace, "WNetAddConnection2 returned error code " + result.ToString());
                return result;
            }

            try
            {
                // The probe file goes in the root of the mapped letter.
                using (FileStream fs = File.Create(
                    Path.Combine(
                        localDrive,
                        Path.GetRandomFileName()
                    ),
                    1,
                    FileOptions.DeleteOnClose)
                )
                { }
            }
            catch (Exception ex)
            {
                if (throwIfFails)
                    throw;
                else if (ex is DirectoryNotFoundException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = DIRECTORY_NOT_FOUND;
                }
                else if (ex is UnauthorizedAccessException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = UNAUTHORIZED_ACCESS;
                }
                else
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = IO_EXCEPTION;
                }
            }

            finally
            {
                // Force-cancel with CONNECT_UPDATE_PROFILE removes the mapping even while files are
                // open. It runs on every path after a successful map, so the letter is free for the
                // next call.
                WNetCancelConnection2(localDrive, CONNECT_UPDATE_PROFILE, true);
            }

            return result;
        }

        /// <summary>
        /// Returns true only when the directory exists. The path is not mapped. A missing directory
        /// gives false without an exception; exceptions only come from building DirectoryInfo, for
        /// example from a null or badly formed path.
        /// </summary>
        public static bool IsDirectoryAccessible(string dirPath, bool throwIfFails = false)
        {
            bool accessible = false;
            try
            {
                if (new DirectoryInfo(dirPath).Exists)
                {
                    accessible = true;
                }
            }
            catch (Exception ex)
            {
                if (throwIfFails)
                    throw;
                else
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                }
            }
            return accessible;
        }

        /// <summary>
        /// Checks read access to the share by reading a file name that should not exist. Reaching
        /// the share and being told that the file is missing counts as success.
        /// </summary>
        public uint IsCloudDirectoryAccessible(bool throwIfFails = false)
        {
            if (localDrive == null)
            {
                return NO_AVAILABLE_DRIVE;
            }

            uint result = WNetAddConnection2(ref networkResource, password, username, 0);
            if(result >= 1200 && result <= 1202)
            {
                localDrive = GetAnotherDriveLetter(localDrive[0]);
                if (localDrive == null)
                {
                    return NO_AVAILABLE_DRIVE;
                }
                networkResource.lpLocalName = localDrive;
                result = WNetAddConnection2(ref networkResource, password, username, 0);
            }

            if(result != SUCCESS)
            {
                App.Logger.Log(LogLevel.Trace, "WNetAddConnection2 returned error code " + result.ToString());
                return result;
            }

            try
            {
                // A FileNotFoundException shows that the share was listed and searched. If such a
                // file did exist, the read would succeed and result would stay SUCCESS from the
                // mapping.
                File.ReadAllText(Path.Combine(localDrive, "Non-Existing File"));
            }
            catch(Exception ex)
            {
                if (throwIfFails)
                    throw;
                else if (ex is FileNotFoundException)
                {
                    // Not logged, because this is the expected outcome.
                    result = SUCCESS;
                }
						else if (ex is DirectoryNotFoundException)
						{
							App.Logger.Log(LogLevel.Trace, ex.ToString());
							result = DIRECTORY_NOT_FOUND;
						}
						else if (ex is UnauthorizedAccessException)
						{
							App.Logger.Log(LogLevel.Trace, ex.ToString());
							result = UNAUTHORIZED_ACCESS;
						}
						else
						{
							App.Logger.Log(LogLevel.Trace, ex.ToString());
							result = IO_EXCEPTION;
						}
				}
            finally
            {
                // Uses localDrive after any reassignment above, so it cancels the letter that was
                // actually mapped.
                WNetCancelConnection2(localDrive, CONNECT_UPDATE_PROFILE, true);
            }

            return result;
        }

        /// <summary>
        /// Copies sourceFile onto the share as destFileName, replacing any existing file, inside
        /// one map and unmap cycle.
        /// </summary>
        public uint CopyToCloud(string sourceFile, string destFileName, bool throwIfFails = false)
        {
            if (localDrive == null)
            {
                return NO_AVAILABLE_DRIVE;
            }

            uint result = WNetAddConnection2(ref networkResource, password, username, 0);
            if (result >= 1200 && result <= 1202)
            {
                localDrive = GetAnotherDriveLetter(localDrive[0]);
                if (localDrive == null)
                {
                    return NO_AVAILABLE_DRIVE;
                }
                networkResource.lpLocalName = localDrive;
                result = WNetAddConnection2(ref networkResource, password, username, 0);
            }

            if (result != SUCCESS)
            {
                App.Logger.Log(LogLevel.Trace, "WNetAddConnection2 returned error code " + result.ToString());
                return result;
            }

            try
            {
                FileInfo fi = new FileInfo(sourceFile);
                // The second argument true lets CopyTo overwrite an existing destination file.
                fi.CopyTo(Path.Combine(localDrive, destFileName), true);
            }
            catch (Exception ex)
            {
                if (throwIfFails)
                    throw;
                else if (ex is DirectoryNotFoundException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = DIRECTORY_NOT_FOUND;
                }
                else if (ex is UnauthorizedAccessException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = UNAUTHORIZED_ACCESS;
                }
                else
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = IO_EXCEPTION;
                }
            }
            finally
            {
                WNetCancelConnection2(localDrive, CONNECT_UPDATE_PROFILE, true);
            }

            return result;
        }

        /// <summary>
        /// Treats sourceFile as a search pattern on the mapped root and copies only the first match
        /// with the .dt6 extension into destFolder, overwriting any existing copy.
        /// </summary>
        public uint CopyFromCloud(string sourceFile, string destFolder, bool throwIfFails = false)
        {
            if (localDrive == null)
            {
                return NO_AVAILABLE_DRIVE;
            }

            uint result = WNetAddConnection2(ref networkResource, password, username, 0);
            if (result >= 1200 && result <= 1202)
            {
                localDrive = GetAnotherDriveLetter(localDrive[0]);
                if (localDrive == null)
                {
                    return NO_AVAILABLE_DRIVE;
                }
                networkResource.lpLocalName = localDrive;
                result = WNetAddConnection2(ref networkResource, password, username, 0);
            }

            if (result != SUCCESS)
            {
                App.Logger.Log(LogLevel.Trace, "WNetAddConnection2 returned error code " + result.ToString());
                return result;
            }
			
            try
            {
                // Set before the search, so an empty match list or a list with no .dt6 file
                // returns FILE_NOT_FOUND rather than the SUCCESS left over from the mapping.
                result = FILE_NOT_FOUND;
                // Directory.GetFiles may also match files whose extensions only begin with the
                // pattern's extension, so the exact extension is checked below.
                string[] files = Directory.GetFiles(localDrive, sourceFile);
                foreach (string file in files)
                {
                    FileInfo fi = new FileInfo(file);
                    // The comparison is case-sensitive, so a file ending in ".DT6" is skipped.
                    if (fi.Extension == ".dt6")
                    {
                        fi.CopyTo(Path.Combine(destFolder, fi.Name), true);
                        result = SUCCESS;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (throwIfFails)
                    throw;
                else if (ex is DirectoryNotFoundException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = DIRECTORY_NOT_FOUND;
                }
                else if (ex is UnauthorizedAccessException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = UNAUTHORIZED_ACCESS;
                }
                else
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = IO_EXCEPTION;
                }
            }
            finally
            {
                WNetCancelConnection2(localDrive, CONNECT_UPDATE_PROFILE, true);
            }

            return result;
        }

        /// <summary>
        /// Same search-and-copy as the .dt6 CopyFromCloud, but in a folder that is reached
        /// directly, with no drive mapping.
        /// </summary>
        public static uint CopyFromLocalNetwork(string sourceFolder, string sourceFile, string destFolder, bool throwIfFails = false)
        {
            uint result = FILE_NOT_FOUND;
            try
            {
                // If sourceFolder is missing, GetFiles throws DirectoryNotFoundException, which
                // becomes DIRECTORY_NOT_FOUND.
                string[] files = Directory.GetFiles(sourceFolder, sourceFile);
                foreach (string file in files)
                {
                    FileInfo fi = new FileInfo(file);
                    if (fi.Extension == ".dt6")
                    {
                        fi.CopyTo(Path.Combine(destFolder, fi.Name), true);
                        result = SUCCESS;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (throwIfFails)
                    throw;
                else if (ex is DirectoryNotFoundException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = DIRECTORY_NOT_FOUND;
                }
                else if (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = UNAUTHORIZED_ACCESS;
                }
                else
                {
                    App.Logger.Log(LogLevel.Trace, ex.ToString());
                    result = IO_EXCEPTION;
                }
            }
            return result;
        }

        /// <summary>
        /// Tries each pattern in fileExts in order, such as "*.a" then "*.b", and copies the first
        /// file whose extension matches exactly. Later patterns are not searched once a copy is
        /// made. Exceptions are never rethrown; logIfFails only controls logging.
        /// </summary>
        public uint CopyFromCloud(string[] fileExts, string destFolder, bool logIfFails = false)
        {
            if (localDrive == null)
            {
                return NO_AVAILABLE_DRIVE;
            }

            uint result = WNetAddConnection2(ref networkResource, password, username, 0);
            if (result >= 1200 && result <= 1202)
            {
                localDrive = GetAnotherDriveLetter(localDrive[0]);
                if (localDrive == null)
                {
                    return NO_AVAILABLE_DRIVE;
                }
                networkResource.lpLocalName = localDrive;
                result = WNetAddConnection2(ref networkResource, password, username, 0);
            }

            // A mapping failure is logged only when logIfFails is set, so that quiet probing stays
            // out of the log.
            if (result != SUCCESS)
            {
                if (logIfFails)
                {
                    App.Logger.Log(LogLevel.Trace, "WNetAddConnection2 returned error code " + result.ToString());
                }
                return result;
            }

            try
            {
                result = FILE_NOT_FOUND;
                // Order matters: earlier entries in fileExts take priority over later ones.
                for(int i = 0; i < fileExts.Length; ++i) 
                {
                    string[] files = Directory.GetFiles(localDrive, fileExts[i]);
                    foreach (string file in files)
                    {
                        FileInfo fi = new FileInfo(file);
                        // Each pattern is expected to be "*" followed by an extension.
                        // Substring(1) turns "*.dt6" into ".dt6", which is compared with
                        // FileInfo.Extension.
                        if (fi.Extension == fileExts[i].Substring(1))
                        {
                            fi.CopyTo(Path.Combine(destFolder, fi.Name), true);
                            result = SUCCESS;
                            // Ends the outer loop as well as the inner one. After ++i, i equals
                            // Int32.MaxValue, which is not below any array length. Setting it to
                            // MaxValue itself would overflow to a negative value on ++i and keep
                            // looping.
                            i = Int32.MaxValue - 1;
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The catch has no rethrow path. Each exception type maps to a code, and logging
                // depends on logIfFails.
                if (ex is DirectoryNotFoundException)
                {
                    if (logIfFails)
                    {
                        App.Logger.Log(LogLevel.Trace, ex.ToString());
                    }
                    result = DIRECTORY_NOT_FOUND;
                }
                else if (ex is UnauthorizedAccessException)
                {
                    if (logIfFails)
                    {
                        App.Logger.Log(LogLevel.Trace, ex.ToString());
                    }
                    result = UNAUTHORIZED_ACCESS;
                }
                else
                {
                    if (logIfFails)
                    {
                        App.Logger.Log(LogLevel.Trace, ex.ToString());
                    }
                    result = IO_EXCEPTION;
                }
            }
            finally
            {
                WNetCancelConnection2(localDrive, CONNECT_UPDATE_PROFILE, true);
            }

            return result;
        }

        /// <summary>
        /// Same pattern-priority search as the list-based CopyFromCloud, run on a directly
        /// reachable folder. SecurityException is also reported as UNAUTHORIZED_ACCESS.
        /// </summary>
        public static uint CopyFromLocalNetwork(string sourceFolder, string[] fileExts, string destFolder, bool logIfFails = false)
        {
            uint result = FILE_NOT_FOUND;
            try
            {
                for (int i = 0; i < fileExts.Length; ++i)
                {
                    string[] files = Directory.GetFiles(sourceFolder, fileExts[i]);
                    foreach (string file in files)
                    {
                        FileInfo fi = new FileInfo(file);
                        // Same "*.ext" to ".ext" matching rule, ended the same way by setting i.
                        if (fi.Extension == fileExts[i].Substring(1))
                        {
                            fi.CopyTo(Path.Combine(destFolder, fi.Name), true);
                            result = SUCCESS;
                            i = Int32.MaxValue - 1;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is DirectoryNotFoundException)
                {
                    if (logIfFails)
                    {
                        App.Logger.Log(LogLevel.Trace, ex.ToString());
                    }
                    result = DIRECTORY_NOT_FOUND;
                }
                else if (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
                {
                    if (logIfFails)
                    {
                        App.Logger.Log(LogLevel.Trace, ex.ToString());
                    }
                    result = UNAUTHORIZED_ACCESS;
                }
                else
                {
                    if (logIfFails)
                    {
                        App.Logger.Log(LogLevel.Trace, ex.ToString());
                    }
                    result = IO_EXCEPTION;
                }
            }
            return result;
        }

        /// <summary>
        /// Compares two files byte by byte. It opens both files, so a missing file throws and is
        /// not reported as false.
        /// </summary>
        public static bool FileCompare(string file1, string file2)
        {
            // Only identical path strings take this shortcut. Different spellings of the same path
            // are compared by content.
            if (file1 == file2)
            {
                return true;
            }

            int file1byte;
            int file2byte;

            using (FileStream fs1 = new FileStream(file1, FileMode.Open, FileAccess.Read))
            using (FileStream fs2 = new FileStream(file2, FileMode.Open, FileAccess.Read))
            {
                // Files of different lengths cannot match, so the byte loop only runs on files of
                // equal size.
                if (fs1.Length != fs2.Length)
                    return false;

                // Stops at the first mismatch or when both streams return -1 at end of file. For
                // files "abc" and "abd", the loop stops on 'c' against 'd'.
                do
                {
                    file1byte = fs1.ReadByte();
                    file2byte = fs2.ReadByte();
                }
                while ((file1byte == file2byte) && (file1byte != -1));
            }

            // The result is true only when both bytes are -1, meaning every byte matched. A
            // mismatch leaves two different bytes, so the difference is not zero.
            return ((file1byte - file2byte) == 0);
        }
    }
}
