/*
 * Wraps the indented, type-tagged JSON serializer so callers always get a string, turning any
 * exception into a message with its text.
 */
using System;

namespace Evrolor.OnlineConsultant.Common
{
    public static class SafeJsonSerializer
    {
        public  static string Serialize(object obj)
        {
            try
            {
                return JsonSerializer.Serialize(obj);
            }
            catch (System.Exception e)
            {
                return string.Format("Newtonsoft.Json.JsonConvert exception: {0}", e.Message);
            }
        }
    }
}
