/*
 * Default service naming. For HTTP, the name is the request URL's LocalPath, which has no query
 * string: "/app/page.aspx?x=1" gives "/app/page.aspx". Other names come from selected parameters
 * through order, or from a string return value, with appended parts joined by "+".
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Text;

using aries.Base;
using aries.net;
using aries.util;
using aries.extension;

using System.Web;

namespace aries.runtime.tracer.adapter
{
    public class DefaultServiceName : IAdapterServiceName
    {
        public string getHttpServiceName(Object @request)
        {
            // Only System.Web.HttpRequest is recognised. Any other request object, including null,
            // yields null.
            HttpRequest httpRequest = @request as HttpRequest;
            if (httpRequest != null)
            {
                return httpRequest.Url.LocalPath;
            }

            return null;
        }

        public string getServiceName(String classMethod, Parameter args)
        {
            return order(classMethod, args);
        }

        public String changeServiceName(String classMethod, Parameter args)
        {
            return order(classMethod, args);
        }

        /// <summary>
        /// A string return value becomes the service name; anything else keeps classMethod.
        /// </summary>
        public String changeServiceName(String classMethod, Object rtn)
        {
            if (rtn != null && rtn is String)
            {
                return (String)rtn;
            }
            return classMethod;
        }

        public String appendServiceName(String name, String append)
        {
            return name + "+" + append;
        }

        public String appendServiceName(String name, String append, Parameter param)
        {
            return name + "+" + order(append, param);
        }

        public String appendServiceName(String name, String append, Object returnValue)
        {
            // A null return value concatenates as empty, giving "name+".
            return name + "+" + ((returnValue != null) ? returnValue.ToString() : null);
        }

        /// <summary>
        /// Positive entries in the comma-separated order are treated as 1-based and decremented,
        /// and "0" also selects the first parameter. Order "1,3" over ("x","y","z") gives "x+z".
        /// With no order, the first string parameter is used; with no parameter, or after a logged
        /// exception, classMethod is returned.
        /// </summary>
        protected String order(String classMethod, Parameter param)
        {
            try
            {
                if (param != null)
                {
                    if (param.getParamOrder() != null)
                    {
                        StringBuilder buffer = new StringBuilder();
                        String[] part = StringUtils.cut(param.getParamOrder(), ",");
                        int index = 0;
                        for (int i = 0, l = part.Length; i < l; i++)
                        {
                            index = part[i].ToInt32();
                            if (index > 0)
                            {
                                index--;
                            }
                            buffer.Append(param.get(index));
                            if (i < l - 1)
                            {
                                buffer.Append("+");
                            }
                        }
                        return buffer.ToString();
                    }
                    else if (param.getFirstString() != null)
                    {
                        return param.getFirstString();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.error("COM004", e.ToString());
                return classMethod;
            }

            return classMethod;
        }
    }
}
