/*
 * Builds one inspection result from the first row of a DataTable: it copies each named column as a
 * string, checks identity, time and flag rules, and then derives RESULT as "Y" or "N" from a fixed
 * combination of the flags. Validation stops at the first failed rule: it sets ErrorInfo, leaves
 * InitResultDataSuccess false, and leaves every later field at its default (null for strings).
 * RLZL decides which fuel-specific columns are read, and the columns for the other fuel are set to
 * "". A missing column, an empty table or a null table raises an exception, which is caught and
 * reported through ErrorInfo. The public setters allow values to change after construction, but
 * RESULT is not recomputed.
 */
using System;
using System.Data;

namespace DataModel
{
    /// <summary>
    /// Callers should check InitResultDataSuccess before using any property, because a failed
    /// constructor leaves a partly filled object.
    /// </summary>
    public class OutLookCheckResultData
    {
        private string error_info = "";
        /// <summary>
        /// Set to true only at the end of a fully validated constructor run, and set to false on
        /// every early return and in the catch block.
        /// </summary>
        private bool _have_init_result = false;

        public bool InitResultDataSuccess
        {
            get { return _have_init_result; }
        }

        /// <summary>
        /// Unlike a read-and-clear getter, this keeps returning the last message, because nothing
        /// in the class clears it.
        /// </summary>
        public string ErrorInfo
        {
            get { return error_info; }
        }


        /// <summary>
        /// These property pairs are plain storage with no checks; the rules below apply only to the
        /// values the constructor loads.
        /// </summary>
        private string jylsh;
        public string JYLSH
        {
            get { return jylsh; }
            set { jylsh = value; }
        }

        private string jccs;
        public string JCCS
        {
            get { return jccs; }
            set { jccs = value; }
        }

        /// <summary>
        /// Both times come from DateTime.TryParse, so KSSJ is not checked against JSSJ and may be
        /// later than it.
        /// </summary>
        private DateTime kssj;
        public DateTime KSSJ
        {
            get { return kssj; }
            set { kssj = value; }
        }

        private DateTime jssj;
        public DateTime JSSJ
        {
            get { return jssj; }
            set { jssj = value; }
        }

        private string hphm;
        public string HPHM
        {
            get { return hphm; }
            set { hphm = value; }
        }

        private string hpys;
        public string HPYS
        {
            get { return hpys; }
            set { hpys = value; }
        }

        private string vin;
        public string VIN
        {
            get { return vin; }
            set { vin = value; }
        }

        /// <summary>
        /// After successful construction this holds exactly "A" or "B", and it decides whether the
        /// RYZFKZXT, RYZFKZXTSS and QZTFXT group or the FDJDKB field carries data.
        /// </summary>
        private string rlzl;
        public string RLZL
        {
            get { return rlzl; }
            set { rlzl = value; }
        }

        private string lcbds;
        public string LCBDS
        {
            get { return lcbds; }
            set { lcbds = value; }
        }

        private string jcff;
        public string JCFF
        {
            get { return jcff; }
            set { jcff = value; }
        }

        private string wjy;
        public string WJY
        {
            get { return wjy; }
            set { wjy = value; }
        }

        private string jxzk;
        public string JXZK
        {
            get { return jxzk; }
            set { jxzk = value; }
        }

        private string pqwrkzzz;
        public string PQWRKZZZ
        {
            get { return pqwrkzzz; }
            set { pqwrkzzz = value; }
        }

        private string pqwrkzzzss;
        public string PQWRKZZZSS
        {
            get { return pqwrkzzzss; }
            set { pqwrkzzzss = value; }
        }

        private string sjymhy;
        public string SJYMHY
        {
            get { return sjymhy; }
            set { sjymhy = value; }
        }

        private string sjymhyss;
        public string SJYMHYSS
        {
            get { return sjymhyss; }
            set { sjymhyss = value; }
        }

        private string ryzfkzxt;
        public string RYZFKZXT
        {
            get { return ryzfkzxt; }
            set { ryzfkzxt = value; }
        }

        private string ryzfkzxtss;
        public string RYZFKZXTSS
        {
            get { return ryzfkzxtss; }
            set { ryzfkzxtss = value; }
        }

        private string qztfxt;
        public string QZTFXT
        {
            get { return qztfxt; }
            set { qztfxt = value; }
        }

        /// <summary>
        /// FDJDKB is filled only when RLZL is "B" and is "" for "A", which is the reverse of the
        /// RYZFKZXT, RYZFKZXTSS and QZTFXT group.
        /// </summary>
        private string fdjdkb;
        public string FDJDKB
        {
            get { return fdjdkb; }
            set { fdjdkb = value; }
        }

