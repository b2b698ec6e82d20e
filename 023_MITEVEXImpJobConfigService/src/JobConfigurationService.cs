/*
 * Keeps one process-wide, in-memory copy of the send configuration loaded from the injected
 * repository, and hands out copies of it by system id or as a whole. Reads fill the cache on first
 * use and then look it up under a shared read lock. Writes save through the repository and then
 * reload or patch the cache under the exclusive write lock, so no reader sees the stored data and
 * the cache out of step.
 */
using System;
using System.Linq;
using MITEVEX.Imp.IJobConfigService;
using MITEVEX.Imp.IJobConfigService.Models;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;


namespace MITEVEX.Imp.JobConfigService
{
    [Export(typeof(IJobConfigurationService))]
    public class JobConfigurationService : IJobConfigurationService
    {
        /// <summary>
        /// This cache is static, so every instance shares it. It stays null until the first load
        /// and is replaced as a whole on each reload.
        /// </summary>
        private static SendConfig cacheSendConfig = null;
        /// <summary>
        /// This single static lock guards the cache for every instance.
        /// </summary>
        private static ReaderWriterLockSlim rwl = new ReaderWriterLockSlim();
        private IJobConfigurationRepository jobConfigurationRepository;

        [ImportingConstructor]
        public JobConfigurationService(
            [Import("JobXMLConfigurationRepository")]IJobConfigurationRepository jobConfigurationRepository)
        {
            this.jobConfigurationRepository = jobConfigurationRepository;
        }

        public FormSetting GetJobConfiguration(string systemId)
        {
            string tmp;
            return this.GetJobConfiguration(systemId, out tmp);
        }

        /// <summary>
        /// If nothing matches, this returns null but userPin still holds the cached pin. Both are
        /// null only when the cache is still null after loading.
        /// </summary>
        public FormSetting GetJobConfiguration(string systemId, out string userPin)
        {
            // The cache is loaded before the read lock is taken. ReaderWriterLockSlim by default
            // throws when a thread holding a read lock asks for the write lock.
            this.InitializeCache();

            try
            {
                rwl.EnterReadLock();
                if (cacheSendConfig == null)
                {
                    userPin = null;
                    return null;
                }

                userPin = cacheSendConfig.UserPin;
                // If several settings share a system id, only the first one is returned.
                var formSetting = cacheSendConfig.FormSettings.Where(p => p.SystemId == systemId).FirstOrDefault();
                if (formSetting != null)
                {
                    return Clone(formSetting);
                }

                return null;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        public void SetJobConfiguration(FormSetting formSetting)
        {
            if (formSetting == null || string.IsNullOrEmpty(formSetting.SystemId))
            {
                throw new ArgumentException("formSetting");
            }

            try
            {
                rwl.EnterWriteLock();
                // The save comes first and the reload follows, both under the write lock, so the
                // cache always matches what the repository holds.
                jobConfigurationRepository.SaveJobConfiguration(formSetting);
                this.ReloadCacheFromFile();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public void SetUserPin(string userPin)
        {
            this.InitializeCache();

            try
            {
                rwl.EnterWriteLock();
                jobConfigurationRepository.SaveUserPin(userPin);
                // The cache can still be null here if the repository returned null. In that case
                // the pin is only saved.
                if (cacheSendConfig != null)
                {
                    cacheSendConfig.UserPin = userPin;
                }
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        public SendConfig GetAllJobConfigurations()
        {
            this.InitializeCache();

            return DeepCopyFromCache();
        }

        public void SaveAllJobConfigurations(SendConfig sendConfig)
        {
            try
            {
                // The pin, the form settings and the retention days are all saved before a single
                // reload refreshes the cache.
                rwl.EnterWriteLock();
                jobConfigurationRepository.SaveUserPin(sendConfig.UserPin);
                jobConfigurationRepository.SaveAllJobConfiguration(sendConfig.FormSettings);
                jobConfigurationRepository.SaveRetentionDays(sendConfig.RetentionDays);
                this.ReloadCacheFromFile();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        private void InitializeCache()
        {
            // This quick check outside the lock skips locking once the cache is loaded.
            if (cacheSendConfig != null)
            {
                return;
            }

            try
            {
                rwl.EnterWriteLock();
                // The check is repeated under the lock because another thread may have loaded the
                // cache while this one waited.
                if (cacheSendConfig != null)
                {
                    return;
                }

                this.ReloadCacheFromFile();
            }
            finally
            {
                rwl.ExitWriteLock();
            }
        }

        private SendConfig DeepCopyFromCache()
        {
            SendConfig sendConfig = new SendConfig();
            sendConfig.FormSettings = new List<FormSetting>();

            try
            {
                rwl.EnterReadLock();
                if (cacheSendConfig == null)
                {
                    return sendConfig;
                }

                // Every public property except FormSettings is copied across by reference. The
                // form settings are cloned one by one below, so a caller can change the list
                // without touching the cache.
                foreach (var item in typeof(SendConfig).GetProperties())
                {
                    if (item.Name == "FormSettings")
                        continue;

                    item.SetValue(sendConfig, item.GetValue(cacheSendConfig, null), null);
                }

                foreach (var item in cacheSendConfig.FormSettings)
                {
                    sendConfig.FormSettings.Add(Clone(item));
                }

                return sendConfig;
            }
            finally
            {
                rwl.ExitReadLock();
            }
        }

        private void ReloadCacheFromFile()
        {
            cacheSendConfig = jobConfigurationRepository.LoadAllJobConfiguration();
        }

        /// <summary>
        /// Each public property value is copied onto a new instance. Assigning to the returned
        /// object's properties therefore leaves the cached setting unchanged.
        /// </summary>
        private static FormSetting Clone(FormSetting formSetting)
        {
            if (formSetting == null)
            {
                return null;
            }

            var clone = new FormSetting();
            foreach (var item in typeof(FormSetting).GetProperties())
            {
                var value = item.GetValue(formSetting, null);
                item.SetValue(clone, value, null);
            }

            return clone;
        }
    }
}
