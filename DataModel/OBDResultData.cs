/*
 * Turns a DataSet holding one OBD result into a flat record of strings, checking each coded field
 * and working out a pass/fail verdict as it goes. The constructor does all the work. It reads row
 * 0 of the "Query" table, then the optional "FaultIndicatingMsg", "ReadyStateMsg",
 * "FreezeDataRow", "IUPRDataMsg", "ENGINE", "ECU" and "OTHER" tables, packing multi-value data
 * into strings joined with "_&_", "_|_", ":", ";" or "/". A rule break or exception stops
 * construction with InitResultDataSuccess false and a message in ErrorInfo, so callers must check
 * that flag before trusting the other properties. The gas_diesel flag picks which readiness
 * monitors count toward failure and which IUPR columns are read.
 */
using System;
using System.Linq;
using System.Data;

namespace DataModel
{
    /// <summary>
    /// Built once from a DataSet. Nothing in the class recomputes the verdict afterwards, so a
    /// property setter only overwrites the stored string and does not re-run any check.
    /// </summary>
    public class OBDResultData
    {
        /// <summary>
        /// Set to true only as the last step of a fully successful parse. Every failing branch sets
        /// it false, so a half-filled object always reports failure.
        /// </summary>
        private bool _have_init_result = false;
        /// <summary>
        /// Starts empty and is written only on failure. On success it stays "", so an empty
        /// ErrorInfo together with a true InitResultDataSuccess marks a usable object.
        /// </summary>
        private string error_info = "";
        /// <summary>
        /// Check this before reading any other property, because fields filled before an early
        /// return are left as they were.
        /// </summary>
        public bool InitResultDataSuccess
        {
            get { return _have_init_result; }
        }
        /// <summary>
        /// Holds the message from the first failing check only, because each failure returns at
        /// once instead of collecting further problems.
        /// </summary>
        public string ErrorInfo
        {
            get { return error_info; }
        }
        /// <summary>
        /// 格式化OBD检验结果
        /// </summary>
        /// <param name="ds_model"></param>
        public OBDResultData(bool gas_diesel, DataSet ds_model)
        {
            // The outer try catches faults raised before the inner one. Examples are a DataSet
            // with no "Query" table (the indexer yields null and the column lookup throws) and a
            // Query table with no rows, where Rows[0] throws. Both end in the generic
            // formatting-error message.
            try
            {
                // Only the JYLSH and JCCS columns are checked up front. Every other column is
                // looked up by name inside the inner try, where a missing one throws and is
                // reported through the read-error message instead.
                if (ds_model.Tables["Query"].Columns.Contains("JYLSH")
                    && ds_model.Tables["Query"].Columns.Contains("JCCS"))
                {
                    // Only the first row of Query is ever read; extra rows are ignored. A DBNull
                    // cell's ToString gives "", which the next check treats as missing.
                    jylsh = ds_model.Tables["Query"].Rows[0]["JYLSH"].ToString();
                    jccs = ds_model.Tables["Query"].Rows[0]["JCCS"].ToString();

                    // Running verdict. It starts as pass, and later checks only ever switch it to
                    // false: communication failure, XSMILZT, fault codes and readiness counts. It
                    // becomes pdjg at the end.
                    bool result = true;

                    if (jylsh != "" && jccs != "")
                    {
                        // Wraps all column reads, so a missing or malformed column ends in the
                        // read-error catch. Each explicit rule break instead sets its own message
                        // and returns before reaching it.
                        try
                        {
                            // The incoming CheckResult is trimmed and must be "0" or "1", but it
                            // is only checked here. pdjg is overwritten at the end with the
                            // verdict computed from the other fields.
                            pdjg = ds_model.Tables["Query"].Rows[0]["CheckResult"].ToString().Trim();
                            if (pdjg != "0" && pdjg != "1")
                            {
                                error_info = "传入OBD结果判定结果(" + pdjg + ")不符合要求";
                                _have_init_result = false;
                                return;
                            }

                            by1 = ds_model.Tables["Query"].Rows[0]["Role"].ToString();

                            // DateTime.Parse uses the current culture. A blank or unparseable time
                            // throws and is caught by the inner catch as a read error.
                            starttime = DateTime.Parse(ds_model.Tables["Query"].Rows[0]["StartTime"].ToString());
                            endtime = DateTime.Parse(ds_model.Tables["Query"].Rows[0]["EndTime"].ToString());
                            // These fields have no source column and are fixed to empty strings;
                            // uploadstatus starts as "N".
                            stationid = "";
                            lineid = "";
                            deviceid = "";
                            ycpfczzd = "";
                            ycpfczzdtx = "";
                            failedkind = "";
                            uploadstatus = "N";

                            // These columns are copied as raw text with no range check, so empty
                            // values are accepted.
                            vin = ds_model.Tables["Query"].Rows[0]["VIN"].ToString();
                            xsjyyq = ds_model.Tables["Query"].Rows[0]["OBDTYPE"].ToString();
                            xslc = ds_model.Tables["Query"].Rows[0]["ODO"].ToString();
                            by2 = ds_model.Tables["Query"].Rows[0]["OBDProtocol"].ToString();
                            // Packs three recheck columns into one string with "_&_" between them.
                            // An empty column still leaves its separator, so the result always has
                            // three parts, e.g. "1_&__&_x".
                            by3 = ds_model.Tables["Query"].Rows[0]["IsRecheck"].ToString() + "_&_"
                                + ds_model.Tables["Query"].Rows[0]["RecheckContent"].ToString() + "_&_"
                                + ds_model.Tables["Query"].Rows[0]["RecheckCondItIon"].ToString();
                            remark = "";

                            // Unlike CheckResult, this and the later coded values are compared
                            // without trimming, so " 1" or "1 " is rejected.
                            tx = ds_model.Tables["Query"].Rows[0]["Communication"].ToString();
                            if (tx != "0" && tx != "1")
                            {
                                error_info = "通信是否成功上传数据不符合要求";
                                _have_init_result = false;
                                return;
                            }
                            // A failed communication fails the verdict and takes its reason from
                            // CommunicationFailureMsg. When communication succeeded, the reason is
                            // forced to "0", so the range check below always passes for TX "1".
                            if (tx == "0")
                            {
                                result = false;
                                txsbyy = ds_model.Tables["Query"].Rows[0]["CommunicationFailureMsg"].ToString();
                            }
                            else
                            {
                                txsbyy = "0";
                            }
                            // The reason must be one of "0" to "3". A TX of "0" with a reason of
                            // "0" is accepted.
                            if (txsbyy != "0" && txsbyy != "1" && txsbyy != "2" && txsbyy != "3")
                            {
                                error_info = "通信失败原因上传数据不符合要求";
                                _have_init_result = false;
                                return;
                            }

                            xsmilzt = ds_model.Tables["Query"].Rows[0]["FaultIndicator"].ToString();
                            if (xsmilzt != "0" && xsmilzt != "1")
                            {
                                error_info = "故障指示器上传数据不符合要求";
                                _have_init_result = false;
                                return;
                            }
                            // An XSMILZT of "0" fails the verdict; "1" leaves it unchanged.
                            if (xsmilzt == "0")
                            {
                                result = false;
                            }

                            // SCMILZT is only range-checked here. Its final value is decided after
                            // the fault codes are read.
                            scmilzt = ds_model.Tables["Query"].Rows[0]["FaultIndicatingLamp"].ToString();
                            if (scmilzt != "0" && scmilzt != "1")
                            {
                                error_info = "故障指示器是否被点亮上传数据不符合要求";
                                _have_init_result = false;
                                return;
                            }
                            // Kept as given for now; it is reset to "0" below whenever the final
                            // SCMILZT is "1".
                            milxslc = ds_model.Tables["Query"].Rows[0]["MILLampMileage"].ToString();
                            gzdm = "";
                            gzzdqms = "";
                            // The fault-code table is optional. When it is absent or has no rows,
                            // gzdm stays "" and the lamp logic below treats that as no codes.
                            if (ds_model.Tables.Contains("FaultIndicatingMsg") && ds_model.Tables["FaultIndicatingMsg"] != null
                                && ds_model.Tables["FaultIndicatingMsg"].Rows.Count > 0)
                            {
                                int count = 0;
                                // Count must parse as an int of zero or more. A non-numeric or
                                // negative Count is reported as a format error. A Count of 0 runs
                                // no iterations and leaves gzdm empty.
                                if (int.TryParse(ds_model.Tables["FaultIndicatingMsg"].Rows[0]["Count"].ToString(), out count)
                                    && count > -1)
                                {
                                    try
                                    {
                                        // Columns are numbered from 1, so Count 2 reads
                                        // DTC1/Detail1 and DTC2/Detail2 and builds "a:x;b:y;". A
                                        // missing DTCn or Detailn column throws and lands in the
                                        // catch below.
                                        for (int m = 1; m < count + 1; m++)
                                        {
                                            gzdm += ds_model.Tables["FaultIndicatingMsg"].Rows[0]["DTC" + m.ToString()].ToString() + ":"
                                                + ds_model.Tables["FaultIndicatingMsg"].Rows[0]["Detail" + m.ToString()].ToString() + ";";
                                        }
                                        // Drops the trailing ";", turning "a:x;b:y;" into
                                        // "a:x;b:y". With Count 0 the string is "" and is left
                                        // alone.
                                        if (gzdm.Length > 1)
                                        {
                                            gzdm = gzdm.Substring(0, gzdm.Length - 1);
                                        }
                                    }
                                    catch
                                    {
                                        error_info = "未上传指定数量的故障代码或故障代码节点不正确";
                                        _have_init_result = false;
                                        return;
                                    }
                                }
                                else
                                {
                                    error_info = "上传故障代码总数Count格式不正确";
                                    _have_init_result = false;
                                    return;
                                }
                            }
                            // The final lamp state is "1" when the input was "1", or when the
                            // codes reduce to nothing after removing ':', ';' and spaces. For
                            // example, Count 1 with blank DTC1 and Detail1 gives ":", which
                            // reduces to "". In that case codes and MIL mileage are cleared. Only
                            // an input of "0" with at least one non-blank code keeps "0" and fails
                            // the verdict, so an input of "0" with no codes ends as "1".
                            if (scmilzt == "1" || gzdm.Replace(":", "").Replace(";", "").Replace(" ", "") == "")
                            {
                                scmilzt = "1";
                                gzdm = "";
                                milxslc = "0";
                            }
                            else
                            {
                                scmilzt = "0";
                                result = false;
                            }
                            // ReadyState must be "0", "1" or "2". "0" and "2" require the
                            // ReadyStateMsg details below, while "1" skips them.
                            zdjxzt = ds_model.Tables["Query"].Rows[0]["ReadyState"].ToString();
                            if (zdjxzt != "0" && zdjxzt != "1" && zdjxzt != "2")
                            {
                                error_info = "就绪未完成项目上传数据不符合要求";
                                _have_init_result = false;
                                return;
                            }
                            if (zdjxzt == "0" || zdjxzt == "2")
                            {
                                // A ReadyState of "0" or "2" without a non-empty ReadyStateMsg
                                // table is an error, not a pass.
                                if (ds_model.Tables.Contains("ReadyStateMsg") && ds_model.Tables["ReadyStateMsg"] != null
                                    && ds_model.Tables["ReadyStateMsg"].Rows.Count > 0)
                                {
                                    // cc_count tallies "0" values in CC, OS, OSH and EGR and is
                                    // used when gas_diesel is true. ld_cc_count tallies "0" values
                                    // in EGR, SCR, POC, DOC and DPF and is used otherwise.
                                    int cc_count = 0;
                                    int ld_cc_count = 0;
                                    // t1 to t14 hold the 14 monitor columns in a fixed order. Each
                                    // column is optional: a missing one leaves "", so its slot in
                                    // zdjxzt stays empty but present. A present value must be "0",
                                    // "1" or "2" or construction fails with that monitor's
                                    // message.
                                    string t1 = "";
                                    string t2 = "";
                                    string t3 = "";
                                    string t4 = "";
                                    string t5 = "";
                                    string t6 = "";
                                    string t7 = "";
                                    string t8 = "";
                                    string t9 = "";
                                    string t10 = "";
                                    string t11 = "";
                                    string t12 = "";
                                    string t13 = "";
                                    string t14 = "";
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("MTF"))
                                    {
                                        t1 = ds_model.Tables["ReadyStateMsg"].Rows[0]["MTF"].ToString();
                                        if (t1 != "0" && t1 != "1" && t1 != "2")
                                        {
                                            error_info = "失火检查上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        t1 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("FST"))
                                    {
                                        t2 = ds_model.Tables["ReadyStateMsg"].Rows[0]["FST"].ToString();
                                        if (t2 != "0" && t2 != "1" && t2 != "2")
                                        {
                                            error_info = "燃油系统检测上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        t2 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("CC"))
                                    {
                                        t3 = ds_model.Tables["ReadyStateMsg"].Rows[0]["CC"].ToString();
                                        if (t3 != "0" && t3 != "1" && t3 != "2")
                                        {
                                            error_info = "催化器上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                        // Only CC, OS, OSH and EGR feed cc_count. MTF, FST, CCH,
                                        // EECS, SAIS and ICM are checked and stored but never
                                        // counted.
                                        if (t3 == "0")
                                        {
                                            cc_count++;
                                        }
                                    }
                                    else
                                    {
                                        t3 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("CCH"))
                                    {
                                        t4 = ds_model.Tables["ReadyStateMsg"].Rows[0]["CCH"].ToString();
                                        if (t4 != "0" && t4 != "1" && t4 != "2")
                                        {
                                            error_info = "催化器加热器上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        t4 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("OS"))
                                    {
                                        t5 = ds_model.Tables["ReadyStateMsg"].Rows[0]["OS"].ToString();
                                        if (t5 != "0" && t5 != "1" && t5 != "2")
                                        {
                                            error_info = "氧传感器上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                        if (t5 == "0")
                                        {
                                            cc_count++;
                                        }
                                    }
                                    else
                                    {
                                        t5 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("OSH"))
                                    {
                                        t6 = ds_model.Tables["ReadyStateMsg"].Rows[0]["OSH"].ToString();
                                        if (t6 != "0" && t6 != "1" && t6 != "2")
                                        {
                                            error_info = "氧传感器加热器上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                        if (t6 == "0")
                                        {
                                            cc_count++;
                                        }
                                    }
                                    else
                                    {
                                        t6 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("EECS"))
                                    {
                                        t7 = ds_model.Tables["ReadyStateMsg"].Rows[0]["EECS"].ToString();
                                        if (t7 != "0" && t7 != "1" && t7 != "2")
                                        {
                                            error_info = "蒸发排放控制系统上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        t7 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("EGR"))
                                    {
                                        t8 = ds_model.Tables["ReadyStateMsg"].Rows[0]["EGR"].ToString();
                                        if (t8 != "0" && t8 != "1" && t8 != "2")
                                        {
                                            error_info = "废气再循环(EGR)/可变气门VVT上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                        // EGR is the only monitor that feeds both counters, so one
                                        // "0" here moves both tallies.
                                        if (t8 == "0")
                                        {
                                            cc_count++;
                                            ld_cc_count++;
                                        }
                                    }
                                    else
                                    {
                                        t8 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("SAIS"))
                                    {
                                        t9 = ds_model.Tables["ReadyStateMsg"].Rows[0]["SAIS"].ToString();
                                        if (t9 != "0" && t9 != "1" && t9 != "2")
                                        {
                                            error_info = "二次空气喷射系统上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        t9 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("ICM"))
                                    {
                                        t10 = ds_model.Tables["ReadyStateMsg"].Rows[0]["ICM"].ToString();
                                        if (t10 != "0" && t10 != "1" && t10 != "2")
                                        {
                                            error_info = "综合部件监控上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        t10 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("SCR"))
                                    {
                                        t11 = ds_model.Tables["ReadyStateMsg"].Rows[0]["SCR"].ToString();
                                        if (t11 != "0" && t11 != "1" && t11 != "2")
                                        {
                                            error_info = "选择性催化还原器SCR上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                        // SCR, POC, DOC and DPF count only toward ld_cc_count, so
                                        // they never affect a record built with gas_diesel true.
                                        if (t11 == "0")
                                        {
                                            ld_cc_count++;
                                        }
                                    }
                                    else
                                    {
                                        t11 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("POC"))
                                    {
                                        t12 = ds_model.Tables["ReadyStateMsg"].Rows[0]["POC"].ToString();
                                        if (t12 != "0" && t12 != "1" && t12 != "2")
                                        {
                                            error_info = "颗粒物催化氧化器POC上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                        if (t12 == "0")
                                        {
                                            ld_cc_count++;
                                        }
                                    }
                                    else
                                    {
                                        t12 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("DOC"))
                                    {
                                        t13 = ds_model.Tables["ReadyStateMsg"].Rows[0]["DOC"].ToString();
                                        if (t13 != "0" && t13 != "1" && t13 != "2")
                                        {
                                            error_info = "氧化型催化转化器DOC上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                        if (t13 == "0")
                                        {
                                            ld_cc_count++;
                                        }
                                    }
                                    else
                                    {
                                        t13 = "";
                                    }
                                    if (ds_model.Tables["ReadyStateMsg"].Columns.Contains("DPF"))
                                    {
                                        t14 = ds_model.Tables["ReadyStateMsg"].Rows[0]["DPF"].ToString();
                                        if (t14 != "0" && t14 != "1" && t14 != "2")
                                        {
                                            error_info = "颗粒捕集/过滤器DPF上传数据不符合要求";
                                            _have_init_result = false;
                                            return;
                                        }
                                        if (t14 == "0")
                                        {
                                            ld_cc_count++;
                                        }
                                    }
                                    else
                                    {
                                        t14 = "";
                                    }
                                    // Builds a 15-field slash string with ReadyState first, then
                                    // t1 to t14. For example, ReadyState "0" with only CC="0" and
                                    // OS="1" present gives "0///0//1/////////", which has fourteen
                                    // slashes.
                                    zdjxzt = zdjxzt + "/" + t1 + "/" + t2 + "/" + t3
                                        + "/" + t4 + "/" + t5 + "/" + t6 + "/" + t7 + "/" + t8
                                        + "/" + t9 + "/" + t10 + "/" + t11 + "/" + t12 + "/" + t13 + "/" + t14;
                                    // The first character is the raw ReadyState. A "2" records a
                                    // remark and skips the readiness count entirely, so unfinished
                                    // monitors never fail such a record.
                                    if (zdjxzt.Substring(0, 1) == "2")
                                    {
                                        remark = "新车不判断就绪未完成状态";
                                    }
                                    else if ((gas_diesel && cc_count > 2) ||
                                        (!gas_diesel && ld_cc_count > 2))
                                    {
                                        // Fails only when more than two counted monitors are "0".
                                        // With gas_diesel true, CC, OS and OSH all "0" gives
                                        // cc_count 3 and fails, while any two of them pass.
                                        result = false;
                                    }
                                }
                                else
                                {
                                    error_info = "上传结果中就绪未完成状态为有，但未读取到就绪未完成状态信息";
                                    _have_init_result = false;
                                    return;
                                }
                            }
                            else
                            {
                                // ReadyState "1" is stored as fifteen "1" fields, the same shape
                                // as the detailed string built above.
                                zdjxzt = "1/1/1/1/1/1/1/1/1/1/1/1/1/1/1";
                            }


                            // Freeze data is optional; without the table, or with an empty one,
                            // freezedata stays "".
                            freezedata = "";
                            if (ds_model.Tables.Contains("FreezeDataRow") && ds_model.Tables["FreezeDataRow"] != null
                                && ds_model.Tables["FreezeDataRow"].Rows.Count > 0)
                            {
                                // Each row becomes nine columns joined by "_&_" and closed by
                                // "_|_". Every row is read, and a missing column throws to the
                                // read-error catch.
                                for (int m = 0; m < ds_model.Tables["FreezeDataRow"].Rows.Count; m++)
                                {
                                    freezedata += ds_model.Tables["FreezeDataRow"].Rows[m]["DTC"].ToString() + "_&_"
                                        + ds_model.Tables["FreezeDataRow"].Rows[m]["Velocity"].ToString() + "_&_"
                                        + ds_model.Tables["FreezeDataRow"].Rows[m]["CoolantTemp"].ToString() + "_&_"
                                        + ds_model.Tables["FreezeDataRow"].Rows[m]["EngineRev"].ToString() + "_&_"
                                        + ds_model.Tables["FreezeDataRow"].Rows[m]["ManifoldPressure"].ToString() + "_&_"
                                        + ds_model.Tables["FreezeDataRow"].Rows[m]["CalculationLoad"].ToString() + "_&_"
                                        + ds_model.Tables["FreezeDataRow"].Rows[m]["FuelPressure"].ToString() + "_&_"
                                        + ds_model.Tables["FreezeDataRow"].Rows[m]["FuelCorrectionValue"].ToString() + "_&_"
                                        + ds_model.Tables["FreezeDataRow"].Rows[m]["FuelSystemState"].ToString() + "_|_";
                                }
                                // Strips the final three-character "_|_", so rows are separated
                                // rather than terminated: two rows give "r1_|_r2".
                                if (freezedata.Length > 3)
                                {
                                    freezedata = freezedata.Substring(0, freezedata.Length - 3);
                                }
                            }
                            // Without this table, or with an empty one, the iupr fields are not
                            // assigned here and keep their default null, unlike most other string
                            // fields, which are set to "".
                            if (ds_model.Tables.Contains("IUPRDataMsg") && ds_model.Tables["IUPRDataMsg"] != null
                                && ds_model.Tables["IUPRDataMsg"].Rows.Count > 0)
                            {
                                string m_cc = "", m_ec = "";
                                // With gas_diesel true, nine column pairs fill iupr1 to iupr9 and
                                // iupr10/11 are "". Otherwise seven pairs fill iupr1 to iupr7 and
                                // iupr8 to iupr11 are "". Each value is "first_&_second_&_rate";
                                // for example, 45 and 60 give "45_&_60_&_75".
                                if (gas_diesel)
                                {
                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["CMCCB1"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["CMCECB1"].ToString();
                                    iupr1 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["CMCCB2"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["CMCECB2"].ToString();
                                    iupr2 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["O2SMCCB1"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["O2SMCECB1"].ToString();
                                    iupr3 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["O2SMCCB2"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["O2SMCECB2"].ToString();
                                    iupr4 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["EVAPC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["EVAPEC"].ToString();
                                    iupr5 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["EGRC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["EGREC"].ToString();
                                    iupr6 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["GPFC1"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["GPFEC1"].ToString();
                                    iupr7 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["GPFC2"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["GPFEC2"].ToString();
                                    iupr8 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["AMCCC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["AMCEC"].ToString();
                                    iupr9 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    iupr10 = "";
                                    iupr11 = "";
                                }
                                else
                                {
                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["NMHCC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["NMHCEC"].ToString();
                                    iupr1 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["NOXCC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["NOXCEC"].ToString();
                                    iupr2 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["NOXAC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["NOXAEC"].ToString();
                                    iupr3 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["PMC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["PMEC"].ToString();
                                    iupr4 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["WSC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["WSEC"].ToString();
                                    iupr5 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    // The EGRC/EGREC pair feeds iupr6 in both branches, so that
                                    // slot has the same source whichever way gas_diesel is set.
                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["EGRC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["EGREC"].ToString();
                                    iupr6 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    m_cc = ds_model.Tables["IUPRDataMsg"].Rows[0]["PPC"].ToString();
                                    m_ec = ds_model.Tables["IUPRDataMsg"].Rows[0]["PPEC"].ToString();
                                    iupr7 = m_cc + "_&_" + m_ec + "_&_" + get_iupr_rate(m_cc, m_ec);

                                    iupr8 = "";
                                    iupr9 = "";
                                    iupr10 = "";
                                    iupr11 = "";
                                }
                            }
                            // calid, cvn and kzdymc are built in step as three "_|_"-separated
                            // slots for the ENGINE, ECU and OTHER tables, in that order, so the
                            // same position refers to the same table in all three.
                            calid = "";
                            cvn = "";
                            kzdymc = "";
                            // ENGINE and ECU each add a trailing "_|_" whether their table is
                            // present or not, so the first two slots always exist. For example,
                            // ENGINE CALID "A", no ECU and OTHER CALID "C" give calid "A_|__|_C".
                            if (ds_model.Tables.Contains("ENGINE") && ds_model.Tables["ENGINE"] != null
                                && ds_model.Tables["ENGINE"].Rows.Count > 0)
                            {
                                kzdymc += "发动机控制单元_|_";
                                // A present table without a CALID or CVN column still adds an
                                // empty slot, keeping positions aligned with kzdymc.
                                if (ds_model.Tables["ENGINE"].Columns.Contains("CALID"))
                                {
                                    calid += ds_model.Tables["ENGINE"].Rows[0]["CALID"].ToString() + "_|_";
                                }
                                else
                                {
                                    calid += "_|_";
                                }
                                if (ds_model.Tables["ENGINE"].Columns.Contains("CVN"))
                                {
                                    cvn += ds_model.Tables["ENGINE"].Rows[0]["CVN"].ToString() + "_|_";
                                }
                                else
                                {
                                    cvn += "_|_";
                                }
                            }
                            else
                            {
                                calid += "_|_";
                                cvn += "_|_";
                                kzdymc += "_|_";
                            }
                            if (ds_model.Tables.Contains("ECU") && ds_model.Tables["ECU"] != null
                                && ds_model.Tables["ECU"].Rows.Count > 0)
                            {
                                kzdymc += "后处理控制单元_|_";
                                if (ds_model.Tables["ECU"].Columns.Contains("CALID"))
                                {
                                    calid += ds_model.Tables["ECU"].Rows[0]["CALID"].ToString() + "_|_";
                                }
                                else
                                {
                                    calid += "_|_";
                                }
                                if (ds_model.Tables["ECU"].Columns.Contains("CVN"))
                                {
                                    cvn += ds_model.Tables["ECU"].Rows[0]["CVN"].ToString() + "_|_";
                                }
                                else
                                {
                                    cvn += "_|_";
                                }
                            }
                            else
                            {
                                calid += "_|_";
                                cvn += "_|_";
                                kzdymc += "_|_";
                            }
                            // OTHER adds no separator. When the table or one of its columns is
                            // missing, the third slot is simply empty, e.g. "A_|_B_|_".
                            if (ds_model.Tables.Contains("OTHER") && ds_model.Tables["OTHER"] != null
                                && ds_model.Tables["OTHER"].Rows.Count > 0)
                            {
                                kzdymc += "其他控制单元";
                                if (ds_model.Tables["OTHER"].Columns.Contains("CALID"))
                                {
                                    calid += ds_model.Tables["OTHER"].Rows[0]["CALID"].ToString();
                                }
                                if (ds_model.Tables["OTHER"].Columns.Contains("CVN"))
                                {
                                    cvn += ds_model.Tables["OTHER"].Rows[0]["CVN"].ToString();
                                }
                            }
                            // Replaces the incoming CheckResult with the computed verdict: "1" if
                            // no check above cleared result, otherwise "0".
                            if (result)
                            {
                                pdjg = "1";
                            }
                            else
                            {
                                pdjg = "0";
                            }
                            // Reached only after every step succeeded; this is the only place the
                            // flag becomes true.
                            _have_init_result = true;
                        }
                        catch (Exception ex)
                        {
                            // An exception from a missing column, a bad date or a bad index inside
                            // the inner block ends here, with the exception text appended to a
                            // fixed message.
                            error_info = "读取传入OBD结果数据出错：" + ex.Message;
                            _have_init_result = false;
                            return;
                        }
                    }
                    else
                    {
                        // Both JYLSH and JCCS must be non-empty in row 0, and a DBNull counts as
                        // empty.
                        error_info = "传入OBD结果检验流水号、检验次数信息有空值";
                        _have_init_result = false;
                        return;
                    }
                }
                else
                {
                    // Reached when the Query table lacks either the JYLSH or the JCCS column.
                    error_info = "传入OBD结果数据中检验流水号、检验次数、VIN节点有缺失";
                    _have_init_result = false;
                }
            }
            catch (Exception ex)
            {
                error_info = "格式化传入OBD结果数据出错：" + ex.Message;
                _have_init_result = false;
            }
        }
        /// <summary>
        /// Computes finish_times / condition_times as a percentage rounded to two places: "1" and
        /// "3" give "33.33", and "45" and "60" give "75". Both strings are parsed with
        /// double.TryParse under the current culture, and the result is formatted the same way. An
        /// unparseable value or a zero condition_times returns "0", so the caller never sees a
        /// division by zero.
        /// </summary>
        private string get_iupr_rate(string finish_times, string condition_times)
        {
            try
            {
                double cc;
                double ec;
                if (double.TryParse(finish_times, out cc) && double.TryParse(condition_times, out ec))
                {
                    if (ec != 0)
                    {
                        double result = Math.Round(cc / ec * 100, 2);
                        return result.ToString();
                    }
                    else
                    {
                        return "0";
                    }
                }
                else
                {
                    return "0";
                }
            }
            catch
            {
                return "0";
            }
        }
        #region 原始数据对象
        /// <summary>
        /// Taken from Query row 0; non-empty whenever construction succeeded.
        /// </summary>
        public string JYLSH
        {
            get { return jylsh; }
            set { jylsh = value; }
        }
        public string JCCS
        {
            get { return jccs; }
            set { jccs = value; }
        }
        /// <summary>
        /// The constructor never assigns clid, so this stays null unless a caller sets it.
        /// </summary>
        public string CLID
        {
            get { return clid; }
            set { clid = value; }
        }
        public string StationID
        {
            get { return stationid; }
            set { stationid = value; }
        }
        public string LineID
        {
            get { return lineid; }
            set { lineid = value; }
        }
        public string DeviceID
        {
            get { return deviceid; }
            set { deviceid = value; }
        }
        /// <summary>
        /// Parsed with DateTime.Parse; keeps DateTime.MinValue if construction failed before the
        /// parse.
        /// </summary>
        public DateTime StartTime
        {
            get { return starttime; }
            set { starttime = value; }
        }
        public DateTime EndTime
        {
            get { return endtime; }
            set { endtime = value; }
        }
        public string VIN
        {
            get { return vin; }
            set { vin = value; }
        }
        public string XSJYYQ
        {
            get { return xsjyyq; }
            set { xsjyyq = value; }
        }
        public string XSLC
        {
            get { return xslc; }
            set { xslc = value; }
        }
        public string KZDYMC
        {
            get { return kzdymc; }
            set { kzdymc = value; }
        }
        /// <summary>
        /// Three "_|_"-separated slots in ENGINE, ECU, OTHER order, aligned with KZDYMC and CVN.
        /// </summary>
        public string CALID
        {
            get { return calid; }
            set { calid = value; }
        }
        public string CVN
        {
            get { return cvn; }
            set { cvn = value; }
        }
        /// <summary>
        /// "0" or "1" after a successful construction.
        /// </summary>
        public string TX
        {
            get { return tx; }
            set { tx = value; }
        }
        /// <summary>
        /// Always "0" when TX is "1"; otherwise one of "0" to "3" as uploaded.
        /// </summary>
        public string TXSBYY
        {
            get { return txsbyy; }
            set { txsbyy = value; }
        }
        public string XSMILZT
        {
            get { return xsmilzt; }
            set { xsmilzt = value; }
        }
        /// <summary>
        /// Computed from the lamp input and the fault codes, not copied; "0" only when non-blank
        /// codes were present.
        /// </summary>
        public string SCMILZT
        {
            get { return scmilzt; }
            set { scmilzt = value; }
        }
        /// <summary>
        /// "DTC:Detail" pairs separated by ";"; empty whenever SCMILZT is "1".
        /// </summary>
        public string GZDM
        {
            get { return gzdm; }
            set { gzdm = value; }
        }
        /// <summary>
        /// Forced to "0" whenever SCMILZT is "1"; otherwise the uploaded MILLampMileage text.
        /// </summary>
        public string MILXSLC
        {
            get { return milxslc; }
            set { milxslc = value; }
        }
        /// <summary>
        /// Set to "" by the constructor and never filled from the DataSet.
        /// </summary>
        public string GZZDQMS
        {
            get { return gzzdqms; }
            set { gzzdqms = value; }
        }
        /// <summary>
        /// Fifteen "/"-separated fields: the ReadyState code followed by the 14 monitor values,
        /// with "" for missing monitors.
        /// </summary>
        public string ZDJXZT
        {
            get { return zdjxzt; }
            set { zdjxzt = value; }
        }
        /// <summary>
        /// Holds "first_&amp;_second_&amp;_rate" when filled. IUPR slots beyond the count used for
        /// the chosen gas_diesel mode hold "", and all of them stay null without an IUPR table.
        /// </summary>
        public string IUPR1
        {
            get { return iupr1; }
            set { iupr1 = value; }
        }
        public string IUPR2
        {
            get { return iupr2; }
            set { iupr2 = value; }
        }
        public string IUPR3
        {
            get { return iupr3; }
            set { iupr3 = value; }
        }
        public string IUPR4
        {
            get { return iupr4; }
            set { iupr4 = value; }
        }
        public string IUPR5
        {
            get { return iupr5; }
            set { iupr5 = value; }
        }
        public string IUPR6
        {
            get { return iupr6; }
            set { iupr6 = value; }
        }
        public string IUPR7
        {
            get { return iupr7; }
            set { iupr7 = value; }
        }
        public string IUPR8
        {
            get { return iupr8; }
            set { iupr8 = value; }
        }
        public string IUPR9
        {
            get { return iupr9; }
            set { iupr9 = value; }
        }
        public string IUPR10
        {
            get { return iupr10; }
            set { iupr10 = value; }
        }
        public string IUPR11
        {
            get { return iupr11; }
            set { iupr11 = value; }
        }
        /// <summary>
        /// Freeze-frame rows separated by "_|_", each with nine "_&amp;_"-separated values.
        /// </summary>
        public string FREEZEDATA
        {
            get { return freezedata; }
            set { freezedata = value; }
        }
        public string YCPFCZZD
        {
            get { return ycpfczzd; }
            set { ycpfczzd = value; }
        }
        public string YCPFCZZDTX
        {
            get { return ycpfczzdtx; }
            set { ycpfczzdtx = value; }
        }
        public string FAILEDKIND
        {
            get { return failedkind; }
            set { failedkind = value; }
        }
        /// <summary>
        /// The computed verdict "1" or "0", not the CheckResult that was uploaded.
        /// </summary>
        public string PDJG
        {
            get { return pdjg; }
            set { pdjg = value; }
        }
        /// <summary>
        /// Non-empty only when ReadyState was "2".
        /// </summary>
        public string Remark
        {
            get { return remark; }
            set { remark = value; }
        }
        /// <summary>
        /// "N" after construction; the constructor has no other value for it.
        /// </summary>
        public string UploadStatus
        {
            get { return uploadstatus; }
            set { uploadstatus = value; }
        }
        /// <summary>
        /// Copied from the Query column Role.
        /// </summary>
        public string BY1
        {
            get { return by1; }
            set { by1 = value; }
        }
        /// <summary>
        /// Copied from the Query column OBDProtocol.
        /// </summary>
        public string BY2
        {
            get { return by2; }
            set { by2 = value; }
        }
        /// <summary>
        /// Three recheck columns joined by "_&amp;_".
        /// </summary>
        public string BY3
        {
            get { return by3; }
            set { by3 = value; }
        }
        /// <summary>
        /// Backing fields for the properties above. Any field the constructor does not reach before
        /// an early return keeps the C# default: null for strings and DateTime.MinValue for the two
        /// dates.
        /// </summary>
        private string clid;
        private string stationid;
        private string lineid;
        private string deviceid;
        private DateTime starttime;
        private DateTime endtime;
        private string vin;
        private string xsjyyq;
        private string xslc;
        private string kzdymc;
        private string calid;
        private string cvn;
        private string tx;
        private string txsbyy;
        private string xsmilzt;
        private string scmilzt;
        private string gzdm;
        private string milxslc;
        private string gzzdqms;
        private string zdjxzt;
        private string iupr1;
        private string iupr2;
        private string iupr3;
        private string iupr4;
        private string iupr5;
        private string iupr6;
        private string iupr7;
        private string iupr8;
        private string iupr9;
        private string iupr10;
        private string iupr11;
        private string freezedata;
        private string ycpfczzd;
        private string ycpfczzdtx;
        private string failedkind;
        private string pdjg;
        private string remark;
        private string uploadstatus;
        private string by1;
        private string by2;
        private string by3;
        private string jylsh;
        private string jccs;
        #endregion
    }
}
