#pragma warning disable RCS1046 // Asynchronous method name should end with 'Async'.
using System;
using System.Dynamic;
using System.ComponentModel.Composition;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Web;

namespace MITEVEX.Module.Core.Login.Base
{
    /// <summary>
    /// Shared creation policy gives one exported instance to every importer of this contract name.
    /// </summary>
    [Export("User_UserInfo", typeof(DynamicObject))]
    [PartCreationPolicy(CreationPolicy.Shared)]
	public class User : DynamicObject
	{
		/// <summary>
		/// 是否登陆成功了
		/// </summary>
		private static string _resultFlag;
		public string resultFlag
		{
			get { return _resultFlag; }
			set { _resultFlag = value; }
		}

		/// <summary>
		/// 登陆session对应的唯一标识
		/// </summary>
		private static string _sessionId;
		public string sessionId
		{
			get { return _sessionId; }
			set { _sessionId = value; }
		}

		/// <summary>
		/// 账号和账号扩展信息
		/// </summary>
		private static Accountvo _data;
        /// <summary>
        /// Binds the JSON key "accountVO" to this property, because the key differs from the
        /// property name.
        /// </summary>
        [JsonProperty("accountVO")]
		public Accountvo data
		{
			get { return _data; }
			set { _data = value; }
		}

		/// <summary>
		/// Returns the same shared account object as the data property.
		/// </summary>
		public Accountvo getData()
        {
			return _data;
		}

		/// <summary>
		/// Builds the display text as the operator name, a line break, then the company name. For
		/// example, op_name "A" and etps_name "B" give "A\nB". A null op_name or etps_name becomes
		/// an empty part and does not throw.
		/// </summary>
		public string getShowName()
        {
            try
            {
				// If no account is loaded, or it has no extendAttributes, the
				// NullReferenceException is caught here.
				return data.extendAttributes.op_name + "\n" + data.extendAttributes.etps_name;
			}
            catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
			}
			// An empty string means the account details were not available.
			return string.Empty;
		}

		/// <summary>
		/// Every field is kept as a string, so coded values such as the type "01" or status "02"
		/// keep their leading zeros exactly as received.
		/// </summary>
		public class Accountvo
		{
			/// <summary>
			/// 创建人ID
			/// </summary>
			public string createUser { get; set; }
			/// <summary>
			/// 入库时间
			/// </summary>

			public string indbTime { get; set; }
			/// <summary>
			/// 最后修改人ID
			/// </summary>

			public string updateUser { get; set; }
			/// <summary>
			/// 最后修改时间
			/// </summary>

			public string updateTime { get; set; }
			/// <summary>
			/// 账号ID
			/// </summary>

			public string accountId { get; set; }
			/// <summary>
			/// 账号名(默认账号名为手机号)
			/// </summary>

			public string accountName { get; set; }
			/// <summary>
			/// 账号密码
			/// </summary>

			public string accountPassword { get; set; }
			/// <summary>
			/// 账号类型(01:企业,02:个人)
			/// </summary>

			public string accountType { get; set; }
			/// <summary>
			/// 账号状态(01:正常,02:冻结,03:锁定,04:注销)
			/// </summary>

			public string accountStatus { get; set; }
			/// <summary>
			/// 账号创建时间
			/// </summary>

			public string accountCreateTime { get; set; }
			/// <summary>
			/// 账户手机号
			/// </summary>

			public string accountMobile { get; set; }
			/// <summary>
			/// 密码加密算法类型(0:MD5)
			/// </summary>

			public string passwordEncryptType { get; set; }
			/// <summary>
			/// 是否需要修改初始密码
			/// </summary>

			public string modifyInitPwd { get; set; }
			/// <summary>
			/// 手机号是否已认证
			/// </summary>

			public string phoneNOChecked { get; set; }
			/// <summary>
			/// 证件类型
			/// </summary>

			public string credentialType { get; set; }
			/// <summary>
			/// 证件号码
			/// </summary>

			public string credentialNo { get; set; }
			/// <summary>
			/// 证件是否被认证
			/// </summary>

			public string credentialChecked { get; set; }
			/// <summary>
			/// 企业备案代码
			/// </summary>

			public string enterpriseNo { get; set; }
			/// <summary>
			/// 账户扩展信息
			/// </summary>

			public Extendattributes extendAttributes { get; set; }

		}
		/// <summary>
		/// 账户扩展信息
		/// </summary>
		public class Extendattributes
		{
			/// <summary>
			/// 企业名称
			/// </summary>
			public string etps_name { get; set; }
			/// <summary>
			/// 证件类型
			/// </summary>
			public string iddoc_typecd { get; set; }
			/// <summary>
			/// 跨境电子商务零售进出口商品申报出口标志
			/// </summary>
			public string moc_extr_trade_putrec_stucd { get; set; }
			/// <summary>
			/// 证件号码
			/// </summary>
			public string iddoc_no { get; set; }
			/// <summary>
			/// 海关注册编号
			/// </summary>
			public string cus_reg_no { get; set; }
			/// <summary>
			/// 平台名称
			/// </summary>
			public string platName { get; set; }
			/// <summary>
			/// CIQ报关单位账户编码集
			/// </summary>
			public string ciq_dcl_accts { get; set; }
			/// <summary>
			/// 平台备案代码
			/// </summary>
			public string platId { get; set; }
			/// <summary>
			/// 口岸出入境检验检疫备案编号
			/// </summary>
			public string ciq_etps_reg_no { get; set; }
			/// <summary>
			/// 操作员名字
			/// </summary>
			public string name { get; set; }
			/// <summary>
			/// CIQ报关单位密码
			/// </summary>
			public string ciq_dcl_pw { get; set; }
			/// <summary>
			/// 权限
			/// </summary>
			public string permissions { get; set; }
			/// <summary>
			/// 企业开展的跨境电子商务业务记录
			/// </summary>
			public string biz_records { get; set; }
			/// <summary>
			/// 操作员姓名
			/// </summary>
			public string op_name { get; set; }
			/// <summary>
			/// 操作员卡片
			/// </summary>
			public string cards { get; set; }
			/// <summary>
			/// 登陆类型
			/// </summary>
			public string login_type { get; set; }
			/// <summary>
			/// 账号类型
			/// </summary>
			public string account_type { get; set; }
			/// <summary>
			/// 手机认证状态(0:未认证(默认),1:已认证)
			/// </summary>
			public string mobile_stucd { get; set; }
			/// <summary>
			/// 企业认证状态(0:未认证(默认),1:已认证)
			/// </summary>
			public string etps_vrffy_stucd { get; set; }
			/// <summary>
			/// 组织机构代码
			/// </summary>
			public string org_code { get; set; }
			/// <summary>
			/// CIQ公共平台密码
			/// </summary>
			public string ciq_comm_pltf_pw { get; set; }
			/// <summary>
			/// 操作员登录名
			/// </summary>
			public string login_name { get; set; }
			/// <summary>
			/// CIQ原产地备案编号
			/// </summary>
			public string ciq_oricet_no { get; set; }
			/// <summary>
			/// 统一社会信用代码
			/// </summary>
			public string social_credit_code { get; set; }
			/// <summary>
			/// 法人名字
			/// </summary>
			public string correp_name { get; set; }
			/// <summary>
			/// CIQ公共平台账户编码集
			/// </summary>
			public string ciq_comm_pltf_accts { get; set; }
			/// <summary>
			/// 操作员手机号
			/// </summary>
			public string mobile { get; set; }
		}
	}

}
#pragma warning restore RCS1046 // Asynchronous method name should end with 'Async'.