        private string ybgz;
        public string YBGZ
        {
            get { return ybgz; }
            set { ybgz = value; }
        }

        private string ywjxgz;
        public string YWJXGZ
        {
            get { return ywjxgz; }
            set { ywjxgz = value; }
        }

        private string jpqywxl;
        public string JPQYWXL
        {
            get { return jpqywxl; }
            set { jpqywxl = value; }
        }

        private string fdjdytsl;
        public string FDJDYTSL
        {
            get { return fdjdytsl; }
            set { fdjdytsl = value; }
        }

        private string obd;
        public string OBD
        {
            get { return obd; }
            set { obd = value; }
        }

        private string ltqy;
        public string LTQY
        {
            get { return ltqy; }
            set { ltqy = value; }
        }

        private string ltgzqj;
        public string LTGZQJ
        {
            get { return ltgzqj; }
            set { ltgzqj = value; }
        }

        private string gbktnf;
        public string GBKTNF
        {
            get { return gbktnf; }
            set { gbktnf = value; }
        }

        private string zdyxgn;
        public string ZDYXGN
        {
            get { return zdyxgn; }
            set { zdyxgn = value; }
        }

        private string yxyp;
        public string YXYP
        {
            get { return yxyp; }
            set { yxyp = value; }
        }

        private string gkf;
        public string GKF
        {
            get { return gkf; }
            set { gkf = value; }
        }

        /// <summary>
        /// Derived by the constructor and never read from the input table; it is "Y" only when the
        /// flag pattern checked at the end of the constructor matches.
        /// </summary>
        private string result;
        public string RESULT
        {
            get { return result; }
            set { result = value; }
        }

