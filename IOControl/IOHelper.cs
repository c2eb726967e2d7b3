/*
 * Loads application settings from Config\AppConfig.ini, under a start folder, into an
 * IniConfigModel using the Win32 private-profile functions. It writes hourly text logs under
 * Logs\<date>\<kind>. Writing a call log (kind 0) may start a background thread that
 * GZip-compresses the earlier hours' call logs and records the run time back into the same INI. It
 * also stores base64 photos as image files and reads them back as base64, re-encoding large ones
 * as JPEG. The constructor sets ini_path and logs_path, which every later method depends on, and
 * error_info keeps the message of the latest failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;

namespace IOControl
{
    /// <summary>
    /// IO信息交换模块帮助类
    /// </summary>
    public class IOHelper
    {
        /// <summary>
        /// 写入配置文件的WINDOWS API
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        public static extern bool WritePrivateProfileString(string strAppName, string strKeyName, string strString, string strFileName);

        /// <summary>
        /// Fills sbReturnString with the key's value, or with strDefault when the key is absent,
        /// cut to nSize characters; getIniConfig reuses one buffer, and each call replaces its
        /// contents.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        public static extern bool GetPrivateProfileString(string strAppName, string strKeyName, string strDefault, StringBuilder sbReturnString, int nSize, string strFileName);

        /// <summary>
        /// Returns the key's value as an integer, or nDefault when the key is absent.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileInt")]
        public static extern int GetPrivateProfileInt(string strAppName, string strKeyName, int nDefault, string strFileName);


        #region 属性
        /// <summary>
        /// IO模块调用状态
        /// </summary>
        private bool io_status;
        /// <summary>
        /// IO模块调用状态
        /// </summary>
        public bool IOStatus
        {
            // The constructor sets this from getIniConfig's result; it stays false when start_path
            // is empty or construction throws before the read.
            get { return io_status; }
            set { io_status = value; }
        }
        /// <summary>
        /// IO模块调用请求错误信息
        /// </summary>
        private string error_info;
        /// <summary>
        /// 错误（状态）信息
        /// </summary>
        public string ErrorInfo
        {
            // No method clears this on success, so after a later successful call it may still hold
            // an older message.
            get { return error_info; }
        }
        /// <summary>
        /// 配置信息
        /// </summary>
        private IniConfigModel interface_configs;
        /// <summary>
        /// 接口配置信息
        /// </summary>
        public IniConfigModel InterfaceConfigs
        {
            // Null until getIniConfig succeeds, and replaced as a whole on each later success;
            // SaveLog and SaveWjPhoto read it.
            get { return interface_configs; }
        }
        /// <summary>
        /// 日志文件夹
        /// </summary>
        private string logs_path = "";
        /// <summary>
        /// 配置文件夹
        /// </summary>
        private string ini_path = "";

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="start_path">环境根路径</param>
        public IOHelper(string start_path)
        {
            // Exceptions are caught here, so the object is always created; on failure only
            // error_info tells why.
            try
            {
                // An empty start path leaves both folder paths empty and IOStatus false, so
                // SaveLog later returns false because no config is loaded.
                if (start_path == "")
                {
                    
                    return;
                }
                
                // start_path is joined without a separator, so it must end in one: "D:\App\" gives
                // "D:\App\Config", while "D:\App" would give "D:\AppConfig".
                this.ini_path = start_path + "Config";
                if (!Directory.Exists(ini_path))
                    Directory.CreateDirectory(ini_path);
                logs_path = start_path + "Logs";
                if (!Directory.Exists(logs_path))
                    Directory.CreateDirectory(logs_path);
                
                // Folders are created before the read, so they exist even when AppConfig.ini is
                // missing and loading fails.
                if (getIniConfig()) io_status = true;
                else io_status = false;
            }
            catch (Exception ex)
            {
                error_info = ex.Message;
            }
        }

        #region 公共方法

        /// <summary>
        /// 从配置文件中读取信息
        /// </summary>
        /// <returns>读取成败状态</returns>
        public bool getIniConfig()
        {
            // Builds a fresh model and assigns it only once every section has been read, so a
            // failed reload keeps the previous configuration.
            try
            {
                if (File.Exists(ini_path + "\\AppConfig.ini"))
                {
                    IniConfigModel ini_config_model = new IniConfigModel();
                    string config_full_name = ini_path + "\\AppConfig.ini";
                    StringBuilder str_tmp = new StringBuilder();
                    // The capacity matches the nSize of 2048 passed below, so the native call
                    // never writes past the buffer.
                    str_tmp.Capacity = 2048;

                    GetPrivateProfileString("软件配置", "是否保存日志", "Y", str_tmp, 2048, config_full_name);
                    // Logging is on unless the key holds something other than exactly "Y"; a
                    // missing key falls back to "Y".
                    if (str_tmp.ToString() == "Y")
                        ini_config_model.IsSaveLogs = true;
                    GetPrivateProfileString("软件配置", "待检车辆信息来源", "0", str_tmp, 2048, config_full_name);
                    // A non-numeric value makes int.Parse throw; the outer catch then returns
                    // false and the config stays unset.
                    ini_config_model.WaitCarSource = int.Parse(str_tmp.ToString());

                    GetPrivateProfileString("外检照片配置", "保存路径", "", str_tmp, 2048, config_full_name);
                    ini_config_model.OutLookPhotoSavePath = str_tmp.ToString();
                    // With a count of zero or below, no photo array is made and OutLookPhotos
                    // stays null.
                    ini_config_model.OutLookPhotoTotalNum = GetPrivateProfileInt("外检照片配置", "照片总数", 0, config_full_name);
                    try
                    {
                        if (ini_config_model.OutLookPhotoTotalNum > 0)
                        {
                            // One row per configured photo, with four columns.
                            ini_config_model.OutLookPhotos = new string[ini_config_model.OutLookPhotoTotalNum, 4];
                            for (int i = 0; i < ini_config_model.OutLookPhotoTotalNum; i++)
                            {
                                // Keys are numbered from 1, so row 0 comes from "照片1".
                                GetPrivateProfileString("外检照片配置", "照片" + (i + 1).ToString(), "", str_tmp, 2048, config_full_name);
                                // Examples: "A|B" gives A, B, "1", "1"; "A|B|C" gives A, B, C,
                                // "1"; fields past the fourth are ignored.
                                string[] outlook_photos_config = str_tmp.ToString().Split('|');
                                // A value with fewer than two fields, including a missing key that
                                // reads as "", ends the loop, and the remaining rows stay null.
                                if (outlook_photos_config.Length <= 1) break;
                                ini_config_model.OutLookPhotos[i, 0] = outlook_photos_config[0];
                                ini_config_model.OutLookPhotos[i, 1] = outlook_photos_config[1];
                                if (outlook_photos_config.Length > 2)
                                {
                                    ini_config_model.OutLookPhotos[i, 2] = outlook_photos_config[2];
                                    ini_config_model.OutLookPhotos[i, 3] = outlook_photos_config.Length > 3 ? outlook_photos_config[3] : "1";
                                }
                                else
                                {
                                    ini_config_model.OutLookPhotos[i, 2] = "1";
                                    ini_config_model.OutLookPhotos[i, 3] = "1";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        error_info = ex.Message;
                        return false;
                    }

                    // Only the device count is read; this method never assigns OBDDevices.
                    ini_config_model.OBDDevicesTotalNum = GetPrivateProfileInt("OBD设备信息", "OBD设备总数", 0, config_full_name);

                    try
                    {
                        GetPrivateProfileString("转发接口配置", "启用接口转发", "N", str_tmp, 2048, config_full_name);
                        // Forwarding is enabled only by exactly "Y"; the default is "N".
                        ini_config_model.TransmitActive = str_tmp.ToString() == "Y";
                        GetPrivateProfileString("转发接口配置", "转发接口模式", "", str_tmp, 2048, config_full_name);
                        // A missing key reads as "", so whenever the INI exists this replaces the
                        // model's initial "LY".
                        ini_config_model.TransmitKind = str_tmp.ToString();
                        GetPrivateProfileString("转发接口配置", "参数1", "", str_tmp, 2048, config_full_name);
                        ini_config_model.TransmitPara1 = str_tmp.ToString();
                        GetPrivateProfileString("转发接口配置", "参数2", "", str_tmp, 2048, config_full_name);
                        ini_config_model.TransmitPara2 = str_tmp.ToString();
                        GetPrivateProfileString("转发接口配置", "参数3", "", str_tmp, 2048, config_full_name);
                        ini_config_model.TransmitPara3 = str_tmp.ToString();
                        GetPrivateProfileString("转发接口配置", "参数4", "", str_tmp, 2048, config_full_name);
                        ini_config_model.TransmitPara4 = str_tmp.ToString();
                        GetPrivateProfileString("转发接口配置", "参数5", "", str_tmp, 2048, config_full_name);
                        ini_config_model.TransmitPara5 = str_tmp.ToString();
                        GetPrivateProfileString("转发接口配置", "参数6", "", str_tmp, 2048, config_full_name);
                        ini_config_model.TransmitPara6 = str_tmp.ToString();
                        GetPrivateProfileString("转发接口配置", "参数7", "", str_tmp, 2048, config_full_name);
                        ini_config_model.TransmitPara7 = str_tmp.ToString();
                        GetPrivateProfileString("转发接口配置", "参数8", "", str_tmp, 2048, config_full_name);
                        ini_config_model.TransmitPara8 = str_tmp.ToString();
                    }
                    catch (Exception exx)
                    {
                        error_info = exx.Message;
                        return false;
                    }
                    // Published only after every read above has succeeded.
                    this.interface_configs = ini_config_model;
                    return true;

                }
                return false;
            }
            catch (Exception ex)
            {
                error_info = ex.Message;
                return false;
            }

        }
        /// <summary>
        /// 保存日志
        /// </summary>
        /// <param name="log_kind">日志类型</param>
        /// <param name="logs">日志内容</param>
        public bool SaveLog(int log_kind, string logs)
        {
            // Nothing is written before a configuration has loaded.
            if (interface_configs == null) return false;
            // With logging turned off the call reports success without touching disk, so callers
            // cannot tell it from a real write.
            if (!interface_configs.IsSaveLogs) return true;

            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // One folder per day; each kind below adds its own subfolder and an hourly file,
                // e.g. kind 1 at 14:05 writes Logs\<yyyy-MM-dd>\RunLog\running_14.log.
                string log_path = this.logs_path + "\\" + DateTime.Now.ToString("yyyy-MM-dd");
                string log_name = "";
                switch (log_kind)
                {
                    case 0:
                        log_path += "\\CallLog";
                        log_name = "calling_" + DateTime.Now.ToString("HH") + ".log";
                        // Only call logs trigger the compression check, and it runs before this
                        // entry is written.
                        YSThread();
                        break;
                    case 1:
                        log_path += "\\RunLog";
                        log_name = "running_" + DateTime.Now.ToString("HH") + ".log";
                        break;
                    case 2:
                        log_path += "\\DBLog";
                        log_name = "db_" + DateTime.Now.ToString("HH") + ".log";
                        break;
                    case 3:
                        log_path += "\\InterfaceLog";
                        log_name = "interface_" + DateTime.Now.ToString("HH") + ".log";
                        break;
                    case 4:
                        log_path += "\\OtherLog";
                        log_name = "others_" + DateTime.Now.ToString("HH") + ".log";
                        break;
                    default:
                        // An unknown kind writes nothing; no stream is open yet, so the finally
                        // block has nothing to close.
                        return false;
                }
                if (!Directory.Exists(log_path))
                    Directory.CreateDirectory(log_path);

                log_path = log_path + "\\" + log_name;
                // Append creates the file if needed and adds to its end; each call opens and
                // closes the file again.
                fs = new FileStream(log_path, FileMode.Append, FileAccess.Write);
                sw = new StreamWriter(fs);
                // Each entry is a millisecond timestamp line, then the message, then a blank line.
                sw.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n" + logs + "\r\n");

                return true;

            }
            catch
            {
                // Any I/O failure only returns false; error_info is not set here.
                return false;
            }
            finally
            {
                // Closing the writer also closes the underlying stream; the second close is then
                // harmless.
                if (sw != null)
                    sw.Close();
                if (fs != null)
                    fs.Close();
            }
        }
        /// <summary>
        /// 压缩历史调用日志线程(1小时执行一次)
        /// </summary>
        private void YSThread()
        {
            // Decides from the last compression time saved in the INI whether to start a
            // background compression; every failure is swallowed so logging continues.
            try
            {
                StringBuilder temp = new StringBuilder();
                temp.Capacity = 2048;
                DateTime lasttime = DateTime.Now;
                // A missing key falls back to DateTime.MinValue as text, which parses back, so the
                // first call-log write with no saved time starts a compression.
                GetPrivateProfileString("软件配置", "CompressCallFileTime", DateTime.MinValue.ToString(), temp, 2048, this.ini_path + "\\AppConfig.ini");
                // A stored value that cannot be parsed skips compression, and only
                // CompressCallFile writes this key.
                if (temp.ToString() != ""&&DateTime.TryParse(temp.ToString(),out lasttime))
                {
                    
                    // The time is saved only when compression finishes, so call logs written in
                    // the meantime can each start another thread; CompressCallFile's Synchronized
                    // attribute runs those threads one at a time on this instance.
                    if ((DateTime.Now - lasttime).TotalMinutes > 60)
                    {
                        System.Threading.Thread YSTD = new System.Threading.Thread(new System.Threading.ThreadStart(CompressCallFile));
                        YSTD.Start();
                    }
                }
                


            }
            catch
            {
            }
        }
        /// <summary>
        /// 压缩历史调用日志
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void CompressCallFile()
        {
            // Only today's CallLog folder is scanned; folders from earlier days are left as they
            // are.
            try
            {
                string call_log_path = this.logs_path + "//" + DateTime.Now.ToString("yyyy-MM-dd") + "//CallLog";
                if (Directory.Exists(call_log_path))
                {
                    DirectoryInfo source = new DirectoryInfo(call_log_path);

                    foreach (FileInfo f in source.GetFiles())
                    {
                        // Skips the current hour's file, which SaveLog may still be appending to,
                        // and any non-.log file; at 14:xx, calling_13.log is compressed and
                        // calling_14.log is left.
                        if (!f.FullName.Contains("calling_" + DateTime.Now.ToString("HH")) && f.Extension.ToUpper() == ".LOG")
                        {
                            try
                            {
                                // This compares the whole attribute set with Hidden alone, so only
                                // a file whose sole attribute is Hidden is skipped.
                                if (File.GetAttributes(f.FullName) != FileAttributes.Hidden)
                                {
                                    using (FileStream inFile = f.OpenRead())
                                    {
                                        // The output is a GZip stream written to a file named like
                                        // the source with ".log" replaced by ".zip".
                                        using (FileStream outFile = File.Create(f.FullName.Replace(".log", ".zip")))
                                            using (var Compress = new System.IO.Compression.GZipStream(outFile, System.IO.Compression.CompressionMode.Compress))
                                                inFile.CopyTo(Compress);
                                    }
                                    // The source is deleted only after both streams are closed, so
                                    // a failed compression keeps the original; a per-file error
                                    // skips just that file.
                                    File.Delete(f.FullName);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                  
                    try
                    {
                        // The run time is recorded only when today's CallLog folder exists, so
                        // YSThread's hour counts from this point.
                        WritePrivateProfileString("软件配置", "CompressCallFileTime", DateTime.Now.ToString(), this.ini_path + "\\AppConfig.ini");
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged as kind 4, which does not call YSThread, so an error here cannot start
                // another compression.
                this.SaveLog(4, "调用日志压缩出错：" + ex.Message);
            }
        }

        /// <summary>
        /// 保存外检图像
        /// </summary>
        /// <param name="photo_name">图片文件名</param>
        /// <param name="photo">图片内容</param>
        /// <param name="full_path_name">存储的完整路径</param>
        /// <returns>保存图像成功与否</returns>
        public bool SaveWjPhoto(string photo_name, string photo, out string full_path_name)
        {
            // Files go to the configured save path plus a day folder and an hour folder, e.g.
            // <save path>\<yyyyMMdd>\14\<photo_name>; a null configuration throws and lands in the
            // outer catch.
            full_path_name = "";
            try
            {
                // Replacing the space in "yyyyMMdd HH" with a separator splits the day and the
                // hour into nested folders.
                full_path_name = this.interface_configs.OutLookPhotoSavePath + Path.DirectorySeparatorChar + DateTime.Now.ToString("yyyyMMdd HH").Replace(' ', Path.DirectorySeparatorChar);

                if (!Directory.Exists(full_path_name))
                    try
                    {
                        Directory.CreateDirectory(full_path_name);
                    }
                    catch (Exception exx)
                    {
                        error_info = "创建文件夹（" + full_path_name + "）出错：" + exx.Message;
                        return false;
                    }
                full_path_name = full_path_name + Path.DirectorySeparatorChar + photo_name;
                // Invalid base64 or data that is not an image throws, and the outer catch reports
                // it with the photo name.
                using (MemoryStream photobase64strem = new MemoryStream(Convert.FromBase64String(photo)))
                using (System.Drawing.Image photoimg = System.Drawing.Image.FromStream(photobase64strem))
                using (System.Drawing.Bitmap newphoto = new System.Drawing.Bitmap(photoimg))
                    try
                    {
                        // The image is copied into a new Bitmap first, so the saved file does not
                        // depend on the decode stream.
                        newphoto.Save(full_path_name);
                        return true;
                    }
                    catch (Exception exxx)
                    {
                        error_info = "执行保存图像（" + full_path_name + "）过程出错：" + exxx.Message;
                        return false;
                    }
            }
            catch (Exception ex)
            {
                error_info = "保存图像（" + photo_name + "）出错：" + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 获取外检图像
        /// </summary>
        /// <param name="photo_full_path">图片存储的完整路径</param>
        /// <param name="photo">图片内容</param>
        /// <returns>获取图像成功与否</returns>
        public bool GetWjPhoto(string photo_full_path, out string photo)
        {
            // Reads the file into a Bitmap, saves it in its original format to memory and returns
            // it as base64.
            photo = "";
            try
            {
                if (File.Exists(photo_full_path))
                {
                    using (System.Drawing.Bitmap photo2 = new System.Drawing.Bitmap(photo_full_path))
                    {
                        MemoryStream ms = new MemoryStream();
                        photo2.Save(ms, photo2.RawFormat);

                        string photostr = Convert.ToBase64String(ms.ToArray());

                        // Strings over 1,600,000 characters are re-encoded as JPEG with a quality
                        // that falls as the size grows.
                        if (photostr.Length > 1600000)
                        {
                            try
                            {
                                // Integer division: 2,000,000 characters gives 80 and 4,000,000
                                // gives 40; every length above the threshold gives at most 99, and
                                // a result of 0 is raised to 1 below.
                                long quality = 160000000 / photostr.Length;
                                EncoderParameters ep = new EncoderParameters(1);
                                ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality > 0 ? quality : 1);

                                ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
                                ImageCodecInfo target = null;
                                for (int i = 0; i < codecs.Length; i++)
                                {
                                    // Uses the first encoder whose MIME type is JPEG.
                                    if (codecs[i].MimeType == "image/jpeg")
                                    {
                                        target = codecs[i];
                                        break;
                                    }
                                }
                                if (target != null)
                                {
                                    ms = new MemoryStream();
                                    photo2.Save(ms, target, ep);
                                    photo = Convert.ToBase64String(ms.ToArray());
                                }
                                else
                                {
                                    error_info = "未查到图像编码协议";
                                    // With no JPEG encoder the original-format string is returned,
                                    // with a message left in error_info.
                                    photo = photostr;
                                }
                            }
                            catch (Exception ex)
                            {
                                error_info = "图像压缩出错，返回原始图像：" + ex.Message;
                                // A failed re-encode still returns the unreduced image.
                                photo = photostr;
                            }
                            finally
                            {
                                // The bitmap is released once compression is done; the enclosing
                                // using block disposes it again at its end.
                                photo2.Dispose();
                            }

                        }
                        else photo = photostr;

                    }
                    // True even when compression failed and the original was returned; error_info
                    // then carries the reason.
                    return true;
                }
                else
                {
                    // A missing file returns false with photo left as "".
                    error_info = "要获取图像（" + photo_full_path + "）不存在";
                    return false;
                }
            }
            catch (Exception ex)
            {
                error_info = "获取图像（" + photo_full_path + "）出错：" + ex.Message;
                return false;
            }
        }
        #endregion
    }


    /// <summary>
    /// 配置信息实体
    /// </summary>
    public class IniConfigModel
    {
        /// <summary>
        /// 是否保存日志
        /// </summary>
        private bool is_save_logs;
        /// <summary>
        /// 是否保存日志
        /// </summary>
        public bool IsSaveLogs
        {
            // getIniConfig sets this only from the "Y" comparison, so a model built elsewhere
            // starts with logging off.
            get { return is_save_logs; }
            set { is_save_logs = value; }
        }
        /// <summary>
        /// 待检车辆信息来源
        /// </summary>
        private int wait_car_source;
        /// <summary>
        /// 待检车辆信息来源
        /// </summary>
        public int WaitCarSource
        {
            // Filled with int.Parse from the INI, where a missing key gives 0.
            get { return wait_car_source; }
            set { wait_car_source = value; }
        }
        /// <summary>
        /// 照片保存路径
        /// </summary>
        private string outlook_photo_save_path = "";
        /// <summary>
        /// 照片保存路径
        /// </summary>
        public string OutLookPhotoSavePath
        {
            get { return outlook_photo_save_path; }
            set { outlook_photo_save_path = value; }
        }
        /// <summary>
        /// 外观检验照片总数
        /// </summary>
        private int outlook_photo_total_num;
        /// <summary>
        /// 外观检验照片总数
        /// </summary>
        public int OutLookPhotoTotalNum
        {
            get { return outlook_photo_total_num; }
            set { outlook_photo_total_num = value; }
        }
        /// <summary>
        /// 外观检验照片数组
        /// </summary>
        private string[,] outlook_photos;
        /// <summary>
        /// 外观检验照片数组
        /// </summary>
        public string[,] OutLookPhotos
        {
            // One row per photo: the first two '|' fields from the INI, then the third and fourth
            // or "1" for each that is missing; rows after a short entry are null.
            get { return outlook_photos; }
            set { outlook_photos = value; }
        }
        /// <summary>
        /// OBD设备总数
        /// </summary>
        private int obd_device_total_num;
        /// <summary>
        /// OBD设备总数
        /// </summary>
        public int OBDDevicesTotalNum
        {
            // getIniConfig reads this count from the INI, with 0 when the key is missing.
            get { return obd_device_total_num; }
            set { obd_device_total_num = value; }
        }
        /// <summary>
        /// OBD设备数组
        /// </summary>
        private string[,] obd_devices;
        /// <summary>
        /// OBD设备数组
        /// </summary>
        public string[,] OBDDevices
        {
            // getIniConfig leaves this null; only the count above is read from the INI.
            get { return obd_devices; }
            set { obd_devices = value; }
        }
        /// <summary>
        /// 是否启用转发接口
        /// </summary>
        private bool transmit_active;
        /// <summary>
        /// 是否启用转发接口
        /// </summary>
        public bool TransmitActive
        {
            get { return transmit_active; }
            set { transmit_active = value; }
        }
        /// <summary>
        /// 转发接口模式
        /// </summary>
        private string transmit_kind = "LY";
        /// <summary>
        /// 转发接口模式
        /// </summary>
        public string TransmitKind
        {
            // Starts as "LY", but getIniConfig replaces it, with "" when the key is missing.
            get { return transmit_kind; }
            set { transmit_kind = value; }
        }
        /// <summary>
        /// 转发参数1
        /// </summary>
        private string transmit_para1 = "";
        /// <summary>
        /// 转发参数1
        /// </summary>
        public string TransmitPara1
        {
            // Each forwarding parameter is the raw INI text, or "" when its key is missing.
            get { return transmit_para1; }
            set { transmit_para1 = value; }
        }
        /// <summary>
        /// 转发参数2
        /// </summary>
        private string transmit_para2 = "";
        /// <summary>
        /// 转发参数2
        /// </summary>
        public string TransmitPara2
        {
            get { return transmit_para2; }
            set { transmit_para2 = value; }
        }
        /// <summary>
        /// 转发参数3
        /// </summary>
        private string transmit_para3 = "";
        /// <summary>
        /// 转发参数3
        /// </summary>
        public string TransmitPara3
        {
            get { return transmit_para3; }
            set { transmit_para3 = value; }
        }
        /// <summary>
        /// 转发参数4
        /// </summary>
        private string transmit_para4 = "";
        /// <summary>
        /// 转发参数4
        /// </summary>
        public string TransmitPara4
        {
            get { return transmit_para4; }
            set { transmit_para4 = value; }
        }
        /// <summary>
        /// 转发参数5
        /// </summary>
        private string transmit_para5 = "";
        /// <summary>
        /// 转发参数5
        /// </summary>
        public string TransmitPara5
        {
            get { return transmit_para5; }
            set { transmit_para5 = value; }
        }
        /// <summary>
        /// 转发参数6
        /// </summary>
        private string transmit_para6 = "";
        /// <summary>
        /// 转发参数6
        /// </summary>
        public string TransmitPara6
        {
            get { return transmit_para6; }
            set { transmit_para6 = value; }
        }
        /// <summary>
        /// 转发参数7
        /// </summary>
        private string transmit_para7 = "";
        /// <summary>
        /// 转发参数7
        /// </summary>
        public string TransmitPara7
        {
            get { return transmit_para7; }
            set { transmit_para7 = value; }
        }
        /// <summary>
        /// 转发参数8
        /// </summary>
        private string transmit_para8 = "";
        /// <summary>
        /// 转发参数8
        /// </summary>
        public string TransmitPara8
        {
            get { return transmit_para8; }
            set { transmit_para8 = value; }
        }
    }

    /// <summary>
    /// 软件配置信息实体
    /// </summary>
    public class SoftConfigModel
    {
        /// <summary>
        /// Declares no settings; it carries only this empty constructor.
        /// </summary>
        public SoftConfigModel()
        { }

    }
}
