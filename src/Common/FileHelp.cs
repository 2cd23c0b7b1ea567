/*
 * Reads and writes the program's key=value configuration file by reflection over Config's public
 * properties, and provides line-based text file helpers that the other methods build on. GetConfig
 * and WriteConfig both use Globel._ConfigFilePath with UTF-8, so they work on the same file. The
 * file helpers log failures through LogHelper.RevLog and report them as an empty list or false
 * instead of throwing. desDevTxt loads a device list from a JSON file in either of two layouts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using deviceNameCfg.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace deviceNameCfg.Common
{
    public class FileHelp
    {
        /// <summary>
        /// 获取配置文件
        /// </summary>
        /// <returns></returns>
        public static Config GetConfig()
        {
            // Starts from Config's defaults, so a missing file, a missing key or a value that
            // fails to convert leaves that property at its default.
            Config config = new Config();
            PropertyInfo[] propertys = config.GetType().GetProperties();
            var list = FileRead(Globel._ConfigFilePath, "UTF-8");

            foreach (var str in list)
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    continue;
                }
                string line = str.Trim();

                if (line[0] == '#') continue;
                try
                {
                    // Empty parts are dropped, and only lines with exactly two parts are used.
                    // "Key = 8080" trims to Key and 8080, while "Key=" or "Key=a=b" is ignored.
                    string[] line1 = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (line1.Length == 2)
                    {
                        // Keys match property names exactly, and an unknown key is skipped.
                        // Convert.ChangeType turns the text into the property's type, so a bool
                        // property accepts "True" or "false".
                        PropertyInfo info = propertys.Where(s => s.Name == line1[0].Trim()).FirstOrDefault();
                        if (info != null)
                            info.SetValue(config, Convert.ChangeType(line1[1].Trim(), info.PropertyType), null);
                    }
                }
                catch { continue; }
            }
            return config;
        }
        /// <summary>
        /// 写配置文件
        /// </summary>
        /// <returns></returns>
        public static bool WriteConfig(Config config)
        {
            // A null config returns false. Otherwise every public property is written as
            // name=value, in reflection order, replacing the whole file. Each property must be
            // non-null, because ToString is called on its value.
            if (config == null)
                return false;
            List<string> list = new List<string>();
            PropertyInfo[] propertys = config.GetType().GetProperties();
            foreach (var info in propertys)
            {
                string name = info.Name;
                string value = info.GetValue(config).ToString();
                list.Add(string.Format("{0}={1}", name, value));
            }
            return FileWrite(Globel._ConfigFilePath, "UTF-8", list);
        }
        #region 文件读写
        /// <summary>
        /// 如果文件不存在返回0行。
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static List<string> FileRead(string filePath, string character)
        {
            // A missing file gives an empty list. A read error is logged, and the lines read
            // before it are returned. character is an encoding name for Encoding.GetEncoding, such
            // as "UTF-8".
            List<string> list = new List<string>();
            StreamReader sr = null;
            try
            {
                FileInfo file = new FileInfo(filePath);
                if (file.Exists)
                {
                    sr = new StreamReader(filePath, Encoding.GetEncoding(character));
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        list.Add(line);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.RevLog("行的形式读文件失败" + e.Message);
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }

            return list;
        }

        /// <summary>
        /// 行的形式写一个文件，每次调用都用新内容替换文件原来的内容，失败返回假
        /// </summary>
        /// <returns></returns>
        public static bool FileWrite(string filePath, string character, List<string> list)
        {
            bool flag = false;
            StreamWriter sr = null;
            try
            {
                // FileMode.Create truncates an existing file, so the previous content is gone as
                // soon as the stream opens.
                FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                sr = new StreamWriter(fs, Encoding.GetEncoding(character));
                foreach (var str in list)
                {
                    sr.WriteLine(str);
                }
                flag = true;
                sr.Flush();
            }
            catch (Exception e)
            {
                LogHelper.RevLog("行的形式写文件失败" + e.Message);
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
            return flag;
        }
        public static bool FileWriteAll(string filePath, string character, string str)
        {
            bool flag = false;
            StreamWriter sr = null;
            try
            {
                // Works like FileWrite but writes str as it is, with no added line break.
                FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                sr = new StreamWriter(fs, Encoding.GetEncoding(character));
                sr.Write(str);
                flag = true;
                sr.Flush();
            }
            catch (Exception e)
            {
                LogHelper.RevLog("写文件失败" + e.Message);
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
            return flag;
        }
        /// <summary>
        /// 以指定编码追加一条记录，做日志,失败返回假
        /// </summary>
        /// <returns></returns>
        public static bool WriteLog(string path, string str, string character)
        {
            StreamWriter sr = null;
            try
            {
                // FileMode.Append creates the file if needed and writes at its end. Closing the
                // writer in finally flushes the line before true reaches the caller.
                FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write);
                sr = new StreamWriter(fs, Encoding.GetEncoding(character));
                sr.WriteLine(str);
                return true;
            }
            catch (Exception e)
            {
                LogHelper.RevLog("追加一条记录失败" + e.Message);
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
            return false;
        }
        #endregion

        //解析IC卡写入设备文件
        public static List<DeviceInfo> desDevTxt(string filePath, string charact)
        {
            // An empty or missing file joins to an empty string, which fails to parse, so an empty
            // list is returned.
            var lines = FileRead(filePath, charact);
            StringBuilder sb = new StringBuilder();
            foreach (var line in lines)
            {
                sb.Append(line);
            }

            var devList = new List<DeviceInfo>();
            try
            {
                string s = sb.ToString();
                // Text containing "DevName" anywhere is read as DeviceInfo objects by property
                // name. Otherwise each array element is read from the keys Mac, No and Name.
                if (!s.Contains("DevName"))
                {
                    var arr = JArray.Parse(s);//使用此方法把json字符串对象转换为JArray对象   
                    foreach (JToken o in arr)//遍历一个JArray对象 
                    {
                        JObject lin = o as JObject;
                        DeviceInfo dev = new DeviceInfo();
                        dev.Mac = JsonUtils.GetStrJsvalue2(lin, "Mac");
                        dev.DevNo = JsonUtils.GetIntJsvalue(lin, "No");
                        dev.DevName = JsonUtils.GetStrJsvalue2(lin, "Name");
                        devList.Add(dev);
                    }
                }
                else
                {
                    devList = JsonConvert.DeserializeObject<List<DeviceInfo>>(s);
                }

            }
            catch (Exception e)
            {
                LogHelper.RevLog("解析设备文件失败" + e.Message);
                return devList;
            }

            return devList;
        }
    }
}
