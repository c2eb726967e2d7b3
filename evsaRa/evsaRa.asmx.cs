/*
 * Runs an ASMX web service that PDA clients call to list users and vehicles awaiting inspection,
 * check a login, upload and fetch exterior-inspection photos, and upload exterior-inspection
 * results, OBD results and OBD process data. Static helpers (database access, file I/O with
 * configuration, an OBD process-data cache and a photo-progress tracker) are built by
 * InitInterface and shared by every request in the application domain. The init_locker lock makes
 * concurrent first requests wait for one initialisation. Query dispatches on the interface ID and
 * parses the request XML into a DataSet through a per-request XMLProcessing. It then calls the
 * helpers and either returns GetErrorXML at the first failure or fills HtDataList, Message and
 * Code and builds the reply with CreateBackXML.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using DBControl;
using IOControl;
using DataModel;

namespace evsaRa
{
    /// <summary>
    /// evsaRa 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://www.pda-service.example/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public class evsaRa : System.Web.Services.WebService
    {
        /// <summary>
        /// Static, so it is shared by every request in the application domain. InitInterface sets
        /// it to true before it starts and back to false if any stage fails. Query re-runs
        /// initialisation on every request while it is false, so a failed start is retried on the
        /// next call without restarting the site.
        /// </summary>
        static bool HaveInitInterface = false;

        /// <summary>
        /// Guards the check-then-initialise sequence in both web methods, so two concurrent first
        /// requests cannot both build the static helpers at once. Only the initialisation check is
        /// held under this lock; the request processing in Query runs outside it.
        /// </summary>
        static object init_locker = new object();        //并发的首次请求等待接口初始化完成

        /// <summary>
        /// The application's base directory, captured once when the type is first used. It is
        /// passed to the DBHelper and IOHelper constructors each time they are rebuilt.
        /// </summary>
        static string start_path = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Created by InitInterface and reused while its DBStatus stays true. Every database read
        /// and write in Query goes through this single shared instance.
        /// </summary>
        static DBHelper db_control = null;

        /// <summary>
        /// Created by InitInterface and reused while its IOStatus stays true. Query uses it for
        /// logging, photo files and the InterfaceConfigs settings (WaitCarSource and the
        /// OutLookPhotos table). GetInterfaceVersion clears IOStatus on REINIT to force it to be
        /// rebuilt.
        /// </summary>
        static IOHelper io_control = null;

        /// <summary>
        /// Shared OBD process-data store: XC11 writes rows into it and XC21 reads them back, so
        /// both interfaces depend on the same instance surviving between requests.
        /// </summary>
        static OBDProcessData process_data = null;
        /// <summary>
        /// Tracks photo upload progress across requests. XC07 marks a photo as uploaded, XC08
        /// refuses results until CheckPhotoUploadFinish passes, and InitInterface replaces this
        /// instance on every run, dropping whatever it held.
        /// </summary>
        static OutLookCheckPhotos outlookcheck_photos = null;


        /// <summary>
        /// Returns the version text, followed by an initialisation report only when INIT or REINIT
        /// actually triggered InitInterface. The parameter is compared case-insensitively, and a
        /// null parameter is treated as empty, so it returns just the version.
        /// </summary>
        [WebMethod(Description = "获取接口信息（参数为空时返回接口版本号，输入init时返回接口初始化信息，输入reinit时返回重新初始化信息）")]
        public string GetInterfaceVersion(string parameter)
        {
            // The version reported is whatever the last of the following assignments leaves in
            // this variable.
            string versonString = "20190531_V1.0";
            versonString = "20190601_V1.0";
            versonString = "20190604_V1.1";
            versonString = "20190612_V2.1";
            versonString = "20190629_V2.2";
            versonString = "20190921_V3.1";
            versonString = "191102.1242";
            versonString = "191126.1045";
            versonString = "191127.0941";
            versonString = "220718.1414";
            versonString = "221022.1001";
            // Stays empty unless initialisation runs, so a plain call or an INIT on an already
            // initialised service returns only the version line.
            string returnInfo = "";
            // The lock covers the whole INIT/REINIT branch, so a version-triggered initialisation
            // cannot overlap the one Query performs on its first request.
            lock (init_locker)
            if ((parameter ?? "").ToUpper() == "INIT")
            {
                // INIT is a no-op once initialisation has succeeded; it only retries after a
                // failure or before the first request.
                if (!HaveInitInterface)
                    returnInfo = "接口初始化：" + this.InitInterface();
            }
            else if ((parameter ?? "").ToUpper() == "REINIT" && io_control != null)
            {
                // Clearing IOStatus makes InitInterface treat the IO helper as broken and
                // construct a fresh IOHelper, rereading its configuration. The database and
                // process-data helpers are rebuilt only if their own status is false, and the
                // photo tracker is always replaced. REINIT is ignored while io_control is still
                // null, that is before any initialisation attempt.
                io_control.IOStatus = false;
                returnInfo = "接口重新初始化：" + this.InitInterface();
            }
            // CRLF separates the version from the multi-line report produced by InitInterface.
            return "当前接口版本：" + versonString + "\r\n" + returnInfo;
        }


        /// <summary>
        /// Single entry point for every PDA operation: jkid selects the operation (compared
        /// case-insensitively) and xml carries its input. The reply is always an XML string: either
        /// the document built by CreateBackXML or GetErrorXML carrying Message. Any exception not
        /// caught by a case is caught by the outer handler and turned into an error reply.
        /// </summary>
        [WebMethod(Description = "PDA主接口")]
        public string Query(string jkid, string xml)
        {
            // A new XMLProcessing per call keeps the parsed input, message, code and result rows
            // of concurrent requests apart; only the static helpers are shared.
            XMLProcessing xml_processing = new XMLProcessing();
            // Lazy initialisation: the first request (or any request after a failed start) runs
            // InitInterface while holding the lock, and concurrent callers wait here until it
            // finishes.
            lock (init_locker)
            if (!HaveInitInterface)
            {
                string info = this.InitInterface();
                // InitInterface reports failures through the static flag rather than an exception,
                // so the flag is checked again; on failure the request ends with the
                // initialisation report as its error message and nothing else runs.
                if (!HaveInitInterface)
                {
                    xml_processing.Message = info;
                    return xml_processing.GetErrorXML;
                }
            }
            // Logging failures are swallowed so that a problem writing log files never stops the
            // request itself from being processed.
            try
            {
                // Login requests (XC02) carry a user name and password, so their XML is replaced
                // in the log by a note saying login data is not recorded. The null check on jkid
                // keeps this line from throwing; a null jkid still fails at the switch below.
                string log_xml = (jkid != null && jkid.ToUpper() == "XC02") ? "（登录数据不记录）" : xml;
                // The full request is written to log level 0 and only the interface ID to level 3,
                // which also receives the reply text at the end.
                io_control.SaveLog(0, "调用接口ID：" + jkid + "\r\n传入XML数据：" + log_xml);
                io_control.SaveLog(3, "调用接口ID：" + jkid);
            }
            catch { }
            try
            {
                // A null jkid throws here and ends up in the outer catch as a generic processing
                // error. Each case either returns an error reply directly or breaks with Code set
                // to 1, letting the shared reply-building code after the switch run.
                switch (jkid.ToUpper())
                {
                    // User list: no input XML is read. Each user row becomes a Hashtable whose
                    // keys are the reply element names.
                    case "XC01":
                        try
                        {
                            DataTable userList = db_control.GetUserList();
                            // A null table (query failure) and an empty table are both reported as
                            // an error, so a site with no users returns an error reply, not an
                            // empty list.
                            if (userList != null && userList.Rows.Count > 0)
                            {
                                List<System.Collections.Hashtable> htlst = new List<System.Collections.Hashtable>();
                                for (int i = 0; i < userList.Rows.Count; i++)
                                {
                                    System.Collections.Hashtable ht = new System.Collections.Hashtable();
                                    ht.Add("Name", userList.Rows[i]["NAME"].ToString());
                                    // The InspectorID returned to the client comes from the
                                    // ADDRESS column of the user table, not from a column of that
                                    // name.
                                    ht.Add("InspectorID", userList.Rows[i]["ADDRESS"].ToString());
                                    htlst.Add(ht);
                                }
                                xml_processing.HtDataList = htlst;
                                xml_processing.Message = "成功";
                                xml_processing.Code = 1;
                            }
                            else
                            {
                                // The database helper's ErrorInfo is logged at level 2 in both the
                                // failure and the empty-result case.
                                io_control.SaveLog(2, db_control.ErrorInfo);
                                xml_processing.Message = "查询用户列表失败或未查到用户列表";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口处理获取用户列表出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;
                    // Login check: the first row of the parsed Query table supplies UserName and
                    // Pwd, and CheckUserInfo decides the outcome.
                    case "XC02":
                        try
                        {
                            // ReadXmlStr parses the request into Ds_InputData and returns false on
                            // failure, leaving the reason in ErrorInfo for the log.
                            if (xml_processing.ReadXmlStr(xml))
                            {
                                if (xml_processing.Ds_InputData.Tables.Contains("Query") && xml_processing.Ds_InputData.Tables["Query"].Rows.Count > 0)
                                {
                                    // Devno must be present as a column for the request to be
                                    // accepted, but only UserName and Pwd are passed on to the
                                    // check.
                                    if (xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("UserName") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("Pwd") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("Devno"))
                                    {
                                        // Only row 0 is used; any further Query rows in the
                                        // request are ignored.
                                        if (db_control.CheckUserInfo(xml_processing.Ds_InputData.Tables["Query"].Rows[0]["UserName"].ToString(), xml_processing.Ds_InputData.Tables["Query"].Rows[0]["Pwd"].ToString()))
                                        {
                                            xml_processing.Message = "成功";
                                            xml_processing.Code = 1;

                                        }
                                        else
                                        {
                                            xml_processing.Message = "用户登陆校验失败";
                                            return xml_processing.GetErrorXML;
                                        }
                                    }
                                    else
                                    {
                                        xml_processing.Message = "用户登录传入XML数据节点不全";
                                        return xml_processing.GetErrorXML;
                                    }
                                }
                                else
                                {
                                    xml_processing.Message = "用户登录传入XML数据节点不全";
                                    return xml_processing.GetErrorXML;
                                }
                            }
                            else
                            {
                                io_control.SaveLog(1, "解析用户登录，" + xml_processing.ErrorInfo);
                                xml_processing.Message = "接口解析用户登录传入XML数据失败";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口处理用户登录出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;
                    // Waiting-vehicle list: the WaitCarSource setting chooses where GetWaitCarList
                    // reads from, and every returned row is copied column by column into the
                    // reply.
                    case "XC03":
                        try
                        {
                            DataTable waitCarList = db_control.GetWaitCarList(io_control.InterfaceConfigs.WaitCarSource);
                            // As with the user list, an empty result is reported as an error
                            // rather than an empty list.
                            if (waitCarList != null && waitCarList.Rows.Count > 0)
                            {
                                List<System.Collections.Hashtable> htlst = new List<System.Collections.Hashtable>();
                                for (int i = 0; i < waitCarList.Rows.Count; i++)
                                {
                                    System.Collections.Hashtable ht = new System.Collections.Hashtable();
                                    ht.Add("JCLSH", waitCarList.Rows[i]["JCLSH"].ToString());
                                    ht.Add("JCCS", waitCarList.Rows[i]["JCCS"].ToString());
                                    ht.Add("HPHM", waitCarList.Rows[i]["HPHM"].ToString());
                                    ht.Add("HPYS", waitCarList.Rows[i]["HPYS"].ToString());
                                    ht.Add("HPZL", waitCarList.Rows[i]["HPZL"].ToString());
                                    ht.Add("VIN", waitCarList.Rows[i]["VIN"].ToString());
                                    ht.Add("JCLB", waitCarList.Rows[i]["JCLB"].ToString());
                                    ht.Add("RLZL", waitCarList.Rows[i]["RLZL"].ToString());
                                    ht.Add("WJ", waitCarList.Rows[i]["WJ"].ToString());
                                    ht.Add("OBD", waitCarList.Rows[i]["OBD"].ToString());
                                    ht.Add("JYLX", waitCarList.Rows[i]["JYLX"].ToString());
                                    ht.Add("DLSJ", waitCarList.Rows[i]["DLSJ"].ToString());
                                    // Each Hashtable carries the twelve listed columns under the
                                    // same names; a row missing any of them makes the indexer
                                    // throw, and the catch below turns that into an error reply.
                                    htlst.Add(ht);
                                }
                                xml_processing.HtDataList = htlst;
                                xml_processing.Message = "成功";
                                xml_processing.Code = 1;
                            }
                            else
                            {
                                io_control.SaveLog(2, db_control.ErrorInfo);
                                xml_processing.Message = "查询待检车辆列表失败或未查到待检车辆列表";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口处理获取待检车辆列表出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;


                    // Returns the exterior-photo requirements straight from configuration without
                    // touching the database: OutLookPhotos is a two-dimensional array with one row
                    // per photo.
                    case "XC06":
                        try
                        {
                            if (io_control.InterfaceConfigs.OutLookPhotos != null)
                            {
                                // GetLength(0) counts configured photos (rows); each row is
                                // expected to hold at least four columns, read by index below.
                                int photo_num = io_control.InterfaceConfigs.OutLookPhotos.GetLength(0);
                                if (photo_num > 0)
                                {
                                    List<System.Collections.Hashtable> htlst = new List<System.Collections.Hashtable>();
                                    for (int i = 0; i < photo_num; i++)
                                    {
                                        System.Collections.Hashtable ht = new System.Collections.Hashtable();
                                        // Columns 0 to 3 of each configuration row map, in order,
                                        // to PhotoCode, PhotoMsg, gas and diesel in the reply.
                                        ht.Add("PhotoCode", io_control.InterfaceConfigs.OutLookPhotos[i, 0]);
                                        ht.Add("PhotoMsg", io_control.InterfaceConfigs.OutLookPhotos[i, 1]);
                                        ht.Add("gas", io_control.InterfaceConfigs.OutLookPhotos[i, 2]);
                                        ht.Add("diesel", io_control.InterfaceConfigs.OutLookPhotos[i, 3]);
                                        htlst.Add(ht);
                                    }
                                    xml_processing.HtDataList = htlst;
                                    xml_processing.Message = "成功";
                                    xml_processing.Code = 1;
                                }
                                else
                                {
                                    xml_processing.Message = "外检照片配置为空";
                                    return xml_processing.GetErrorXML;
                                }
                            }
                            else
                            {
                                xml_processing.Message = "外检照片未配置";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口处理获取外检照片配置出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;
                    // Photo upload: stores the image as a file, records its path in the database,
                    // then marks it as uploaded in the in-memory tracker. The three steps are not
                    // undone if a later one fails.
                    case "XC07":
                        try
                        {
                            // When the tracker reports that no photos are required, uploads are
                            // rejected before the XML is even parsed.
                            if (!outlookcheck_photos.IsNeedUploadPhoto)
                            {
                                xml_processing.Message = "未保存照片，不要求上传照片";
                                return xml_processing.GetErrorXML;
                            }
                            if (xml_processing.ReadXmlStr(xml))
                            {
                                // All five columns must exist in the Query table; their values are
                                // checked for emptiness separately below.
                                if (xml_processing.Ds_InputData.Tables.Contains("Query") && xml_processing.Ds_InputData.Tables["Query"].Rows.Count > 0
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JYLSH") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JCCS")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("PhotoCode") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("Pssj")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("Photo"))
                                {
                                    string jylsh = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JYLSH"].ToString().Trim();
                                    string jccs = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JCCS"].ToString().Trim();
                                    string photo_code = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["PhotoCode"].ToString().Trim();
                                    // The Photo text is passed on untrimmed, unlike the
                                    // identifiers, so the image payload reaches SaveWjPhoto
                                    // exactly as received.
                                    string file_data = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["Photo"].ToString();
                                    // This initial value is always overwritten: DateTime.TryParse
                                    // assigns its out argument whether or not parsing succeeds,
                                    // and a failed parse makes the whole condition false.
                                    DateTime pssj = DateTime.Now;
                                    // Rejects the upload if any identifier or the photo data is
                                    // empty or if Pssj does not parse as a date and time; the
                                    // parsed Pssj becomes the shooting time used in the file name
                                    // and database record.
                                    if (jylsh != "" && jccs != "" && photo_code != "" && file_data != "" && DateTime.TryParse(xml_processing.Ds_InputData.Tables["Query"].Rows[0]["Pssj"].ToString().Trim(), out pssj))
                                    {
                                        // Builds a name from the identifiers and shooting time,
                                        // e.g. JYLSH "A1", JCCS "2", PhotoCode "P3" give "A1_2_" +
                                        // the 14-digit yyyyMMddHHmmss time + "_P3.jpg", so a
                                        // re-upload of the same photo with the same time produces
                                        // the same name.
                                        string file_name = jylsh + "_" + jccs + "_" + pssj.ToString("yyyyMMddHHmmss") + "_" + photo_code + ".jpg";
                                        string file_path = "";
                                        // SaveWjPhoto reports success and outputs the stored
                                        // location in file_path, which is what gets recorded in
                                        // the database and in the tracker.
                                        if (io_control.SaveWjPhoto(file_name, file_data, out file_path))
                                        {
                                            // The time is written to the database in a fixed
                                            // yyyy-MM-dd HH:mm:ss text form, independent of the
                                            // format the client sent.
                                            if (db_control.SaveOutlookCheckPhotoPath(jylsh, jccs, photo_code, pssj.ToString("yyyy-MM-dd HH:mm:ss"), file_path))
                                            {
                                                // Updating the tracker last means XC08's completion
                                                // check only counts photos whose file and database
                                                // record were both saved.
                                                if (outlookcheck_photos.UpdatePhotoStatus(jylsh, jccs, photo_code, file_path))
                                                {
                                                    xml_processing.Message = "照片保存成功";
                                                    xml_processing.Code = 1;
                                                }
                                                else
                                                {
                                                    io_control.SaveLog(1,"接口处更新照片上传状态失败" + outlookcheck_photos.ErrorInfo);
                                                    // The file and its database path remain in place,
                                                    // but the client is told the upload failed because
                                                    // the tracker was not updated.
                                                    xml_processing.Message = "照片已保存但接口处更新照片上传状态失败";
                                                    return xml_processing.GetErrorXML;
                                                }
                                            }
                                            else
                                            {
                                                io_control.SaveLog(1, db_control.ErrorInfo);
                                                xml_processing.Message = "照片存储路径保存到数据库失败";
                                                return xml_processing.GetErrorXML;
                                            }
                                        }
                                        else
                                        {
                                            io_control.SaveLog(1, "照片保存到本地服务器失败：" + io_control.ErrorInfo);
                                            xml_processing.Message = "照片保存到本地服务器失败";
                                            return xml_processing.GetErrorXML;
                                        }
                                    }
                                    else
                                    {
                                        xml_processing.Message = "传入数据存在空值或传入时间格式不正确";
                                        return xml_processing.GetErrorXML;
                                    }
                                }
                                else
                                {
                                    xml_processing.Message = "上传外检照片传入XML数据节点不全";
                                    return xml_processing.GetErrorXML;
                                }
                            }
                            else
                            {
                                io_control.SaveLog(1, "解析外检照片上传，" + xml_processing.ErrorInfo);
                                xml_processing.Message = "接口解析外检照片上传XML数据失败";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口车辆外检照片上传出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;
                    // Exterior-inspection result upload: accepted only after every required photo
                    // for the record has been uploaded, then saved and, for WaitCarSource 0,
                    // linked back to the waiting-vehicle record.
                    case "XC08":
                        try
                        {
                            if (xml_processing.ReadXmlStr(xml))
                            {
                                if (xml_processing.Ds_InputData.Tables.Contains("Query") && xml_processing.Ds_InputData.Tables["Query"] != null && xml_processing.Ds_InputData.Tables["Query"].Rows.Count > 0
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JYLSH") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JCCS")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("KSSJ") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JSSJ")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("HPHM") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("HPYS")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("VIN") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("RLZL")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("RESULT") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("WJY"))
                                {
                                    // CheckPhotoUploadFinish is keyed by JYLSH and JCCS and also
                                    // takes RLZL, the fuel type code, whose effect on which photos
                                    // are required is decided inside the tracker; its ErrorInfo
                                    // explains what is still missing.
                                    if (outlookcheck_photos.CheckPhotoUploadFinish(xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JYLSH"].ToString().Trim(), xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JCCS"].ToString().Trim(), xml_processing.Ds_InputData.Tables["Query"].Rows[0]["RLZL"].ToString().Trim()))
                                    {
                                        // The whole Query table is handed to
                                        // OutLookCheckResultData, which builds and validates the
                                        // result itself and reports through InitResultDataSuccess
                                        // and ErrorInfo.
                                        OutLookCheckResultData rd = new OutLookCheckResultData(xml_processing.Ds_InputData.Tables["Query"]);
                                        if (rd.InitResultDataSuccess)
                                        {
                                            string outlookcheck_id = "";
                                            // SaveOutLookCheckResult outputs the new record's ID,
                                            // which is then stored on the waiting-vehicle record
                                            // in the WaitCarSource 0 branch.
                                            if (db_control.SaveOutLookCheckResult(rd, out outlookcheck_id))
                                            {
                                                // WaitCarSource 0 updates the waiting-vehicle
                                                // record's exterior-inspection flag and record ID; 1
                                                // leaves it untouched; any other value returns an
                                                // error even though the result has already been
                                                // saved.
                                                switch (io_control.InterfaceConfigs.WaitCarSource)
                                                {
                                                    case 0:
                                                        // The three booleans appear to select which parts of
                                                        // the waiting-vehicle record to update: only the
                                                        // third is true here, while XC10 passes true only in
                                                        // the first.
                                                        if (db_control.UpdateWaitCarInfo(rd.JYLSH, rd.JCCS, false, false, true, outlookcheck_id))
                                                        {
                                                            xml_processing.Message = "外检结果数据保存成功且更新待检车辆信息外检信息成功";
                                                            xml_processing.Code = 1;
                                                        }
                                                        else
                                                        {
                                                            io_control.SaveLog(2, "外检结果数据保存成功但更新待检车辆信息外检部分失败：" + db_control.ErrorInfo);
                                                            xml_processing.Message = "外检结果数据保存成功但更新待检车辆信息外检部分失败";
                                                            return xml_processing.GetErrorXML;
                                                        }
                                                        break;
                                                    case 1:
                                                        xml_processing.Message = "外检结果数据保存成功（不更新联网待检车辆信息）";
                                                        xml_processing.Code = 1;
                                                        break;
                                                    default:
                                                        xml_processing.Message = "未知待检车辆信息来源";
                                                        return xml_processing.GetErrorXML;
                                                }
                                            }
                                            else
                                            {
                                                io_control.SaveLog(2, "外检结果数据保存，" + db_control.ErrorInfo);
                                                xml_processing.Message = "外检结果数据保存失败";
                                                return xml_processing.GetErrorXML;
                                            }
                                        }
                                        else
                                        {
                                            io_control.SaveLog(1, "外检结果数据保存，" + rd.ErrorInfo);
                                            xml_processing.Message = "外检结果数据保存前格式化失败:" + rd.ErrorInfo;
                                            return xml_processing.GetErrorXML;
                                        }
                                    }
                                    else
                                    {
                                        xml_processing.Message = "当前记录还未完成照片上传，" + outlookcheck_photos.ErrorInfo;
                                        return xml_processing.GetErrorXML;
                                    }
                                }
                                else
                                {
                                    xml_processing.Message = "外检结果上传XML数据节点不全";
                                    return xml_processing.GetErrorXML;
                                }
                            }
                            else
                            {
                                io_control.SaveLog(1, "解析外检结果上传，" + xml_processing.ErrorInfo);
                                xml_processing.Message = "接口解析外检结果上传XML数据失败";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口处理外检结果数据上传出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;

                    // OBD result upload: reads JYLSH, JCCS and RLZL from the first Query row,
                    // builds an OBDResultData for petrol (A) or diesel (B) and saves it according
                    // to WaitCarSource.
                    case "XC10":
                        try
                        {
                            if (xml_processing.ReadXmlStr(xml))
                            {
                                if (xml_processing.Ds_InputData.Tables.Contains("Query") && xml_processing.Ds_InputData.Tables["Query"] != null && xml_processing.Ds_InputData.Tables["Query"].Rows.Count > 0)
                                {
                                    // These three columns are read without a Columns.Contains
                                    // check, so a request lacking one throws and is answered by
                                    // the catch below as a processing error. Values are not
                                    // trimmed, so surrounding spaces stay part of the key.
                                    string jylsh = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JYLSH"].ToString();
                                    string jccs = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JCCS"].ToString();
                                    string rlzl = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["RLZL"].ToString();
                                    OBDResultData rd = null;
                                    // An empty JYLSH or JCCS falls to the else at the end of this
                                    // block.
                                    if (jylsh != "" && jccs != "")
                                    {
                                        if (rlzl == "A" || rlzl == "B")
                                        {
                                            // The boolean is true for fuel code A and false for B;
                                            // the full input DataSet, not just the Query table, is
                                            // passed so OBDResultData can read any other tables
                                            // the request carries.
                                            rd = new OBDResultData(rlzl == "A", xml_processing.Ds_InputData);
                                            if (rd.InitResultDataSuccess)
                                            {
                                                switch (io_control.InterfaceConfigs.WaitCarSource)
                                                {
                                                    case 0:
                                                        // With WaitCarSource 0 the result is saved using the
                                                        // save-type value for networked waiting-car OBD
                                                        // data, then the waiting-vehicle record's OBD flag
                                                        // is set.
                                                        if (db_control.SaveObdResult(rd, (int)OBDResult_Save_Type.以联网待检OBD过程数据保存到云))
                                                        {
                                                            // Passing true only in the first flag updates just
                                                            // the OBD part; no record ID is needed, so an empty
                                                            // string is passed.
                                                            if (db_control.UpdateWaitCarInfo(rd.JYLSH, rd.JCCS, true, false, false, ""))
                                                            {
                                                                xml_processing.Message = "OBD结果保存成功、待检列表OBD信息更新成功";
                                                                xml_processing.Code = 1;
                                                            }
                                                            else
                                                            {
                                                                // The OBD result stays saved even though the flag
                                                                // update failed and the client receives an error.
                                                                xml_processing.Message = "OBD结果数据保存成功但更新待检车辆信息中OBD标志失败";
                                                                return xml_processing.GetErrorXML;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            io_control.SaveLog(1, "保存OBD结果数据，" + db_control.ErrorInfo);
                                                            xml_processing.Message = "OBD结果数据保存失败";
                                                            return xml_processing.GetErrorXML;
                                                        }
                                                        break;
                                                    case 1:
                                                        // With WaitCarSource 1 a different save type is used
                                                        // and the waiting-vehicle list is not updated.
                                                        if (db_control.SaveObdResult(rd, (int)OBDResult_Save_Type.以未联网待检OBD过程数据保存到OBDResult表))
                                                        {
                                                            xml_processing.Message = "OBD结果保存成功（不更新联网待检列表）";
                                                            xml_processing.Code = 1;
                                                        }
                                                        else
                                                        {
                                                            io_control.SaveLog(1, "保存OBD结果数据，" + db_control.ErrorInfo);
                                                            xml_processing.Message = "OBD结果数据保存失败";
                                                            return xml_processing.GetErrorXML;
                                                        }
                                                        break;
                                                    default:
                                                        xml_processing.Message = "未知待检车辆信息来源";
                                                        return xml_processing.GetErrorXML;
                                                }
                                            }
                                            else
                                            {
                                                // When validation fails, rd.ErrorInfo is both logged
                                                // and returned to the client as the message.
                                                io_control.SaveLog(1, "传入OBD结果数据格式，" + rd.ErrorInfo);
                                                xml_processing.Message = rd.ErrorInfo;
                                                return xml_processing.GetErrorXML;
                                            }
                                        }
                                        else
                                        {
                                            xml_processing.Message = "传入燃料种类代码不是A或B，无法判断燃料种类";
                                            return xml_processing.GetErrorXML;
                                        }
                                    }
                                    else
                                    {
                                        xml_processing.Message = "传入燃料种类代码不是A或B，无法判断燃料种类";
                                        return xml_processing.GetErrorXML;
                                    }
                                }
                                else
                                {
                                    xml_processing.Message = "传入数据缺少Query标签或解析后表Query无数据";
                                    return xml_processing.GetErrorXML;
                                }
                            }
                            else
                            {
                                io_control.SaveLog(1, "解析传入OBD结果，" + xml_processing.ErrorInfo);
                                xml_processing.Message = "接口解析传入OBD结果XML数据失败";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口处理OBD结果数据上传出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;

                    // OBD process data upload: one Query row is passed to the shared process-data
                    // store; all nine listed columns must exist, but their values are checked by
                    // WriteObdProcessData.
                    case "XC11":
                        try
                        {
                            if (xml_processing.ReadXmlStr(xml))
                            {
                                if (xml_processing.Ds_InputData.Tables.Contains("Query") && xml_processing.Ds_InputData.Tables["Query"] != null && xml_processing.Ds_InputData.Tables["Query"].Rows.Count > 0
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JYLSH") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JCCS")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("Devno") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("SynTime")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("Velocity") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("CoolantTemp")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("EngineRev") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("DTC")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("M"))
                                {
                                    // Writes into the static process_data instance, so the data is
                                    // visible to later XC21 queries served by the same application
                                    // domain.
                                    if (process_data.WriteObdProcessData(xml_processing.Ds_InputData.Tables["Query"].Rows[0]))
                                    {
                                        xml_processing.Message = "过程数据写入成功";
                                        xml_processing.Code = 1;
                                    }
                                    else
                                    {
                                        // The error is read once into a local so the same text
                                        // goes to both the log and the reply.
                                        string error_info = process_data.ErrorInfo;
                                        io_control.SaveLog(1, "保存OBD过程数据，" + error_info);
                                        xml_processing.Message = error_info;
                                        return xml_processing.GetErrorXML;
                                    }
                                }
                                else
                                {
                                    xml_processing.Message = "上传OBD过程数据缺少Query标签或解析后表Query数据不全";
                                    return xml_processing.GetErrorXML;
                                }
                            }
                            else
                            {
                                io_control.SaveLog(1, "解析上传OBD过程数据，" + xml_processing.ErrorInfo);
                                xml_processing.Message = "接口解析上传的OBD过程数据失败";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口处理OBD过程数据上传出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;

                    // OBD process data query: returns the process rows held for a JYLSH/JCCS pair;
                    // User is passed along to the store unchecked and may be empty.
                    case "XC21":
                        try
                        {
                            if (xml_processing.ReadXmlStr(xml))
                            {
                                if (xml_processing.Ds_InputData.Tables.Contains("Query") && xml_processing.Ds_InputData.Tables["Query"] != null && xml_processing.Ds_InputData.Tables["Query"].Rows.Count > 0
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JYLSH") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JCCS")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("User")
                                    )
                                {
                                    string jylsh = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JYLSH"].ToString();
                                    string jccs = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JCCS"].ToString();
                                    string user = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["User"].ToString();
                                    // Only JYLSH and JCCS are required to be non-empty; they are
                                    // not trimmed here, so they must match the stored keys
                                    // exactly.
                                    if (jylsh == "" || jccs == "")
                                    {
                                        xml_processing.Message = "查询条件：JYLSH或JCCS为空，无法查询";
                                        return xml_processing.GetErrorXML;
                                    }
                                    // The list created here is replaced by the out argument of
                                    // ReadObdProcessData, which supplies the rows actually
                                    // returned.
                                    List<System.Collections.Hashtable> htlst = new List<System.Collections.Hashtable>();
                                    if (process_data.ReadObdProcessData(jylsh, jccs, user, out htlst))
                                    {
                                        xml_processing.HtDataList = htlst;
                                        xml_processing.Message = "查询成功";
                                        xml_processing.Code = 1;

                                    }
                                    else
                                    {
                                        string error_info = process_data.ErrorInfo;
                                        io_control.SaveLog(1, "查询OBD过程数据，" + error_info);
                                        xml_processing.Message = error_info;
                                        return xml_processing.GetErrorXML;
                                    }
                                }
                                else
                                {
                                    xml_processing.Message = "获取OBD过程数据传入XML数据缺少Query标签或解析后表Query数据不全";
                                    return xml_processing.GetErrorXML;
                                }
                            }
                            else
                            {
                                io_control.SaveLog(1, "解析获取OBD过程数据，" + xml_processing.ErrorInfo);
                                xml_processing.Message = "接口解析获取OBD过程数据传入XML数据失败";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口处理获取OBD过程数据出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;

                    // Exterior photo download: looks up the stored file path and shooting time,
                    // reads the file and returns them in a single reply row.
                    case "XC22":
                        try
                        {
                            if (xml_processing.ReadXmlStr(xml))
                            {
                                if (xml_processing.Ds_InputData.Tables.Contains("Query") && xml_processing.Ds_InputData.Tables["Query"] != null && xml_processing.Ds_InputData.Tables["Query"].Rows.Count > 0
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JYLSH") && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("JCCS")
                                    && xml_processing.Ds_InputData.Tables["Query"].Columns.Contains("PhotoCode"))
                                {
                                    string jylsh = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JYLSH"].ToString().Trim();
                                    string jccs = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["JCCS"].ToString().Trim();
                                    string photo_code = xml_processing.Ds_InputData.Tables["Query"].Rows[0]["PhotoCode"].ToString().Trim();
                                    if (jylsh != "" && jccs != "" && photo_code != "")
                                    {
                                        //检查记录是否存在
                                        string file_path = "";
                                        string get_time = "";
                                        // GetOutlookCheckPhotoPath returns false when no record
                                        // exists or the query fails, and its ErrorInfo becomes the
                                        // reply message.
                                        if (db_control.GetOutlookCheckPhotoPath(jylsh, jccs, photo_code, out file_path, out get_time))
                                        {
                                            string file_data = "";
                                            // GetWjPhoto reads the file at the stored path into
                                            // text form, the reverse of SaveWjPhoto used by XC07.
                                            if (io_control.GetWjPhoto(file_path, out file_data))
                                            {
                                                List<System.Collections.Hashtable> htlst = new List<System.Collections.Hashtable>();
                                                // The reply row echoes the request keys, the
                                                // shooting time as returned by the database and the
                                                // photo data under the same element names XC07
                                                // accepts.
                                                System.Collections.Hashtable data_row = new System.Collections.Hashtable();
                                                data_row.Add("JYLSH", jylsh);
                                                data_row.Add("JCCS", jccs);
                                                data_row.Add("PhotoCode", photo_code);
                                                data_row.Add("Pssj", get_time);
                                                data_row.Add("Photo", file_data);
                                                htlst.Add(data_row);
                                                xml_processing.HtDataList = htlst;
                                                xml_processing.Message = "成功";
                                                xml_processing.Code = 1;
                                            }
                                            else
                                            {
                                                xml_processing.Message = io_control.ErrorInfo;
                                                return xml_processing.GetErrorXML;
                                            }
                                        }
                                        else
                                        {
                                            xml_processing.Message = db_control.ErrorInfo;
                                            return xml_processing.GetErrorXML;
                                        }
                                    }
                                    else
                                    {
                                        xml_processing.Message = "获取外检照片信息传入信息存在空值，请检查！";
                                        return xml_processing.GetErrorXML;
                                    }
                                }
                                else
                                {
                                    xml_processing.Message = "获取外检照片信息传入节点不全，请检查！";
                                    return xml_processing.GetErrorXML;
                                }
                            }
                            else
                            {
                                io_control.SaveLog(1, "解析获取照片信息数据，" + xml_processing.ErrorInfo);
                                xml_processing.Message = "接口解析获取外检照片传入XML数据失败";
                                return xml_processing.GetErrorXML;
                            }
                        }
                        catch (Exception ex)
                        {
                            xml_processing.Message = "接口处理获取外检照片出错：" + ex.Message;
                            return xml_processing.GetErrorXML;
                        }
                        break;
                    // An unrecognised ID returns an error without touching any helper.
                    default:
                        xml_processing.Message = "未知接口ID号";
                        return xml_processing.GetErrorXML;
                };
                // Reached only by cases that set Code to 1. CreateBackXML serialises HtDataList,
                // Message and Code into BackXmlStr; cases that never set HtDataList, such as XC02
                // and XC07, presumably produce a reply without data rows.
                if (xml_processing.CreateBackXML())
                {
                    // Successful replies are logged at level 3, next to the interface ID logged on
                    // entry.
                    io_control.SaveLog(3, "BackXML:\r\n" + xml_processing.BackXmlStr + "\r\n");
                    return xml_processing.BackXmlStr;
                }
                else
                {
                    xml_processing.Message = "生成返回XmlDocument数据失败：" + xml_processing.ErrorInfo;
                    return xml_processing.GetErrorXML;
                }
            }
            catch (Exception ex)
            {
                xml_processing.Message = "接口处理收发数据出错：" + ex.Message;
                return xml_processing.GetErrorXML;
            }
        }

        /// <summary>
        /// Initialises the four shared helpers in order (database, IO, OBD process-data cache,
        /// photo tracker) and returns a CRLF-separated report with one line per stage. Callers must
        /// hold init_locker. Failure of any stage clears HaveInitInterface but does not stop later
        /// stages, so the report lists every stage's outcome.
        /// </summary>
        private string InitInterface()
        {
            string result_info = "";
            // Set optimistically at the start; each failing stage below sets it back to false, so
            // it ends true only if all stages succeed.
            HaveInitInterface = true;
            //DB
            try
            {
                // A working helper is kept as is; only a missing one or one whose status is false
                // is replaced, so repeated calls do not reopen healthy connections.
                if (db_control == null || !db_control.DBStatus)
                {
                    // If the constructor throws, the previous db_control reference stays in place
                    // and the catch records the error.
                    db_control = new DBHelper(start_path);
                    if (db_control.DBStatus)
                        result_info += "数据库操作类初始化成功";
                    else
                    {
                        HaveInitInterface = false;
                        result_info += "数据库操作类初始化失败" + db_control.ErrorInfo;
                    }
                }
                else
                    result_info += "数据库操作类已成功初始化";
            }
            catch (Exception ex)
            {
                HaveInitInterface = false;
                result_info += "数据库操作类初始化出错：" + ex.Message;
            }
            result_info += "\r\n";

            //IO
            try
            {
                // Same reuse rule as the database helper; REINIT forces this branch by clearing
                // IOStatus beforehand.
                if (io_control == null || !io_control.IOStatus)
                {
                    // The configuration later read from InterfaceConfigs, including WaitCarSource
                    // and the photo table, comes from this instance, so rebuilding it also reloads
                    // those settings.
                    io_control = new IOHelper(start_path);
                    if (io_control.IOStatus)
                        result_info += "IO操作类初始化成功";
                    else
                    {
                        HaveInitInterface = false;
                        result_info += "IO操作类初始化失败" + io_control.ErrorInfo;
                    }
                }
                else
                    result_info += "IO操作类已成功初始化";
            }
            catch (Exception ex)
            {
                HaveInitInterface = false;
                result_info += "IO操作类初始化出错：" + ex.Message;
            }
            result_info += "\r\n";


            //process_data
            try
            {
                // The process-data cache is rebuilt only when missing or reporting a bad status;
                // while it stays healthy, a REINIT keeps the process data it already holds.
                if (process_data == null || !process_data.ProcessDataStatus)
                {
                    process_data = new OBDProcessData();
                    if (process_data.ProcessDataStatus)
                        result_info += "OBD过程数据缓存初始化成功";
                    else
                    {
                        HaveInitInterface = false;
                        result_info += "OBD过程数据缓存初始化失败" + process_data.ErrorInfo;
                    }
                }
                else
                    result_info += "OBD过程数据缓存已成功初始化";
            }
            catch (Exception ex)
            {
                HaveInitInterface = false;
                result_info += "OBD过程数据缓存初始化出错：" + ex.Message;
            }
            result_info += "\r\n";

            // Depends on io_control: if the IO stage failed to construct it, reading
            // InterfaceConfigs throws here and the catch records a photo-tracker error as well.
            try
            {
                // Photo requirements are used only when the configured total is positive and the
                // photo table has at least one row.
                if (io_control.InterfaceConfigs.OutLookPhotoTotalNum > 0 && io_control.InterfaceConfigs.OutLookPhotos.GetLength(0) > 0)
                {
                    // Unlike the other stages, the tracker is recreated on every call, so upload
                    // progress recorded by XC07 is lost on any initialisation.
                    outlookcheck_photos = new OutLookCheckPhotos(io_control.InterfaceConfigs.OutLookPhotos);
                    if (outlookcheck_photos.PhotoDataStatus)
                        result_info += "外检照片过程数据缓存初始化成功)";
                    else
                    {
                        HaveInitInterface = false;
                        result_info += "外检照片过程数据缓存初始化失败" + outlookcheck_photos.ErrorInfo;
                    }
                }
                else
                {
                    // With no photo requirements the tracker is built with null; XC07 then checks
                    // IsNeedUploadPhoto to decide whether uploads are required.
                    outlookcheck_photos = new OutLookCheckPhotos(null);
                    if (outlookcheck_photos.PhotoDataStatus)
                        result_info += "外检照片过程数据缓存(无照片要求)初始化成功";
                    else
                    {
                        HaveInitInterface = false;
                        result_info += "外检照片过程数据缓存(无照片要求)初始化失败" + outlookcheck_photos.ErrorInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                HaveInitInterface = false;
                result_info += "外检过程数据缓存初始化出错：" + ex.Message;
            }

            // The report is returned even on failure; Query uses it as the error message and
            // GetInterfaceVersion appends it to the version.
            return result_info;
        }

    }
}
