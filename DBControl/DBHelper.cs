/*
 * Wraps the SQL Server database behind a vehicle inspection station: the constructor reads a
 * connection string from a .udl file and proves it by querying systemConfig, and the methods then
 * read user, waiting-car and photo-path data or save OBD results, visual-check results and photo
 * paths. Three fields are shared by every call: constr, the db_status flag and error_info. The
 * constructor must run first, because all methods but UpdateWaitCarInfo return false or null at
 * once unless it set db_status. Each call opens its own SqlConnection, and on a false or null
 * return the reason is in ErrorInfo. Several methods feed each other through the [待检车辆] table:
 * SaveOutLookCheckResult and SaveObdResult write records, UpdateWaitCarInfo marks the waiting car,
 * and GetWaitCarList reads the marks back to build status flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using DataModel;

namespace DBControl
{
    /// <summary>
    /// Holds no open connection between calls; only the connection string and the last status
    /// survive from one call to the next, so one instance can serve calls in sequence.
    /// </summary>
    public class DBHelper
    {
        /// <summary>
        /// Set to true only at the end of the constructor's systemConfig query, even when that
        /// query returns no rows, and never reset afterwards; a later network failure shows up only
        /// as an exception inside each method.
        /// </summary>
        private bool db_status;

        public bool DBStatus
        {
            get { return db_status; }
        }

        /// <summary>
        /// Holds the text of the last failure, but no method clears it on success, so it is
        /// meaningful only right after a call returned false or null; after a good constructor it
        /// holds the system description built from systemConfig instead.
        /// </summary>
        private string error_info;

        public string ErrorInfo
        {
            get { return error_info; }
        }

        /// <summary>
        /// Stays empty if the .udl file is missing or unreadable; in that case db_status also stays
        /// false, so the guarded methods never reach SqlConnection with it.
        /// </summary>
        private string constr = "";         //数据库连接字符串

        /// <summary>
        /// 构造函数，根据输入路径读取udl文件获取数据库连接字符串
        /// </summary>
        /// <param name="start_path">系统根路径</param>
        public DBHelper(string start_path)
        {
            // Reading the file and testing the connection are separate try blocks so that a file
            // problem returns at once with db_status false, without trying to connect.
            try
            {
                // start_path is joined by plain concatenation, so it must end with a backslash:
                // "D:\App\" gives "D:\App\Config\dbinfo.udl", but "D:\App" would give
                // "D:\AppConfig\dbinfo.udl" and fail the existence check.
                string filename = start_path + "Config\\dbinfo.udl";            //数据库连接文件
                // A missing file returns with db_status false and constr empty; ErrorInfo then
                // names the full path that was tried.
                if (!File.Exists(filename))                                     //判断文件是否存在
                {
                    error_info = "数据库连接文件（" + filename + "）不存在";
                    return;
                }
                // Only the value of the last ReadLine survives the loop; with fewer than three
                // lines ReadLine returns null, and the Replace below throws a
                // NullReferenceException that the catch turns into error_info.
                string temp_line = "";                                              //读取文件的临时变量
                // Encoding.Default is the system's ANSI code page, so the file must be readable in
                // that encoding for the third line to come out as plain text.
                using (StreamReader sr = new StreamReader(filename, Encoding.Default))     //以只读方式打开文件
                for (int i = 0; i < 3; i++)                                         //udl文件的有效信息在第三行
                {
                    temp_line = sr.ReadLine();
                }
                // SqlConnection does not accept the OLE DB Provider keyword, so only this exact
                // prefix is stripped: "Provider=SQLOLEDB.1;Data Source=srv;Initial Catalog=db"
                // becomes "Data Source=srv;Initial Catalog=db", while any other provider text is
                // left in place.
                constr = temp_line.Replace("Provider=SQLOLEDB.1;", "");     //从第三行去掉字头获取有效的连接字符串
            }
            catch (Exception ex)                                                //从udl文件中获取连接字符串失败
            {
                error_info = ex.Message;
                return;
            }

            try
            {
                // The SqlConnection constructor parses constr, so a malformed string throws here
                // and lands in the outer catch at the end of the constructor rather than the inner
                // one.
                using (SqlConnection con = new SqlConnection(constr))
                {
                    try
                    {
                        SqlCommand cmd = con.CreateCommand();                   //创建SQLCommand对象
                        // The query doubles as a connection test: getting any result at all, even
                        // an empty one, is what sets db_status.
                        cmd.CommandText = "select * from systemConfig";           //输入SQL语句
                        DataTable dt = new DataTable();                         //创建临时DataTable
                        SqlDataAdapter da = new SqlDataAdapter(cmd);            //创建SQLDataAdapter对象用于执行SQL语句
                        con.Open();                                             //打开数据库
                        da.Fill(dt);                                            //执行SQL语句并将查询结果填入DataTable
                        con.Close();                                            //关闭数据库
                        // dt is always a new table, so the test that decides the message is just
                        // whether systemConfig holds at least one row; only the first row is read.
                        if (dt != null && dt.Rows.Count > 0)                    //判断DataTable不为NULL且有数据返回
                        {
                            // Only the first systemConfig row is used, and the version and update
                            // date are joined with no separator between them, while underscores
                            // separate the other parts.
                            error_info = dt.Rows[0]["SYSTEMNAME"].ToString() + "_" + dt.Rows[0]["SYSTEMVERSION"].ToString() + dt.Rows[0]["SYSTEMUPDATEDATE"].ToString() + "_" + dt.Rows[0]["SYSTEMCOPYRIGHT"].ToString();
                        }
                        else
                        {
                            error_info = "查询系统信息为空，请确认数据库连接是否正常且系统系统已配置";
                        }
                        // Assigned after error_info so that a reachable but empty systemConfig
                        // still counts as connected; only an exception from Open or Fill keeps the
                        // flag false.
                        db_status = true;
                    }
                    catch (Exception ex)                                        //执行SQL出错
                    {
                        // Any failure in Open or Fill leaves db_status false, so every guarded
                        // method will refuse to run for the life of this instance.
                        error_info = ex.Message;
                        con.Close();
                    }
                }
            }
            catch (Exception ex)                                                //构造执行SQL环境出错
            {
                error_info = ex.Message;
            }
        }

        /// <summary>
        /// 获取登陆用户名列表
        /// </summary>
        /// <returns>登陆用户名列表</returns>
        public DataTable GetUserList()
        {
            try
            {
                // Callers must check for null and then read ErrorInfo; null is returned both when
                // not connected and when the query fails.
                if (!db_status)                                                 //判断数据库连接状态
                {
                    error_info = "数据库未成功连接，无法查询用户列表";
                    return null;
                }

                using (SqlConnection con = new SqlConnection(constr))           //构造连接数据库的SQLConnection对象
                {
                    using (SqlCommand cmd = con.CreateCommand())                //构造执行SQL语句的SQLCommand对象
                    {
                        try
                        {
                            // Returns every row with only the NAME and ADDRESS columns and no
                            // filter or ordering; an empty table, not null, comes back when [员工]
                            // has no rows.
                            cmd.CommandText = "select NAME,ADDRESS from [员工]";          //输入SQL语句
                            SqlDataAdapter da = new SqlDataAdapter(cmd);        //创建用于执行SQL语句的SQLDataAdapter对象
                            DataTable dt = new DataTable();                     //创建临时DataTable用于保存查询结果
                            con.Open();                                         //打开数据库
                            da.Fill(dt);                                        //执行SQL语句并将查询结果填充到DataTable中
                            con.Close();                                        //关闭数据库
                            return dt;
                        }
                        catch (Exception ex)                                    //执行SQL语句出错
                        {
                            con.Close();
                            error_info = "用户列表执行查询过程出错：" + ex.Message;
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)                                                //构造SQL执行环境出错
            {
                error_info = "用户列表查询出错：" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 验证登陆员工信息是否正确
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="pwd">用户密码的md5值</param>
        /// <returns>验证通过返回true，否则返回false</returns>
        public bool CheckUserInfo(string username, string pwd)
        {
            try
            {
                if (!db_status)                                                 //判断数据库连接状态
                {
                    error_info = "数据库未成功连接，无法查询";
                    return false;
                }

                using (SqlConnection con = new SqlConnection(constr))           //构造连接数据库的SQLConnection对象
                {
                    using (SqlCommand cmd = con.CreateCommand())                //构造执行SQL的SQLCommand对象
                    {
                        // Counts the rows in [员工] whose NAME and PASSWORD equal the inputs
                        // exactly; the password is compared as passed in, so the caller must
                        // supply it in the stored form.
                        cmd.CommandText = "select COUNT(*) from [员工] where NAME = @NAME and PASSWORD = @PASSWORD";
                        // A null value given to AddWithValue counts as an unsupplied parameter in
                        // SqlClient and makes the command fail, so nulls are turned into empty
                        // strings, which match only rows with empty columns.
                        cmd.Parameters.AddWithValue("@NAME", username ?? "");
                        cmd.Parameters.AddWithValue("@PASSWORD", pwd ?? "");
                        try
                        {
                            con.Open();                                         //打开数据库
                            object result = cmd.ExecuteScalar();                //执行SQL并返回
                            con.Close();                                        //关闭数据库
                            // COUNT(*) always yields one integer, so result is not null after a
                            // good query; any count above zero passes, so two rows with the same
                            // name and password still return true.
                            if (result != null && result.ToString() != null && int.Parse(result.ToString()) > 0)       //查询语句执行的结果不为NULL且不为空
                            {
                                return true;
                            }
                            else
                            {
                                // Reached when no row matched, so a wrong name and a wrong
                                // password give the same message.
                                error_info = "查询结果为空";
                                return false;
                            }
                        }
                        catch (Exception ex)                                    //执行SQL语句出错
                        {
                            con.Close();
                            error_info = "员工信息校验执行错误，原因：\r\n" + ex.Message;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)                                                //构造SQL执行环境出错
            {
                error_info = "员工信息校验出错，原因：\r\n" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 查询待检车辆列表
        /// </summary>
        /// <returns>待检车辆列表信息</returns>
        public DataTable GetWaitCarList(int wait_car_source)
        {
            try
            {
                if (!db_status)                                                 //判断数据库连接状态
                {
                    error_info = "数据库未成功连接，无法查询待检车辆列表";
                    return null;
                }

                // The returned table has the same twelve string columns for both sources, so
                // callers can read it the same way whatever wait_car_source is.
                DataTable dt_ret = new DataTable();                             //创建临时DataTable用于保存查询结果
                dt_ret.Columns.Add("JCLSH", typeof(string));                    //检车流水号
                dt_ret.Columns.Add("JCCS", typeof(string));                     //检车次数
                dt_ret.Columns.Add("HPHM", typeof(string));                     //号牌号码
                dt_ret.Columns.Add("HPYS", typeof(string));                     //号牌颜色
                dt_ret.Columns.Add("HPZL", typeof(string));                     //号牌种类
                dt_ret.Columns.Add("VIN", typeof(string));                      //VIN码
                dt_ret.Columns.Add("JCLB", typeof(string));                     //检测类别
                dt_ret.Columns.Add("RLZL", typeof(string));                     //燃料种类
                dt_ret.Columns.Add("WJ", typeof(string));                       //外检标志
                dt_ret.Columns.Add("OBD", typeof(string));                      //OBD标志
                dt_ret.Columns.Add("JYLX", typeof(string));                     //检验类型
                dt_ret.Columns.Add("DLSJ", typeof(string));                     //登录时间

                using (SqlConnection con = new SqlConnection(constr))           //构造连接数据库的SQLConnection对象
                {
                    using (SqlCommand cmd = con.CreateCommand())                //构造执行SQL语句的SQLCommand对象
                    {
                        try
                        {
                            DataTable dt_wait = new DataTable();                //待检车辆列表
                            // Source 0 joins local tables to work out each flag; source 1 copies a
                            // list whose flags are already filled in; any other value fails with a
                            // message.
                            switch (wait_car_source)
                            {
                                case 0:
                                    {
                                        // Case 0 runs four queries on one open connection by
                                        // reusing cmd; each Fill runs right after its CommandText
                                        // is set, so that order must be kept, since an adapter
                                        // runs whatever text cmd holds at the moment it fills.
                                        DataTable dt_car_info = new DataTable();            //配置的车辆信息
                                        DataTable dt_obd_check = new DataTable();           //OBD检测记录
                                        DataTable dt_outlook_check = new DataTable();       //外检结果记录
                                        cmd.CommandText = "select * from [待检车辆]";          //输入SQL语句
                                        SqlDataAdapter da_wait = new SqlDataAdapter(cmd);   //创建用于执行SQL语句的SQLDataAdapter对象
                                        con.Open();                                         //打开数据库
                                        da_wait.Fill(dt_wait);                              //执行SQL语句并将查询结果填充到DataTable中
                                        // Car info is read newest ID first, and only the first row
                                        // of each lookup below is used.
                                        cmd.CommandText = "select CLHP,CPYS,CLSBM,RLZL,OBD,JCLB from [车辆信息] order by ID desc";
                                        SqlDataAdapter da_car = new SqlDataAdapter(cmd);    //创建用于执行SQL语句的SQLDataAdapter对象
                                        da_car.Fill(dt_car_info);                           //执行SQL语句并将查询结果填充到DataTable中
                                        cmd.CommandText = "select CLID,PDJG from [OBD] order by EndTime desc";
                                        SqlDataAdapter da_obd = new SqlDataAdapter(cmd);    //创建用于执行SQL语句的SQLDataAdapter对象
                                        da_obd.Fill(dt_obd_check);                          //执行SQL语句并将查询结果填充到DataTable中
                                        cmd.CommandText = "select ID,CheckResult from [OutLookCheck] order by ID desc";
                                        SqlDataAdapter da_outlook = new SqlDataAdapter(cmd);    //创建用于执行SQL语句的SQLDataAdapter对象
                                        da_outlook.Fill(dt_outlook_check);                  //执行SQL并将查询结果填充到DataTable
                                        con.Close();                                        //关闭数据库
                                        // The tables are created with new just above and are never
                                        // null, so in practice only an empty [车辆信息] table triggers
                                        // this error.
                                        if (dt_car_info == null || dt_car_info.Rows.Count < 1 || dt_obd_check == null || dt_outlook_check == null)  //查询结果为空
                                        {
                                            error_info = "车辆信息、OBD检测记录或外检记录表异常";
                                            return null;
                                        }
                                        // An empty wait list returns null with a message rather
                                        // than an empty table, so callers cannot tell "no waiting
                                        // cars" from a failure by the return value alone.
                                        if (dt_wait != null && dt_wait.Rows.Count > 0 && dt_car_info != null && dt_car_info.Rows.Count > 0)         //判断查询结果是否为空
                                        {
                                            // The values are pulled out as strings first because
                                            // they serve both as lookup keys and as output values.
                                            string temp_wait_clid, temp_wait_hphm, temp_wait_hpys, temp_wait_vin, temp_wait_jcff, temp_wait_outlook_id, temp_wait_jclb;    //待检测车辆表数据
                                            DataRow row_to_add;                      //需要添加的车辆信息
                                            for (int i = 0; i < dt_wait.Rows.Count; i++)        //循环操作待检车辆列表所有记录
                                            {
                                                DataRow row_wait = dt_wait.Rows[i];     //读取待检车辆列表当前行
                                                temp_wait_clid = row_wait["CLID"].ToString();
                                                temp_wait_hphm = row_wait["CLHP"].ToString();           //赋值号牌号码
                                                temp_wait_hpys = row_wait["CPYS"].ToString();           //赋值号牌颜色
                                                temp_wait_vin = row_wait["VIN"].ToString();             //赋值VIN
                                                temp_wait_jcff = row_wait["JCFF"].ToString();           //赋值检测方式
                                                temp_wait_outlook_id = row_wait["OutlookCheckID"].ToString();    //赋值外检检测记录ID
                                                DataRow[] rows_car_info = null;
                                                // Plate number plus plate colour is the preferred
                                                // key; only when either is empty is the car found by
                                                // VIN through CLSBM.
                                                if (temp_wait_hphm == "" || temp_wait_hpys == "")           //判断号牌或号牌颜色为空使用VIN查找
                                                {
                                                    // The filter is built by wrapping the value in
                                                    // single quotes inside a DataTable.Select
                                                    // expression, so the lookup is an exact string match
                                                    // on CLSBM.
                                                    rows_car_info = dt_car_info.Select("CLSBM = '" + temp_wait_vin + "'");
                                                }
                                                else                                                        //使用号牌和号牌颜色查找
                                                {
                                                    rows_car_info = dt_car_info.Select("CLHP = '" + temp_wait_hphm + "' and CPYS = '" + temp_wait_hpys + "'");
                                                }
                                                // Waiting cars with no matching car-info row are
                                                // skipped without any message, so the result can
                                                // hold fewer rows than [待检车辆].
                                                if (rows_car_info != null && rows_car_info.Length > 0)      //判断查找结果不为空
                                                {
                                                    row_to_add = dt_ret.NewRow();                       //创建新添加的列表行信息
                                                    row_to_add["JCLSH"] = row_wait["JYLSH"].ToString();                     //赋值检车流水号
                                                    row_to_add["JCCS"] = row_wait["JCCS"].ToString();                       //检测次数
                                                    row_to_add["HPZL"] = row_wait["HPZL"].ToString();                       //号牌种类
                                                    // The inspection type comes from the car-info JCLB
                                                    // text: any value containing 新车 or 登记 gives "1", for
                                                    // example "新车登记", and anything else, including an
                                                    // empty value, gives "0".
                                                    temp_wait_jclb = rows_car_info[0]["JCLB"].ToString();                   //赋值检车类别
                                                    if (temp_wait_jclb.Contains("新车") || temp_wait_jclb.Contains("登记"))    //判断是新车
                                                    {
                                                        row_to_add["JYLX"] = "1";                       //检验类型1新车
                                                    }
                                                    else
                                                    {
                                                        row_to_add["JYLX"] = "0";                       //检验类型0在用车
                                                    }
                                                    // DLSJ is parsed and rewritten as "yyyy-MM-dd
                                                    // HH:mm:ss"; a value DateTime.Parse cannot read
                                                    // throws, and the catch below then fails the whole
                                                    // list instead of skipping the row.
                                                    row_to_add["DLSJ"] = DateTime.Parse(row_wait["DLSJ"].ToString()).ToString("yyyy-MM-dd HH:mm:ss");

                                                    row_to_add["HPHM"] = temp_wait_hphm;                    //号牌号码
                                                    row_to_add["HPYS"] = temp_wait_hpys;                    //号牌颜色
                                                    row_to_add["VIN"] = temp_wait_vin;                      //VIN码
                                                    // The JCLB output column takes the wait row's JCFF
                                                    // test method, not the car-info JCLB used above for
                                                    // JYLX.
                                                    row_to_add["JCLB"] = temp_wait_jcff;                    //检测类别
                                                    // The fuel code is derived from the test method
                                                    // alone: "JZJS" or "ZYJS" gives "B", and any other
                                                    // value, including empty, gives "A".
                                                    if (temp_wait_jcff == "JZJS" || temp_wait_jcff == "ZYJS")   //判断检测类别为加载减速或滚筒反拖
                                                    {
                                                        row_to_add["RLZL"] = "B";                       //柴油车
                                                    }
                                                    else
                                                    {
                                                        row_to_add["RLZL"] = "A";                       //汽油车
                                                    }
                                                    // The WJ flag has three values: "0" when the wait
                                                    // row has no OutlookCheckID or no matching
                                                    // [OutLookCheck] row, "1" when the first match has
                                                    // CheckResult "Y", and "2" otherwise.
                                                    if (temp_wait_outlook_id != "")                     //判断检测记录ID不为空
                                                    {
                                                        // OutlookCheckID is the ID that
                                                        // SaveOutLookCheckResult returned and
                                                        // UpdateWaitCarInfo stored, so this lookup links the
                                                        // wait row to its visual-check record.
                                                        DataRow[] rows_outlook_check = dt_outlook_check.Select("ID = '" + temp_wait_outlook_id + "'");    //查找外检记录
                                                        if (rows_outlook_check != null && rows_outlook_check.Length > 0)      //判断查找结果不为空
                                                        {
                                                            // The compare is exact and case-sensitive: a
                                                            // CheckResult of "y" or "N" both give "2". Example:
                                                            // OutlookCheckID "15" with CheckResult "N" gives WJ
                                                            // "2".
                                                            if (rows_outlook_check[0]["CheckResult"].ToString() == "Y") //外检检测成功
                                                            {
                                                                row_to_add["WJ"] = "1";                 //外检检测记录存在且检测结果OK
                                                            }
                                                            else
                                                            {
                                                                row_to_add["WJ"] = "2";                 //外检检测记录存在且检测结果不OK
                                                            }
                                                        }
                                                        else
                                                        {
                                                            row_to_add["WJ"] = "0";                 //外检检测记录不存在
                                                        }
                                                    }
                                                    else
                                                    {
                                                        row_to_add["WJ"] = "0";                     //外检检测记录不存在
                                                    }
                                                    // A car counts as having OBD if its OBD text
                                                    // contains 有, 是 or an upper-case Y, or equals "1"; a
                                                    // lower-case "y" or "0" gives the "-1" branch.
                                                    if (rows_car_info[0]["OBD"].ToString().Contains("有") ||     //判断该车辆有OBD
                                                        rows_car_info[0]["OBD"].ToString().Contains("是") ||
                                                        rows_car_info[0]["OBD"].ToString().Contains("Y") ||
                                                        rows_car_info[0]["OBD"].ToString() == "1")
                                                    {
                                                        // OBDPFONLY is set to 'Y' by UpdateWaitCarInfo when
                                                        // obd_result is true, so such a car is reported as
                                                        // passed without looking at the [OBD] table.
                                                        if (row_wait["OBDPFONLY"].ToString() == "Y")        //从OBD联机检查的OBD也是从联网系统获取的信息
                                                        {
                                                            row_to_add["OBD"] = "1";                        //OBD检测通过
                                                        }
                                                        else if (row_wait["HaveCheckOBD"].ToString() == "Y")    //判断已经检测OBD
                                                        {
                                                            // SaveObdResult stores the [待检车辆] CLID in the [OBD]
                                                            // table for source 0, so this lookup by the wait
                                                            // row's CLID finds that record; rows were read
                                                            // latest EndTime first, and only the first match is
                                                            // checked.
                                                            DataRow[] rows_obd_check = dt_obd_check.Select("CLID = '" + temp_wait_clid + "'");  //查找OBD检测记录
                                                            // Only PDJG exactly "1" passes; a missing record and
                                                            // any other PDJG value both give "2".
                                                            if (rows_obd_check != null && rows_obd_check.Length > 0 && rows_obd_check[0]["PDJG"].ToString() == "1")    //判断查找结果不为空且检测合格
                                                            {
                                                                row_to_add["OBD"] = "1";                 //OBD检测通过
                                                            }
                                                            else
                                                            {
                                                                row_to_add["OBD"] = "2";                 //OBD检测记录不存在或检测不合格
                                                            }
                                                        }
                                                        else
                                                        {
                                                            row_to_add["OBD"] = "0";                    //OBD未检测
                                                        }
                                                    }
                                                    else
                                                    {
                                                        row_to_add["OBD"] = "-1";                       //车辆无OBD
                                                    }
                                                    // Added only inside the car-info match branch, so
                                                    // every output row has all twelve columns set.
                                                    dt_ret.Rows.Add(row_to_add);                        //添加到列表
                                                }
                                            }
                                            // Returned from inside the using blocks; the
                                            // connection was already closed before the loop, and
                                            // disposal happens on return.
                                            return dt_ret;                                          //返回待检车辆列表
                                        }
                                        else                                                                //查询完成但查询结果为NULL
                                        {
                                            error_info = "查询完成但待检车辆列表或车辆信息表查询结果为空";
                                            return null;
                                        }
                                    }
                                case 1:
                                    // Source 1 reads a list whose flags are stored ready-made, so
                                    // values are copied without the lookups used for source 0; a
                                    // missing column throws and is reported by the catch.
                                    cmd.CommandText = "select * from [联网待检列表]";          //输入SQL语句
                                    SqlDataAdapter da = new SqlDataAdapter(cmd);    //创建用于执行SQL语句的SQLDataAdapter对象
                                    con.Open();                                     //打开数据库
                                    da.Fill(dt_wait);                               //执行SQL语句并将查询结果填充到DataTable中
                                    con.Close();                                    //关闭数据库
                                    if (dt_wait != null && dt_wait.Rows.Count > 0)      //判断查询结果是否为空
                                    {
                                        for (int i = 0; i < dt_wait.Rows.Count; i++)    //复制待检列表
                                        {
                                            DataRow row_ok = dt_ret.NewRow();           //新建待添加的行
                                            row_ok["JCLSH"] = dt_wait.Rows[i]["JCLSH"].ToString();      //检车流水号
                                            row_ok["JCCS"] = dt_wait.Rows[i]["JCCS"].ToString();        //检测次数
                                            row_ok["HPHM"] = dt_wait.Rows[i]["HPHM"].ToString();        //号牌号码
                                            row_ok["HPZL"] = dt_wait.Rows[i]["HPZL"].ToString();        //号牌种类
                                            row_ok["HPYS"] = dt_wait.Rows[i]["HPYS"].ToString();        //号牌颜色
                                            row_ok["VIN"] = dt_wait.Rows[i]["VIN"].ToString();          //VIN码
                                            row_ok["JCLB"] = dt_wait.Rows[i]["JCLB"].ToString();        //检测项目
                                            row_ok["RLZL"] = dt_wait.Rows[i]["RLZL"].ToString();        //燃料种类
                                            row_ok["WJ"] = dt_wait.Rows[i]["WJ"].ToString();            //外检标志
                                            row_ok["OBD"] = dt_wait.Rows[i]["OBD"].ToString();          //OBD检测标志
                                            // JYLX comes from the YL1 column: exactly "1" gives
                                            // "1", and any other value gives "0".
                                            if (dt_wait.Rows[i]["YL1"].ToString() == "1")               //新车标记
                                            {
                                                row_ok["JYLX"] = "1";                                   //新车
                                            }
                                            else
                                            {
                                                row_ok["JYLX"] = "0";                                   //在用车
                                            }
                                            // Unlike source 0, the time from YL2 is copied as
                                            // stored, with no parsing or reformatting.
                                            row_ok["DLSJ"] = dt_wait.Rows[i]["YL2"].ToString();         //登录时间
                                            dt_ret.Rows.Add(row_ok);                                    //增加行
                                        }
                                        return dt_ret;                                             //有待检车辆信息返回
                                    }
                                    // An empty [联网待检列表] returns null with a message, as for source
                                    // 0.
                                    error_info = "查询完成但待检车辆列表查询结果为空";
                                    return null;
                                // The default branch never opens the connection.
                                default:
                                    error_info = "未定义待检列表来源";
                                    return null;
                            }
                        }
                        catch (Exception ex)                                    //执行SQL语句出错
                        {
                            // Needed for source 0, whose connection stays open across four Fill
                            // calls and is still open if one of them throws.
                            con.Close();
                            error_info = "待检车辆列表查询过程错误：" + ex.Message;
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)                                                //构造SQL执行环境出错
            {
                error_info = "待检车辆列表查询出错：" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 联网函数，通过检车流水号、检测次数和来源查询是否为新车
        /// </summary>
        /// <param name="wait_car_source">>来源文件夹</param>
        /// <param name="jylsh">检车流水号</param>
        /// <param name="jccs">检测次数</param>
        /// <returns>是新车返回true，否则返回false</returns>
        public bool CheckIfIsNewCar(int wait_car_source, string jylsh, string jccs)
        {
            try
            {
                // Not being connected returns false, the same value as "not a new car", so callers
                // must read ErrorInfo to tell the two apart.
                if (!db_status)                                                 //判断数据库连接状态
                {
                    error_info = "数据库未成功连接，默认为新车";
                    return false;
                }

                using (SqlConnection con = new SqlConnection(constr))           //构造连接数据库的SQLConnection对象
                {
                    using (SqlCommand cmd = con.CreateCommand())                //构造执行SQL语句的SQLCommand对象
                    {
                        try
                        {
                            switch (wait_car_source)
                            {
                                case 0:
                                    // Source 0 joins car info to [待检车辆] on plate number and plate
                                    // type; source 1 joins it to [联网待检列表], whose serial column is
                                    // JCLSH and plate column HPHM, while still binding the @JYLSH
                                    // parameter.
                                    cmd.CommandText = "select c.JCLB from [车辆信息] c,[待检车辆] d where d.JYLSH = @JYLSH and d.JCCS = @JCCS and c.CLHP = d.CLHP and c.HPZL = d.HPZL";   //输入SQL语句
                                    break;
                                case 1:
                                    cmd.CommandText = "select c.JCLB from [车辆信息] c,[联网待检列表] d where d.JCLSH = @JYLSH and d.JCCS = @JCCS and c.CLHP = d.HPHM and c.HPZL = d.HPZL";   //输入SQL语句
                                    break;
                                // An unknown source returns before the connection is opened or any
                                // parameter is added.
                                default:
                                    error_info = "未定义待检车辆信息来源";
                                    return false;
                            }
                            // Parameters are added after the switch because both queries use the
                            // same two names.
                            cmd.Parameters.AddWithValue("@JYLSH", jylsh ?? "");
                            cmd.Parameters.AddWithValue("@JCCS", jccs ?? "");
                            con.Open();                                         //打开数据库
                            // ExecuteScalar gives the JCLB of the first joined row, or null when
                            // nothing joins; with several matching car-info rows and no ORDER BY,
                            // which one is first is not defined.
                            object result = cmd.ExecuteScalar();                //执行SQL并返回
                            con.Close();                                        //关闭数据库
                            // A DBNull JCLB gives an empty string from ToString, which holds
                            // neither keyword and so falls through to false.
                            if (result != null && result.ToString() != null)   //查询语句执行的结果不为NULL
                            {
                                // Returns true when JCLB contains 注册 or 登记; GetWaitCarList tests
                                // 新车 or 登记 instead when it fills JYLX.
                                if (result.ToString().Contains("注册") || result.ToString().Contains("登记"))   //检车类别含“登记”或“注册”
                                {
                                    return true;
                                }
                            }
                            // Reached both when no row matched, where result is null and the
                            // message is just the prefix, and when JCLB holds neither keyword.
                            error_info = "查询结果：" + result;
                            return false;
                        }
                        catch (Exception ex)                                    //执行SQL语句出错
                        {
                            con.Close();
                            error_info = "查询是否为新车时出错，默认在用车，错误信息：" + ex.Message;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)                                                //构造SQL执行环境出错
            {
                error_info = "校验是否为新车出错，默认新车：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存OBD检测结果至数据库
        /// </summary>
        /// <param name="result_model">保存的OBD检测结果数据模型</param>
        /// <param name="wait_car_source">待检车辆来源文件夹</param>
        /// <returns>保存成功返回true，否则返回false</returns>
        public bool SaveObdResult(OBDResultData result_model, int wait_car_source)
        {
            try
            {
                if (!db_status)                                                 //判断数据库连接状态
                {
                    error_info = "数据库未成功连接，无法保存OBD结果数据";
                    return false;
                }

                using (SqlConnection con = new SqlConnection(constr))           //构造连接数据库的SQLConnection对象
                {
                    using (SqlCommand cmd = con.CreateCommand())                //构造执行SQL语句的SQLCommand对象
                    {
                        try
                        {
                            // Both branches set result_model.CLID, and the caller's object keeps
                            // that value after the call; source 0 also leaves the connection open
                            // for the existence check and the write that follow.
                            switch (wait_car_source)
                            {
                                case 0:
                                    // For source 0 the record key is the CLID of the [待检车辆] row
                                    // with this serial number and count, which is the same CLID
                                    // GetWaitCarList later uses to find this OBD record.
                                    cmd.CommandText = "select CLID from [待检车辆] where JYLSH = @JYLSH and JCCS = @JCCS";       //SQL语句
                                    cmd.Parameters.AddWithValue("@JYLSH", result_model.JYLSH ?? "");
                                    cmd.Parameters.AddWithValue("@JCCS", result_model.JCCS ?? "");
                                    con.Open();                                     //打开数据库
                                    object temp_result = cmd.ExecuteScalar();       //执行SQL语句获取CLID
                                    // The collection is emptied so that the existence check and
                                    // the later write each run only with the parameters they add.
                                    cmd.Parameters.Clear();                         //清除SQLCommand参数
                                    // No wait row gives null and a DBNull CLID gives an empty
                                    // string; both stop the save and close the connection.
                                    if (temp_result != null && temp_result.ToString() != "")
                                    {
                                        result_model.CLID = temp_result.ToString();     //记录检车记录ID
                                    }
                                    else
                                    {
                                        error_info = "从待检车辆表中获取检测记录ID失败";
                                        con.Close();                                //关闭数据库
                                        return false;
                                    }
                                    break;
                                case 1:
                                    // For source 1 the serial number itself is the record key, so
                                    // no lookup is needed.
                                    result_model.CLID = result_model.JYLSH;
                                    con.Open();                                     //打开数据库
                                    break;
                                // An unknown source returns before the connection is opened.
                                default:
                                    error_info = "未知待检车辆信息来源";
                                    return false;
                            }

                            // The count decides between update and insert, so each CLID keeps at
                            // most one [OBD] row as long as all saves go through this method.
                            cmd.CommandText = "select COUNT(*) from [OBD] where CLID = @CLID";     //SQL语句查询记录是否存在
                            cmd.Parameters.AddWithValue("@CLID", result_model.CLID ?? "");
                            object result = cmd.ExecuteScalar();                //执行SQL语句
                            cmd.Parameters.Clear();                             //清除SQLCommand参数
                            // COUNT(*) returns an Int32, so the unboxing cast is valid; a count of
                            // zero picks the insert.
                            if (result != null && (Int32)result > 0)            //查询语句执行的结果不为NULL且记录数大于0则更新
                            {
                                cmd.CommandText = "update [OBD] set StationID=@StationID,LineID=@LineID,DeviceID=@DeviceID,StartTime=@StartTime,EndTime=@EndTime,VIN=@VIN,XSJYYQ=@XSJYYQ,XSLC=@XSLC,KZDYMC=@KZDYMC,CALID=@CALID,CVN=@CVN,TX=@TX,TXSBYY=@TXSBYY,XSMILZT=@XSMILZT,SCMILZT=@SCMILZT,GZDM=@GZDM,MILXSLC=@MILXSLC,GZZDQMS=@GZZDQMS,ZDJXZT=@ZDJXZT,IUPR1=@IUPR1,IUPR2=@IUPR2,IUPR3=@IUPR3,IUPR4=@IUPR4,IUPR5=@IUPR5,IUPR6=@IUPR6,IUPR7=@IUPR7,IUPR8=@IUPR8,IUPR9=@IUPR9,IUPR10=@IUPR10,IUPR11=@IUPR11,FREEZEDATA=@FREEZEDATA,YCPFCZZD=@YCPFCZZD,YCPFCZZDTX=@YCPFCZZDTX,FAILEDKIND=@FAILEDKIND,PDJG=@PDJG,Remark=@Remark,UploadStatus=@UploadStatus,BY1=@BY1,BY2=@BY2,BY3=@BY3 where CLID=@CLID";
                            }
                            else            //不存在记录则插入
                            {
                                // The insert lists the same columns as the update plus CLID, so
                                // both statements can share the one parameter array below.
                                cmd.CommandText = "insert into [OBD] (CLID,StationID,LineID,DeviceID,StartTime,EndTime,VIN,XSJYYQ,XSLC,KZDYMC,CALID,CVN,TX,TXSBYY,XSMILZT,SCMILZT,GZDM,MILXSLC,GZZDQMS,ZDJXZT,IUPR1,IUPR2,IUPR3,IUPR4,IUPR5,IUPR6,IUPR7,IUPR8,IUPR9,IUPR10,IUPR11,FREEZEDATA,YCPFCZZD,YCPFCZZDTX,FAILEDKIND,PDJG,Remark,UploadStatus,BY1,BY2,BY3) values (@CLID,@StationID,@LineID,@DeviceID,@StartTime,@EndTime,@VIN,@XSJYYQ,@XSLC,@KZDYMC,@CALID,@CVN,@TX,@TXSBYY,@XSMILZT,@SCMILZT,@GZDM,@MILXSLC,@GZZDQMS,@ZDJXZT,@IUPR1,@IUPR2,@IUPR3,@IUPR4,@IUPR5,@IUPR6,@IUPR7,@IUPR8,@IUPR9,@IUPR10,@IUPR11,@FREEZEDATA,@YCPFCZZD,@YCPFCZZDTX,@FAILEDKIND,@PDJG,@Remark,@UploadStatus,@BY1,@BY2,@BY3)";
                            }
                            // The names have no "@" prefix; SqlClient adds it when the command is
                            // sent, so they match the @ placeholders. A null model value counts as
                            // an unsupplied parameter and makes ExecuteNonQuery throw.
                            SqlParameter[] cmd_para = new SqlParameter[]    //创建参数数组
                            {
                                new SqlParameter("CLID",result_model.CLID),                 //车辆检测记录唯一标识
                                new SqlParameter("StationID",result_model.StationID),       //检测站编号
                                new SqlParameter("LineID",result_model.LineID),             //检测线编号
                                new SqlParameter("DeviceID",result_model.DeviceID),         //设备编号
                                new SqlParameter("StartTime",result_model.StartTime),       //检测开始时间
                                new SqlParameter("EndTime",result_model.EndTime),           //检测结束时间
                                new SqlParameter("VIN",result_model.VIN),                   //车辆识别代码
                                new SqlParameter("XSJYYQ",result_model.XSJYYQ),             //诊断协议编号
                                new SqlParameter("XSLC",result_model.XSLC),                 //行驶里程
                                new SqlParameter("KZDYMC",result_model.KZDYMC),             //电子控制单元名称
                                new SqlParameter("CALID",result_model.CALID),               //软件标定号
                                new SqlParameter("CVN",result_model.CVN),                   //软件及校验码
                                new SqlParameter("TX",result_model.TX),                     //通讯状态
                                new SqlParameter("TXSBYY",result_model.TXSBYY),             //通讯失败原因
                                new SqlParameter("XSMILZT",result_model.XSMILZT),           //指示灯状态
                                new SqlParameter("SCMILZT",result_model.SCMILZT),           //指示灯亮起时状态
                                new SqlParameter("GZDM",result_model.GZDM.Length > 2000 ? result_model.GZDM.Substring(0, 2000) : result_model.GZDM),                 //故障代码
                                new SqlParameter("MILXSLC",result_model.MILXSLC),           //MIL工作后行驶里程
                                new SqlParameter("GZZDQMS",result_model.GZZDQMS),           //已确认的且与燃料系统或失火相关的故障代码数量
                                new SqlParameter("ZDJXZT",result_model.ZDJXZT),             //排放相关系统的监视状态
                                new SqlParameter("IUPR1",result_model.IUPR1),               //IUPR1
                                new SqlParameter("IUPR2",result_model.IUPR2),               //IUPR2
                                new SqlParameter("IUPR3",result_model.IUPR3),               //IUPR3
                                new SqlParameter("IUPR4",result_model.IUPR4),               //IUPR4
                                new SqlParameter("IUPR5",result_model.IUPR5),               //IUPR5
                                new SqlParameter("IUPR6",result_model.IUPR6),               //IUPR6
                                new SqlParameter("IUPR7",result_model.IUPR7),               //IUPR7
                                new SqlParameter("IUPR8",result_model.IUPR8),               //IUPR8
                                new SqlParameter("IUPR9",result_model.IUPR9),               //IUPR9
                                new SqlParameter("IUPR10",result_model.IUPR10),             //IUPR10
                                new SqlParameter("IUPR11",result_model.IUPR11),             //IUPR11
                                new SqlParameter("FREEZEDATA",result_model.FREEZEDATA),     //冻结帧的状态
                                new SqlParameter("YCPFCZZD",result_model.YCPFCZZD),         //引起排放控制装置异常的故障代码
                                new SqlParameter("YCPFCZZDTX",result_model.YCPFCZZDTX),     //SCR催化剂功能异常燃料经济性下降1%以上
                                new SqlParameter("FAILEDKIND",result_model.FAILEDKIND),     //不合格分类
                                new SqlParameter("PDJG",result_model.PDJG),                 //判定结果
                                new SqlParameter("Remark",result_model.Remark),             //备注
                                new SqlParameter("UploadStatus",result_model.UploadStatus), //上次成功上传联网平台的日期
                                new SqlParameter("BY1",result_model.BY1),                   //预留
                                new SqlParameter("BY2",result_model.BY2),                   //预留
                                new SqlParameter("BY3",result_model.BY3)                    //预留
                            };
                            // This inner try is separate so that a failed write clears the
                            // parameters before closing; a throw while building the array, such as
                            // from a null GZDM in its length test, goes to the outer catch
                            // instead.
                            try
                            {
                                cmd.Parameters.AddRange(cmd_para);                          //添加参数
                                // ExecuteNonQuery returns the number of rows changed; for the
                                // update that is the number of rows with this CLID, for the insert
                                // it is one.
                                int i_res = cmd.ExecuteNonQuery();                          //执行sql语句
                                cmd.Parameters.Clear();                                     //清楚SQLCommand参数
                                con.Close();                                                //关闭数据库
                                // Zero changed rows counts as failure; this can happen if the row
                                // found by the count is removed before the update runs.
                                if (i_res > 0)
                                {
                                    return true;                                            //插入成功
                                }
                                else                                                        //插入为0表示失败
                                {
                                    error_info = "更新或插入数据失败";
                                    return false;
                                }
                            }
                            catch (Exception ex)                                            //插入原因时出错
                            {
                                cmd.Parameters.Clear();                                     //清楚SQLCommand参数
                                con.Close();                                                //关闭数据库
                                error_info = "更新或插入数据库出错：" + ex.Message;
                                return false;
                            }
                        }
                        catch (Exception ex)                                            //执行SQL语句出错
                        {
                            con.Close();
                            error_info = "执行OBD结果保存过程出错：" + ex.Message;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)                                                //构造SQL执行环境出错
            {
                error_info = "保存OBD结果出错：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 新增外检检测结果记录插入到数据库
        /// </summary>
        /// <param name="result_model">外检检测结果数据模型</param>
        /// <param name="outlookcheck_id">数据库返回的外检记录ID</param>
        /// <returns>插入成功返回true且ID有效，否则返回false</returns>
        public bool SaveOutLookCheckResult(OutLookCheckResultData result_model, out string outlookcheck_id)
        {
            // Set before any other step so that every failing return leaves an empty ID rather
            // than an unassigned one.
            outlookcheck_id = "";
            try
            {
                if (!db_status)                                                 //判断数据库连接状态
                {
                    error_info = "数据库未成功连接，无法保存外检结果数据";
                    return false;
                }

                using (SqlConnection con = new SqlConnection(constr))           //构造连接数据库的SQLConnection对象
                {
                    using (SqlCommand cmd = con.CreateCommand())                //构造执行SQL语句的SQLCommand对象
                    {
                        try
                        {
                            // JYLB is always written as an empty string and UploadStatus as "N",
                            // whatever the model holds.
                            cmd.CommandText = "insert into [OutLookCheck] (CLHP,HPYS,VIN,RLZL,JYLB,JCFF,JYR,Data1,Data2,Data3,Data4,Data5,Data6,Data7,Data8,Data9,Data10,Data11,Data12,Data13,Data14,Data15,Data16,Data17,Data18,Data19,CheckResult,CheckTime,UploadStatus) values (@CLHP,@HPYS,@VIN,@RLZL,@JYLB,@JCFF,@JYR,@Data1,@Data2,@Data3,@Data4,@Data5,@Data6,@Data7,@Data8,@Data9,@Data10,@Data11,@Data12,@Data13,@Data14,@Data15,@Data16,@Data17,@Data18,@Data19,@CheckResult,@CheckTime,@UploadStatus)";
                            // Data6 depends on fuel type: RLZL exactly "B" stores FDJDKB, and any
                            // other value, including null, stores QZTFXT.
                            SqlParameter[] cmd_para = new SqlParameter[]                    //构造参数列表
                            {
                                new SqlParameter("@CLHP",result_model.HPHM),                        //号牌号码
                                new SqlParameter("@HPYS",result_model.HPYS),                        //号牌颜色
                                new SqlParameter("@VIN",result_model.VIN),                          //VIN码
                                new SqlParameter("@RLZL",result_model.RLZL),                        //燃料种类
                                new SqlParameter("@JYLB",""),                                       //检验类别
                                new SqlParameter("@JCFF",result_model.JCFF),                        //检测方法
                                new SqlParameter("@JYR",result_model.WJY),                          //检验人
                                new SqlParameter("@Data1",result_model.JXZK),                       //进行结果
                                new SqlParameter("@Data2",result_model.PQWRKZZZ),                   //排气污染控制装置
                                new SqlParameter("@Data3",result_model.PQWRKZZZSS),                 //排气污控装置损失
                                new SqlParameter("@Data4",result_model.SJYMHY),                     //双急怠速
                                new SqlParameter("@Data5",result_model.SJYMHYSS),                   //双急怠速损失
                                new SqlParameter("@Data6",result_model.RLZL == "B" ? result_model.FDJDKB : result_model.QZTFXT),               //废气再循环或调取扭矩限制器
                                new SqlParameter("@Data7",result_model.RYZFKZXT),                   //燃油蒸发控制系统
                                new SqlParameter("@Data8",result_model.RYZFKZXTSS),                 //燃油蒸发控制系统损失
                                new SqlParameter("@Data9",result_model.YBGZ),                       //仪表故障
                                new SqlParameter("@Data10",result_model.YWJXGZ),                    //子午胎记损伤故障
                                new SqlParameter("@Data11",result_model.JPQYWXL),                   //进排气油味
                                new SqlParameter("@Data12",result_model.FDJDYTSL),                  //发动机点火失火
                                new SqlParameter("@Data13",result_model.OBD),                       //OBD
                                new SqlParameter("@Data14",result_model.LTQY),                      //轮胎气压
                                new SqlParameter("@Data15",result_model.LTGZQJ),                    //轮胎鼓泡开裂
                                new SqlParameter("@Data16",result_model.GBKTNF),                    //供不开冷风
                                new SqlParameter("@Data17",result_model.ZDYXGN),                    //自动变速器
                                new SqlParameter("@Data18",result_model.YXYP),                      //油箱移泊
                                new SqlParameter("@Data19",result_model.GKF),                       //故预风
                                new SqlParameter("@CheckResult",result_model.RESULT),               //检测结果
                                new SqlParameter("@CheckTime",result_model.KSSJ),                   //开始时间
                                new SqlParameter("@UploadStatus","N")                               //上传状态
                            };
                            // The insert needs its parameters attached before it runs; they are
                            // cleared right after so the follow-up query can add its own set.
                            cmd.Parameters.AddRange(cmd_para);                              //在执行SQL语句之前要先添加参数数组
                            con.Open();                                                     //打开数据库
                            int i_res = cmd.ExecuteNonQuery();                              //执行SQL并返回
                            cmd.Parameters.Clear();                                         //删除参数数组成员
                            // Zero inserted rows skips the ID lookup and returns false with an
                            // empty ID.
                            if (i_res > 0)                             //插入成功返回大于0值，插入失败返回0
                            {
                                // The new ID is found again by matching plate, colour, VIN, check
                                // time and result; max(ID) picks the latest if an earlier row
                                // holds the same values, and the connection opened for the insert
                                // is reused.
                                cmd.CommandText = "select max(ID) from OutLookCheck where CLHP = @CLHP and HPYS = @HPYS and VIN = @VIN and CheckTime = @CheckTime and CheckResult = @CheckResult";
                                cmd.Parameters.AddWithValue("@CLHP", result_model.HPHM ?? "");
                                cmd.Parameters.AddWithValue("@HPYS", result_model.HPYS ?? "");
                                cmd.Parameters.AddWithValue("@VIN", result_model.VIN ?? "");
                                // KSSJ is passed without a null fallback, so a null check time
                                // gives an unsupplied parameter and the lookup throws into the
                                // catch.
                                cmd.Parameters.AddWithValue("@CheckTime", result_model.KSSJ);
                                cmd.Parameters.AddWithValue("@CheckResult", result_model.RESULT ?? "");
                                object result = cmd.ExecuteScalar();                        //执行SQL并返回
                                cmd.Parameters.Clear();                                     //删除参数数组成员
                                con.Close();                                                //关闭数据库
                                if (result != null && result.ToString() != "")              //插入成功获取的ID不为NULL且不为空
                                {
                                    // This ID is what callers pass to UpdateWaitCarInfo as
                                    // outlookcheckresult_id, and what GetWaitCarList later uses to
                                    // read CheckResult.
                                    outlookcheck_id = result.ToString();                    //记录生成的ID
                                    return true;
                                }
                                else                                                        //插入成功但无法获取生成ID
                                {
                                    // The row is already inserted at this point, so a false here
                                    // does not mean nothing was written.
                                    error_info = "外检结果数据插入成功但获取插入后生成的ID号失败";
                                    return false;
                                }
                            }
                            else                                       //插入失败
                            {
                                con.Close();                                                //关闭数据库
                                error_info = "外检结果数据插入失败";
                                return false;
                            }
                        }
                        catch (Exception ex)                                //执行SQL语句出错
                        {
                            con.Close();
                            error_info = "外检结果数据执行保存过程出错：" + ex.Message;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)                                                //构造SQL执行环境出错
            {
                error_info = "保存外检结果信息出错：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 保存外检照片存放路径到数据库中
        /// </summary>
        /// <param name="jylsh">检测流水号</param>
        /// <param name="jccs">检测次数</param>
        /// <param name="photo_code">外检照片编号</param>
        /// <param name="pssj">拍摄时间</param>
        /// <param name="photo_save_path">外检照片存放位置，以\结尾</param>
        /// <returns>插入成功返回true，否则返回false</returns>
        public bool SaveOutlookCheckPhotoPath(string jylsh, string jccs, string photo_code, string pssj, string photo_save_path)
        {
            try
            {
                if (!db_status)                                                 //判断数据库连接状态
                {
                    error_info = "数据库未成功连接，无法保存外检照片存放路径";
                    return false;
                }

                using (SqlConnection con = new SqlConnection(constr))           //构造连接数据库的SQLConnection对象
                {
                    using (SqlCommand cmd = con.CreateCommand())                //构造执行SQL语句的SQLCommand对象
                    {
                        try
                        {
                            // All five parameters are added before the first query so that the
                            // same command can run either the update or the insert next; the
                            // SELECT ignores @PSSJ and @PHOTOPATH.
                            cmd.CommandText = "select * from [外检照片路径] where JYLSH = @JYLSH and JCCS = @JCCS and PHOTOCODE = @PHOTOCODE";                    //SQL语句
                            cmd.Parameters.AddWithValue("@JYLSH", jylsh ?? "");
                            cmd.Parameters.AddWithValue("@JCCS", jccs ?? "");
                            cmd.Parameters.AddWithValue("@PHOTOCODE", photo_code ?? "");
                            cmd.Parameters.AddWithValue("@PSSJ", pssj ?? "");
                            cmd.Parameters.AddWithValue("@PHOTOPATH", photo_save_path ?? "");
                            SqlDataAdapter da = new SqlDataAdapter(cmd);    //创建用于执行SQL语句的SQLDataAdapter对象
                            DataTable dt = new DataTable();                 //创建临时DataTable
                            // The connection is opened here and left open for the write, because
                            // Fill does not close a connection that was already open.
                            con.Open();                                     //打开数据库
                            da.Fill(dt);                                    //查询数据是否存在
                            // The record is keyed by serial number, count and photo code, so
                            // saving the same photo code again overwrites its path and time
                            // instead of adding a row.
                            if (dt != null && dt.Rows.Count > 0)            //查询记录存在更新记录
                            {
                                cmd.CommandText = "update [外检照片路径] set PHOTOPATH = @PHOTOPATH,PSSJ = @PSSJ where ID = @ID";
                                // Only the first matching row's ID is used, so if several rows
                                // share the key, only that one is updated.
                                cmd.Parameters.AddWithValue("@ID", dt.Rows[0]["ID"].ToString());
                            }
                            else                                            //查询记录不存在则插入新纪录
                            {
                                cmd.CommandText = "insert into [外检照片路径] (JYLSH,JCCS,PHOTOCODE,PSSJ,PHOTOPATH) values (@JYLSH,@JCCS,@PHOTOCODE,@PSSJ,@PHOTOPATH)";
                            }
                            // For the update this is the number of rows with that ID, for the
                            // insert one row; zero is reported as failure below.
                            int i_res = cmd.ExecuteNonQuery();              //执行结果
                            con.Close();                                    //关闭数据库
                            if (i_res > 0)
                            {
                                return true;                                //插入或更新成功返回
                            }
                            else
                            {
                                error_info = "插入或更新照片路径失败";
                                return false;
                            }
                        }
                        catch (Exception ex)                                    //执行SQL语句出错
                        {
                            con.Close();
                            error_info = "查询、更新或插入照片路径过程出错：" + ex.Message;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)                                                //构造SQL执行环境出错
            {
                error_info = "保存外检照片路径到数据库出错：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 从数据库获取外检照片存放路径
        /// </summary>
        /// <param name="jylsh">检测流水号</param>
        /// <param name="jccs">检测次数</param>
        /// <param name="photo_code">照片编号</param>
        /// <param name="photo_save_path">外检照片存放路径，以\结尾</param>
        /// <param name="pssj">保存时间</param>
        /// <returns>获取成功返回true，否则返回false</returns>
        public bool GetOutlookCheckPhotoPath(string jylsh, string jccs, string photo_code, out string photo_save_path, out string pssj)
        {
            // Both outputs are set to empty first so that every failing return, including the
            // db_status check, leaves empty strings.
            photo_save_path = "";
            pssj = "";
            try
            {
                if (!db_status)                                                 //判断数据库连接状态
                {
                    error_info = "数据库未成功连接，无法获取外检照片存放路径";
                    return false;
                }

                using (SqlConnection con = new SqlConnection(constr))           //构造连接数据库的SQLConnection对象
                {
                    using (SqlCommand cmd = con.CreateCommand())                //构造执行SQL语句的SQLCommand对象
                    {
                        try
                        {
                            cmd.CommandText = "select * from [外检照片路径] where JYLSH = @JYLSH and JCCS = @JCCS and PHOTOCODE = @PHOTOCODE";                    //SQL语句
                            cmd.Parameters.AddWithValue("@JYLSH", jylsh ?? "");
                            cmd.Parameters.AddWithValue("@JCCS", jccs ?? "");
                            cmd.Parameters.AddWithValue("@PHOTOCODE", photo_code ?? "");
                            SqlDataAdapter da = new SqlDataAdapter(cmd);    //创建用于执行SQL语句的SQLDataAdapter对象
                            DataTable dt = new DataTable();                 //创建临时DataTable
                            con.Open();                                     //打开数据库
                            da.Fill(dt);                                    //查询数据是否存在
                            con.Close();                                    //关闭数据库
                            // Only the first row is read; both values come back as text through
                            // ToString, so a DBNull column gives an empty string.
                            if (dt != null && dt.Rows.Count > 0)            //查询记录存在读取信息
                            {
                                pssj = dt.Rows[0]["PSSJ"].ToString();
                                photo_save_path = dt.Rows[0]["PHOTOPATH"].ToString();
                                return true;
                            }
                            else
                            {
                                // Not finding a record is reported as false, the same as a query
                                // error; ErrorInfo tells them apart.
                                error_info = "未查到外检照片存放路径信息";
                                return false;
                            }
                        }
                        catch (Exception ex)                                    //执行SQL语句出错
                        {
                            con.Close();
                            error_info = "查询照片路径过程出错：" + ex.Message;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)                                                //构造SQL执行环境出错
            {
                error_info = "从数据库获取外检照片路径出错：" + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 更新待检记录信息函数
        /// </summary>
        /// <param name="jylsh">检车流水号</param>
        /// <param name="jccs">检测次数</param>
        /// <param name="update_obd">是否更新OBD标志</param>
        /// <param name="obd_result">OBD检测结果，仅在更新OBD标志使使用</param>
        /// <param name="update_outlookcheck">是否更新外检标志</param>
        /// <param name="outlookcheckresult_id">外检检测ID，仅在更新外检标志时使用</param>
        /// <returns>更新成功返回true，否则返回false</returns>
        public bool UpdateWaitCarInfo(string jylsh, string jccs, bool update_obd, bool obd_result, bool update_outlookcheck, string outlookcheckresult_id)
        {
            // At least one flag must be set, or there would be no SET clause to build.
            if (!update_obd && !update_outlookcheck)
            {
                error_info = "OBD或外检必须选中一个进行更新";
                return false;
            }

            // Each selected change adds a fragment starting with ", "; for example update_obd
            // true, obd_result false and update_outlookcheck true give ", HaveCheckOBD = 'Y',
            // IsOutlookChecked = 'Y', OutlookCheckID = @OutlookCheckID".
            string temp_sql_pre = "";
            if (update_obd)
            {
                temp_sql_pre += ", HaveCheckOBD = 'Y'";
                // A false obd_result adds nothing, so any OBDPFONLY value already stored stays in
                // place.
                if (obd_result)
                {
                    temp_sql_pre += ", OBDPFONLY = 'Y'";
                }
            }
            if (update_outlookcheck)
            {
                temp_sql_pre += ", IsOutlookChecked = 'Y', OutlookCheckID = @OutlookCheckID";
            }

            string run_sql = "";
            // The shortest possible fragment, ", HaveCheckOBD = 'Y'", is 20 characters, so once
            // the check above has passed, the length is always above 10 and this else branch is
            // not reached.
            if (temp_sql_pre.Length > 10)
            {
                // Remove(0, 1) drops only the leading comma, keeping the space: ", HaveCheckOBD =
                // 'Y'" becomes "update [待检车辆] set HaveCheckOBD = 'Y' where JYLSH = @JYLSH and JCCS
                // = @JCCS".
                run_sql = "update [待检车辆] set" + temp_sql_pre.Remove(0, 1) + " where JYLSH = @JYLSH and JCCS = @JCCS";     //SQL语句
            }
            else
            {
                error_info = "输入参数不正确";
                return false;
            }

            try
            {
                // This method does not test db_status; if the constructor failed, constr is empty
                // and Open throws, which the inner catch reports.
                using (SqlConnection con = new SqlConnection(constr))           //构造连接数据库的SQLConnection对象
                {
                    using (SqlCommand cmd = con.CreateCommand())                //构造执行SQL语句的SQLCommand对象
                    {
                        cmd.CommandText = run_sql;
                        cmd.Parameters.AddWithValue("@JYLSH", jylsh ?? "");
                        cmd.Parameters.AddWithValue("@JCCS", jccs ?? "");
                        // @OutlookCheckID is added only when the SQL contains it, matching the
                        // fragments built above.
                        if (update_outlookcheck)
                        {
                            cmd.Parameters.AddWithValue("@OutlookCheckID", outlookcheckresult_id ?? "");
                        }
                        try
                        {
                            con.Open();                                         //打开数据库
                            int i_res = cmd.ExecuteNonQuery();                  //执行SQL
                            con.Close();                                        //关闭数据库
                            // Zero rows means no [待检车辆] row has this serial number and count; more
                            // than one matching row is still reported as success.
                            if (i_res > 0)                                      //执行结果大于0为更新成功
                            {
                                return true;
                            }
                            else                                                //执行结果小于等于0更新失败
                            {
                                error_info = "待检测量信息更新失败";
                                return false;
                            }
                        }
                        catch (Exception ex)                                    //执行SQL语句出错
                        {
                            con.Close();
                            error_info = "待检车辆信息执行更新过程出错：" + ex.Message;
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)                                                //构造SQL执行环境出错
            {
                error_info = "更新待检车辆信息出错：" + ex.Message;
                return false;
            }
        }
    }

    /// <summary>
    /// OBD结果保存方式，值即SaveObdResult的待检车辆来源
    /// </summary>
    public enum OBDResult_Save_Type
    {
        /// <summary>
        /// Cast to int, these values pick the same branches in SaveObdResult, GetWaitCarList and
        /// CheckIfIsNewCar: 0 works from [待检车辆] with the local car tables, and 1 from [联网待检列表].
        /// </summary>
        以联网待检OBD过程数据保存到云 = 0,                     //CLID从待检车辆表中获取
        以未联网待检OBD过程数据保存到OBDResult表 = 1            //CLID即检验流水号
    }
}
