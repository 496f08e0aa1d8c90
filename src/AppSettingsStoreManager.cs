/*
 * Keeps named record stores in the application's isolated-storage settings, where each store is a
 * dictionary from int keys to sbyte arrays saved under the store name. The status methods return 0
 * on success, -1 when the name is absent and -2 when a settings call throws, and they log the
 * exception. openRecordStore hands out AppSettingsStore objects bound to the same settings object
 * and store name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using bambino.common.app;
using bambino.common.util;

namespace CSPlatform.impl
{
    public class AppSettingsStoreManager : IStoreManager
    {
        private const int STORE_OK = 0;
        private const int STORE_NOT_FOUND = -1;
        private const int STORE_FAILED = -2;

        private IsolatedStorageSettings m_isolatedSettings;
        public AppSettingsStoreManager()
        {
            m_isolatedSettings = IsolatedStorageSettings.ApplicationSettings;
        }
        public int isStoreExist(String storeName)
        {
            int retVal = STORE_OK;
            try
            {
                // Contains checks any setting key, so a name counts as existing whatever type of
                // value is stored under it.
                if (!(m_isolatedSettings.Contains(storeName)))
                {
                    retVal = STORE_NOT_FOUND;
                }
            }
            catch (Exception e)
            {
                Logger.error("got exception:" + e.GetType().ToString() + ", message:" + e.Message);
                retVal = STORE_FAILED;
            }
            return retVal;
        }

        public IStore openRecordStore(String storeName, bool createIfNecessary)
        {
            IStore returnValue = null;
            try
            {
                Dictionary<int, sbyte[]> storeContainer = null;
                // TryGetValue leaves storeContainer null when the name is missing, so both the
                // found branch and the create branch depend on that null.
                m_isolatedSettings.TryGetValue<Dictionary<int, sbyte[]>>(storeName, out storeContainer);
                if (storeContainer != null)
                {
                    returnValue = new AppSettingsStore(m_isolatedSettings, storeName);
                }
                else if (createIfNecessary)
                {
                    storeContainer = new Dictionary<int, sbyte[]>();
                    // The empty dictionary is registered before the store object is built, so the
                    // AppSettingsStore finds an entry under its name.
                    m_isolatedSettings.Add(storeName, storeContainer);
                    returnValue = new AppSettingsStore(m_isolatedSettings, storeName);
                }
            }
            catch (Exception e)
            {
                Logger.error("got exception:" + e.GetType().ToString() + ", message:" + e.Message);
            }

            // Null when the store is missing and createIfNecessary is false, or when a settings
            // call threw.
            return returnValue;
        }

        public int deleteRecordStore(String storeName)
        {
            int retVal = STORE_OK;
            try
            {
                Dictionary<int, sbyte[]> storeContainer = null;
                if (m_isolatedSettings.TryGetValue<Dictionary<int, sbyte[]>>(storeName, out storeContainer))
                {
                    // Remove returning false is reported as STORE_FAILED, even though the key was
                    // just found.
                    if (!(m_isolatedSettings.Remove(storeName)))
                    {
                        retVal = STORE_FAILED;
                    }
                }
                else
                {
                    retVal = STORE_NOT_FOUND;
                }
            }
            catch (Exception e)
            {
                Logger.error("got exception:" + e.GetType().ToString() + ", message:" + e.Message);
                retVal = STORE_FAILED;
            }

            return retVal;
        }

        public String[] listRecordStores()
        {
            String[] retVal = null;
            try
            {
                // The array is sized from Count and filled from Keys, so it holds every settings
                // key and not only those created by openRecordStore; on an exception null is
                // returned instead.
                retVal = new String[m_isolatedSettings.Count];
                m_isolatedSettings.Keys.CopyTo(retVal, 0);
            }
            catch (Exception e)
            {
                Logger.error("got exception:" + e.GetType().ToString() + ", message:" + e.Message);
            }
            return retVal;
        }
    }
}
