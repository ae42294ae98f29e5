/*
 * Thin wrapper over LitJson.JsonMapper under the same name; its static constructor registers the
 * conversions before the first ToObject or ToJson call.
 */
using System;
using LitJson;

namespace BlueStickyNote
{
    /// <summary>
    /// Json用変換ツール
    /// </summary>
    public class JsonMapper
    {
        static JsonMapper()
        {
            // Floats are written as doubles, and JSON doubles or ints are converted when the
            // target type is float or long.
            LitJson.JsonMapper.RegisterExporter<float>((obj, writer) => writer.Write(Convert.ToDouble(obj)));
            LitJson.JsonMapper.RegisterImporter<double, float>(input => Convert.ToSingle(input));
            LitJson.JsonMapper.RegisterImporter<int, long>(input => Convert.ToInt64(input));
        }

        public static T ToObject<T>(string json)
        {
            return LitJson.JsonMapper.ToObject<T>(json);
        }
        public static string ToJson(object obj)
        {
            return LitJson.JsonMapper.ToJson(obj);
        }
    }
}
