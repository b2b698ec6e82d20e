/*
 * Declares the storage contract for job configuration: reading one form's setting or the whole
 * SendConfig, and writing form settings, the user PIN and retention days.
 */
using System;
using System.Collections.Generic;
using MITEVEX.Imp.IJobConfigService.Models;

namespace MITEVEX.Imp.IJobConfigService
{
    public interface IJobConfigurationRepository
    {
        FormSetting LoadJobConfiguration(string formId);
        SendConfig LoadAllJobConfiguration();
        void SaveJobConfiguration(FormSetting jobSetting);
        void SaveAllJobConfiguration(List<FormSetting> jobSettingLst);
        void SaveUserPin(String userPin);
        void SaveRetentionDays(int retentionDays);
    }
}
