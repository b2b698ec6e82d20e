/*
 * Supplies the view model for the user-information panel. MEF builds it with Prism's region
 * manager and fills UserInfo with a dynamic object exported under a named contract. A command
 * bound with a StackPanel argument clears every view from the message-layer region, which closes
 * the panel. Data turns the dynamic user record into a list of labelled rows for display.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows.Controls;

using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.PubSubEvents;
using Microsoft.Practices.Prism.Regions;

using MITEVEX.Core.StartPage.Models;
using MITEVEX.Core.StartPage.Views;

namespace MITEVEX.Core.StartPage.ViewModels
{
    [Export(typeof(UserViewModel))]
    public class UserViewModel : BindableBase
    {
        private IRegionManager _regionManager;

        /// <summary>
        /// MEF sets this import after construction, so it is still null inside the constructor;
        /// Data returns an empty list while it is null.
        /// </summary>
        [Import("User_UserInfo", typeof(System.Dynamic.DynamicObject))]
        public System.Dynamic.DynamicObject UserInfo { get; set; }

        [ImportingConstructor]
        public UserViewModel(IRegionManager regionManager)
        {
            this._regionManager = regionManager;
            // The command passes a StackPanel through, but HideUserInfoView ignores it and clears
            // the whole region.
            HideUserInfoViewCommand = new DelegateCommand<StackPanel>(HideUserInfoView);
        }

        public DelegateCommand<StackPanel> HideUserInfoViewCommand
        {
            get;
            set;
        }

        void HideUserInfoView(StackPanel UserInfoView)
        {
            // Iterates from the last index down so that removing a view does not shift the
            // positions still to be visited; with three views it removes index 2, then 1, then 0.
            for (int i = this._regionManager.Regions["MessageLayerRegion"].Views.Count() - 1; i >= 0; i--)
            {
                this._regionManager.Regions["MessageLayerRegion"].Remove(this._regionManager.Regions["MessageLayerRegion"].Views.ElementAt(i));
            }
        }

        public List<BaseDataItem> Data
        {
            get
            {
                // A new list is built on every get, so each binding read reflects the current
                // UserInfo.
                var data = new List<BaseDataItem>();
                dynamic uinfo = UserInfo;

                if (uinfo != null)
                {
                    // Each member is bound at run time: a member the object does not provide makes
                    // the access throw, and a non-string value fails the cast.
                    data.Add(new BaseDataItem()
                    {
                        Name = "登录名",
                        Value = (string)uinfo.data.accountName
                    });

                    data.Add(new BaseDataItem()
                    {
                        Name = "登录ID",
                        Value = (string)uinfo.data.accountId
                    });

                    data.Add(new BaseDataItem()
                    {
                        Name = "手机号",
                        Value = (string)uinfo.data.accountMobile
                    });

                    data.Add(new BaseDataItem()
                    {
                        Name = "卡号",
                        Value = (string)uinfo.data.credentialNo
                    });

                    data.Add(new BaseDataItem()
                    {
                        Name = "企业号",
                        Value = (string)uinfo.data.enterpriseNo
                    });

                    data.Add(new BaseDataItem()
                    {
                        Name = "企业名称",
                        Value = (string)uinfo.data.extendAttributes.etps_name
                    });

                    data.Add(new BaseDataItem()
                    {
                        Name = "姓名",
                        Value = (string)uinfo.data.extendAttributes.op_name
                    });

                    data.Add(new BaseDataItem()
                    {
                        Name = "企业卡号",
                        Value = (string)uinfo.data.extendAttributes.cards
                    });
                }
                return data;
            }
        }
    }
}
