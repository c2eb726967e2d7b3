/*
 * Helpers that build PDA-style input XML from "name=value" field lists, read it through
 * XMLProcessing and pick Code, Message and data rows out of service answers. Tests start from the
 * shared base arrays, adjust them with With, wrap them with Table or Query, and parse them with
 * Read. With returns a new array, so the shared bases stay unchanged between tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using evsaRa;
using Xunit;

namespace evsaRa.Tests
{
    /// <summary>
    /// 按PDA的格式生成传入XML：&lt;root&gt;&lt;Query&gt;…&lt;/Query&gt;其他表&lt;/root&gt;
    /// </summary>
    static class TestXml
    {
        public static string Query(IEnumerable<string> fields, string siblings = "")
        {
            // Siblings are appended raw after the Query table and must already be well-formed XML.
            return "<root>" + Table("Query", fields) + siblings + "</root>";
        }

        public static string Table(string name, IEnumerable<string> fields)
        {
            string xml = "";
            foreach (string field in fields)
            {
                // Splits into at most two parts, so a value may itself contain '='. Every field
                // here needs an '=', or pair[1] does not exist. Values are XML-escaped, while
                // names are used as given.
                string[] pair = field.Split(new[] { '=' }, 2);
                xml += "<" + pair[0] + ">" + SecurityElement.Escape(pair[1]) + "</" + pair[0] + ">";
            }
            return "<" + name + ">" + xml + "</" + name + ">";
        }

        /// <summary>
        /// overrides 中 "K=V" 改写或增加字段，只有 "K" 时删除该字段
        /// </summary>
        public static string[] With(string[] fields, params string[] overrides)
        {
            // Works on a copy. Each override removes every field with the same key, then appends
            // "K=V" at the end. For example, ["A=1","B=2"] with "A=3","B" gives ["B=2","A=3"] and
            // then ["A=3"].
            List<string> result = fields.ToList();
            foreach (string item in overrides)
            {
                string key = item.Split('=')[0];
                result.RemoveAll(field => field.Split('=')[0] == key);
                if (item.Contains("=")) result.Add(item);
            }
            return result.ToArray();
        }

        public static DataSet Read(string xml)
        {
            XMLProcessing xml_processing = new XMLProcessing();
            // Fails the calling test with ErrorInfo when the XML cannot be read.
            Assert.True(xml_processing.ReadXmlStr(xml), xml_processing.ErrorInfo);
            return xml_processing.Ds_InputData;
        }

        /// <summary>
        /// Base OBD result that the gas tests judge as passed (PDJG 1).
        /// </summary>
        public static readonly string[] ObdResult =
        {
            "JYLSH=OBD001", "JCCS=1", "RLZL=A", "CheckResult=1", "Role=OBD检测员", "StartTime=2026-12-10 10:00:00", "EndTime=2026-12-10 10:05:00",
            "VIN=LSVAA4182E2100001", "OBDTYPE=EOBD", "ODO=12000", "OBDProtocol=ISO15765", "IsRecheck=0", "RecheckContent=", "RecheckCondItIon=",
            "Communication=1", "CommunicationFailureMsg=", "FaultIndicator=1", "FaultIndicatingLamp=1", "MILLampMileage=0", "ReadyState=1"
        };

        public static readonly string[] OutlookResult =
        {
            "JYLSH=WJ001", "JCCS=1", "KSSJ=2026-12-10 09:00:00", "JSSJ=2026-12-10 09:10:00", "HPHM=苏A12345", "HPYS=蓝", "VIN=LSVAA4182E2100001",
            "RLZL=A", "RESULT=Y", "LCBDS=12000", "JCFF=SDS", "WJY=李四", "JXZK=Y", "PQWRKZZZ=Y", "PQWRKZZZSS=", "SJYMHY=N", "SJYMHYSS=",
            "RYZFKZXT=Y", "RYZFKZXTSS=", "QZTFXT=Y", "FDJDKB=Y", "YBGZ=Y", "YWJXGZ=N", "JPQYWXL=N", "FDJDYTSL=N", "OBD=Y", "LTQY=Y",
            "LTGZQJ=Y", "GBKTNF=Y", "ZDYXGN=Y", "YXYP=N", "GKF=Y"
        };

        /// <summary>
        /// The gas row is recognised by AirCoefficient, and dropping that field makes the fuel
        /// undecidable.
        /// </summary>
        public static readonly string[] GasLiveData =
        {
            "JYLSH=SS001", "JCCS=1", "Devno=D01", "SynTime=2026-12-10 10:11:12.123", "Velocity=30.5", "CoolantTemp=90", "EngineRev=2000",
            "DTC=", "M=12000", "SolarTermDoorPosition=15", "CalculationLoad=40", "AirCoefficient=1.01"
        };

        /// <summary>
        /// The diesel row carries EGT and other diesel-only columns and no AirCoefficient.
        /// </summary>
        public static readonly string[] DieselLiveData =
        {
            "JYLSH=SS002", "JCCS=1", "Devno=D02", "SynTime=2026-12-10 10:11:12.123", "Velocity=20", "CoolantTemp=85", "EngineRev=1500",
            "DTC=", "M=50000", "ThrottlePositio=30", "EngineOutputPower=80", "ChargeAirPressur=120", "FuelConsumptio=10", "NOXConcentration=300",
            "UreaInjectionVolume=5", "EGT=400", "DPFDifferentialPressure=3", "EGRPosition=20", "FuelDeliveryPressure=1600"
        };

        /// <summary>
        /// 返回XML的Code、Message及data中的行
        /// </summary>
        public static string Code(this XElement answer) { return answer.Element("Code").Value; }

        public static string Message(this XElement answer) { return answer.Element("Message").Value; }

        /// <summary>
        /// Returns the Row children of data and throws when the answer has no data element.
        /// </summary>
        public static List<XElement> Rows(this XElement answer) { return answer.Element("data").Elements("Row").ToList(); }
    }
}
