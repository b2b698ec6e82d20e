namespace MITEVEX.Imp.Models {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.chinaport.gov.cn/dec")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.chinaport.gov.cn/dec", IsNullable=false)]
    public partial class DecMessage {
        
        private DecHeadType decHeadField;
        
        private DecListItemType[] decListsField;
        
        private DecContainerType[] decContainersField;
        
        private DecLicenseType[] decLicenseDocusField;
        
        private DecFreeTxtType decFreeTxtField;
        
        private DecSignType decSignField;
        
        private TrnHeadType trnHeadField;
        
        private TrnListType trnListField;
        
        private TrnContainerType[] trnContainersField;
        
        private TrnContaGoodsType[] trnContaGoodsListField;
        
        private DecSupplementListType[] decSupplementListsField;
        
        private Edoc_RealationType[] edocRealationField;
        
        private ECO_RealationType[] ecoRelationField;
        
        private DecMessageSddTax sddTaxField;
        
        private float versionField;
        
        public DecMessage() {
            this.versionField = 3.1F;
        }

        public DecHeadType DecHead {
            get {
                return this.decHeadField;
            }
            set {
                this.decHeadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("DecList", IsNullable=false)]
        public DecListItemType[] DecLists {
            get {
                return this.decListsField;
            }
            set {
                this.decListsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Container", IsNullable=false)]
        public DecContainerType[] DecContainers {
            get {
                return this.decContainersField;
            }
            set {
                this.decContainersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("LicenseDocu", IsNullable=false)]
        public DecLicenseType[] DecLicenseDocus {
            get {
                return this.decLicenseDocusField;
            }
            set {
                this.decLicenseDocusField = value;
            }
        }

        public DecFreeTxtType DecFreeTxt {
            get {
                return this.decFreeTxtField;
            }
            set {
                this.decFreeTxtField = value;
            }
        }
        
        public DecSignType DecSign {
            get {
                return this.decSignField;
            }
            set {
                this.decSignField = value;
            }
        }
        
        public TrnHeadType TrnHead {
            get {
                return this.trnHeadField;
            }
            set {
                this.trnHeadField = value;
            }
        }
        
        public TrnListType TrnList {
            get {
                return this.trnListField;
            }
            set {
                this.trnListField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("TrnContainer", IsNullable=false)]
        public TrnContainerType[] TrnContainers {
            get {
                return this.trnContainersField;
            }
            set {
                this.trnContainersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("TrnContaGoods", IsNullable=false)]
        public TrnContaGoodsType[] TrnContaGoodsList {
            get {
                return this.trnContaGoodsListField;
            }
            set {
                this.trnContaGoodsListField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("DecSupplementList", IsNullable=false)]
        public DecSupplementListType[] DecSupplementLists {
            get {
                return this.decSupplementListsField;
            }
            set {
                this.decSupplementListsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EdocRealation")]
        public Edoc_RealationType[] EdocRealation {
            get {
                return this.edocRealationField;
            }
            set {
                this.edocRealationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("EcoRelation")]
        public ECO_RealationType[] EcoRelation {
            get {
                return this.ecoRelationField;
            }
            set {
                this.ecoRelationField = value;
            }
        }
        
        public DecMessageSddTax SddTax {
            get {
                return this.sddTaxField;
            }
            set {
                this.sddTaxField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(typeof(float), "3.1")]
        public float Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class DecHeadType {
        
        private string seqNoField;
        
        private string iEFlagField;
        
        private string typeField;
        
        private string agentCodeField;
        
        private string agentNameField;
        
        private string apprNoField;
        
        private string billNoField;
        
        private string contrNoField;
        
        private string customMasterField;
        
        private string cutModeField;
        
        private string distinatePortField;
        
        private string districtCodeField;
        
        private string feeCurrField;
        
        private string feeMarkField;
        
        private string feeRateField;
        
        private string grossWetField;
        
        private string iEDateField;
        
        private string iEPortField;
        
        private string inRatioField;
        
        private string insurCurrField;
        
        private string insurMarkField;
        
        private string insurRateField;
        
        private string licenseNoField;
        
        private string manualNoField;
        
        private string netWtField;
        
        private string noteSField;
        
        private string otherCurrField;
        
        private string otherMarkField;
        
        private string otherRateField;
        
        private string ownerCodeField;
        
        private string ownerNameField;
        
        private string packNoField;
        
        private string payWayField;

        private string paymentMarkField;
        
        private string tradeCodeField;
        
        private string tradeCountryField;
        
        private string tradeModeField;
        
        private string tradeNameField;
        
        private string trafModeField;
        
        private string trafNameField;
        
        private string transModeField;
        
        private string wrapTypeField;
        
        private string entryIdField;
        
        private string preEntryIdField;
        
        private string ediIdField;
        
        private string riskField;
        
        private string copNameField;
        
        private string copCodeField;
        
        private string entryTypeField;
        
        private string pDateField;
        
        private string typistNoField;
        
        private string inputerNameField;
        
        private string partenerIDField;
        
        private string tgdNoField;
        
        private string dataSourceField;
        
        private string declTrnRelField;
        
        private string chkSuretyField;
        
        private string billTypeField;
        
        private string agentCodeSccField;
        
        private string ownerCodeSccField;
        
        private string tradeCodeSccField;
        
        private string copCodeSccField;
        
        private string promiseItmesField;
        
        private string tradeAreaCodeField;
        
        private string checkFlowField;

        public string SeqNo {
            get {
                return this.seqNoField;
            }
            set {
                this.seqNoField = value;
            }
        }
        
        public string IEFlag {
            get {
                return this.iEFlagField;
            }
            set {
                this.iEFlagField = value;
            }
        }
        
        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        public string AgentCode {
            get {
                return this.agentCodeField;
            }
            set {
                this.agentCodeField = value;
            }
        }
        
        public string AgentName {
            get {
                return this.agentNameField;
            }
            set {
                this.agentNameField = value;
            }
        }
        
        public string ApprNo {
            get {
                return this.apprNoField;
            }
            set {
                this.apprNoField = value;
            }
        }
        
        public string BillNo {
            get {
                return this.billNoField;
            }
            set {
                this.billNoField = value;
            }
        }
        
        public string ContrNo {
            get {
                return this.contrNoField;
            }
            set {
                this.contrNoField = value;
            }
        }
        
        public string CustomMaster {
            get {
                return this.customMasterField;
            }
            set {
                this.customMasterField = value;
            }
        }
        
        public string CutMode {
            get {
                return this.cutModeField;
            }
            set {
                this.cutModeField = value;
            }
        }
        
        public string DistinatePort {
            get {
                return this.distinatePortField;
            }
            set {
                this.distinatePortField = value;
            }
        }
        
        public string DistrictCode {
            get {
                return this.districtCodeField;
            }
            set {
                this.districtCodeField = value;
            }
        }
        
        public string FeeCurr {
            get {
                return this.feeCurrField;
            }
            set {
                this.feeCurrField = value;
            }
        }
        
        public string FeeMark {
            get {
                return this.feeMarkField;
            }
            set {
                this.feeMarkField = value;
            }
        }
        
        public string FeeRate {
            get {
                return this.feeRateField;
            }
            set {
                this.feeRateField = value;
            }
        }
        
        public string GrossWet {
            get {
                return this.grossWetField;
            }
            set {
                this.grossWetField = value;
            }
        }
        
        public string IEDate {
            get {
                return this.iEDateField;
            }
            set {
                this.iEDateField = value;
            }
        }
        
        public string IEPort {
            get {
                return this.iEPortField;
            }
            set {
                this.iEPortField = value;
            }
        }
        
        public string InRatio {
            get {
                return this.inRatioField;
            }
            set {
                this.inRatioField = value;
            }
        }
        
        public string InsurCurr {
            get {
                return this.insurCurrField;
            }
            set {
                this.insurCurrField = value;
            }
        }
        
        public string InsurMark {
            get {
                return this.insurMarkField;
            }
            set {
                this.insurMarkField = value;
            }
        }
        
        public string InsurRate {
            get {
                return this.insurRateField;
            }
            set {
                this.insurRateField = value;
            }
        }
        
        public string LicenseNo {
            get {
                return this.licenseNoField;
            }
            set {
                this.licenseNoField = value;
            }
        }
        
        public string ManualNo {
            get {
                return this.manualNoField;
            }
            set {
                this.manualNoField = value;
            }
        }

        public string NetWt {
            get {
                return this.netWtField;
            }
            set {
                this.netWtField = value;
            }
        }
        
        public string NoteS {
            get {
                return this.noteSField;
            }
            set {
                this.noteSField = value;
            }
        }
        
        public string OtherCurr {
            get {
                return this.otherCurrField;
            }
            set {
                this.otherCurrField = value;
            }
        }
        
        public string OtherMark {
            get {
                return this.otherMarkField;
            }
            set {
                this.otherMarkField = value;
            }
        }
        
        public string OtherRate {
            get {
                return this.otherRateField;
            }
            set {
                this.otherRateField = value;
            }
        }
        
        public string OwnerCode {
            get {
                return this.ownerCodeField;
            }
            set {
                this.ownerCodeField = value;
            }
        }
        
        public string OwnerName {
            get {
                return this.ownerNameField;
            }
            set {
                this.ownerNameField = value;
            }
        }
        
        public string PackNo {
            get {
                return this.packNoField;
            }
            set {
                this.packNoField = value;
            }
        }
        
        public string PayWay {
            get {
                return this.payWayField;
            }
            set {
                this.payWayField = value;
            }
        }
        
        public string PaymentMark {
            get {
                return this.paymentMarkField;
            }
            set {
                this.paymentMarkField = value;
            }
        }
        
        public string TradeCode {
            get {
                return this.tradeCodeField;
            }
            set {
                this.tradeCodeField = value;
            }
        }
        
        public string TradeCountry {
            get {
                return this.tradeCountryField;
            }
            set {
                this.tradeCountryField = value;
            }
        }
        
        public string TradeMode {
            get {
                return this.tradeModeField;
            }
            set {
                this.tradeModeField = value;
            }
        }
        
        public string TradeName {
            get {
                return this.tradeNameField;
            }
            set {
                this.tradeNameField = value;
            }
        }
        
        public string TrafMode {
            get {
                return this.trafModeField;
            }
            set {
                this.trafModeField = value;
            }
        }
        
        public string TrafName {
            get {
                return this.trafNameField;
            }
            set {
                this.trafNameField = value;
            }
        }
        
        public string TransMode {
            get {
                return this.transModeField;
            }
            set {
                this.transModeField = value;
            }
        }
        
        public string WrapType {
            get {
                return this.wrapTypeField;
            }
            set {
                this.wrapTypeField = value;
            }
        }
        
        public string EntryId {
            get {
                return this.entryIdField;
            }
            set {
                this.entryIdField = value;
            }
        }
        
        public string PreEntryId {
            get {
                return this.preEntryIdField;
            }
            set {
                this.preEntryIdField = value;
            }
        }
        
        public string EdiId {
            get {
                return this.ediIdField;
            }
            set {
                this.ediIdField = value;
            }
        }
        
        public string Risk {
            get {
                return this.riskField;
            }
            set {
                this.riskField = value;
            }
        }
        
        public string CopName {
            get {
                return this.copNameField;
            }
            set {
                this.copNameField = value;
            }
        }
        
        public string CopCode {
            get {
                return this.copCodeField;
            }
            set {
                this.copCodeField = value;
            }
        }
        
        public string EntryType {
            get {
                return this.entryTypeField;
            }
            set {
                this.entryTypeField = value;
            }
        }
        
        public string PDate {
            get {
                return this.pDateField;
            }
            set {
                this.pDateField = value;
            }
        }
        
        public string TypistNo {
            get {
                return this.typistNoField;
            }
            set {
                this.typistNoField = value;
            }
        }
        
        public string InputerName {
            get {
                return this.inputerNameField;
            }
            set {
                this.inputerNameField = value;
            }
        }
        
        public string PartenerID {
            get {
                return this.partenerIDField;
            }
            set {
                this.partenerIDField = value;
            }
        }
        
        public string TgdNo {
            get {
                return this.tgdNoField;
            }
            set {
                this.tgdNoField = value;
            }
        }
        
        public string DataSource {
            get {
                return this.dataSourceField;
            }
            set {
                this.dataSourceField = value;
            }
        }
        
        public string DeclTrnRel {
            get {
                return this.declTrnRelField;
            }
            set {
                this.declTrnRelField = value;
            }
        }
        
        public string ChkSurety {
            get {
                return this.chkSuretyField;
            }
            set {
                this.chkSuretyField = value;
            }
        }
        
        public string BillType {
            get {
                return this.billTypeField;
            }
            set {
                this.billTypeField = value;
            }
        }
        
        public string AgentCodeScc {
            get {
                return this.agentCodeSccField;
            }
            set {
                this.agentCodeSccField = value;
            }
        }
        
        public string OwnerCodeScc {
            get {
                return this.ownerCodeSccField;
            }
            set {
                this.ownerCodeSccField = value;
            }
        }
        
        public string TradeCodeScc {
            get {
                return this.tradeCodeSccField;
            }
            set {
                this.tradeCodeSccField = value;
            }
        }
        
        public string CopCodeScc {
            get {
                return this.copCodeSccField;
            }
            set {
                this.copCodeSccField = value;
            }
        }
        
        public string PromiseItmes {
            get {
                return this.promiseItmesField;
            }
            set {
                this.promiseItmesField = value;
            }
        }
        
        public string TradeAreaCode {
            get {
                return this.tradeAreaCodeField;
            }
            set {
                this.tradeAreaCodeField = value;
            }
        }
        
        public string CheckFlow {
            get {
                return this.checkFlowField;
            }
            set {
                this.checkFlowField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class ECO_RealationType {
        
        private string certTypeField;
        
        private string ecoCertNoField;
        
        private string decGNoField;
        
        private string ecoGNoField;
        
        private string extendFiledField;
        
        public string CertType {
            get {
                return this.certTypeField;
            }
            set {
                this.certTypeField = value;
            }
        }
        
        public string EcoCertNo {
            get {
                return this.ecoCertNoField;
            }
            set {
                this.ecoCertNoField = value;
            }
        }
        
        public string DecGNo {
            get {
                return this.decGNoField;
            }
            set {
                this.decGNoField = value;
            }
        }
        
        public string EcoGNo {
            get {
                return this.ecoGNoField;
            }
            set {
                this.ecoGNoField = value;
            }
        }
        
        public string ExtendFiled {
            get {
                return this.extendFiledField;
            }
            set {
                this.extendFiledField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class Edoc_RealationType {
        
        private string edocIDField;
        
        private string edocCodeField;
        
        private string edocFomatTypeField;
        
        private string opNoteField;
        
        private string edocCopIdField;
        
        private string edocOwnerCodeField;
        
        private string signUnitField;
        
        private string signTimeField;
        
        private string edocOwnerNameField;
        
        private string edocSizeField;
        
        public string EdocID {
            get {
                return this.edocIDField;
            }
            set {
                this.edocIDField = value;
            }
        }
        
        public string EdocCode {
            get {
                return this.edocCodeField;
            }
            set {
                this.edocCodeField = value;
            }
        }
        
        public string EdocFomatType {
            get {
                return this.edocFomatTypeField;
            }
            set {
                this.edocFomatTypeField = value;
            }
        }
        
        public string OpNote {
            get {
                return this.opNoteField;
            }
            set {
                this.opNoteField = value;
            }
        }
        
        public string EdocCopId {
            get {
                return this.edocCopIdField;
            }
            set {
                this.edocCopIdField = value;
            }
        }
        
        public string EdocOwnerCode {
            get {
                return this.edocOwnerCodeField;
            }
            set {
                this.edocOwnerCodeField = value;
            }
        }
        
        public string SignUnit {
            get {
                return this.signUnitField;
            }
            set {
                this.signUnitField = value;
            }
        }
        
        public string SignTime {
            get {
                return this.signTimeField;
            }
            set {
                this.signTimeField = value;
            }
        }
        
        public string EdocOwnerName {
            get {
                return this.edocOwnerNameField;
            }
            set {
                this.edocOwnerNameField = value;
            }
        }
        
        public string EdocSize {
            get {
                return this.edocSizeField;
            }
            set {
                this.edocSizeField = value;
            }
        }
    }
}
