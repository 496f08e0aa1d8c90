using System;
using System.Collections.Generic;
using bambino.common.app;
using bambino.common.util;
using System.IO.IsolatedStorage;
using System.IO;

namespace CSPlatform.impl
{

	/// <summary>
	/// Keeps one FileStore per name with an open counter, so repeated opens of a name share one
	/// instance.
	/// </summary>
	public class FileStoreManager : IStoreManager
	{
		public const string FILE_SUFFIX = ".bin";
		public const string DEFAULT_FILE_LOCATION = "RalriroNavigator";

		private const int SUCCESS = 0;
		private const int SOURCE_NOT_FOUND = -1;
		private const int FAILURE = -2;
		private const int GENERAL_EXCEPTION = -2;

		private string m_resPath;
		private Dictionary<string, IStore> m_stores;
        
        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="path">Where files will be saved</param>
		public FileStoreManager(string path)
		{
			if (path == null)
			{
				// A null path becomes empty, so stores go to the root of isolated storage.
				m_resPath = "";
			}
			else
			{
				m_resPath = path;
			}
			m_stores = new Dictionary<string, IStore>();
		}

		public int isStoreExist(string storeName)
		{
			int ret = SUCCESS;
			try
			{
				string path = System.IO.Path.Combine(m_resPath, storeName + FILE_SUFFIX);
				using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
				{
					if (!appStorage.FileExists(path))
						ret = SOURCE_NOT_FOUND;
				}
			}
			catch (Exception e)
			{
				ret = GENERAL_EXCEPTION;
                Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
			}
			return ret;
		}

		public IStore openRecordStore(string storeName, bool createIfNecessary)
		{
			// if the store is alaredy open (at the current platform instance run),
			// just increase counter and provide reference.
			IStore store = null;
			m_stores.TryGetValue(storeName, out store);
			if (store != null)
			{
				((FileStore)store).m_openCounter++;
			// if we dont have the store in the memory - make sure it exists and create if needed
			}
			else
			{
				try
				{
					store = new FileStore();
					((FileStore)store).init(storeName, createIfNecessary, this);
					m_stores.Add(storeName, store);
				}
				catch (Exception e)
				{
					Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
					store = null;
				}
			}
			return store;
		}

        public int deleteRecordStore(String storeName)
        {
            int ret = SUCCESS;
            try
            {
		        // first we must obtain a reference to the store
		        IStore store = openRecordStore( storeName, false );

			    if ( store != null )
                {
				    // Opening the store above incremented its counter, so this decrement cancels
				    // that extra open.
				    --((FileStore)store).m_openCounter;
				    ((FileStore)store).deleteRecordStore( );

				    // let us remove the pair-value from the map in both cases (success or failure)
				    removeStore( storeName );
				    ret = SUCCESS;
                }
				else
				{
					ret = FAILURE;
				}
			}
            catch (Exception e)
            {
                Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
                ret = GENERAL_EXCEPTION;
            }
            return ret;
        }

		/// <summary>
		/// <para>
		/// Lists all store names in the persistent storage. 
		/// </para>
		/// 
		/// This method serves the RoutePlaner.
		/// </summary>
		/// <returns> </returns>
		public string[] listRecordStores()
		{
			string[] files = new string[0];
			try
			{
				// The returned names include the .bin suffix and no directory.
				string path = System.IO.Path.Combine(m_resPath, "*" + FILE_SUFFIX);
				using (IsolatedStorageFile appStorage = IsolatedStorageFile.GetUserStoreForApplication())
				{
					files = appStorage.GetFileNames(path);
				}
			}
			catch (Exception e)
			{
                Logger.error("got exception:" + e.GetType() + ", message:" + e.Message);
				files = new string[0];
			}

			return files;
		}

		protected internal string getResourcePath()
		{
			return m_resPath;
		}

		protected internal void removeStore(string key)
		{
			m_stores.Remove(key);
		}

		/// <summary>
		/// Returns the amount of open stores matching this name or -1 if none found. </summary>
		///         <param name="storeName"> </param>
		///         <returns> </returns>
		protected internal int getOpenCount(string storeName)
		{
			int ret = -1;
			IStore store = null;
			m_stores.TryGetValue(storeName, out store);
			if (store != null)
			{
				ret = ((FileStore)store).m_openCounter;
			}
			return ret;
		}
	}
}
