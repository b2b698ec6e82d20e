/*
 * Declares the service contract for reading and writing job configuration; one GetJobConfiguration
 * overload also returns the user PIN through an out parameter alongside the form's setting.
 */
using System;
using MITEVEX.Imp.IJobConfigService.Models;

namespace MITEVEX.Imp.IJobConfigService
{
    public interface IJobConfigurationService
    {
        FormSetting GetJobConfiguration(String formId);
        FormSetting GetJobConfiguration(string formId, out String userPin);
        void SetJobConfiguration(FormSetting formSetting);
        void SetUserPin(String userPin);
        SendConfig GetAllJobConfigurations();
        void SaveAllJobConfigurations(SendConfig sendConfig);
    }
}
