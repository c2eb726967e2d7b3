/*
 * End-to-end tests of the evsaRa entry points, GetInterfaceVersion and Query by interface id,
 * against a SQLite file. ServiceFixture is created once for the "service" collection. It writes
 * settings and a connection file into a temporary site folder, builds the schema from evsaRa.sql
 * and seeds inspectors and vehicles. It then sets the service's private static start_path by
 * reflection and runs "init" once. The database persists across tests, so each test uses its own
 * JYLSH and CLID values, and WithWaitCarSource switches the waiting-car source only for the
 * duration of one action.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using DBControl;
using Xunit;

namespace evsaRa.Tests
{
    /// <summary>
    /// 测试自己的站点目录：Config 中有测试的 AppConfig.ini 与 dbinfo.udl，数据库按 evsaRa.sql 建立；
    /// evsaRa 的 start_path 指向该目录（站点中为 AppDomain 的根目录）。
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Ends with a separator because the file paths below are joined by concatenation.
        /// </summary>
        public readonly string start_path = Path.Combine(Path.GetTempPath(), "evsaRa.ServiceTests." + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        /// <summary>
        /// Answer of the single "init" call, kept so GetInterfaceVersion can check it.
        /// </summary>
        public readonly string init_answer;

        public ServiceFixture()
        {
            Directory.CreateDirectory(start_path + "Config");
            WriteSettings(0);
            // The .udl file's Data Source names the same test.db file that Sql opens.
            File.WriteAllText(start_path + "Config/dbinfo.udl", "[oledb]\r\n; Everything after this line is an OLE DB initstring\r\nProvider=SQLOLEDB.1;Data Source=" + start_path + "test.db\r\n");
            // The schema script is read from the test assembly's base directory.
            Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "evsaRa.sql")));
            // Two inspectors whose PASSWORD values are stored as given. XC01 expects them in
            // insert order, and XC02 logs in with the first one.
            Sql("insert into [员工] (NAME,ADDRESS,PASSWORD) values ('张三','0001','e10adc3949ba59abbe56e057f20f883e'),('李四','0002','c33367701511b4f6020ec61ded352059')");
            // A fuel A registration vehicle and a fuel B in-use vehicle. AddWaitCar and the
            // new-car test refer to them by plate.
            Sql("insert into [车辆信息] (CLHP,CPYS,HPZL,CLSBM,RLZL,OBD,JCLB) values ('苏A10001','蓝','02','VIN0001','A','有','注册登记'),('苏A10002','黄','01','VIN0002','B','1','在用车检验')");
            // The static field is set before any instance runs "init", so the service loads this
            // folder's settings and database.
            typeof(evsaRa).GetField("start_path", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, start_path);
            init_answer = new evsaRa().GetInterfaceVersion("init");
        }

        public void Dispose()
        {
            Directory.Delete(start_path, true);
        }

        /// <summary>
        /// 照片0111汽油柴油必传，0112仅汽油必传
        /// </summary>
        public void WriteSettings(int wait_car_source)
        {
            // Logging on, photo path under the temporary folder, no OBD devices and forwarding
            // off; only the waiting-car source varies. The file is only rewritten, so a change
            // takes effect after "init" or "reinit".
            File.WriteAllText(start_path + "Config/AppConfig.ini", "[软件配置]\n是否保存日志=Y\n待检车辆信息来源=" + wait_car_source + "\n[外检照片配置]\n保存路径="
                + start_path + "Photos\n照片总数=2\n照片1=0111|左前方|1|1\n照片2=0112|右后方|1|0\n[OBD设备信息]\nOBD设备总数=0\n[转发接口配置]\n启用接口转发=N\n");
        }

        public DataTable Sql(string sql)
        {
            // Each call opens a new connection through the Mono.Data.Sqlite provider factory and
            // runs the statement with a data adapter's Fill. Inserts and updates therefore return
            // an empty table, and selects return their rows.
            DbProviderFactory factory = DbProviderFactories.GetFactory("Mono.Data.Sqlite");
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = "Data Source=" + start_path + "test.db";
                DbDataAdapter da = factory.CreateDataAdapter();
                da.SelectCommand = con.CreateCommand();
                da.SelectCommand.CommandText = sql;
                DataTable dt = new DataTable();
                da.Fill(dt);
                return dt;
            }
        }

        /// <summary>
        /// 待检车辆：车辆信息中的苏A10001（注册登记，汽油）或苏A10002（在用车，柴油）
        /// </summary>
        public void AddWaitCar(string jylsh, string clid, bool first_car)
        {
            // JCCS is 1 and the method follows the vehicle: SDS for the first, JZJS for the
            // second. OBDPFONLY, HaveCheckOBD and IsOutlookChecked start at N with an empty
            // OutlookCheckID. The values are concatenated into the SQL, so ids must not contain
            // quotes.
            Sql("insert into [待检车辆] (CLID,JYLSH,JCCS,CLHP,CPYS,HPZL,VIN,JCFF,DLSJ,OBDPFONLY,HaveCheckOBD,IsOutlookChecked,OutlookCheckID) values ('" + clid + "','" + jylsh + "','1',"
                + (first_car ? "'苏A10001','蓝','02','VIN0001','SDS'" : "'苏A10002','黄','01','VIN0002','JZJS'") + ",'2026-12-10 08:00:00','N','N','N','')");
        }

        public XElement Query(string jkid, string xml)
        {
            // The service answers with an XML string, and parsing it lets tests use the Code,
            // Message and Rows helpers.
            return XElement.Parse(new evsaRa().Query(jkid, xml));
        }

        public XElement Query(string jkid, params string[] fields)
        {
            return Query(jkid, TestXml.Query(fields));
        }

        public XElement UploadPhoto(string jylsh, string photo_code, string photo)
        {
            // Uploads with JCCS 1 and a fixed shooting time, which the stored file name later
            // carries.
            return Query("XC07", "JYLSH=" + jylsh, "JCCS=1", "PhotoCode=" + photo_code, "Pssj=2026-12-10 09:01:02", "Photo=" + photo);
        }

        /// <summary>
        /// 以另一个待检车辆信息来源重新初始化接口，执行后恢复为0
        /// </summary>
        public void WithWaitCarSource(int wait_car_source, Action action)
        {
            // "reinit" reloads the rewritten settings. The finally block restores source 0 and
            // reinitialises even when an assertion fails, so later tests sharing the fixture see
            // source 0.
            WriteSettings(wait_car_source);
            new evsaRa().GetInterfaceVersion("reinit");
            try { action(); }
            finally
            {
                WriteSettings(0);
                new evsaRa().GetInterfaceVersion("reinit");
            }
        }
    }

    /// <summary>
    /// One ServiceFixture instance serves every test in this collection, and xUnit does not run
    /// tests of one collection in parallel.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }

    [Collection("service")]
    public class ServiceTests
    {
        ServiceFixture service;

        public ServiceTests(ServiceFixture service)
        {
            this.service = service;
        }

        [Fact]
        public void GetInterfaceVersion()
        {
            // An empty argument returns only the version line. "init" adds each component's
            // status, and "reinit" reports the database line differently.
            Assert.Equal("当前接口版本：221022.1001\r\n", new evsaRa().GetInterfaceVersion(""));
            Assert.Equal("当前接口版本：221022.1001\r\n接口初始化：数据库操作类初始化成功\r\nIO操作类初始化成功\r\nOBD过程数据缓存初始化成功\r\n外检照片过程数据缓存初始化成功)", service.init_answer);
            Assert.Contains("接口重新初始化：数据库操作类已成功初始化\r\nIO操作类初始化成功\r\n", new evsaRa().GetInterfaceVersion("reinit"));
        }

        [Fact]
        public void XC01_ListsInspectors()
        {
            XElement answer = service.Query("XC01", "");
            Assert.Equal("1", answer.Code());
            // InspectorID carries the values inserted into the ADDRESS column.
            Assert.Equal(new[] { "张三|0001", "李四|0002" }, answer.Rows().ConvertAll(row => row.Element("Name").Value + "|" + row.Element("InspectorID").Value));
        }

        [Theory]
        [InlineData("Pwd=e10adc3949ba59abbe56e057f20f883e", "1", "成功")]
        [InlineData("Pwd=123456", "0", "用户登陆校验失败")]
        [InlineData("Devno", "0", "用户登录传入XML数据节点不全")]
        public void XC02_Login(string change, string code, string message)
        {
            // Pwd is compared with the stored value exactly as sent: the stored value matches and
            // plain text fails. Removing Devno gives the incomplete-nodes message.
            XElement answer = service.Query("XC02", TestXml.With(new[] { "UserName=张三", "Pwd=", "Devno=PDA01" }, change));
            Assert.Equal(code, answer.Code());
            Assert.Equal(message, answer.Message());
        }

        [Fact]
        public void XC03_ListsWaitingCarsFromWaitCarTable()
        {
            // XC03A is left untouched. XC03B gets an outlook check with result N and an OBD row
            // with PDJG 1 keyed by its CLID. Rows are found by JCLSH because other tests also add
            // waiting cars.
            service.AddWaitCar("XC03A", "301", true);
            service.AddWaitCar("XC03B", "302", false);
            service.Sql("insert into [OutLookCheck] (CheckResult) values ('N')");
            service.Sql("update [待检车辆] set HaveCheckOBD='Y', OutlookCheckID=(select max(ID) from [OutLookCheck]) where JYLSH='XC03B'");
            service.Sql("insert into [OBD] (CLID,PDJG,EndTime) values ('302','1','2026-12-10 10:00:00')");

            XElement answer = service.Query("XC03", "");
            Assert.Equal("1", answer.Code());
            XElement first = answer.Rows().Find(row => row.Element("JCLSH").Value == "XC03A");
            XElement second = answer.Rows().Find(row => row.Element("JCLSH").Value == "XC03B");
            // Expected codes: JYLX is 1 for the registration car and 0 for the in-use car. WJ is 0
            // with no outlook check and 2 with a failed one. OBD is 0 with no result and 1 with a
            // passed one. RLZL comes from the vehicle table.
            Assert.Equal("苏A10001|蓝|02|VIN0001|SDS|A|1|0|0|2026-12-10 08:00:00", Join(first, "HPHM", "HPYS", "HPZL", "VIN", "JCLB", "RLZL", "JYLX", "WJ", "OBD", "DLSJ"));
            Assert.Equal("JZJS|B|0|2|1", Join(second, "JCLB", "RLZL", "JYLX", "WJ", "OBD"));
        }

        [Fact]
        public void XC03_ListsWaitingCarsFromNetworkList()
        {
            service.Sql("insert into [联网待检列表] (JCLSH,JCCS,HPHM,HPZL,HPYS,VIN,JCLB,RLZL,WJ,OBD,YL1,YL2) values ('LW001','2','苏A20001','02','蓝','VIN2001','双怠速','A','0','0','1','2026-12-10 08:30:00')");
            service.WithWaitCarSource(1, () =>
            {
                XElement answer = service.Query("XC03", "");
                Assert.Equal("1", answer.Code());
                XElement row = answer.Rows().Find(item => item.Element("JCLSH").Value == "LW001");
                // With source 1, rows come from the network list. The expected JYLX and DLSJ equal
                // the inserted YL1 and YL2 values.
                Assert.Equal("LW001|2|苏A20001|双怠速|1|2026-12-10 08:30:00", Join(row, "JCLSH", "JCCS", "HPHM", "JCLB", "JYLX", "DLSJ"));
            });
        }

        [Fact]
        public void XC06_ListsPhotosFromSettings()
        {
            XElement answer = service.Query("XC06", "");
            Assert.Equal("1", answer.Code());
            // Rows mirror the settings file's photo lines, with the flag columns named gas and
            // diesel.
            Assert.Equal(new[] { "0111|左前方|1|1", "0112|右后方|1|0" }, answer.Rows().ConvertAll(row => Join(row, "PhotoCode", "PhotoMsg", "gas", "diesel")));
        }

        [Fact]
        public void XC07_SavesUploadedPhoto()
        {
            XElement answer = service.UploadPhoto("XC07A", "0111", TestPhoto.Base64());
            Assert.Equal("照片保存成功", answer.Message());
            DataRow row = (DataRow)Assert.Single(service.Sql("select * from [外检照片路径] where JYLSH='XC07A'").Rows);
            Assert.Equal("0111|2026-12-10 09:01:02", row["PHOTOCODE"] + "|" + row["PSSJ"]);
            Assert.True(File.Exists(row["PHOTOPATH"].ToString()));
            // The stored path ends with JYLSH_JCCS_shooting time as yyyyMMddHHmmss_code.jpg.
            Assert.EndsWith("XC07A_1_20261210090102_0111.jpg", row["PHOTOPATH"].ToString());

            answer = service.UploadPhoto("XC07B", "0111", "");
            // An empty photo is refused with the empty-value or bad-time message.
            Assert.Equal("传入数据存在空值或传入时间格式不正确", answer.Message());
        }

        [Fact]
        public void XC08_SavesOutlookResultOnceRequiredPhotosAreIn()
        {
            service.AddWaitCar("XC08A", "801", true);
            string[] result = TestXml.With(TestXml.OutlookResult, "JYLSH=XC08A", "HPHM=苏A10001", "YXYP=Y");

            // The order matters: XC08 is refused until both photos needed for fuel A are in, and a
            // JXZK outside Y/N is refused while formatting, before saving.
            Assert.StartsWith("当前记录还未完成照片上传，", service.Query("XC08", result).Message());
            service.UploadPhoto("XC08A", "0111", TestPhoto.Base64());
            service.UploadPhoto("XC08A", "0112", TestPhoto.Base64());
            Assert.Equal("外检结果数据保存前格式化失败:JXZK输入数据未按要求，只能上传Y或N", service.Query("XC08", TestXml.With(result, "JXZK=X")).Message());

            XElement answer = service.Query("XC08", result);
            // On success the waiting car is marked checked and linked to the new OutLookCheck row.
            // JYR takes the WJY value. CheckResult is N although RESULT is Y; this input differs
            // from the base case that yields Y by YXYP=Y.
            Assert.Equal("外检结果数据保存成功且更新待检车辆信息外检信息成功", answer.Message());
            DataRow wait_car = service.Sql("select IsOutlookChecked,OutlookCheckID from [待检车辆] where JYLSH='XC08A'").Rows[0];
            Assert.Equal("Y", wait_car["IsOutlookChecked"]);
            DataRow check = service.Sql("select CheckResult,JYR from [OutLookCheck] where ID=" + wait_car["OutlookCheckID"]).Rows[0];
            Assert.Equal("N|李四", check["CheckResult"] + "|" + check["JYR"]);
        }

        [Fact]
        public void XC10_SavesObdResultAndUpdatesIt()
        {
            service.AddWaitCar("XC10A", "1001", true);
            string[] result = TestXml.With(TestXml.ObdResult, "JYLSH=XC10A");
            string iupr = TestXml.Table("IUPRDataMsg", new[] { "CMCCB1=10", "CMCECB1=20", "CMCCB2=0", "CMCECB2=0", "O2SMCCB1=0", "O2SMCECB1=0", "O2SMCCB2=0", "O2SMCECB2=0",
                "EVAPC=0", "EVAPEC=0", "EGRC=0", "EGREC=0", "GPFC1=0", "GPFEC1=0", "GPFC2=0", "GPFEC2=0", "AMCCC=0", "AMCEC=0" });

            // The second save for the same CLID carries FaultIndicator=0. A single OBD row then
            // holds PDJG 0, so a repeated save updates the row. IUPR1 is 10/20 = 50, and the
            // waiting car's HaveCheckOBD becomes Y.
            Assert.Equal("OBD结果保存成功、待检列表OBD信息更新成功", service.Query("XC10", TestXml.Query(result, iupr)).Message());
            Assert.Equal("OBD结果保存成功、待检列表OBD信息更新成功", service.Query("XC10", TestXml.Query(TestXml.With(result, "FaultIndicator=0"), iupr)).Message());
            DataRow obd = (DataRow)Assert.Single(service.Sql("select PDJG,IUPR1,VIN from [OBD] where CLID='1001'").Rows);
            Assert.Equal("0|10_&_20_&_50|LSVAA4182E2100001", obd["PDJG"] + "|" + obd["IUPR1"] + "|" + obd["VIN"]);
            Assert.Equal("Y", service.Sql("select HaveCheckOBD from [待检车辆] where JYLSH='XC10A'").Rows[0][0]);

            // A fuel code other than A or B is refused before anything is saved.
            Assert.Equal("传入燃料种类代码不是A或B，无法判断燃料种类", service.Query("XC10", TestXml.With(result, "RLZL=C")).Message());
        }

        [Fact]
        public void XC10_WithNetworkListKeysResultByJylsh()
        {
            service.WithWaitCarSource(1, () =>
                Assert.Equal("OBD结果保存成功（不更新联网待检列表）", service.Query("XC10", TestXml.With(TestXml.ObdResult, "JYLSH=XC10B")).Message()));
            Assert.Single(service.Sql("select * from [OBD] where CLID='XC10B'").Rows);
        }

        [Fact]
        public void XC11_XC21_LiveDataInAndOut()
        {
            // XC11 writes live data and XC21 reads it back with Devno and the values as strings.
            // An unknown JYLSH gives the not-found message, and a SynTime without seconds and
            // milliseconds is refused.
            Assert.Equal("过程数据写入成功", service.Query("XC11", TestXml.With(TestXml.GasLiveData, "JYLSH=XC11A", "Devno=XC11")).Message());
            XElement answer = service.Query("XC21", "JYLSH=XC11A", "JCCS=1", "User=张三");
            Assert.Equal("查询成功", answer.Message());
            Assert.Equal("XC11|2026-12-10 10:11:12.123|30.5|1.01", Join(Assert.Single(answer.Rows()), "Devno", "SynTime", "Velocity", "AirCoefficient"));

            Assert.Equal("查询记录不存在", service.Query("XC21", "JYLSH=XC11Z", "JCCS=1", "User=张三").Message());
            Assert.StartsWith("格式化上传数据“取值时间”失败", service.Query("XC11", TestXml.With(TestXml.GasLiveData, "SynTime=2026-12-10 10:11")).Message());
        }

        [Fact]
        public void XC22_ReturnsUploadedPhoto()
        {
            string photo = TestPhoto.Base64();
            // A photo stored through XC07 is returned by XC22 as Base64 together with its Pssj.
            service.UploadPhoto("XC22A", "0112", photo);
            XElement answer = service.Query("XC22", "JYLSH=XC22A", "JCCS=1", "PhotoCode=0112");
            Assert.Equal("成功", answer.Message());
            XElement row = Assert.Single(answer.Rows());
            Assert.Equal("2026-12-10 09:01:02", row.Element("Pssj").Value);
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(row.Element("Photo").Value))))
                Assert.Equal(new System.Drawing.Size(16, 12), image.Size);
        }

        [Fact]
        public void UnknownJkidIsRefused()
        {
            Assert.Equal("未知接口ID号", service.Query("XC99", "").Message());
        }

        [Fact]
        public void CheckIfIsNewCar()
        {
            // Source 0 looks up the waiting-car table and source 1 the network list. Per the
            // seeded vehicles, the registration vehicle counts as new and the in-use one does not.
            service.AddWaitCar("NEW01", "901", true);
            service.AddWaitCar("NEW02", "902", false);
            service.Sql("insert into [联网待检列表] (JCLSH,JCCS,HPHM,HPZL) values ('NEW03','1','苏A10001','02'),('NEW04','1','苏A10002','01')");
            DBHelper db_control = new DBHelper(service.start_path);
            Assert.True(db_control.CheckIfIsNewCar(0, "NEW01", "1"));
            Assert.False(db_control.CheckIfIsNewCar(0, "NEW02", "1"));
            Assert.True(db_control.CheckIfIsNewCar(1, "NEW03", "1"));
            Assert.False(db_control.CheckIfIsNewCar(1, "NEW04", "1"));
        }

        static string Join(XElement row, params string[] names)
        {
            // Joins the named child values with '|'. A missing element throws, which fails the
            // test.
            return string.Join("|", Array.ConvertAll(names, name => row.Element(name).Value));
        }
    }
}
