/*
 * Tests for IOHelper, which loads Config/AppConfig.ini under a start path and then saves logs and
 * outlook photos below that path. Each test gets a new temporary start path, because xUnit creates
 * a class instance per test. Create writes the ini before constructing the helper, and Dispose
 * deletes the whole directory. Log tests find their files by today's date and the current hour, so
 * they follow the clock. The compression test polls for work that finishes after SaveLog returns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using IOControl;
using Xunit;

namespace evsaRa.Tests
{
    /// <summary>
    /// IOHelper 按 InitInterface 的方式创建：IOHelper(start_path)，start_path 为测试自己的目录（含 Config/AppConfig.ini）
    /// </summary>
    public class IOHelperTests : IDisposable
    {
        /// <summary>
        /// Ends with a directory separator because every path below is built by plain string
        /// concatenation.
        /// </summary>
        string start_path = Path.Combine(Path.GetTempPath(), "evsaRa.IOHelperTests." + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            // Recursive delete. Every test creates the directory, either through Create or
            // directly.
            Directory.Delete(start_path, true);
        }

        IOHelper Create(string ini)
        {
            Directory.CreateDirectory(start_path + "Config");
            File.WriteAllText(start_path + "Config/AppConfig.ini", ini);
            return new IOHelper(start_path);
        }

        string LogFolder(string kind)
        {
            // Expected log layout: Logs/today as yyyy-MM-dd/kind/.
            return start_path + "Logs/" + DateTime.Now.ToString("yyyy-MM-dd") + "/" + kind + "/";
        }

        [Fact]
        public void ReadsSettings()
        {
            // Photo entries are code|description|flag|flag. Photo 2 gives only two parts and is
            // expected with both flags as 1, while photo 1 keeps its explicit 1|0.
            IOHelper io_control = Create("[软件配置]\n是否保存日志=Y\n待检车辆信息来源=1\n[外检照片配置]\n保存路径=/照片\n照片总数=2\n照片1=0111|左前方|1|0\n照片2=0112|右后方\n[转发接口配置]\n启用接口转发=Y\n");
            Assert.True(io_control.IOStatus, io_control.ErrorInfo);
            IniConfigModel configs = io_control.InterfaceConfigs;
            Assert.True(configs.IsSaveLogs);
            Assert.Equal(1, configs.WaitCarSource);
            Assert.Equal("/照片", configs.OutLookPhotoSavePath);
            Assert.Equal(new string[,] { { "0111", "左前方", "1", "0" }, { "0112", "右后方", "1", "1" } }, configs.OutLookPhotos);
            Assert.True(configs.TransmitActive);
        }

        [Fact]
        public void WithoutSettingsFileIsNotReady()
        {
            Directory.CreateDirectory(start_path);
            // With no ini the helper is not ready, and SaveLog refuses to write.
            IOHelper io_control = new IOHelper(start_path);
            Assert.False(io_control.IOStatus);
            Assert.False(io_control.SaveLog(1, "无配置"));
        }

        [Fact]
        public void SavesEachLogKind()
        {
            IOHelper io_control = Create("[软件配置]\n是否保存日志=Y\n");
            string hour = DateTime.Now.ToString("HH");
            // Log kinds 0 to 4 map in order to these folder and prefix pairs. Each file is prefix
            // + two-digit hour + ".log", and kind 5 is refused.
            string[,] kinds = { { "CallLog", "calling_" }, { "RunLog", "running_" }, { "DBLog", "db_" }, { "InterfaceLog", "interface_" }, { "OtherLog", "others_" } };
            for (int i = 0; i < 5; i++)
            {
                Assert.True(io_control.SaveLog(i, "日志" + i));
                Assert.Contains("日志" + i, File.ReadAllText(LogFolder(kinds[i, 0]) + kinds[i, 1] + hour + ".log"));
            }
            Assert.False(io_control.SaveLog(5, "未知"));
        }

        [Fact]
        public void SavesNoLogWhenTurnedOff()
        {
            IOHelper io_control = Create("[软件配置]\n是否保存日志=N\n");
            // With logging turned off, SaveLog still reports success but creates no folder.
            Assert.True(io_control.SaveLog(1, "不保存"));
            Assert.False(Directory.Exists(LogFolder("RunLog")));
        }

        [Fact]
        public void CompressesEarlierCallLogsHourly()
        {
            DateTime begin = DateTime.Now.AddSeconds(-1);
            // The stored compress time is set two hours back. The previous hour's file is (hour +
            // 23) % 24, so hour 00 gives 23. SaveLog(0) is then expected to gzip that file to
            // .zip, delete the .log, write the current hour's log and store a new time not earlier
            // than begin.
            IOHelper io_control = Create("[软件配置]\n是否保存日志=Y\nCompressCallFileTime=" + begin.AddHours(-2).ToString() + "\n");
            string earlier = LogFolder("CallLog") + "calling_" + ((begin.Hour + 23) % 24).ToString("00");
            Directory.CreateDirectory(LogFolder("CallLog"));
            File.WriteAllText(earlier + ".log", "上一小时的调用日志");

            Assert.True(io_control.SaveLog(0, "调用"));
            // Polls up to 100 times at 50 ms for the old log to vanish, then waits 200 ms more
            // before opening the archive.
            for (int i = 0; i < 100 && File.Exists(earlier + ".log"); i++) Thread.Sleep(50);
            Thread.Sleep(200);

            Assert.False(File.Exists(earlier + ".log"));
            using (GZipStream unzip = new GZipStream(File.OpenRead(earlier + ".zip"), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(unzip))
                Assert.Equal("上一小时的调用日志", reader.ReadToEnd());
            Assert.True(File.Exists(LogFolder("CallLog") + "calling_" + DateTime.Now.ToString("HH") + ".log"));
            string ini = File.ReadAllText(start_path + "Config/AppConfig.ini");
            // Reads the stored time back from the ini text. 21 is the length of
            // "CompressCallFileTime=", and the value ends at the next newline.
            DateTime compress_time = DateTime.Parse(ini.Substring(ini.IndexOf("CompressCallFileTime=") + 21).Split('\n')[0]);
            Assert.True(compress_time >= begin, ini);
        }

        [Fact]
        public void SavedPhotoIsReadBack()
        {
            // The photo save path points inside the temporary directory. The returned full path is
            // read back as Base64 and decoded to check the image size.
            IOHelper io_control = Create("[外检照片配置]\n保存路径=" + start_path + "照片\n");
            string full_path_name;
            Assert.True(io_control.SaveWjPhoto("JY1_1_0111.jpg", TestPhoto.Base64(), out full_path_name), io_control.ErrorInfo);
            Assert.StartsWith(start_path + "照片", full_path_name);
            Assert.True(File.Exists(full_path_name));

            string photo;
            Assert.True(io_control.GetWjPhoto(full_path_name, out photo), io_control.ErrorInfo);
            using (Image image = Image.FromStream(new MemoryStream(Convert.FromBase64String(photo))))
                Assert.Equal(new Size(16, 12), image.Size);
        }
    }

    static class TestPhoto
    {
        public static string Base64()
        {
            // Encodes a blank 16 × 12 bitmap as JPEG and returns it as Base64. Callers check only
            // the size after a round trip.
            using (Bitmap bitmap = new Bitmap(16, 12))
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Jpeg);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
