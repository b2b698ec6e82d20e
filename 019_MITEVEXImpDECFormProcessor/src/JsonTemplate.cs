/*
 * Supplies two fixed JSON documents for a declaration, each returned from a verbatim string
 * literal with no parameters and no shared state. Their property names are the JSON-side names
 * produced by DecXmlToJson, such as "preDecHead", "preDecList" and "preDecContainer", so the names
 * line up with the output of that table. The two documents differ in layout. The first keeps goods
 * lines in a top-level "decListVoList" array and writes counts and weights as JSON numbers. The
 * second nests the lines inside "preDecHead" and quotes most header numbers as strings.
 */
using System;

namespace MITEVEX.Imp.DECFormProcessor
{
    /// <summary>
    /// The class has no fields, so both methods can be called without setup and in any order.
    /// </summary>
    public static  class JsonTemplate
    {
        /// <summary>
        /// Returns the first layout. Its top-level keys, preDecHead, decListVoList,
        /// preDecContainer, preDecDoc and preDecLicense, match the table values for DecHead,
        /// DecLists, DecContainers, EdocRealation and DecLicenseDocus. Each decListVoList entry
        /// wraps its fields in a "preDecList" object, which follows the DecLists/DecList nesting.
        /// </summary>
        public static String GetTemplateJson()
        {
            // In a verbatim @ string each "" stands for one double quote, so ""packNo"": 2 becomes
            // "packNo": 2 in the returned text. Line breaks and indentation are kept as written.
            // Values carry their JSON types: packNo, grossWt, netWt, gNo and the prices are
            // numbers, and codes are strings. An empty "qty2" or "cusCiqNo" is an empty string,
            // not null. Padding inside a value, such as the spaces after "AB" in the second line's
            // cusSupvDmd, is part of that value.
            string _template = @"{
    ""preDecHead"": {
        ""cusCiqNo"": """",
        ""rcvgdTradeCode"": ""1101919107"",
        ""agentCode"": ""1101919107"",
        ""agentName"": ""示例商行"",
        ""ownerCode"": ""1101919107"",
        ""ownerName"": ""示例商行"",
        ""coOwner"": ""1"",
        ""customMaster"": ""0102"",
        ""entryType"": ""M"",
        ""billNo"": ""123123"",
        ""iEDate"": ""2017-09-09"",
        ""distinatePort"": ""101"",
        ""districtCode"": ""11049"",
        ""cusTrafMode"": ""0"",
        ""trafName"": ""飞机"",
        ""cusVoyageNo"": ""123123"",
        ""cusTradeNationCode"": ""103"",
        ""cusTradeCountry"": ""142"",
        ""iEPort"": ""0100"",
        ""contrNo"": ""1231"",
        ""billType"": ""1"",
        ""copNo"": ""892819009"",
        ""supvModeCdde"": ""0110"",
        ""cutMode"": ""101"",
        ""licenseNo"": ""11-11-11111111111111"",
        ""wrapType"": ""1"",
        ""packNo"": 2,
        ""grossWt"": 332,
        ""netWt"": 23,
        ""paymentMark"": ""1"",
        ""transMode"": ""1"",
        ""relativeId"": ""111111111111111111"",
        ""relmanNo"": ""111111111111"",
        ""bonNo"": ""123"",
        ""customsField"": ""213"",
        ""otherMark"": ""1"",
        ""otherRate"": 12,
        ""dclTrnRelFlag"": ""0"",
        ""contaCount"": 3,
        ""attaDocuCdstr"": ""1,2"",
        ""promiseItems"": ""999"",
        ""noteS"": ""321"",
        ""consignorCname"": ""大喵2"",
        ""consigneeCname"": ""示例商行"",
        ""custmRegNo"": ""1101919107"",
        ""declRegName"": ""231423"",
        ""cusIEFlag"": ""E"",
        ""cusRemark"": ""00000""
    },
    ""decListVoList"": [
        {
            ""preDecList"": {
                ""codeTs"": ""2001100000"",
                ""gName"": ""用醋或醋酸制作的黄瓜及小黄瓜2"",
                ""gModel"": ""1|1|1"",
                ""cusOriginCountry"": ""102"",
                ""destinationCountry"": ""102"",
                ""tradeCurr"": ""110"",
                ""declPrice"": 20.13,
                ""declTotal"": 205.93,
                ""gQty"": 10.23,
                ""gUnit"": ""035"",
                ""qty1"": 11,
                ""unit1"": ""035"",
                ""qty2"": """",
                ""unit2"": ""035"",
                ""dutyMode"": ""1"",
                ""wrapType"": ""1"",
                ""cusSupvDmd"": ""AB"",
                ""cusCiqNo"": """",
                ""gNo"": 1
            }
        },
        {
            ""preDecList"": {
                ""codeTs"": ""2001100000"",
                ""gName"": ""用醋或醋酸制作的黄瓜及小黄瓜3"",
                ""gModel"": ""1|1|1"",
                ""supvDmd"": ""R/S"",
                ""cusOriginCountry"": ""102"",
                ""destinationCountry"": ""102"",
                ""tradeCurr"": ""110"",
                ""declPrice"": 1,
                ""declTotal"": 11,
                ""gQty"": 11,
                ""gUnit"": ""035"",
                ""qty1"": 11,
                ""unit1"": ""035"",
                ""dutyMode"": ""1"",
                ""wrapType"": ""1"",
                ""cusSupvDmd"": ""AB        "",
                ""cusCiqNo"": """",
                ""gNo"": 2
            }
        }
    ],
    ""preDecContainer"": [
        {
            ""containerNo"": ""123"",
            ""containerMdCode"": ""L"",
            ""containerWt"": 327.1,
            ""contSeqNo"": 1,
            ""cusCiqNo"": """"
        },
        {
            ""containerNo"": ""456"",
            ""containerMdCode"": ""S"",
            ""containerWt"": 654.9,
            ""contSeqNo"": 2,
            ""cusCiqNo"": """"
        }
    ],
    ""preDecDoc"": [
        {
            ""attTypeCode"": ""00000001"",
            ""attFmtTypeCode"": ""US"",
            ""entOrigFileName"": ""xxx.pdf"",
            ""bizTypeCode"": ""DECEDOC"",
            ""uploadOpTypeCode"": ""F"",
            ""attSeqNo"": 1,
            ""cusCiqNo"": """"
        },
        {
            ""attTypeCode"": ""00000002"",
            ""attFmtTypeCode"": ""US"",
            ""entOrigFileName"": ""xxx1.pdf"",
            ""bizTypeCode"": ""DECEDOC"",
            ""uploadOpTypeCode"": ""F"",
            ""attSeqNo"": 2,
            ""cusCiqNo"": ""I20170000000009994""
        }
    ],
    ""preDecLicense"": [
        {
            ""acmpFormCode"": ""1"",
            ""acmpFormNo"": ""11"",
            ""cusCiqNo"": ""I20170000000009994"",
            ""formSeqNo"": 1
        },
        {
            ""acmpFormCode"": ""2"",
            ""acmpFormNo"": ""22"",
            ""cusCiqNo"": ""I20170000000009994"",
            ""formSeqNo"": 2
        }
    ]
}";
            // The method returns the literal as is and does no parsing or checking, so a syntax
            // error inside the string only surfaces in whatever parses the result.
            return _template;
        }

        /// <summary>
        /// Returns the second layout. Here the goods lines sit in a "preDecList" array inside
        /// "preDecHead", and each entry again wraps a "preDecList" object. The document and
        /// relation arrays use the keys "edocRealation" and "ecoRealation" rather than the table's
        /// "preDecDoc" and "preDecCusEcoRels". Code that reads one layout will not find these
        /// sections in the other.
        /// </summary>
        public static string GetNewTemplateJson()
        {
            // In this layout, header counts and weights such as packNo, grossWt and contaCount are
            // quoted strings. In the lines and containers, declPrice, gQty, gNo, containerWt and
            // contSeqNo stay numbers. The header uses "cooperate" where the first layout has
            // "coOwner", and adds "tradeCoScc". Both container entries carry containerNo "123", so
            // nothing in the literal keeps container numbers distinct.
            string templatejson = @"{  
    ""preDecHead"" :{  
        ""cusCiqNo"" :""111"" ,
        ""rcvgdTradeCode"" :""11"",
        ""tradeCoScc"" :""11"" ,
        ""agentCode"" :""11"",
        ""agentScc"" :""11"" ,
        ""agentName"" :""xxx"" ,
        ""ownerCode"" :""11"" ,
        ""ownerScc"" :""11"" ,
        ""ownerName"" :""xxx"" ,
        ""cooperate"" :""1"" ,
        ""customMaster"" :""1"",
        ""entryType"" :""01"" ,
        ""billNo"" :""23010384849 "" ,
        ""iEDate"" :""2017-09-09"" ,
        ""distinatePort"" :""11"" ,
        ""districtCode"" :""11"" ,
        ""cusTrafMode"" :""11"" ,
        ""trafName"" :""xxx"" ,
        ""cusVoyageNo"" :""26343625454"" ,
        ""cusTradeNationCode"" :""330"" ,
        ""cusTradeCountry"" :""110"" ,
        ""iEPort"" :""1221"" ,
        ""contrNo"" :""12112"" ,
        ""supvModeCdde"" :""0110"" ,
        ""cutMode"" :""11"" ,
        ""licenseNo"" :""222"",
        ""wrapType"" :""1212"",
        ""packNo"" :""333"",
        ""grossWt"" :""444"" ,
        ""netWt"" :""333"" ,
        ""paymentMark"" :""3333"" ,
        ""transMode"" :""11"" ,
        ""relativeId"" :""2"" ,
        ""relmanNo"" :""23"" ,
        ""bonNo"" :""111"" ,
        ""customsField"" :""222"" ,
        ""otherMark"" :""33"" ,
        ""otherRate"" :""4444"" ,
        ""dclTrnRelFlag"" :""111"" ,
        ""contaCount"" :""333"",
        ""attaDocuCdstr"" :""1441""  ,
        ""promiseItems"" :""111""  ,
        ""noteS"" :""111"" ,
        ""consignorCname"" :""111"" ,
        ""consigneeCname"" :""111"" ,
        ""cusIEFlag"" :""I"" ,
        ""cusRemark"" :""111"",
        ""preDecList"" :
      [
          {""preDecList"" : {
          ""codeTs"": ""2001100000"" ,
        ""gName"" :""用醋或醋酸制作的黄瓜及小黄瓜2"",
        ""gModel"" :""1|1|1"",
        ""supvDmd"":""R/S"",
        ""cusOriginCountry"" :""102"",
        ""destinationCountry"" :""102"",
        ""tradeCurr"" :""110"",
        ""declPrice"" :111,
        ""declTotal"" :111,
        ""gQty"" :11,
        ""gUnit"" :""035"",
        ""qty1"" :11,
        ""unit1"" :""035"",
        ""unit2"" :""3333"",
        ""dutyMode"" :""1"",
        ""wrapType"":""1"",
        ""cusSupvDmd"" :""AB        "",
        ""cusCiqNo"" :""333333333"",
        ""gNo"" :1
    }},
    {""preDecList"" : {
          ""codeTs"": ""2001100000"" ,
        ""gName"" :""用醋或醋酸制作的黄瓜及小黄瓜3"",
        ""gModel"" :""1|1|1"",
        ""supvDmd"":""R/S"",
        ""cusOriginCountry"" :""102"",
        ""destinationCountry"" :""102"",
        ""tradeCurr"" :""110"",
        ""declPrice"" :1,
        ""declTotal"" :11,
        ""gQty"" :11,
        ""gUnit"" :""035"",
        ""qty1"" :11,
        ""unit1"" :""035"",
        ""dutyMode"" :""1"",
        ""wrapType"":""1"",
        ""cusSupvDmd"" :""AB        "",
        ""cusCiqNo"" :""333333333"",
        ""gNo"" :2
    }}
]
},

""preDecContainer"":[
    {
    ""containerNo"" :""123"" ,
    ""containerMdCode"":""L"",
    ""containerWt"":111,
    ""contSeqNo"" :1,
    ""cusCiqNo"" :""cusCiqNo1""
},
     {
    ""containerNo"" :""123"" ,
    ""containerMdCode"":""L"",
    ""containerWt"":111,
    ""contSeqNo"" :2,
    ""cusCiqNo"" :""cusCiqNo1""
}],

""edocRealation"":[
    {
  ""eesseqno"" :""WF201709110001"" ,
  ""cusCiqNo"" :""cccccc"" ,
  ""acmpFormCode"" :""11111"" ,
  ""formSeqNo"" :""1111"",
  ""opNote"" :""111"" ,
  ""attTypeCode"" :""1"" ,
  ""attFmtTypeCode"" :""1"" ,
  ""entOrigFileName"" :""1"" ,
  ""bizTypeCode"" :""0"" ,
  ""attEdocNo"" :""1"",
  ""origFileName"" :""111"",
  ""uploadOpTypeCode"" :""F"" ,
  ""attSeqNo"" :""111""
},
   {
  ""eesseqno"" :""WF201709110001"" ,
  ""cusCiqNo"" :""cccccc"" ,
  ""acmpFormCode"" :""11111"" ,
  ""formSeqNo"" :""1111"",
  ""opNote"" :""111"" ,
  ""attTypeCode"" :""1"" ,
  ""attFmtTypeCode"" :""1"" ,
  ""entOrigFileName"" :""1"" ,
  ""bizTypeCode"" :""0"" ,
  ""attEdocNo"" :""1"",
  ""origFileName"" :""111"",
  ""uploadOpTypeCode"" :""F"" ,
  ""attSeqNo"" :""111""
}],
        

     ""ecoRealation"":[
        {
  
  ""cusCiqNo"" :""cccccc"" ,
  ""attTypeCode"" :""1"" ,
  ""entEcoTransNo"" :""1"",
  ""edocCopId"" :""111"",
  ""attFmtTypeCode"" :""1"" ,
  ""bizTypeCode"" :""0"" ,
  ""attEdocNo"" :""1""
},
   {
  ""cusCiqNo"" :""cccccc"" ,
  ""attTypeCode"" :""1"" ,
  ""entEcoTransNo"" :""1"",
  ""edocCopId"" :""111"",
  ""attFmtTypeCode"" :""1"" ,
  ""bizTypeCode"" :""0"" ,
  ""attEdocNo"" :""1""
}]
}

";
            // The returned text ends with a line break and a blank line after the closing brace,
            // because the verbatim literal keeps them. A JSON parser skips that trailing
            // whitespace.
            return templatejson;
        }
    }
    
}
