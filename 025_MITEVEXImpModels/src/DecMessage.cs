using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace MITEVEX.Imp.Models
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.chinaport.gov.cn/dec")]
    public partial class DecMessageSddTaxSddTaxHead
    {

        private string fileNameField;

        private string seqNoField;

        private string sddNoField;

        private string iEFlagField;

        private string declPortField;

        private string dDateField;

        private string tradeCoField;

        private string tradeNameField;

        private string inRatioField;

        private string tradeModeField;

        private string cutModeField;

        private string transModeField;

        private string feeMarkField;

        private string feeCurrField;

        private string feeRateField;

        private string insurMarkField;

        private string insurCurrField;

        private string insurRateField;

        private string otherMarkField;

        private string otherCurrField;

        private string otherRateField;

        private string manualNoField;

        private string tradeCoSccField;

        private string grossWtField;

        private string noteSField;

        private string legalLiabilityField;

        private string signField;

        private string messIdField;

        private string certSeqNoField;

        private string statusField;

        private string f_DATEField;

        private string tAX_NOField;

        /// <remarks/>
        public string FileName
        {
            get
            {
                return this.fileNameField;
            }
            set
            {
                this.fileNameField = value;
            }
        }

        /// <remarks/>
        public string SeqNo
        {
            get
            {
                return this.seqNoField;
            }
            set
            {
                this.seqNoField = value;
            }
        }

        /// <remarks/>
        public string SddNo
        {
            get
            {
                return this.sddNoField;
            }
            set
            {
                this.sddNoField = value;
            }
        }

        /// <remarks/>
        public string IEFlag
        {
            get
            {
                return this.iEFlagField;
            }
            set
            {
                this.iEFlagField = value;
            }
        }

        /// <remarks/>
        public string DeclPort
        {
            get
            {
                return this.declPortField;
            }
            set
            {
                this.declPortField = value;
            }
        }

        /// <remarks/>
        public string DDate
        {
            get
            {
                return this.dDateField;
            }
            set
            {
                this.dDateField = value;
            }
        }

        /// <remarks/>
        public string TradeCo
        {
            get
            {
                return this.tradeCoField;
            }
            set
            {
                this.tradeCoField = value;
            }
        }

        /// <remarks/>
        public string TradeName
        {
            get
            {
                return this.tradeNameField;
            }
            set
            {
                this.tradeNameField = value;
            }
        }

        /// <remarks/>
        public string InRatio
        {
            get
            {
                return this.inRatioField;
            }
            set
            {
                this.inRatioField = value;
            }
        }

        /// <remarks/>
        public string TradeMode
        {
            get
            {
                return this.tradeModeField;
            }
            set
            {
                this.tradeModeField = value;
            }
        }

        /// <remarks/>
        public string CutMode
        {
            get
            {
                return this.cutModeField;
            }
            set
            {
                this.cutModeField = value;
            }
        }

        /// <remarks/>
        public string TransMode
        {
            get
            {
                return this.transModeField;
            }
            set
            {
                this.transModeField = value;
            }
        }

        /// <remarks/>
        public string FeeMark
        {
            get
            {
                return this.feeMarkField;
            }
            set
            {
                this.feeMarkField = value;
            }
        }

        /// <remarks/>
        public string FeeCurr
        {
            get
            {
                return this.feeCurrField;
            }
            set
            {
                this.feeCurrField = value;
            }
        }

        /// <remarks/>
        public string FeeRate
        {
            get
            {
                return this.feeRateField;
            }
            set
            {
                this.feeRateField = value;
            }
        }

        /// <remarks/>
        public string InsurMark
        {
            get
            {
                return this.insurMarkField;
            }
            set
            {
                this.insurMarkField = value;
            }
        }

        /// <remarks/>
        public string InsurCurr
        {
            get
            {
                return this.insurCurrField;
            }
            set
            {
                this.insurCurrField = value;
            }
        }

        /// <remarks/>
        public string InsurRate
        {
            get
            {
                return this.insurRateField;
            }
            set
            {
                this.insurRateField = value;
            }
        }

        /// <remarks/>
        public string OtherMark
        {
            get
            {
                return this.otherMarkField;
            }
            set
            {
                this.otherMarkField = value;
            }
        }

        /// <remarks/>
        public string OtherCurr
        {
            get
            {
                return this.otherCurrField;
            }
            set
            {
                this.otherCurrField = value;
            }
        }

        /// <remarks/>
        public string OtherRate
        {
            get
            {
                return this.otherRateField;
            }
            set
            {
                this.otherRateField = value;
            }
        }

        /// <remarks/>
        public string ManualNo
        {
            get
            {
                return this.manualNoField;
            }
            set
            {
                this.manualNoField = value;
            }
        }

        /// <remarks/>
        public string TradeCoScc
        {
            get
            {
                return this.tradeCoSccField;
            }
            set
            {
                this.tradeCoSccField = value;
            }
        }

        /// <remarks/>
        public string GrossWt
        {
            get
            {
                return this.grossWtField;
            }
            set
            {
                this.grossWtField = value;
            }
        }

        /// <remarks/>
        public string NoteS
        {
            get
            {
                return this.noteSField;
            }
            set
            {
                this.noteSField = value;
            }
        }

        /// <remarks/>
        public string LegalLiability
        {
            get
            {
                return this.legalLiabilityField;
            }
            set
            {
                this.legalLiabilityField = value;
            }
        }

        /// <remarks/>
        public string Sign
        {
            get
            {
                return this.signField;
            }
            set
            {
                this.signField = value;
            }
        }

        /// <remarks/>
        public string MessId
        {
            get
            {
                return this.messIdField;
            }
            set
            {
                this.messIdField = value;
            }
        }

        /// <remarks/>
        public string CertSeqNo
        {
            get
            {
                return this.certSeqNoField;
            }
            set
            {
                this.certSeqNoField = value;
            }
        }

        /// <remarks/>
        public string Status
        {
            get
            {
                return this.statusField;
            }
            set
            {
                this.statusField = value;
            }
        }

        /// <remarks/>
        public string F_DATE
        {
            get
            {
                return this.f_DATEField;
            }
            set
            {
                this.f_DATEField = value;
            }
        }
        
        /// <remarks/>
        public string TAX_NO
        {
            get
            {
                return this.tAX_NOField;
            }
            set
            {
                this.tAX_NOField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.chinaport.gov.cn/dec")]
    public partial class DecMessageSddTaxSddTaxList
    {

        private string gNoField;

        private string codeTsField;

        private string gNameField;

        private string originCountryField;

        private string agreementIdField;

        private string qty1Field;

        private string unit1Field;

        private string qty2Field;

        private string unit2Field;

        private string tradeCurrField;

        private string declPriceField;

        private string declTotalField;

        private string dutyModeField;

        private string antidumpingField;

        private string antisubsidyField;

        private string dutyValueField;

        private string dutyRateField;

        private string qtyDutyRateField;

        private string regRateField;

        private string qtyRegRateField;

        private string taxRateField;

        private string antidumpingRateField;

        private string antisubsidyRateField;

        private string trashfundRateField;

        /// <remarks/>
        public string GNo
        {
            get
            {
                return this.gNoField;
            }
            set
            {
                this.gNoField = value;
            }
        }

        /// <remarks/>
        public string CodeTs
        {
            get
            {
                return this.codeTsField;
            }
            set
            {
                this.codeTsField = value;
            }
        }

        /// <remarks/>
        public string GName
        {
            get
            {
                return this.gNameField;
            }
            set
            {
                this.gNameField = value;
            }
        }

        /// <remarks/>
        public string OriginCountry
        {
            get
            {
                return this.originCountryField;
            }
            set
            {
                this.originCountryField = value;
            }
        }

        /// <remarks/>
        public string AgreementId
        {
            get
            {
                return this.agreementIdField;
            }
            set
            {
                this.agreementIdField = value;
            }
        }

        /// <remarks/>
        public string Qty1
        {
            get
            {
                return this.qty1Field;
            }
            set
            {
                this.qty1Field = value;
            }
        }

        /// <remarks/>
        public string Unit1
        {
            get
            {
                return this.unit1Field;
            }
            set
            {
                this.unit1Field = value;
            }
        }

        /// <remarks/>
        public string Qty2
        {
            get
            {
                return this.qty2Field;
            }
            set
            {
                this.qty2Field = value;
            }
        }

        /// <remarks/>
        public string Unit2
        {
            get
            {
                return this.unit2Field;
            }
            set
            {
                this.unit2Field = value;
            }
        }

        /// <remarks/>
        public string TradeCurr
        {
            get
            {
                return this.tradeCurrField;
            }
            set
            {
                this.tradeCurrField = value;
            }
        }

        /// <remarks/>
        public string DeclPrice
        {
            get
            {
                return this.declPriceField;
            }
            set
            {
                this.declPriceField = value;
            }
        }

        /// <remarks/>
        public string DeclTotal
        {
            get
            {
                return this.declTotalField;
            }
            set
            {
                this.declTotalField = value;
            }
        }

        /// <remarks/>
        public string DutyMode
        {
            get
            {
                return this.dutyModeField;
            }
            set
            {
                this.dutyModeField = value;
            }
        }

        /// <remarks/>
        public string Antidumping
        {
            get
            {
                return this.antidumpingField;
            }
            set
            {
                this.antidumpingField = value;
            }
        }

        /// <remarks/>
        public string Antisubsidy
        {
            get
            {
                return this.antisubsidyField;
            }
            set
            {
                this.antisubsidyField = value;
            }
        }

        /// <remarks/>
        public string DutyValue
        {
            get
            {
                return this.dutyValueField;
            }
            set
            {
                this.dutyValueField = value;
            }
        }

        /// <remarks/>
        public string DutyRate
        {
            get
            {
                return this.dutyRateField;
            }
            set
            {
                this.dutyRateField = value;
            }
        }

        /// <remarks/>
        public string QtyDutyRate
        {
            get
            {
                return this.qtyDutyRateField;
            }
            set
            {
                this.qtyDutyRateField = value;
            }
        }

        /// <remarks/>
        public string RegRate
        {
            get
            {
                return this.regRateField;
            }
            set
            {
                this.regRateField = value;
            }
        }

        /// <remarks/>
        public string QtyRegRate
        {
            get
            {
                return this.qtyRegRateField;
            }
            set
            {
                this.qtyRegRateField = value;
            }
        }

        /// <remarks/>
        public string TaxRate
        {
            get
            {
                return this.taxRateField;
            }
            set
            {
                this.taxRateField = value;
            }
        }

        /// <remarks/>
        public string AntidumpingRate
        {
            get
            {
                return this.antidumpingRateField;
            }
            set
            {
                this.antidumpingRateField = value;
            }
        }

        /// <remarks/>
        public string AntisubsidyRate
        {
            get
            {
                return this.antisubsidyRateField;
            }
            set
            {
                this.antisubsidyRateField = value;
            }
        }

        /// <remarks/>
        public string TrashfundRate
        {
            get
            {
                return this.trashfundRateField;
            }
            set
            {
                this.trashfundRateField = value;
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.chinaport.gov.cn/dec")]
    public partial class DecMessageSddTaxSddTaxDetail
    {

        private string gNoField;

        private string taxTypeField;

        private string realTaxField;

        /// <remarks/>
        public string GNo
        {
            get
            {
                return this.gNoField;
            }
            set
            {
                this.gNoField = value;
            }
        }

        /// <remarks/>
        public string TaxType
        {
            get
            {
                return this.taxTypeField;
            }
            set
            {
                this.taxTypeField = value;
            }
        }

        /// <remarks/>
        public string RealTax
        {
            get
            {
                return this.realTaxField;
            }
            set
            {
                this.realTaxField = value;
            }
        }
    }

}
