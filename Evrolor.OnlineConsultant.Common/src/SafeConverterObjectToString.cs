/*
 * Converts any object to a string without throwing: null becomes the text null, and if ToString
 * throws, the result names the type and exception message.
 */
using System;

namespace Evrolor.OnlineConsultant.Common
{
    public static class SafeConverterObjectToString
    {
        public  static string ToString(object obj)
        {
            try
            {
                return (obj ?? "null").ToString();
            }
            catch (System.Exception e)
            {
                return string.Format("{0}.ToString() execution exception: {1}", obj.GetType(), e.Message);
            }
        }
    }
}
