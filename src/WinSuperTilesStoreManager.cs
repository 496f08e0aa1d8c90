/*
 * Stores super tiles in isolated storage as separate files, each named by its super tile id with
 * extension .tn, in a maps folder, plus one DataFile.tn that holds the list of StoredSuperTileData
 * entries. Each file is a 4-byte big-endian length followed by that many bytes of serialized data.
 * Writers put a zero placeholder at the front and patch it once the payload size is known; readers
 * read the length, take exactly that many bytes, close the file and parse from memory. initPath
 * must run first, because it sets the folder paths and the storage handle that the other methods
 * use. deleteAllStorage removes tiles starting at the head of the list and can be stopped through
 * cancelDelete.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using bambino.common.tile;

namespace CSPlatform.impl
{
    public class WinSuperTilesStoreManager:bambino.common.ISuperTileStoreManager
    {
        public static string MAP_STORAGE_DIR = "maps";
        private static String FILE_EXT = ".tn";
        private static String DATA_FILE_NAME = "DataFile" + FILE_EXT;
        private static String FILE_SEPARATOR = "/";
        /// <summary>
        /// Version number written after the size prefix of DataFile.tn; readSuperTilesStorageData
        /// reads it and does nothing with it.
        /// </summary>
        private static int VERSION = 0;
        /// <summary>
        /// Set by deleteAllStorage while it runs; cancelDelete clears it to stop the deletion loops
        /// early.
        /// </summary>
        private bool m_deleteStorageFlag = false;
        private string m_mapsDirPath;
        private string m_appDirPath;
        private IsolatedStorageFile m_appIsolatedStorage;

        /// <summary>
        /// appDirPath is joined to the folder name without a separator, so it should end in one;
        /// for example, "app/" gives the maps path "app/maps/". Both folders are created if
        /// missing.
        /// </summary>
        public void initPath(String appDirPath)
        {
            m_appDirPath = appDirPath;
            m_mapsDirPath = appDirPath + WinSuperTilesStoreManager.MAP_STORAGE_DIR + FILE_SEPARATOR;
            m_appIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
            if (!m_appIsolatedStorage.DirectoryExists(m_appDirPath))
            {
                m_appIsolatedStorage.CreateDirectory(m_appDirPath);
            }
            string mapDir = appDirPath + WinSuperTilesStoreManager.MAP_STORAGE_DIR;
            if (!m_appIsolatedStorage.DirectoryExists(mapDir))
            {
                m_appIsolatedStorage.CreateDirectory(mapDir);
            }
        }

	    /// <summary>
	    /// Serializes the tile into memory, then writes it to the tile's id plus .tn, replacing any
	    /// earlier file. Returns true on success, and false after any exception, closing whatever
	    /// streams are still open.
	    /// </summary>
	    public bool writeSuperTile(SuperTile superTile)
	    {
               
            IsolatedStorageFileStream fileOut = null;
                DataOutputStream dos = null;
                try
                {
                    ByteArrayOutputStream bos = new ByteArrayOutputStream(5000);
                    dos = new DataOutputStream(bos);
                    // Placeholder for the 4-byte size, overwritten once the payload has been
                    // serialized.
                    dos.writeInt(0);
                    superTile.writeSuperTileBytes(dos);
                    dos.flush();
                    byte[] barray = bos.toUnSignedByteArray();
                    // Prepend size:
                    int size = barray.Length - 4;
                    barray[0] = (byte)((size >> 24) & 0xFF);
                    barray[1] = (byte)((size >> 16) & 0xFF);
                    barray[2] = (byte)((size >> 8) & 0xFF);
                    barray[3] = (byte)(size & 0xFF);

                    dos.close();
                    dos = null;

                    String tileIndexString = "" + superTile.m_superTileId;
                    String fileName = tileIndexString + FILE_EXT;
                    // When less than 5 MB is free, the quota is asked to grow by 5 MB before the
                    // file is created.
                    long SuperFileSize = (1024 * 1024 * 5);
                    if (m_appIsolatedStorage.AvailableFreeSpace < SuperFileSize)
                    {
                        m_appIsolatedStorage.IncreaseQuotaTo(m_appIsolatedStorage.Quota + SuperFileSize);
                    }
                    string filepath = Path.Combine(m_mapsDirPath, fileName);
                    fileOut = m_appIsolatedStorage.CreateFile(filepath);
                    fileOut.Write(barray, 0, barray.Length);
                    fileOut.Flush();
                    fileOut.Close();
                    fileOut = null;
                    return true;
                }
                catch (Exception)
                {

                }
                if (dos != null)
                {
                    try
                    {
                        dos.close();
                    }
                    catch (Exception)
                    {
                    }
                }
                if (fileOut != null)
                {
                    try
                    {
                        fileOut.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                return false;
    }

	    /// <summary>
	    /// Maps a regular tile id to its super tile id with StoredSuperTileData's hash, then reads
	    /// that file.
	    /// </summary>
	    public SuperTile readSuperTile(TileID tileId)
	    {
		    int tileIndex = StoredSuperTileData.getSuperTileHashCodeFromRegualrTile(tileId);
		    return readSuperTile(tileIndex);
	    }

	    /// <summary>
	    /// Returns null when the file is missing or truncated, or when parsing throws.
	    /// </summary>
	    public SuperTile readSuperTile(int SuperTileId)
	    {
                SuperTile superTile = new SuperTile();
                    DataInputStream din = null;
                    DataInputStream dis = null;

                    try
                    {
                        String tileIndexString = "" + SuperTileId;
                        String fileName = tileIndexString + FILE_EXT;
                        string filepath = Path.Combine(m_mapsDirPath, fileName);
                        din = new DataInputStream(
                            new InputStream(m_appIsolatedStorage.OpenFile(filepath, FileMode.Open, FileAccess.Read)));

                        // Read size:
                        int size = din.readInt();
                        // The size prefix gives how many bytes follow, and readFully takes exactly
                        // that many into the buffer.
                        byte[] barray = new byte[size];
                        din.readFully(barray);
                        // The file is closed before parsing, so no storage handle stays open while
                        // the tile is built.
                        din.close();
                        din = null;

                        // Make input stream from the extracted bytes:
                        ByteArrayInputStream bis =
                            new ByteArrayInputStream(barray);
                        dis = new DataInputStream(bis);

                        superTile.readSuperTileBytes(dis);
                        dis.close();
                        dis = null;
                        return superTile;
                    }
                    catch (Exception)
                    {

                    }
                    if (din != null)
                    {
                        try
                        {
                            din.close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (dis != null)
                    {
                        try
                        {
                            dis.close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return null;
	    }

	    /// <summary>
	    /// Deletes the tile file for the given entry; returns false when DeleteFile throws.
	    /// </summary>
	    public bool deleteSuperTile(StoredSuperTileData superTileData){
                string tileIndexString = "" + superTileData.m_superTileId;
                String fileName = tileIndexString + FILE_EXT;
                try 
		        {
                        
                        string filepath = Path.Combine(m_mapsDirPath, fileName);
                        m_appIsolatedStorage.DeleteFile(filepath);
			    return true;
		        } 
                catch (Exception) 
		        {
		        }
		        return false;
	    }

	    /// <summary>
	    /// deleteAllStorage finishes its deletion before it returns.
	    /// </summary>
	    public bool isDeletionOfAllStorageReturnsImmediately()
	    {
		    return false;
	    }

	    /// <summary>
	    /// Removes DataFile.tn, then walks the list from head, deleting each tile file and
	    /// subtracting its size and count, until the list ends or cancelDelete clears the flag.
	    /// Returns true only when the whole list was walked.
	    /// </summary>
	    public bool deleteAllStorage(StoredSuperTileData head,  StoredSuperTileData tail,  long storageSizeInBytes,  int numSuperTiles)
	    {
		    m_deleteStorageFlag = true;
		    bool superTileDataFileDeleted = false; 
                    try 
			    {
				    deleteSuperTilesStorageData();
				    StoredSuperTileData currCell = head;
				    while (currCell != null && m_deleteStorageFlag)
				    {
					    numSuperTiles--;
					    storageSizeInBytes -= currCell.m_superTileSize;
					    StoredSuperTileData nextCell = currCell.m_next;
					    deleteSuperTile(currCell);
					    currCell = nextCell;
				    }
				    // A non-null cell means the walk was cancelled, so the data file is rewritten
				    // from tail with the reduced size and count.
				    if (currCell != null)
				    {
					    writeSuperTilesStorageData(tail, storageSizeInBytes, numSuperTiles);
				    }
				    else
				    {
					    //Map Storage folder empty.
					    superTileDataFileDeleted = true;
				    }
			    } 
                    catch (Exception) 
			    {
			    }
			    /* If application is closed during a delete process the fileHandlers are stuck. just delete what we can...(most times we won't be able to delete the store folder..) */
                    try
                    {
                        // Unless the walk was cancelled, this sweep deletes every file left in the
                        // maps folder and every subfolder together with its files; a cancel stops
                        // it at the next check of the flag.
                        string filepath;
                        if (!m_appIsolatedStorage.DirectoryExists(m_mapsDirPath))
                        {
                        
                            return superTileDataFileDeleted;
                        }
                        // "*.*" lists the files directly inside the maps folder.
                        filepath = Path.Combine(m_mapsDirPath, "*.*");
                        string[] fileNames = m_appIsolatedStorage.GetFileNames(filepath);
                        foreach (string s in fileNames)
			            {
				            if (!m_deleteStorageFlag){
					            break;
				            }
                            if (m_deleteStorageFlag)
                            {
                                m_appIsolatedStorage.DeleteFile(Path.Combine(m_mapsDirPath, s));
                            }
			            }
			            filepath = Path.Combine(m_mapsDirPath, "*");
			            String[] folderNames = m_appIsolatedStorage.GetDirectoryNames(filepath);
			            foreach (String folderName in folderNames)
			            {
                            filepath = Path.Combine(Path.Combine(m_mapsDirPath, folderName), "*.*");
                            String[] folderFileNames = m_appIsolatedStorage.GetFileNames(filepath);
				            foreach (String folderFileName in folderFileNames)
                            {
					            if (!m_deleteStorageFlag){
						            break;
					            }
                                filepath = Path.Combine(Path.Combine(m_mapsDirPath, folderName), folderFileName);
                                m_appIsolatedStorage.DeleteFile(filepath);
				            }
				            if (!m_deleteStorageFlag){
					            break;
				            }
                            filepath = Path.Combine(m_mapsDirPath, folderName);
                            // A subfolder is removed only after its files are deleted and only
                            // while the flag is still set.
                            m_appIsolatedStorage.DeleteDirectory(filepath);
			            }
                    }
                    catch (Exception)
                    {

                    }
                    m_deleteStorageFlag = false;
                    return superTileDataFileDeleted;
	    }

	    /// <summary>
	    /// Writes DataFile.tn as the size prefix, VERSION, total size in bytes, tile count, then
	    /// each entry from tail back toward head through m_prev. Returns false after any exception.
	    /// </summary>
	    public bool writeSuperTilesStorageData(StoredSuperTileData tail,  long storageSizeInBytes,  int numSuperTiles)
	    {
		    DataOutputStream dos = null;
		    IsolatedStorageFileStream fileOut = null;
                    try
                    {
                        ByteArrayOutputStream bos = new ByteArrayOutputStream();
                        dos = new DataOutputStream(bos);
                        dos.writeInt(0);

                        dos.writeInt(WinSuperTilesStoreManager.VERSION);
                        dos.writeLong(storageSizeInBytes);
                        dos.writeInt(numSuperTiles);
                        // Entries are written starting at the tail, so the reader gets the tail
                        // first.
                        for (StoredSuperTileData cell = tail; cell != null; cell = cell.m_prev)
                        {
                            cell.writeStoredDataBytes(dos);
                        }
                        dos.flush();
                        byte[] barray = bos.toUnSignedByteArray();

                        // Prepend size:
                        int size = barray.Length - 4;
                        barray[0] = (byte)((size >> 24) & 0xFF);
                        barray[1] = (byte)((size >> 16) & 0xFF);
                        barray[2] = (byte)((size >> 8) & 0xFF);
                        barray[3] = (byte)(size & 0xFF);

                        dos.close();
                        dos = null;

                        string filepath = Path.Combine(m_mapsDirPath, DATA_FILE_NAME);
                        fileOut = m_appIsolatedStorage.CreateFile(filepath);
                        fileOut.Write(barray, 0, barray.Length);
                        fileOut.Flush();
                        fileOut.Close();
                        fileOut = null;

                        return true;
                    }
                    catch (Exception)
                    {

                    }
                    if (dos != null)
                    {
                        try
                        {
                            dos.close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (fileOut != null)
                    {
                        try
                        {
                            fileOut.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    return false;
	    }

	    /// <summary>
	    /// Rebuilds the map and the linked list from DataFile.tn and returns the stored total size
	    /// in bytes, or -1 when the file is missing or unreadable. The map is cleared and both
	    /// array slots are set to null first, so a missing file leaves them empty.
	    /// </summary>
	    public long readSuperTilesStorageData(SuperTileMap storeHashToFill,  StoredSuperTileData[] cellArrayForTailAndHead)
	    {
		    DataInputStream din = null;
		    DataInputStream dis = null;
			    storeHashToFill.clear();
			    cellArrayForTailAndHead[0] = cellArrayForTailAndHead[1] = null;
                    try
                    {
                        string filepath = Path.Combine(m_mapsDirPath, DATA_FILE_NAME);
                        if (!m_appIsolatedStorage.FileExists(filepath))
                        {
                            return -1;
                        }
                        din = new DataInputStream(
                            new InputStream(m_appIsolatedStorage.OpenFile(filepath, FileMode.Open, FileAccess.Read)));

                        // Read size:
                        int size = din.readInt();
                        sbyte[] barray = new sbyte[size];
                        din.readFully(barray);
                        din.close();
                        din = null;

                        // Make input stream from the extracted bytes:
                        ByteArrayInputStream bis = new ByteArrayInputStream(barray);
                        dis = new DataInputStream(bis);

                        // This int is VERSION; it is read and not checked.
                        dis.readInt();
                        long storageSizeInBytes = dis.readLong();
                        int numSuperTiles = dis.readInt();
                        StoredSuperTileData currCell = null;
                        StoredSuperTileData prevCell = null;
                        for (int i = 0; i < numSuperTiles; i++)
                        {
                            currCell = new StoredSuperTileData();
                            currCell.readStoredDataBytes(dis);
                            storeHashToFill.put(currCell.m_superTileId, currCell);
                            // For example, a list head H, middle M, tail T is written as T, M, H;
                            // reading then gives slot 0 = T and slot 1 = H, with T.m_prev = M and
                            // M.m_next = T.
                            if (i == 0)
                            {
                                cellArrayForTailAndHead[0] = currCell;
                            }
                            else
                            {
                                prevCell.m_prev = currCell;
                                currCell.m_next = prevCell;
                            }
                            prevCell = currCell;
                        }
                        cellArrayForTailAndHead[1] = prevCell;

                        dis.close();
                        dis = null;
                        return storageSizeInBytes;
                    } 
                    catch (Exception)
                    {

                    }
                    if (din != null){
                        try 
				        {
					        din.close();
				        } 
                        catch (Exception) 
				        {
				        }
                    }
			        if (dis != null)
			        {
				        try 
				        {
					        dis.close();
				        } 
                        catch (Exception) 
				        {
				        }
                    }
			        return -1;
		    
	    }

	    /// <summary>
	    /// Returns true only when DataFile.tn existed and was deleted.
	    /// </summary>
	    public bool deleteSuperTilesStorageData(){
                    try
                    {
                        string filepath = Path.Combine(m_mapsDirPath, DATA_FILE_NAME);
                        if (m_appIsolatedStorage.FileExists(filepath))
                        {
                            m_appIsolatedStorage.DeleteFile(filepath);
			    return true;
		    }
                    }
                    catch (Exception)
		    {
		    }
		    return false;
	    }

	    /// <summary>
	    /// Stops a running deleteAllStorage at its next check of the flag.
	    /// </summary>
	    public void cancelDelete(){
		    m_deleteStorageFlag = false;
	    }

    }
}
