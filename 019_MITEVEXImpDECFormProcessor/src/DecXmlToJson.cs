/*
 * Renames XML element names to the JSON property names used in the declaration JSON, through a
 * fixed lookup table. Callers pass one name at a time to XmlToJsonNameMap. A listed name comes
 * back renamed, so "DecHead" becomes "preDecHead"; any other name comes back unchanged. The table
 * is the only state. The static constructor fills it before first use, and the code here only
 * reads it afterwards. Section names and field names share this one flat table, so a name maps the
 * same way at any depth of the document.
 */
using System;
using System.Collections.Generic;

namespace MITEVEX.Imp.DECFormProcessor
{
    public class DecXmlToJson
    {
        /// <summary>
        /// Keyed with the default case-sensitive string comparer, so "dechead" or "DECHEAD" misses
        /// the table and is returned as given. Only the static constructor writes it, and only
        /// XmlToJsonNameMap reads it.
        /// </summary>
        static Dictionary<string, string> dict;
        /// <summary>
        /// Gets its result from a single table lookup: "GrossWet" gives "grossWt", while an
        /// unlisted name such as "Foo" gives "Foo". Several keys share one target, so the XML name
        /// cannot be recovered from the result; for example, "ContainerId" and "ContaNo" both give
        /// "containerNo".
        /// </summary>
        public static string XmlToJsonNameMap(string name)
        {
            // An empty string returns "" without a lookup. A null name passes the empty-string
            // test and reaches ContainsKey, which throws ArgumentNullException for a null key.
            if (name != "" && dict.ContainsKey(name))
            { 
                return dict[name];
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// The runtime runs this once, before the class is first used, so the table is full by the
        /// time XmlToJsonNameMap reads it. Add throws on a repeated key, and an exception here
        /// makes every later use of the type throw TypeInitializationException. Each new key must
        /// therefore differ from every existing one, including near-spellings such as
        /// "EcoRealation" and "EcoRelation", which are both present.
        /// </summary>
        static DecXmlToJson()
        {

            dict = new Dictionary<string, string>();
            // These are section names that become JSON object and array names. "DecLists" becomes
            // "decListVoList", and each "DecList" inside it becomes "preDecList".
            dict.Add("DecHead", "preDecHead");
            dict.Add("DecLists", "decListVoList");
            dict.Add("DecList", "preDecList");
            dict.Add("DecContainers", "preDecContainer");
            dict.Add("DecLicenseDocus", "preDecLicense");
            dict.Add("EdocRealation", "preDecDoc");
            dict.Add("EcoRealation", "preDecCusEcoRels");
            dict.Add("DecSign", "decSign");
            dict.Add("SddTaxHead", "decSddTaxHead");
            dict.Add("SddTaxLists", "decSddTaxLists");
            dict.Add("SddTaxDetails", "decSddTaxDetails");
            dict.Add("TrnHead", "preDecTrnHead");
            dict.Add("TrnList", "preDecTrnList");
            dict.Add("TrnContainers", "preDecTrnContainers");
            dict.Add("TrnContaGoodsList", "preDecTrnContaGoods");

            // Most header names only lose their capital first letter. Some are renamed outright:
            // "TrafMode" becomes "cusTrafMode" and "DecFreeTxtVoyNo" becomes "cusVoyageNo".
            dict.Add("TradeCode", "rcvgdTradeCode");
            dict.Add("TradeCodeScc", "rcvgdTradeScc");
            dict.Add("AgentCode", "agentCode");
            dict.Add("AgentName", "agentName");
            dict.Add("AgentCodeScc", "agentScc");
            dict.Add("OwnerCode", "ownerCode");
            dict.Add("OwnerName", "ownerName");
            dict.Add("OwnerCodeScc", "ownerScc");
            dict.Add("CustomMaster", "customMaster");
            dict.Add("EntryType", "entryType");
            dict.Add("IEDate", "iEDate");
            dict.Add("DistinatePort", "distinatePort");
            dict.Add("DistrictCode", "districtCode");
            dict.Add("TrafMode", "cusTrafMode");
            dict.Add("TrafName", "trafName");
            dict.Add("DecFreeTxtVoyNo", "cusVoyageNo");
            dict.Add("TradeAreaCode", "cusTradeNationCode");
            dict.Add("TradeCountry", "cusTradeCountry");
            dict.Add("IEPort", "iEPort");
            dict.Add("ContrNo", "contrNo");

            dict.Add("TradeMode", "supvModeCdde");
            dict.Add("CutMode", "cutMode");
            dict.Add("ManualNo", "manualNo");
            dict.Add("LicenseNo", "licenseNo");
            dict.Add("WrapType", "wrapType");
            dict.Add("PackNo", "packNo");
            dict.Add("GrossWet", "grossWt");
            dict.Add("NetWt", "netWt");
            dict.Add("PaymentMark", "paymentMark");
            dict.Add("TransMode", "transMode");
            dict.Add("RelId", "relativeId");
            dict.Add("RelManNo", "relmanNo");
            dict.Add("BonNo", "bonNo");
            dict.Add("CusFie", "customsField");
            dict.Add("FeeCurr", "feeCurr"); 
            dict.Add("FeeMark", "feeMark");
            dict.Add("FeeRate", "feeRate");
            dict.Add("OtherCurr", "otherCurr");
            dict.Add("OtherMark", "otherMark");
            dict.Add("OtherRate", "otherRate");
            dict.Add("InsurCurr", "insurCurr");
            dict.Add("InsurMark", "insurMark");
            dict.Add("InsurRate", "insurRate");
            dict.Add("DeclTrnRel", "dclTrnRelFlag");
            dict.Add("PayWay", "inRatio");
            dict.Add("ApprNo", "apprNo");
            dict.Add("PreEntryId", "preEntryId");
            dict.Add("PROMISE_ITMES", "promiseItems");
            dict.Add("NoteS", "noteS");
            dict.Add("TradeName", "consigneeCname");
            dict.Add("IEFlag", "cusIEFlag");
            dict.Add("BillType", "billType");
            dict.Add("Type", "cusRemark");
            dict.Add("ClientSeqNo", "copNo");

            // Goods-line names: "FirstQty" and "SecondQty" become "qty1" and "qty2". Because the
            // table is flat, a name that appears in both header and lines, such as "WrapType",
            // maps to "wrapType" in both places.
            dict.Add("DecNo", "dclrNo");
            dict.Add("DecBpNo", "dclrCntWay");
            dict.Add("ContrItem", "contrItem");
            dict.Add("CodeTS", "codeTs");
            dict.Add("GName", "gName");
            dict.Add("GModel", "gModel");
            dict.Add("OriginCountry", "cusOriginCountry");
            dict.Add("DestinationCountry", "destinationCountry");
            dict.Add("TradeCurr", "tradeCurr");
            dict.Add("DeclPrice", "declPrice");
            dict.Add("DeclTotal", "declTotal");
            dict.Add("GQty", "gQty");
            dict.Add("GUnit", "gUnit");
            dict.Add("FirstQty", "qty1");
            dict.Add("FirstUnit", "unit1");
            dict.Add("SecondQty", "qty2");
            dict.Add("SecondUnit", "unit2");
            dict.Add("DutyMode", "dutyMode");
            dict.Add("ExgVersion", "exgVersion");
            dict.Add("ExgNo", "exgNo");
            dict.Add("UseTo", "useto");
            dict.Add("WorkUsd", "workUsd");
            dict.Add("ContainerId", "containerNo");
            dict.Add("ContainerMd", "containerMdCode");
            dict.Add("ContainerWt", "containerWt");

            // These targets are the property names found in the preDecLicense and preDecDoc
            // entries of JsonTemplate, such as "acmpFormCode" and "attTypeCode".
            dict.Add("DocuCode", "acmpFormCode");
            dict.Add("CertCode", "acmpFormNo");
            dict.Add("EdocCode", "attTypeCode");
            dict.Add("EdocFomatType", "attFmtTypeCode");
            dict.Add("EdocID", "attEdocNo");
            dict.Add("OpNote", "opNote");
            dict.Add("EdocCopId", "entOrigFileName");
            dict.Add("GNo", "gNo");
            dict.Add("ContaSn", "contSeqNo");

            // This second set of container names lands on the same JSON names as the set above.
            // "ContaNo" gives "containerNo", the same as "ContainerId", and "ContaModel" gives
            // "containerMdCode", the same as "ContainerMd".
            dict.Add("ContaNo", "containerNo");
            dict.Add("ContaGoodsCount", "contaGoodsCount");
            dict.Add("ContaGoodsWeight", "contaGoodsWeight");
            dict.Add("ContaModel", "containerMdCode");
            dict.Add("SealNo", "sealNo");

            dict.Add("TransName", "inbordTransName");
            dict.Add("TransWeight", "transWeight");
            dict.Add("ShipId", "trafNo");
            dict.Add("ShipNameEn", "shipNameEn");
            dict.Add("VoyNo", "cusVoyageNo");
            dict.Add("BillNo", "billNo");
            dict.Add("TrnPreId", "spTrnSeqNo");
            dict.Add("TurnNo", "transDclNo");
            dict.Add("TransNo", "transNo");

            dict.Add("ESealFlag", "esealFlag");
            dict.Add("TransFlag", "transFlag");
            dict.Add("TrnType", "transType");
            dict.Add("NativeTrafMode", "inbordTrafMode"); 
            dict.Add("TrafCustomsNo", "inbordTrspmcNo");
            dict.Add("NativeShipName", "inbordTrspmcName");
            dict.Add("NativeVoyageNo", "inbordTrspmcVygNo"); 

            dict.Add("ContractorName", "contractorName");
            dict.Add("ContractorCode", "contractorCode");
            dict.Add("ApplCodeScc", "transApplScc");
            

            dict.Add("ValidTime", "validDate");
            dict.Add("TaxType", "taxType");
            dict.Add("RealTax", "realTax");
            dict.Add("AgreementId", "agreementNo");
            dict.Add("Antidumping", "antidumping");
            dict.Add("Antisubsidy", "antisubsidy");
            dict.Add("DutyValue", "dutyValue");
            dict.Add("DutyRate", "dutyRate");
            dict.Add("QtyDutyRate", "qtyDutyRate");
            dict.Add("RegRate", "regRate");
            dict.Add("QtyRegRate", "qtyRegRate");
            dict.Add("TaxRate", "taxRate");
            dict.Add("AntidumpingRate", "antidumpingRate");
            dict.Add("AntisubsidyRate", "antisubsidyRate");
            dict.Add("TrashfundRate", "trashfundRate");

            dict.Add("F_DATE", "firIDate");
            dict.Add("TAX_NO", "taxNo");
            dict.Add("ICCode", "iccardId");
            dict.Add("OperType", "operType");
            // This is the only entry whose key and value are identical, so "Sign" comes back as
            // "Sign".
            dict.Add("Sign", "Sign");
            dict.Add("Certificate", "signCertNo");
            dict.Add("SignDate", "signDate");
            dict.Add("CertType", "certType");

            dict.Add("EcoCertNo", "ecoCertNo");
            dict.Add("EcoGNo", "ecoGNo");
            dict.Add("EdocOwnerName", "attEdocId");
            dict.Add("EcoRelation", "preDecCusEcoRels");
            // "DecGNo" shares its target "gNo" with "GNo", just as "EcoRelation" shares
            // "preDecCusEcoRels" with "EcoRealation".
            dict.Add("DecGNo", "gNo");
 
        }
    }
}
