/*
 * Small helpers over Newtonsoft.Json. One checks by brace count whether a string looks like a JSON
 * object. The others read one property of a JObject as text or as an int, giving null or −1 when
 * the property is missing or of another token type.
 */
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace deviceNameCfg.Common
{
    public class JsonUtils
    {



        /// <summary>
        /// 检测是否为json字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsJsonStr(string str)
        {

            // Only counts braces; their order and the rest of the syntax are not checked, so "}{"
            // passes. A null str throws here, outside the try.
            if (!str.Contains("{"))
                return false;
            int leftNum;
            int rightNum;
            try
            {
                leftNum = Regex.Matches(str, "{").Count;
                rightNum = Regex.Matches(str, "}").Count;
                return leftNum == rightNum;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <param name="job"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public static string GetStrJsvalue2(JObject job, string field)
        {

            string value = null;
            JProperty p = job.Property(field);
            if (p != null && p.Value != null)
            {
                value = p.Value.ToString();

            }
            return value;
        }

        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <param name="job"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public static string GetStrJsvalue(JObject job, string field)
        {

            string value = null;
            JProperty p = job.Property(field);
            // Only string tokens are returned. GetStrJsvalue2 instead returns any token's
            // ToString, so there an object comes back as JSON text.
            if (p != null && p.Value != null && p.Value.Type == JTokenType.String)
            {
                value = p.Value.ToString();

            }
            return value;
        }

        /// <summary>
        /// 获取整型
        /// </summary>
        /// <param name="job"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public static int GetIntJsvalue(JObject job, string field)
        {
            int value = -1;
            JProperty p = job.Property(field);
            if (p != null && p.Value != null && p.Value.Type == JTokenType.Integer)
            {
                // An integer too large for int makes TryParse fail and set value to 0, so the
                // result is 0 rather than −1.
                int.TryParse(p.Value.ToString(), out value);
            }
            return value;
        }

    }
}
