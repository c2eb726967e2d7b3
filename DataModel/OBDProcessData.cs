/*
 * Keeps an in-memory DataTable with the latest process readings per device. WriteObdProcessData
 * fills it and ReadObdProcessData queries it. The constructor builds the columns once and sets the
 * status flag, and both methods refuse to work while that flag is false. Writes are keyed on
 * Devno: a matching row is overwritten in place, otherwise a new row is added, so the table holds
 * at most one row per device. Reads look up JYLSH plus JCCS and return the first match as a
 * Hashtable. Both methods hold the same lock and report failure as false, with a message that
 * ErrorInfo hands out once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;

namespace DataModel
{
    public class OBDProcessData
    {
        /// <summary>
        /// Set true only as the last step of a successful constructor, and it has no setter. If
        /// construction fails, every later write and read on this instance returns false.
        /// </summary>
        private bool _process_data_status = false;
        public bool ProcessDataStatus
        {
            get { return _process_data_status; }
        }

        /// <summary>
        /// Holds the message of the most recent failure. Each failing path overwrites it, so only
        /// the last message survives until ErrorInfo is read.
        /// </summary>
        private string error_info = "";
        public string ErrorInfo
        {
            // Reading is destructive: the getter copies the message and clears it under the lock.
            // After one failed write, the first read returns that message and a second read
            // returns an empty string.
            get
            {
                lock (locker)
                {
                    string buff = error_info;
                    error_info = "";
                    return buff;
                }
            }
        }

        /// <summary>
        /// Shared by ErrorInfo, WriteObdProcessData and ReadObdProcessData so that the cache table
        /// and error_info are accessed by one thread at a time.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// The cache itself. Every reading column is typed string, so parsed numbers are stored as
        /// their ToString text and a failed parse can be stored as an empty string without a type
        /// error.
        /// </summary>
        private DataTable dt_process_data;

        #region OBD过程数据管理实例初始化，包括在缓存中建立缓存表
        /// <summary>
        /// OBD过程数据管理实例初始化，包括在缓存中建立缓存表
        /// </summary>
        public OBDProcessData()
        {
            try
            {
                //在缓存中建立OBD过程数据缓存表，表字段结构必须与下面一致
                //字段与平台接口所要求的格式基本一致，不是表格式的均调整为字符串格式，避免加载数据时报错
                dt_process_data = new DataTable();
                // These column names are the keys that both methods below index by. Renaming one
                // here without changing those indexers makes DataRow throw ArgumentException at
                // run time, which the methods turn into a false return.
                dt_process_data.Columns.Add("JYLSH", typeof(string));                                       //检验流水号
                dt_process_data.Columns.Add("JCCS", typeof(string));                                        //检测次数
                dt_process_data.Columns.Add("Devno", typeof(string));                                       //设备编号
                // The only non-string column. ReadObdProcessData formats it back to text with
                // milliseconds.
                dt_process_data.Columns.Add("SynTime", typeof(DateTime));                                   //上传时间
                dt_process_data.Columns.Add("Velocity", typeof(string));                                    //车速
                dt_process_data.Columns.Add("CoolantTemp", typeof(string));                                 //冷却液温度
                dt_process_data.Columns.Add("EngineRev", typeof(string));                                   //发动机转速
                dt_process_data.Columns.Add("DTC", typeof(string));                                         //故障码
                dt_process_data.Columns.Add("DTCMsg", typeof(string));                                      //故障码描述
                dt_process_data.Columns.Add("FaultMileage", typeof(string));                                //故障总里程
                dt_process_data.Columns.Add("SolarTermDoorPosition", typeof(string));                       //节气门位置传感器
                dt_process_data.Columns.Add("CalculationLoad", typeof(string));                             //计算负荷值
                dt_process_data.Columns.Add("AirCoefficient", typeof(string));                              //过量空气系数
                dt_process_data.Columns.Add("M", typeof(string));                                           //里程表读数（车载OBD记录的累计行驶总里程）
                dt_process_data.Columns.Add("ThrottlePositio", typeof(string));                             //加速踏板开度
                dt_process_data.Columns.Add("EngineOutputPower", typeof(string));                           //发动机输出功率
                dt_process_data.Columns.Add("ChargeAirPressur", typeof(string));                            //进气系统压力
                dt_process_data.Columns.Add("FuelConsumptio", typeof(string));                              //怠速烟度排放物浓度
                dt_process_data.Columns.Add("NOXConcentration", typeof(string));                            //尾气后处理系统NOx浓度
                dt_process_data.Columns.Add("UreaInjectionVolume", typeof(string));                         //单次尿素喷射量
                dt_process_data.Columns.Add("EGT", typeof(string));                                         //排气温度
                dt_process_data.Columns.Add("DPFDifferentialPressure", typeof(string));                     //DPF压差
                dt_process_data.Columns.Add("EGRPosition", typeof(string));                                 //EGR阀门开度
                dt_process_data.Columns.Add("FuelDeliveryPressure", typeof(string));                        //燃料压力
                // WriteObdProcessData stores Q or C here, and ReadObdProcessData uses this value
                // to choose which group of columns to return.
                dt_process_data.Columns.Add("QorC", typeof(string));                                        //标记本次保存数据是汽油或柴油
                // This column and lambda are filled only on the Q path. A row first created on the
                // C path leaves both as DBNull.
                dt_process_data.Columns.Add("jqyl", typeof(string));                                        //进气流量
                dt_process_data.Columns.Add("lambda", typeof(string));                                      //空燃比

                //初始化成功，设置正确状态
                _process_data_status = true;
            }
            catch (Exception ex)
            {
                // The status flag stays false, so later calls fail with their own not-initialised
                // message rather than this one unless ErrorInfo is read first.
                error_info = "初始化过程数据缓存表失败" + ex.Message;
                return;
            }
        }
        #endregion

        #region 写入OBD过程数据至缓存（覆盖模式）
        /// <summary>
        /// 写入OBD过程数据至缓存（覆盖模式）
        /// </summary>
        /// <param name="dr_receive_data"></param>
        /// <returns></returns>
        public bool WriteObdProcessData(DataRow dr_receive_data)
        {
            // The whole method, including parsing the incoming row, runs under the lock, so a
            // concurrent read sees a device row either before or after the update.
            lock (locker)
            {
                try
                {
                    // Checked before the incoming row is touched, so a failed constructor makes
                    // every write return false.
                    if (!this._process_data_status)
                    {
                        error_info = "过程数据缓存表还未正常初始化，无法写入过程数据";
                        return false;
                    }

                    //格式化待处理的过程数据
                    string jylsh = dr_receive_data["JYLSH"].ToString().Trim();
                    string jccs = dr_receive_data["JCCS"].ToString().Trim();
                    string devno = dr_receive_data["Devno"].ToString().Trim();
                    DateTime syntime = new DateTime();
                    // Two conditions must hold. The raw text must be exactly 23 characters, the
                    // length of yyyy-MM-dd HH:mm:ss.fff, and it must parse. A time sent without
                    // the three millisecond digits is 19 characters and is rejected even though it
                    // parses. A DateTime-typed source column usually fails the length test,
                    // because ToString omits milliseconds.
                    if (dr_receive_data["SynTime"].ToString().Length != 23 || !DateTime.TryParse(dr_receive_data["SynTime"].ToString(), out syntime))     //最后3位是毫秒
                    {
                        error_info = "格式化上传数据“取值时间”失败，要求上传格式：yyyy-MM-dd HH:mm:ss.fff，请确认时间格式是否正确";
                        return false;
                    }
                    // True selects the Q column set and false the C set. The checks below either
                    // overwrite this value or return early.
                    bool b_qorc = true;
                    //如果是汽油
                    if (dr_receive_data.Table.Columns.Contains("SolarTermDoorPosition") &&
                        dr_receive_data.Table.Columns.Contains("CalculationLoad") &&
                        dr_receive_data.Table.Columns.Contains("AirCoefficient")
                        )
                    {
                        // The Q test runs first, so a row carrying both the three Q columns and
                        // all ten C columns is stored as Q and its C readings are ignored.
                        b_qorc = true;
                    }
                    else if (dr_receive_data.Table.Columns.Contains("ThrottlePositio") &&
                        dr_receive_data.Table.Columns.Contains("EngineOutputPower") &&
                        dr_receive_data.Table.Columns.Contains("ChargeAirPressur") &&
                        dr_receive_data.Table.Columns.Contains("FuelConsumptio") &&
                        dr_receive_data.Table.Columns.Contains("NOXConcentration") &&
                        dr_receive_data.Table.Columns.Contains("UreaInjectionVolume") &&
                        dr_receive_data.Table.Columns.Contains("EGT") &&
                        dr_receive_data.Table.Columns.Contains("DPFDifferentialPressure") &&
                        dr_receive_data.Table.Columns.Contains("EGRPosition") &&
                        dr_receive_data.Table.Columns.Contains("FuelDeliveryPressure")
                        )
                    {
                        // All ten columns must be present. Missing any single one drops to the
                        // error branch below.
                        b_qorc = false;
                    }
                    else 
                    {
                        // No cache row is created or changed when the kind cannot be determined.
                        error_info = "当前上传数据节点不全，无法判断是汽油还是柴油数据";
                        return false;
                    }

                    //根据devno判断，如果是已经存储过的设备，direct write；不然的话insert datarow
                    DataRow[] drs_write =
                        dt_process_data.Select("Devno = '" + devno.Replace("'", "''") + "'");
                    // These TryParse outputs are reused for every field. Each use follows its own
                    // TryParse, which always assigns the out value, so no value carries over
                    // between fields.
                    int i_int_format;
                    float f_float_format;
                    double d_double_format;
                    // The Devno lookup doubles apostrophes so the value stays a literal in the
                    // filter. Matching follows the table's CaseSensitive setting, which defaults
                    // to false, so device numbers differing only in letter case share one row.
                    // Only index 0 is used, which is enough because rows are added only when none
                    // match.
                    if (drs_write != null && drs_write.Count() > 0) 
                    {
                        //方式A：改写原有条目
                        try
                        {
                            //获得索引行
                            //从前台数据行中获取数据
                            drs_write[0]["JYLSH"] = jylsh;
                            // Devno is not rewritten because it is the key that found this row.
                            // JYLSH, JCCS and SynTime are replaced, so a later read using this
                            // device's previous JYLSH and JCCS no longer finds it.
                            drs_write[0]["JCCS"] = jccs;
                            drs_write[0]["SynTime"] = syntime;
                            // Readings are reparsed and written back with ToString rather than
                            // copied, which normalises the text: " 012.50 " is trimmed, parsed to
                            // 12.5 and stored as "12.5". Empty or unparseable input stores an
                            // empty string and discards the earlier reading.
                            if (float.TryParse(dr_receive_data["Velocity"].ToString().Trim(), out f_float_format))
                            {
                                drs_write[0]["Velocity"] = f_float_format.ToString();
                            }
                            else
                            {
                                drs_write[0]["Velocity"] = "";
                            }
                            if (float.TryParse(dr_receive_data["CoolantTemp"].ToString().Trim(), out f_float_format))
                            {
                                drs_write[0]["CoolantTemp"] = f_float_format.ToString();
                            }
                            else
                            {
                                drs_write[0]["CoolantTemp"] = "";
                            }
                            // int.TryParse accepts no fraction, so engine speed sent as "850.0" is
                            // stored as an empty string.
                            if (int.TryParse(dr_receive_data["EngineRev"].ToString().Trim(), out i_int_format))
                            {
                                drs_write[0]["EngineRev"] = i_int_format.ToString();
                            }
                            else
                            {
                                drs_write[0]["EngineRev"] = "";
                            }

                            // DTC has no Contains check, so an incoming row without that column
                            // throws and the update fails through the catch below. DTCMsg and
                            // FaultMileage are optional and become empty when absent.
                            drs_write[0]["DTC"] = dr_receive_data["DTC"].ToString().Trim();
                            if (dr_receive_data.Table.Columns.Contains("DTCMsg"))
                            {
                                drs_write[0]["DTCMsg"] = dr_receive_data["DTCMsg"].ToString().Trim();
                            }
                            else 
                            {
                                drs_write[0]["DTCMsg"] = "";
                            }

                            // FaultMileage goes through float, so values with more significant
                            // digits than float holds are rounded before being stored as text.
                            if (dr_receive_data.Table.Columns.Contains("FaultMileage") &&
                                float.TryParse(dr_receive_data["FaultMileage"].ToString().Trim(), out f_float_format))
                            {
                                drs_write[0]["FaultMileage"] = f_float_format.ToString();
                            }
                            else
                            {
                                drs_write[0]["FaultMileage"] = "";
                            }
                            // M has no Contains check, so the column is required. A blank or
                            // unparseable M falls back to "0", unlike most readings, which fall
                            // back to an empty string.
                            if (double.TryParse(dr_receive_data["M"].ToString().Trim(), out d_double_format))
                            {
                                drs_write[0]["M"] = d_double_format.ToString();
                            }
                            else
                            {
                                drs_write[0]["M"] = "0";
                            }

                            // Only the chosen group is rewritten. Columns of the other group keep
                            // whatever an earlier write of the other kind left in them, but the
                            // reader returns only the group that matches QorC.
                            if (b_qorc)
	                        {
                                drs_write[0]["QorC"] = "Q";
                                // jqyl and lambda are optional and rounded to three decimals, so
                                // 1.23456 is stored as "1.235". An absent column or unparseable
                                // text stores "0".
                                if (dr_receive_data.Table.Columns.Contains("jqyl") &&
                                    double.TryParse(dr_receive_data["jqyl"].ToString().Trim(), out d_double_format))
			                    {
                                    drs_write[0]["jqyl"] = Math.Round(d_double_format, 3).ToString();
			                    }
			                    else 
			                    {
                                    drs_write[0]["jqyl"] = "0";
			                    }
                                if (dr_receive_data.Table.Columns.Contains("lambda") &&
                                    double.TryParse(dr_receive_data["lambda"].ToString().Trim(), out d_double_format))
			                    {
                                    drs_write[0]["lambda"] = Math.Round(d_double_format, 3).ToString();
			                    }
			                    else 
			                    {
                                    drs_write[0]["lambda"] = "0";
			                    }

                                // The three Q columns are known to exist from the kind check
                                // above. Only a parse failure leads to the empty string.
                                if (double.TryParse(dr_receive_data["SolarTermDoorPosition"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["SolarTermDoorPosition"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["SolarTermDoorPosition"] = "";
                                }
                                if (double.TryParse(dr_receive_data["CalculationLoad"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["CalculationLoad"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["CalculationLoad"] = "";
                                }
                                if (double.TryParse(dr_receive_data["AirCoefficient"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["AirCoefficient"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["AirCoefficient"] = "";
                                }
	                        }
	                        else
	                        {
                                // The kind check guarantees all ten C columns. Each is parsed as
                                // double, so fractional text is kept even for readings that
                                // DieselProcessData declares as int.
                                drs_write[0]["QorC"] = "C";
                                if (double.TryParse(dr_receive_data["ThrottlePositio"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["ThrottlePositio"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["ThrottlePositio"] = "";
                                }
                                if (double.TryParse(dr_receive_data["EngineOutputPower"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["EngineOutputPower"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["EngineOutputPower"] = "";
                                }
                                if (double.TryParse(dr_receive_data["ChargeAirPressur"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["ChargeAirPressur"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["ChargeAirPressur"] = "";
                                }
                                if (double.TryParse(dr_receive_data["FuelConsumptio"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["FuelConsumptio"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["FuelConsumptio"] = "";
                                }
                                if (double.TryParse(dr_receive_data["NOXConcentration"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["NOXConcentration"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["NOXConcentration"] = "";
                                }
                                if (double.TryParse(dr_receive_data["UreaInjectionVolume"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["UreaInjectionVolume"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["UreaInjectionVolume"] = "";
                                }
                                if (double.TryParse(dr_receive_data["EGT"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["EGT"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["EGT"] = "";
                                }
                                if (double.TryParse(dr_receive_data["DPFDifferentialPressure"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["DPFDifferentialPressure"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["DPFDifferentialPressure"] = "";
                                }
                                if (double.TryParse(dr_receive_data["EGRPosition"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["EGRPosition"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["EGRPosition"] = "";
                                }
                                if (double.TryParse(dr_receive_data["FuelDeliveryPressure"].ToString().Trim(), out d_double_format))
                                {
                                    drs_write[0]["FuelDeliveryPressure"] = d_double_format.ToString();
                                }
                                else
                                {
                                    drs_write[0]["FuelDeliveryPressure"] = "";
                                }
	                        
                            }
                            // Assignments to drs_write[0] change the cached row directly, so this
                            // path needs no Rows.Add.
                            return true;
                        }
                        catch (Exception ex)
                        {
                            // Failures on the update path carry their own prefix. The row may
                            // already hold some new values, because assignments before the failing
                            // one are not undone.
                            error_info = "更新OBD过程数据出错：" + ex.Message;
                            return false;
                        }
                    }
                    else 
                    {
                        //方式B：新增条目
                        try
                        {
                            //从前台数据行中获取数据
                            DataRow dr_buff = dt_process_data.NewRow();
                            // NewRow gives a detached row with the table's schema. It becomes
                            // visible to Select only after Rows.Add at the end.
                            dr_buff["JYLSH"] = jylsh;
                            dr_buff["JCCS"] = jccs;
                            // Devno is written only on this path, and that makes it the lookup key
                            // for every later update of this device.
                            dr_buff["Devno"] = devno;
                            dr_buff["SynTime"] = syntime;
                            if (float.TryParse(dr_receive_data["Velocity"].ToString().Trim(), out f_float_format))
                            {
                                dr_buff["Velocity"] = f_float_format.ToString();
                            }
                            else
                            {
                                dr_buff["Velocity"] = "";
                            }
                            if (float.TryParse(dr_receive_data["CoolantTemp"].ToString().Trim(), out f_float_format))
                            {
                                dr_buff["CoolantTemp"] = f_float_format.ToString();
                            }
                            else
                            {
                                dr_buff["CoolantTemp"] = "";
                            }
                            if (int.TryParse(dr_receive_data["EngineRev"].ToString().Trim(), out i_int_format))
                            {
                                dr_buff["EngineRev"] = i_int_format.ToString();
                            }
                            else
                            {
                                dr_buff["EngineRev"] = "";
                            }
                            dr_buff["DTC"] = dr_receive_data["DTC"].ToString().Trim();
                            if (dr_receive_data.Table.Columns.Contains("DTCMsg"))
                            {
                                dr_buff["DTCMsg"] = dr_receive_data["DTCMsg"].ToString().Trim();
                            }
                            else
                            {
                                dr_buff["DTCMsg"] = "";
                            }
                            if (dr_receive_data.Table.Columns.Contains("FaultMileage") &&
                                float.TryParse(dr_receive_data["FaultMileage"].ToString().Trim(), out f_float_format))
                            {
                                dr_buff["FaultMileage"] = f_float_format.ToString();
                            }
                            else
                            {
                                dr_buff["FaultMileage"] = "";
                            }
                            if (double.TryParse(dr_receive_data["M"].ToString().Trim(), out d_double_format))
                            {
                                dr_buff["M"] = d_double_format.ToString();
                            }
                            else
                            {
                                dr_buff["M"] = "0";
                            }

                            // In a new row, the columns of the group not chosen here stay DBNull.
                            if (b_qorc)
                            {
                                dr_buff["QorC"] = "Q";
                                if (dr_receive_data.Table.Columns.Contains("jqyl") &&
                                    double.TryParse(dr_receive_data["jqyl"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["jqyl"] = Math.Round(d_double_format, 3).ToString();
                                }
                                else
                                {
                                    dr_buff["jqyl"] = "0";
                                }
                                if (dr_receive_data.Table.Columns.Contains("lambda") &&
                                    double.TryParse(dr_receive_data["lambda"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["lambda"] = Math.Round(d_double_format, 3).ToString();
                                }
                                else
                                {
                                    dr_buff["lambda"] = "0";
                                }

                                if (double.TryParse(dr_receive_data["SolarTermDoorPosition"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["SolarTermDoorPosition"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["SolarTermDoorPosition"] = "";
                                }
                                if (double.TryParse(dr_receive_data["CalculationLoad"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["CalculationLoad"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["CalculationLoad"] = "";
                                }
                                if (double.TryParse(dr_receive_data["AirCoefficient"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["AirCoefficient"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["AirCoefficient"] = "";
                                }
                            }
                            else
                            {
                                dr_buff["QorC"] = "C";
                                if (double.TryParse(dr_receive_data["ThrottlePositio"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["ThrottlePositio"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["ThrottlePositio"] = "";
                                }
                                if (double.TryParse(dr_receive_data["EngineOutputPower"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["EngineOutputPower"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["EngineOutputPower"] = "";
                                }
                                if (double.TryParse(dr_receive_data["ChargeAirPressur"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["ChargeAirPressur"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["ChargeAirPressur"] = "";
                                }
                                if (double.TryParse(dr_receive_data["FuelConsumptio"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["FuelConsumptio"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["FuelConsumptio"] = "";
                                }
                                if (double.TryParse(dr_receive_data["NOXConcentration"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["NOXConcentration"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["NOXConcentration"] = "";
                                }
                                if (double.TryParse(dr_receive_data["UreaInjectionVolume"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["UreaInjectionVolume"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["UreaInjectionVolume"] = "";
                                }
                                if (double.TryParse(dr_receive_data["EGT"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["EGT"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["EGT"] = "";
                                }
                                if (double.TryParse(dr_receive_data["DPFDifferentialPressure"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["DPFDifferentialPressure"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["DPFDifferentialPressure"] = "";
                                }
                                if (double.TryParse(dr_receive_data["EGRPosition"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["EGRPosition"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["EGRPosition"] = "";
                                }
                                if (double.TryParse(dr_receive_data["FuelDeliveryPressure"].ToString().Trim(), out d_double_format))
                                {
                                    dr_buff["FuelDeliveryPressure"] = d_double_format.ToString();
                                }
                                else
                                {
                                    dr_buff["FuelDeliveryPressure"] = "";
                                }

                            }

                            // The row is added last, so an exception in any step above discards it
                            // instead of leaving a half-filled entry in the cache.
                            dt_process_data.Rows.Add(dr_buff);

                            return true;
                        }
                        catch (Exception ex)
                        {
                            // Failures on the insert path carry their own prefix, and the cache is
                            // unchanged.
                            error_info = "插入新的OBD过程数据出错：" + ex.Message;
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached by failures before either branch: a null incoming row, a missing
                    // JYLSH, JCCS, Devno or SynTime column, or a failed Devno lookup.
                    error_info = "格式化OBD过程数据或保存OBD过程数据出错：" + ex.Message;
                    return false;
                }
            }
        }


        #endregion

        #region 读取OBD过程数据
        /// <summary>
        /// 读取OBD过程数据
        /// </summary>
        /// <returns></returns>
        public bool ReadObdProcessData(
            string jylsh,
            string jccs,
            string user,
            out List<Hashtable> ht_process_data_list
            )
        {
            // Uses the writer's lock, so a read never sees a row while it is partly updated.
            lock (locker)
            {
                // The list is created before any check, so callers get an empty list rather than
                // null whenever the method returns false.
                ht_process_data_list = new List<Hashtable>();
                try
                {
                    if (!this._process_data_status)
                    {
                        error_info = "过程数据缓存表还未正常初始化，无法读取数据";
                        return false;
                    }

                    // Both values must match the stored text exactly. Null arguments count as
                    // empty strings, and apostrophes are doubled. The writer stores trimmed
                    // values, so keys passed with surrounding spaces find nothing.
                    DataRow[] drs_read = dt_process_data.Select("JYLSH = '" + (jylsh ?? "").Replace("'", "''") + "' and JCCS = '" + (jccs ?? "").Replace("'", "''") + "'");
                    // Several devices can carry the same JYLSH and JCCS because rows are keyed by
                    // Devno. No sort is applied, so which match comes first does not depend on
                    // SynTime.
                    if (drs_read != null && drs_read.Count() > 0)
                    {

                        // Values are the raw cell objects. Readings arrive as strings, and cells
                        // no write has filled arrive as DBNull.
                        Hashtable ht_buff = new Hashtable();
                        ht_buff.Add("JYLSH", drs_read[0]["JYLSH"]);
                        ht_buff.Add("JCCS", drs_read[0]["JCCS"]);
                        ht_buff.Add("Devno", drs_read[0]["Devno"]);
                        // SynTime is the only value converted. It is formatted back to the
                        // writer's 23-character layout, so a time with 5 ms renders its
                        // milliseconds as 005.
                        ht_buff.Add("SynTime", Convert.ToDateTime(drs_read[0]["SynTime"]).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        ht_buff.Add("Velocity", drs_read[0]["Velocity"]);
                        ht_buff.Add("CoolantTemp", drs_read[0]["CoolantTemp"]);
                        ht_buff.Add("EngineRev", drs_read[0]["EngineRev"]);
                        ht_buff.Add("M", drs_read[0]["M"]);

                        // Any QorC other than Q, including DBNull, takes the C branch. The writer
                        // itself stores only Q or C.
                        if (drs_read[0]["QorC"].ToString() == "Q")
                        {
                            ht_buff.Add("SolarTermDoorPosition", drs_read[0]["SolarTermDoorPosition"]);
                            ht_buff.Add("CalculationLoad", drs_read[0]["CalculationLoad"]);
                            ht_buff.Add("AirCoefficient", drs_read[0]["AirCoefficient"]);
                            ht_buff.Add("jqyl", drs_read[0]["jqyl"]);
                            ht_buff.Add("lambda", drs_read[0]["lambda"]);
                        }
                        else 
                        {
                            ht_buff.Add("ThrottlePositio", drs_read[0]["ThrottlePositio"]);
                            ht_buff.Add("EngineOutputPower", drs_read[0]["EngineOutputPower"]);
                            ht_buff.Add("ChargeAirPressur", drs_read[0]["ChargeAirPressur"]);
                            ht_buff.Add("FuelConsumptio", drs_read[0]["FuelConsumptio"]);
                            ht_buff.Add("NOXConcentration", drs_read[0]["NOXConcentration"]);
                            ht_buff.Add("UreaInjectionVolume", drs_read[0]["UreaInjectionVolume"]);
                            ht_buff.Add("EGT", drs_read[0]["EGT"]);
                            ht_buff.Add("DPFDifferentialPressure", drs_read[0]["DPFDifferentialPressure"]);
                            ht_buff.Add("EGRPosition", drs_read[0]["EGRPosition"]);
                            ht_buff.Add("FuelDeliveryPressure", drs_read[0]["FuelDeliveryPressure"]);
                        
                        }

                        // Every key in this method is distinct, so Hashtable.Add never throws for
                        // a duplicate here.
                        ht_buff.Add("DTC", drs_read[0]["DTC"]);
                        ht_buff.Add("DTCMsg", drs_read[0]["DTCMsg"]);
                        ht_buff.Add("FaultMileage", drs_read[0]["FaultMileage"]);

                        ht_process_data_list.Add(ht_buff);
                        //没问题，一次也只应该读取一条记录
                        return true;
                    }
                    else
                    {
                        // A missing record sets ErrorInfo and returns false just like a real
                        // failure. Callers can tell the two apart only by the message text.
                        error_info = "查询记录不存在";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Covers conversion errors, such as a SynTime cell that Convert.ToDateTime
                    // rejects. The list may already hold nothing, because the entry is added only
                    // after every field has been read.
                    error_info = "读取并生成返回OBD过程数据出错：" + ex.Message;
                    return false;
                }
            }
        }
        #endregion
    }
}
