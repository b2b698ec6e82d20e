namespace MITEVEX.Imp.Models {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class DecListItemType {
        
        private string classMarkField;
        
        private string codeTSField;
        
        private string contrItemField;
        
        private string declPriceField;
        
        private string dutyModeField;
        
        private string factorField;
        
        private string gModelField;
        
        private string gNameField;
        
        private string gNoField;
        
        private string originCountryField;
        
        private string tradeCurrField;
        
        private string declTotalField;
        
        private string gQtyField;
        
        private string firstQtyField;
        
        private string secondQtyField;
        
        private string gUnitField;
        
        private string firstUnitField;
        
        private string secondUnitField;
        
        private string useToField;
        
        private string workUsdField;
        
        private string exgNoField;
        
        private string exgVersionField;
        
        private string destinationCountryField;
        
        public string ClassMark {
            get {
                return this.classMarkField;
            }
            set {
                this.classMarkField = value;
            }
        }
        
        public string CodeTS {
            get {
                return this.codeTSField;
            }
            set {
                this.codeTSField = value;
            }
        }
        
        public string ContrItem {
            get {
                return this.contrItemField;
            }
            set {
                this.contrItemField = value;
            }
        }
        
        public string DeclPrice {
            get {
                return this.declPriceField;
            }
            set {
                this.declPriceField = value;
            }
        }
        
        public string DutyMode {
            get {
                return this.dutyModeField;
            }
            set {
                this.dutyModeField = value;
            }
        }
        
        public string Factor {
            get {
                return this.factorField;
            }
            set {
                this.factorField = value;
            }
        }
        
        public string GModel {
            get {
                return this.gModelField;
            }
            set {
                this.gModelField = value;
            }
        }
        
        public string GName {
            get {
                return this.gNameField;
            }
            set {
                this.gNameField = value;
            }
        }
        
        public string GNo {
            get {
                return this.gNoField;
            }
            set {
                this.gNoField = value;
            }
        }
        
        public string OriginCountry {
            get {
                return this.originCountryField;
            }
            set {
                this.originCountryField = value;
            }
        }
        
        public string TradeCurr {
            get {
                return this.tradeCurrField;
            }
            set {
                this.tradeCurrField = value;
            }
        }
        
        public string DeclTotal {
            get {
                return this.declTotalField;
            }
            set {
                this.declTotalField = value;
            }
        }
        
        public string GQty {
            get {
                return this.gQtyField;
            }
            set {
                this.gQtyField = value;
            }
        }
        
        public string FirstQty {
            get {
                return this.firstQtyField;
            }
            set {
                this.firstQtyField = value;
            }
        }
        
        public string SecondQty {
            get {
                return this.secondQtyField;
            }
            set {
                this.secondQtyField = value;
            }
        }
        
        public string GUnit {
            get {
                return this.gUnitField;
            }
            set {
                this.gUnitField = value;
            }
        }
        
        public string FirstUnit {
            get {
                return this.firstUnitField;
            }
            set {
                this.firstUnitField = value;
            }
        }
        
        public string SecondUnit {
            get {
                return this.secondUnitField;
            }
            set {
                this.secondUnitField = value;
            }
        }
        
        public string UseTo {
            get {
                return this.useToField;
            }
            set {
                this.useToField = value;
            }
        }
        
        public string WorkUsd {
            get {
                return this.workUsdField;
            }
            set {
                this.workUsdField = value;
            }
        }
        
        public string ExgNo {
            get {
                return this.exgNoField;
            }
            set {
                this.exgNoField = value;
            }
        }
        
        public string ExgVersion {
            get {
                return this.exgVersionField;
            }
            set {
                this.exgVersionField = value;
            }
        }
        
        public string DestinationCountry {
            get {
                return this.destinationCountryField;
            }
            set {
                this.destinationCountryField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class DecContainerType {
        
        private string containerIdField;
        
        private string containerMdField;
        
        private string containerWtField;
        
        public string ContainerId {
            get {
                return this.containerIdField;
            }
            set {
                this.containerIdField = value;
            }
        }
        
        public string ContainerMd {
            get {
                return this.containerMdField;
            }
            set {
                this.containerMdField = value;
            }
        }
        
        public string ContainerWt {
            get {
                return this.containerWtField;
            }
            set {
                this.containerWtField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class DecLicenseType {
        
        private string docuCodeField;
        
        private string certCodeField;
        
        public string DocuCode {
            get {
                return this.docuCodeField;
            }
            set {
                this.docuCodeField = value;
            }
        }
        
        public string CertCode {
            get {
                return this.certCodeField;
            }
            set {
                this.certCodeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class DecFreeTxtType {
        
        private string relIdField;
        
        private string relManNoField;
        
        private string bonNoField;
        
        private string voyNoField;
        
        private string decBpNoField;
        
        private string cusFieField;
        
        private string decNoField;
        
        public string RelId {
            get {
                return this.relIdField;
            }
            set {
                this.relIdField = value;
            }
        }
        
        public string RelManNo {
            get {
                return this.relManNoField;
            }
            set {
                this.relManNoField = value;
            }
        }
        
        public string BonNo {
            get {
                return this.bonNoField;
            }
            set {
                this.bonNoField = value;
            }
        }
        
        public string VoyNo {
            get {
                return this.voyNoField;
            }
            set {
                this.voyNoField = value;
            }
        }
        
        public string DecBpNo {
            get {
                return this.decBpNoField;
            }
            set {
                this.decBpNoField = value;
            }
        }
        
        public string CusFie {
            get {
                return this.cusFieField;
            }
            set {
                this.cusFieField = value;
            }
        }
        
        public string DecNo {
            get {
                return this.decNoField;
            }
            set {
                this.decNoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class DecSignType {
        
        private string operTypeField;
        
        private string iCCodeField;
        
        private string copCodeField;
        
        private string operNameField;
        
        private string clientSeqNoField;
        
        private string certificateField;
        
        private string signField;
        
        private string signDateField;
        
        public string OperType {
            get {
                return this.operTypeField;
            }
            set {
                this.operTypeField = value;
            }
        }
        
        public string ICCode {
            get {
                return this.iCCodeField;
            }
            set {
                this.iCCodeField = value;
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
        
        public string OperName {
            get {
                return this.operNameField;
            }
            set {
                this.operNameField = value;
            }
        }
        
        public string ClientSeqNo {
            get {
                return this.clientSeqNoField;
            }
            set {
                this.clientSeqNoField = value;
            }
        }
        
        public string Certificate {
            get {
                return this.certificateField;
            }
            set {
                this.certificateField = value;
            }
        }
        
        public string Sign {
            get {
                return this.signField;
            }
            set {
                this.signField = value;
            }
        }
        
        public string SignDate {
            get {
                return this.signDateField;
            }
            set {
                this.signDateField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class TrnHeadType {
        
        private string trnPreIdField;
        
        private string transNoField;
        
        private string turnNoField;
        
        private string nativeTrafModeField;
        
        private string trafCustomsNoField;
        
        private string nativeShipNameField;
        
        private string nativeVoyageNoField;
        
        private string contractorNameField;
        
        private string contractorCodeField;
        
        private string transFlagField;
        
        private string validTimeField;
        
        private string eSealFlagField;
        
        private string notesField;
        
        private string trnTypeField;
        
        private string applCodeSccField;
        
        public string TrnPreId {
            get {
                return this.trnPreIdField;
            }
            set {
                this.trnPreIdField = value;
            }
        }
        
        public string TransNo {
            get {
                return this.transNoField;
            }
            set {
                this.transNoField = value;
            }
        }
        
        public string TurnNo {
            get {
                return this.turnNoField;
            }
            set {
                this.turnNoField = value;
            }
        }
        
        public string NativeTrafMode {
            get {
                return this.nativeTrafModeField;
            }
            set {
                this.nativeTrafModeField = value;
            }
        }
        
        public string TrafCustomsNo {
            get {
                return this.trafCustomsNoField;
            }
            set {
                this.trafCustomsNoField = value;
            }
        }
        
        public string NativeShipName {
            get {
                return this.nativeShipNameField;
            }
            set {
                this.nativeShipNameField = value;
            }
        }
        
        public string NativeVoyageNo {
            get {
                return this.nativeVoyageNoField;
            }
            set {
                this.nativeVoyageNoField = value;
            }
        }
        
        public string ContractorName {
            get {
                return this.contractorNameField;
            }
            set {
                this.contractorNameField = value;
            }
        }
        
        public string ContractorCode {
            get {
                return this.contractorCodeField;
            }
            set {
                this.contractorCodeField = value;
            }
        }
        
        public string TransFlag {
            get {
                return this.transFlagField;
            }
            set {
                this.transFlagField = value;
            }
        }
        
        public string ValidTime {
            get {
                return this.validTimeField;
            }
            set {
                this.validTimeField = value;
            }
        }
        
        public string ESealFlag {
            get {
                return this.eSealFlagField;
            }
            set {
                this.eSealFlagField = value;
            }
        }
        
        public string Notes {
            get {
                return this.notesField;
            }
            set {
                this.notesField = value;
            }
        }
        
        public string TrnType {
            get {
                return this.trnTypeField;
            }
            set {
                this.trnTypeField = value;
            }
        }
        
        public string ApplCodeScc {
            get {
                return this.applCodeSccField;
            }
            set {
                this.applCodeSccField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class TrnListType {
        
        private string trafModeField;
        
        private string shipIdField;
        
        private string shipNameEnField;
        
        private string voyNoField;
        
        private string billNoField;
        
        private string iEDateField;
        
        public string TrafMode {
            get {
                return this.trafModeField;
            }
            set {
                this.trafModeField = value;
            }
        }
        
        public string ShipId {
            get {
                return this.shipIdField;
            }
            set {
                this.shipIdField = value;
            }
        }
        
        public string ShipNameEn {
            get {
                return this.shipNameEnField;
            }
            set {
                this.shipNameEnField = value;
            }
        }
        
        public string VoyNo {
            get {
                return this.voyNoField;
            }
            set {
                this.voyNoField = value;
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
        
        public string IEDate {
            get {
                return this.iEDateField;
            }
            set {
                this.iEDateField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class TrnContainerType {
        
        private string contaNoField;
        
        private string contaSnField;
        
        private string contaModelField;
        
        private string sealNoField;
        
        private string transNameField;
        
        private string transWeightField;
        
        public string ContaNo {
            get {
                return this.contaNoField;
            }
            set {
                this.contaNoField = value;
            }
        }
        
        public string ContaSn {
            get {
                return this.contaSnField;
            }
            set {
                this.contaSnField = value;
            }
        }
        
        public string ContaModel {
            get {
                return this.contaModelField;
            }
            set {
                this.contaModelField = value;
            }
        }
        
        public string SealNo {
            get {
                return this.sealNoField;
            }
            set {
                this.sealNoField = value;
            }
        }
        
        public string TransName {
            get {
                return this.transNameField;
            }
            set {
                this.transNameField = value;
            }
        }
        
        public string TransWeight {
            get {
                return this.transWeightField;
            }
            set {
                this.transWeightField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class TrnContaGoodsType {
        
        private string contaNoField;
        
        private string gNoField;
        
        private string contaGoodsCountField;
        
        private string contaGoodsWeightField;
        
        public string ContaNo {
            get {
                return this.contaNoField;
            }
            set {
                this.contaNoField = value;
            }
        }
        
        public string GNo {
            get {
                return this.gNoField;
            }
            set {
                this.gNoField = value;
            }
        }
        
        public string ContaGoodsCount {
            get {
                return this.contaGoodsCountField;
            }
            set {
                this.contaGoodsCountField = value;
            }
        }
        
        public string ContaGoodsWeight {
            get {
                return this.contaGoodsWeightField;
            }
            set {
                this.contaGoodsWeightField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class DecSupplementListType {
        
        private string gNoField;
        
        public string GNo {
            get {
                return this.gNoField;
            }
            set {
                this.gNoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.chinaport.gov.cn/dec")]
    public partial class DecMessageSddTax {
        
        private DecMessageSddTaxSddTaxHead sddTaxHeadField;
        
        private DecMessageSddTaxSddTaxList[] sddTaxListsField;
        
        private DecMessageSddTaxSddTaxDetail[] sddTaxDetailsField;
        
        public DecMessageSddTaxSddTaxHead SddTaxHead {
            get {
                return this.sddTaxHeadField;
            }
            set {
                this.sddTaxHeadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SddTaxList", IsNullable=false)]
        public DecMessageSddTaxSddTaxList[] SddTaxLists {
            get {
                return this.sddTaxListsField;
            }
            set {
                this.sddTaxListsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("SddTaxDetail", IsNullable=false)]
        public DecMessageSddTaxSddTaxDetail[] SddTaxDetails {
            get {
                return this.sddTaxDetailsField;
            }
            set {
                this.sddTaxDetailsField = value;
            }
        }
    }
}
