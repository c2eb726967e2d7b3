/*
 * Unit tests for the data-model classes that turn PDA input XML into result objects, caches and
 * answer XML. Each test builds an input with the TestXml helpers: a base field list, overrides and
 * optional sibling tables. It reads that input into a DataSet and hands the tables or a row to the
 * class under test. It then checks computed fields or the exact ErrorInfo text. Both accepted and
 * refused inputs are covered. xUnit creates a new test class instance for each test, so the
 * process-data and photo caches held in fields start empty every time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DataModel;
using System.Xml.Linq;
using Xunit;

namespace evsaRa.Tests
{
    public class OBDResultDataTests
    {
        /// <summary>
        /// Sibling table with two trouble codes numbered 1 and 2 and a Count of 2. The lamp test
        /// expects them joined as code:detail pairs separated by ';'.
        /// </summary>
        const string dtc_list = "<FaultIndicatingMsg><Count>2</Count><DTC1>P0101</DTC1><Detail1>空气流量</Detail1><DTC2>P0300</DTC2><Detail2>失火</Detail2></FaultIndicatingMsg>";

        /// <summary>
        /// Applies the overrides to the ObdResult base fields and appends the siblings after the
        /// Query table inside root. The whole DataSet goes to the constructor with the gas flag, so
        /// tables such as ReadyStateMsg or IUPRDataMsg are visible to it.
        /// </summary>
        static OBDResultData Read(bool gas, string[] overrides, string siblings = "")
        {
            return new OBDResultData(gas, TestXml.Read(TestXml.Query(TestXml.With(TestXml.ObdResult, overrides), siblings)));
        }

        /// <summary>
        /// The unchanged base result gives PDJG 1. A failed communication gives 0, and so does
        /// FaultIndicator=0. ReadyState=0 gives 0 only with certain monitor columns: OSH=1 for gas
        /// turns it back to 1, and for diesel the OS/OSH/DOC/DPF set gives 1 where EGR/SCR/POC/CC
        /// gives 0. So which ReadyStateMsg columns count depends on the gas flag.
        /// </summary>
        [Theory]
        [InlineData(true, new string[0], "", "1")]
        [InlineData(true, new[] { "Communication=0", "CommunicationFailureMsg=1" }, "", "0")]
        [InlineData(true, new[] { "FaultIndicator=0" }, "", "0")]
        [InlineData(true, new[] { "ReadyState=0" }, "<ReadyStateMsg><CC>0</CC><OS>0</OS><OSH>0</OSH><SCR>0</SCR></ReadyStateMsg>", "0")]
        [InlineData(true, new[] { "ReadyState=0" }, "<ReadyStateMsg><CC>0</CC><OS>0</OS><OSH>1</OSH><SCR>0</SCR><DPF>0</DPF></ReadyStateMsg>", "1")]
        [InlineData(false, new[] { "ReadyState=0" }, "<ReadyStateMsg><EGR>0</EGR><SCR>0</SCR><POC>0</POC><CC>0</CC></ReadyStateMsg>", "0")]
        [InlineData(false, new[] { "ReadyState=0" }, "<ReadyStateMsg><CC>0</CC><OS>0</OS><OSH>0</OSH><DOC>0</DOC><DPF>0</DPF></ReadyStateMsg>", "1")]
        public void JudgesPassOrFail(bool gas, string[] overrides, string siblings, string pdjg)
        {
            OBDResultData rd = Read(gas, overrides, siblings);
            // InitResultDataSuccess is checked first with ErrorInfo as the message, so a refused
            // input shows its reason instead of a PDJG mismatch.
            Assert.True(rd.InitResultDataSuccess, rd.ErrorInfo);
            Assert.Equal(pdjg, rd.PDJG);
        }

        [Fact]
        public void KeepsDtcListOnlyWhileLampIsOff()
        {
            // With lamp status 0, GZDM keeps the joined code list and PDJG is 0.
            OBDResultData rd = Read(true, new[] { "FaultIndicatingLamp=0" }, dtc_list);
            Assert.Equal("P0101:空气流量;P0300:失火|0", rd.GZDM + "|" + rd.PDJG);
            // With lamp status 1, GZDM is empty, SCMILZT echoes 1 and PDJG is 1, even though the
            // same code list was sent.
            rd = Read(true, new[] { "FaultIndicatingLamp=1" }, dtc_list);
            Assert.Equal("|1|1", rd.GZDM + "|" + rd.SCMILZT + "|" + rd.PDJG);
        }

        [Fact]
        public void NewCarReadinessIsNotJudged()
        {
            // ReadyState=2 marks a new car, so monitors at 0 do not fail it. Remark carries the
            // new-car note, PDJG stays 1, and ZDJXZT begins with the ready state followed by '/'.
            OBDResultData rd = Read(true, new[] { "ReadyState=2" }, "<ReadyStateMsg><CC>0</CC><OS>0</OS><OSH>0</OSH><EGR>0</EGR></ReadyStateMsg>");
            Assert.Equal("新车不判断就绪未完成状态|1", rd.Remark + "|" + rd.PDJG);
            Assert.StartsWith("2/", rd.ZDJXZT);
        }

        [Fact]
        public void IuprRateIsCompletionsOverConditions()
        {
            // Each IUPR value is completions_&_conditions_&_rate. For example, 10 completions over
            // 20 conditions gives 10/20 = 50. The oxygen sensor pair 1 over 4 gives 25. Zero
            // conditions yield a rate of 0 instead of a division (3_&_0_&_0).
            string iupr = "<IUPRDataMsg><CMCCB1>10</CMCCB1><CMCECB1>20</CMCECB1><CMCCB2>3</CMCCB2><CMCECB2>0</CMCECB2>"
                + "<O2SMCCB1>1</O2SMCCB1><O2SMCECB1>4</O2SMCECB1><O2SMCCB2>0</O2SMCCB2><O2SMCECB2>0</O2SMCECB2><EVAPC>0</EVAPC><EVAPEC>0</EVAPEC>"
                + "<EGRC>0</EGRC><EGREC>0</EGREC><GPFC1>0</GPFC1><GPFEC1>0</GPFEC1><GPFC2>0</GPFC2><GPFEC2>0</GPFEC2><AMCCC>0</AMCCC><AMCEC>0</AMCEC></IUPRDataMsg>";
            OBDResultData rd = Read(true, new string[0], iupr);
            Assert.Equal("10_&_20_&_50", rd.IUPR1);
            Assert.Equal("3_&_0_&_0", rd.IUPR2);
            Assert.Equal("1_&_4_&_25", rd.IUPR3);
        }

        [Fact]
        public void JoinsCalidAndCvnOfEachControlUnit()
        {
            // Only ENGINE and OTHER tables are given. CALID, CVN and KZDYMC each get three slots
            // joined by '_|_' with the middle slot empty, so a control unit without a table still
            // takes its slot.
            OBDResultData rd = Read(true, new string[0], "<ENGINE><CALID>E1</CALID><CVN>V1</CVN></ENGINE><OTHER><CALID>O3</CALID><CVN>V3</CVN></OTHER>");
            Assert.Equal("E1_|__|_O3", rd.CALID);
            Assert.Equal("V1_|__|_V3", rd.CVN);
            Assert.Equal("发动机控制单元_|__|_其他控制单元", rd.KZDYMC);
        }

        /// <summary>
        /// "Role" has no '=', so With removes that field. The missing column then makes reading
        /// fail, with a fixed prefix followed by exception text; StartsWith is used for all three
        /// cases.
        /// </summary>
        [Theory]
        [InlineData("CheckResult=2", "传入OBD结果判定结果(2)不符合要求")]
        [InlineData("Communication=5", "通信是否成功上传数据不符合要求")]
        [InlineData("Role", "读取传入OBD结果数据出错：")]
        public void RefusesBadResult(string change, string error_info)
        {
            OBDResultData rd = Read(true, new[] { change });
            Assert.False(rd.InitResultDataSuccess);
            Assert.StartsWith(error_info, rd.ErrorInfo);
        }
    }

    public class OutLookCheckResultDataTests
    {
        /// <summary>
        /// RESULT is derived, not copied from the RESULT input field, which is Y in the base list.
        /// YWJXGZ=Y or QZTFXT=N turns it to N. Fuel B with QZTFXT=N and RYZFKZXT removed gives Y
        /// again, so the checked items depend on the fuel code.
        /// </summary>
        [Theory]
        [InlineData(new string[0], "Y")]
        [InlineData(new[] { "YWJXGZ=Y" }, "N")]
        [InlineData(new[] { "QZTFXT=N" }, "N")]
        [InlineData(new[] { "RLZL=B", "QZTFXT=N", "RYZFKZXT" }, "Y")]
        public void ComputesResult(string[] overrides, string result)
        {
            // Only the Query table is passed here, unlike OBDResultData, which receives the whole
            // DataSet.
            OutLookCheckResultData rd = new OutLookCheckResultData(TestXml.Read(TestXml.Query(TestXml.With(TestXml.OutlookResult, overrides))).Tables["Query"]);
            Assert.True(rd.InitResultDataSuccess, rd.ErrorInfo);
            Assert.Equal(result, rd.RESULT);
        }

        /// <summary>
        /// Each bad input has its own exact message, compared with Equal: FDJDKB=X together with
        /// fuel B, an empty WJY, an empty VIN with an empty plate colour, and a fuel code other
        /// than A or B.
        /// </summary>
        [Theory]
        [InlineData(new[] { "RLZL=B", "FDJDKB=X" }, "FDJDKB输入数据未按要求，只能上传Y或N")]
        [InlineData(new[] { "WJY=" }, "外检员输入数据为空")]
        [InlineData(new[] { "VIN=", "HPYS=" }, "VIN为空或车辆号牌与号牌颜色有空值")]
        [InlineData(new[] { "RLZL=C" }, "燃料种类（C）输入错误，只能为A或B")]
        public void RefusesBadResult(string[] overrides, string error_info)
        {
            OutLookCheckResultData rd = new OutLookCheckResultData(TestXml.Read(TestXml.Query(TestXml.With(TestXml.OutlookResult, overrides))).Tables["Query"]);
            Assert.False(rd.InitResultDataSuccess);
            Assert.Equal(error_info, rd.ErrorInfo);
        }
    }

    public class OBDProcessDataTests
    {
        OBDProcessData process_data = new OBDProcessData();

        /// <summary>
        /// Builds a one-row Query table from the fields with the overrides applied, passes row 0 to
        /// WriteObdProcessData and returns its success flag.
        /// </summary>
        bool Write(string[] fields, params string[] overrides)
        {
            return process_data.WriteObdProcessData(TestXml.Read(TestXml.Query(TestXml.With(fields, overrides))).Tables["Query"].Rows[0]);
        }

        Hashtable Read(string jylsh)
        {
            List<Hashtable> htlst;
            // Reads by JYLSH with JCCS "1" and an empty third argument. A failed read fails the
            // test with ErrorInfo, and Assert.Single then requires exactly one Hashtable.
            Assert.True(process_data.ReadObdProcessData(jylsh, "1", "", out htlst), process_data.ErrorInfo);
            return Assert.Single(htlst);
        }

        [Fact]
        public void TellsGasFromDieselRows()
        {
            // Gas and diesel rows are told apart by their columns: AirCoefficient for gas, EGT and
            // other diesel columns for diesel. Each stored Hashtable holds only its own fuel's
            // keys, with values as strings and SynTime kept to the millisecond.
            Assert.True(Write(TestXml.GasLiveData));
            Assert.True(Write(TestXml.DieselLiveData));
            Hashtable gas = Read("SS001");
            Assert.Equal("1.01", gas["AirCoefficient"]);
            Assert.Equal("2026-12-10 10:11:12.123", gas["SynTime"]);
            Assert.False(gas.ContainsKey("EGT"));
            Hashtable diesel = Read("SS002");
            Assert.Equal("400", diesel["EGT"]);
            Assert.False(diesel.ContainsKey("AirCoefficient"));
        }

        [Fact]
        public void SecondWriteForSameDevnoOverwrites()
        {
            Assert.True(Write(TestXml.GasLiveData));
            // Both writes use Devno D01. The second write, with JYLSH SS009, replaces the first,
            // so SS001 is no longer found.
            Assert.True(Write(TestXml.GasLiveData, "JYLSH=SS009", "Velocity=45"));
            Assert.Equal("45", Read("SS009")["Velocity"]);
            List<Hashtable> htlst;
            Assert.False(process_data.ReadObdProcessData("SS001", "1", "", out htlst));
            // Reading ErrorInfo is expected to clear it: the first read gives the not-found
            // message and the next read an empty string.
            Assert.Equal("查询记录不存在", process_data.ErrorInfo);
            Assert.Equal("", process_data.ErrorInfo);
        }

        [Theory]
        [InlineData("SynTime=2026-12-10 10:11:12", "格式化上传数据“取值时间”失败，要求上传格式：yyyy-MM-dd HH:mm:ss.fff，请确认时间格式是否正确")]
        [InlineData("AirCoefficient", "当前上传数据节点不全，无法判断是汽油还是柴油数据")]
        public void RefusesBadRow(string change, string error_info)
        {
            // A SynTime without milliseconds fails the required yyyy-MM-dd HH:mm:ss.fff format.
            // Removing AirCoefficient leaves too few columns to decide between gas and diesel.
            Assert.False(Write(TestXml.GasLiveData, change));
            Assert.Equal(error_info, process_data.ErrorInfo);
        }
    }

    public class OutLookCheckPhotosTests
    {
        /// <summary>
        /// Each settings row is code, description, then two flags. The third column marks photos
        /// needed for fuel A and the fourth for fuel B. So 0111 is needed for both fuels, 0112 only
        /// for A and 0113 for neither.
        /// </summary>
        OutLookCheckPhotos photos = new OutLookCheckPhotos(new string[,] { { "0111", "左前方", "1", "1" }, { "0112", "右后方", "1", "0" }, { "0113", "铭牌", "0", "0" } });

        [Fact]
        public void RequiredPhotosDependOnFuel()
        {
            // After 0111 alone, fuel B is complete but fuel A still waits for 0112. 0113 is never
            // uploaded and never blocks completion.
            Assert.True(photos.UpdatePhotoStatus("WJ1", "1", "0111", "/p/1.jpg"));
            Assert.True(photos.CheckPhotoUploadFinish("WJ1", "1", "B"));
            Assert.False(photos.CheckPhotoUploadFinish("WJ1", "1", "A"));
            Assert.Equal("当前查询检验流水号及检验次数的记录还未完成所有照片上传", photos.ErrorInfo);
            Assert.True(photos.UpdatePhotoStatus("WJ1", "1", "0112", "/p/2.jpg"));
            Assert.True(photos.CheckPhotoUploadFinish("WJ1", "1", "A"));
        }

        [Fact]
        public void RefusesUnknownPhotoCode()
        {
            // A code absent from the settings is refused, and the error names that code.
            Assert.False(photos.UpdatePhotoStatus("WJ1", "1", "9999", "/p/9.jpg"));
            Assert.Equal("外检照片过程数据缓存表未包含照片代码:9999", photos.ErrorInfo);
        }

        [Fact]
        public void FinishPhotoForgetsTheRecord()
        {
            Assert.True(photos.UpdatePhotoStatus("WJ1", "1", "0111", "/p/1.jpg"));
            // FinishPhoto removes the JYLSH/JCCS record. A later completeness check then fails
            // even for fuel B, and a second FinishPhoto reports that the record does not exist.
            Assert.True(photos.FinishPhoto("WJ1", "1"));
            Assert.False(photos.CheckPhotoUploadFinish("WJ1", "1", "B"));
            Assert.False(photos.FinishPhoto("WJ1", "1"));
            Assert.Equal("JYLSH：WJ1|JCCS：1记录不存在", photos.ErrorInfo);
        }

        [Fact]
        public void WithoutPhotoSettingsNothingIsRequired()
        {
            // Null settings switch IsNeedUploadPhoto off. The completeness check then passes for a
            // record that never had an upload.
            OutLookCheckPhotos none = new OutLookCheckPhotos(null);
            Assert.False(none.IsNeedUploadPhoto);
            Assert.True(none.CheckPhotoUploadFinish("WJ1", "1", "A"));
        }
    }

    public class XMLProcessingTests
    {
        [Fact]
        public void ReadsQueryWithSiblingTables()
        {
            // The Query element and each sibling element under root become DataSet tables named
            // after the element.
            DataSet ds = TestXml.Read("<root><Query><JYLSH>JY1</JYLSH></Query><ENGINE><CALID>E1</CALID></ENGINE></root>");
            Assert.Equal("JY1", ds.Tables["Query"].Rows[0]["JYLSH"]);
            Assert.Equal("E1", ds.Tables["ENGINE"].Rows[0]["CALID"]);
        }

        [Fact]
        public void ColumnsComeFromDataNotFromInlineSchema()
        {
            // A DataSet with an int JCCS column is written together with its inline schema.
            // Reading it back still yields a string column holding "1", so column types come from
            // the data, not the schema.
            DataSet sent = new DataSet("root");
            sent.Tables.Add("Query").Columns.Add("JCCS", typeof(int));
            sent.Tables["Query"].Rows.Add(1);
            StringWriter writer = new StringWriter();
            sent.WriteXml(writer, XmlWriteMode.WriteSchema);

            DataColumn jccs = TestXml.Read(writer.ToString()).Tables["Query"].Columns["JCCS"];
            Assert.Equal(typeof(string), jccs.DataType);
            Assert.Equal("1", jccs.Table.Rows[0][jccs]);
        }

        [Theory]
        [InlineData("", "当前传入xml数据为空")]
        [InlineData("<root><Query>", "读取传入XML字符串到DataSet出错：")]
        public void RefusesEmptyOrBrokenXml(string xml, string error_info)
        {
            XMLProcessing xml_processing = new XMLProcessing();
            // Empty input has its own message. Malformed XML gives a fixed prefix followed by the
            // parser's text.
            Assert.False(xml_processing.ReadXmlStr(xml));
            Assert.StartsWith(error_info, xml_processing.ErrorInfo);
        }

        [Fact]
        public void CreatesBackXmlAndErrorXml()
        {
            XMLProcessing xml_processing = new XMLProcessing();
            // CreateBackXML builds the answer from Code, Message and HtDataList. The answer has a
            // UTF-8 declaration, the Code, and one Row under data per Hashtable in list order,
            // with each key as a child element.
            xml_processing.Code = 1;
            xml_processing.Message = "成功";
            xml_processing.HtDataList = new List<Hashtable> { new Hashtable { { "Name", "张三" } }, new Hashtable { { "Name", "李四" } } };
            Assert.True(xml_processing.CreateBackXML());
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml_processing.BackXmlStr);
            var answer = XElement.Parse(xml_processing.BackXmlStr);
            Assert.Equal("1", answer.Code());
            Assert.Equal(new[] { "张三", "李四" }, answer.Rows().ConvertAll(row => row.Element("Name").Value));
            // GetErrorXML, read with the same fields still set, answers Code 0 with the Message
            // and no data element.
            var error = XElement.Parse(xml_processing.GetErrorXML);
            Assert.Equal("0", error.Code());
            Assert.Equal("成功", error.Message());
            Assert.Null(error.Element("data"));
        }
    }
}