        /// <summary>
        /// 传入的datatable 必须含有以下的列，名称不能错误：
        /// JYLSH, -- 检验流水号
        /// JCCS, -- 检验次数
        /// KSSJ, -- 开始时间
        /// JSSJ, -- 结束时间
        /// HPHM, -- 号牌号码
        /// HPYS, -- 号牌颜色
        /// VIN,  -- VIN码
        /// RLZL, -- 燃料种类
        /// LCBDS,
        /// JCFF,
        /// WJY,  -- 外检员
        /// JXZK,
        /// PQWRKZZZ,
        /// PQWRKZZZSS,
        /// SJYMHY,
        /// SJYMHYSS,
        /// RYZFKZXT,
        /// RYZFKZXTSS,
        /// QZTFXT,
        /// FDJDKB,
        /// YBGZ,
        /// YWJXGZ,
        /// JPQYWXL,
        /// FDJDYTSL,
        /// OBD,
        /// LTQY,
        /// LTGZQJ,
        /// GBKTNF,
        /// ZDYXGN,
        /// YXYP,
        /// GKF
        /// </summary>
        /// <param name="dt_model"></param>
        public OutLookCheckResultData(DataTable dt_model)
        {
            // Only Rows[0] is read, and any further rows are ignored; a table with no rows throws
            // here and ends in the catch block.
            try
            {
                // A DBNull cell turns into "" through ToString(), so a null database value and an
                // empty string are treated the same by every check below.
                this.hphm = dt_model.Rows[0]["HPHM"].ToString();
                this.hpys = dt_model.Rows[0]["HPYS"].ToString();
                this.vin = dt_model.Rows[0]["VIN"].ToString();

                // The vehicle must be identified by a VIN, or by both plate number and plate
                // colour; for example, VIN "" with HPHM set but HPYS "" is rejected.
                if (this.vin != "" || ((this.hphm != "") && (this.hpys != "")))
                {
                    this.jylsh = dt_model.Rows[0]["JYLSH"].ToString();
                    this.jccs = dt_model.Rows[0]["JCCS"].ToString();

                    // JYLSH and JCCS are checked only for being non-empty, and their format is not
                    // checked.
                    if (this.jylsh == "" || this.jccs == "")
                    {
                        error_info = "外检结果数据校验流水号及检验次数不能有空值";
                        _have_init_result = false;
                        return;
                    }

                    // The starting value is never used, because TryParse always writes the out
                    // parameter, and that value is assigned only when parsing succeeds.
                    DateTime dt_temp_value = DateTime.Now;

                    // TryParse uses the current culture, so the accepted text formats depend on
                    // the machine's regional settings.
                    if (DateTime.TryParse(dt_model.Rows[0]["KSSJ"].ToString(), out dt_temp_value))
                    {
                        this.kssj = dt_temp_value;
                    }
                    else
                    {
                        error_info = "外检开始时间格式转换失败";
                        _have_init_result = false;
                        return;
                    }

                    if (DateTime.TryParse(dt_model.Rows[0]["JSSJ"].ToString(), out dt_temp_value))
                    {
                        this.jssj = dt_temp_value;
                    }
                    else
                    {
                        error_info = "外检结束时间格式转换失败";
                        _have_init_result = false;
                        return;
                    }

                    this.rlzl = dt_model.Rows[0]["RLZL"].ToString();

                    // Only the exact upper-case strings "A" and "B" pass, so "a" or " A" is
                    // rejected.
                    if (this.rlzl != "A" && this.rlzl != "B")
                    {
                        error_info = "燃料种类（" + this.rlzl + "）输入错误，只能为A或B";
                        _have_init_result = false;
                        return;
                    }

                    // LCBDS and JCFF are copied without any check, so any text, including "", is
                    // accepted.
                    this.lcbds = dt_model.Rows[0]["LCBDS"].ToString();

                    this.jcff = dt_model.Rows[0]["JCFF"].ToString();

                    this.wjy = dt_model.Rows[0]["WJY"].ToString();

                    // WJY is required to be non-empty but is otherwise unchecked.
                    if (this.wjy == "")
                    {
                        error_info = "外检员输入数据为空";
                        _have_init_result = false;
                        return;
                    }

                    this.jxzk = dt_model.Rows[0]["JXZK"].ToString();

                    // Each Y/N flag accepts only the exact strings "Y" or "N"; "y", "" and "YES"
                    // all fail with that flag's own message.
                    if (this.jxzk != "Y" && this.jxzk != "N")
                    {
                        error_info = "JXZK输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    this.pqwrkzzz = dt_model.Rows[0]["PQWRKZZZ"].ToString();

                    if (this.pqwrkzzz != "Y" && this.pqwrkzzz != "N")
                    {
                        error_info = "PQWRKZZZ输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    // Fields ending in SS are free-text companions of their flags and are never
                    // validated, even when the flag is "Y".
                    this.pqwrkzzzss = dt_model.Rows[0]["PQWRKZZZSS"].ToString();

                    this.sjymhy = dt_model.Rows[0]["SJYMHY"].ToString();

                    if (this.sjymhy != "Y" && this.sjymhy != "N")
                    {
                        error_info = "SJYMHY输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    // SJYMHYSS is copied without any check, like the other SS fields.
                    this.sjymhyss = dt_model.Rows[0]["SJYMHYSS"].ToString();

                    // Fuel type "A" requires RYZFKZXT and QZTFXT as Y/N flags and ignores the
                    // FDJDKB column, so that column need not hold valid data.
                    if(this.rlzl == "A")
                    {
                        this.ryzfkzxt = dt_model.Rows[0]["RYZFKZXT"].ToString();

                        if (this.ryzfkzxt != "Y" && this.ryzfkzxt != "N")
                        {
                            error_info = "RYZFKZXT输入数据未按要求，只能上传Y或N";
                            _have_init_result = false;
                            return;
                        }

                        // RYZFKZXTSS is read only on the "A" branch and is copied without any
                        // check.
                        this.ryzfkzxtss = dt_model.Rows[0]["RYZFKZXTSS"].ToString();

                        this.qztfxt = dt_model.Rows[0]["QZTFXT"].ToString();

                        if (this.qztfxt != "Y" && this.qztfxt != "N")
                        {
                            error_info = "QZTFXT输入数据未按要求，只能上传Y或N";
                            _have_init_result = false;
                            return;
                        }

                        // FDJDKB is blanked for "A", so a stale input value in that column never
                        // reaches the object.
                        this.fdjdkb = "";
                    }
                    else
                    {
                        // For "B" the three "A"-only fields are forced to "", and those columns
                        // are not read, though a missing column would still not matter here.
                        this.ryzfkzxt = "";
                        this.ryzfkzxtss = "";
                        this.qztfxt = "";

                        // For "B", FDJDKB must be "Y" or "N", yet it does not take part in the
                        // RESULT formula.
                        this.fdjdkb = dt_model.Rows[0]["FDJDKB"].ToString();
                        if (this.fdjdkb != "Y" && this.fdjdkb != "N")
                        {
                            error_info = "FDJDKB输入数据未按要求，只能上传Y或N";
                            _have_init_result = false;
                            return;
                        }
                    }

                    // From here on, the checks apply to both fuel types in the same way.
                    this.ybgz = dt_model.Rows[0]["YBGZ"].ToString();

                    if (this.ybgz != "Y" && this.ybgz != "N")
                    {
                        error_info = "YBGZ输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    this.ywjxgz = dt_model.Rows[0]["YWJXGZ"].ToString();

                    if (this.ywjxgz != "Y" && this.ywjxgz != "N")
                    {
                        error_info = "YWJXGZ输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    this.jpqywxl = dt_model.Rows[0]["JPQYWXL"].ToString();

                    if (this.jpqywxl != "Y" && this.jpqywxl != "N")
                    {
                        error_info = "JPQYWXL输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    this.fdjdytsl = dt_model.Rows[0]["FDJDYTSL"].ToString();

                    if (this.fdjdytsl != "Y" && this.fdjdytsl != "N")
                    {
                        error_info = "FDJDYTSL输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    // OBD is validated here but, like FDJDKB and GKF, it is not part of the RESULT
                    // condition below.
                    this.obd = dt_model.Rows[0]["OBD"].ToString();

                    if (this.obd != "Y" && this.obd != "N")
                    {
                        error_info = "OBD输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    this.ltqy = dt_model.Rows[0]["LTQY"].ToString();

                    if (this.ltqy != "Y" && this.ltqy != "N")
                    {
                        error_info = "LTQY输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    this.ltgzqj = dt_model.Rows[0]["LTGZQJ"].ToString();

                    if (this.ltgzqj != "Y" && this.ltgzqj != "N")
                    {
                        error_info = "LTGZQJ输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    this.gbktnf = dt_model.Rows[0]["GBKTNF"].ToString();

                    if (this.gbktnf != "Y" && this.gbktnf != "N")
                    {
                        error_info = "GBKTNF输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    this.zdyxgn = dt_model.Rows[0]["ZDYXGN"].ToString();

                    if (this.zdyxgn != "Y" && this.zdyxgn != "N")
                    {
                        error_info = "ZDYXGN输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    this.yxyp = dt_model.Rows[0]["YXYP"].ToString();

                    if (this.yxyp != "Y" && this.yxyp != "N")
                    {
                        error_info = "YXYP输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    // GKF is the last flag checked, so reaching the RESULT step means every flag
                    // loaded for this fuel type is exactly "Y" or "N".
                    this.gkf = dt_model.Rows[0]["GKF"].ToString();

                    if (this.gkf != "Y" && this.gkf != "N")
                    {
                        error_info = "GKF输入数据未按要求，只能上传Y或N";
                        _have_init_result = false;
                        return;
                    }

                    // RESULT is "Y" only when JXZK, PQWRKZZZ, YBGZ, LTQY, LTGZQJ, GBKTNF and
                    // ZDYXGN are "Y" and SJYMHY, YWJXGZ, JPQYWXL, FDJDYTSL and YXYP are "N", plus
                    // RYZFKZXT and QZTFXT equal to "Y" when RLZL is "A". For example, a "B"
                    // vehicle matching that pattern with QZTFXT "" still gets "Y", while the same
                    // values with RLZL "A" get "N".
                    if (this.jxzk == "Y" &&
                        this.pqwrkzzz == "Y" &&
                        this.sjymhy == "N" &&
                        ((rlzl == "A" ? this.ryzfkzxt == "Y" && this.qztfxt == "Y" : true)) &&
                        this.ybgz == "Y" &&
                        this.ywjxgz == "N" &&
                        this.jpqywxl == "N" &&
                        this.fdjdytsl == "N" &&
                        this.ltqy == "Y" &&
                        this.ltgzqj == "Y" &&
                        this.gbktnf == "Y" &&
                        this.zdyxgn == "Y" &&
                        this.yxyp == "N")
                    {
                        this.result = "Y";
                    }
                    else
                    {
                        this.result = "N";
                    }
                }
                else
                {
                    // The identity check failed, so no other field is read and every field except
                    // HPHM, HPYS and VIN stays null.
                    error_info = "VIN为空或车辆号牌与号牌颜色有空值";
                    _have_init_result = false;
                    return;
                }
                // This is the only place the flag becomes true, and it is reached only after every
                // check above has passed and RESULT is set.
                _have_init_result = true;
            }
            catch (Exception ex)
            {
                // Covers a missing column name, an empty table and a null dt_model, and the
                // exception message is appended to the prefix.
                error_info = "格式化传入数据出错：" + ex.Message;
                _have_init_result = false;
            }
        }
    }
}
