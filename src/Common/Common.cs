/*
 * Static helpers for a lenient integer conversion and for writing a message to the current HTTP
 * response.
 */
using System.Web;

namespace EvreTix.Common
{
    public static class DataConverter
    {
        // 转为整数，空值或非数字为 0
        public static int CLng(object value)
        {
            int i;
            // "12" gives 12, while "12.5", "abc", null and DBNull give 0.
            return value != null && int.TryParse(value.ToString(), out i) ? i : 0;
        }
    }
    public static class function
    {
        // 输出信息并结束响应
        public static void WriteErrMsg(string msg)
        {
            HttpContext.Current.Response.Write(msg);
            HttpContext.Current.Response.End();
        }
    }
}
