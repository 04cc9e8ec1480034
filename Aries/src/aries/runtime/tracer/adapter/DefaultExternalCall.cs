/*
 * Default external-call naming. Names come from selected parameters through order, or from a
 * string return value. Appended parts are joined with "+". Errors produce no text, and the call
 * type is always NONE.
 */
using System;
using System.Security;
using System.Security.Permissions;
using System.Text;

using aries.Base;
using aries.net;
using aries.util;
using aries.extension;

using aries.core;

namespace aries.runtime.tracer.adapter
{
    public class DefaultExternalCall : IAdapterExternalCall
    {
        public String getName(String classMethod, Parameter param)
        {
            return order(classMethod, param);
        }

        public String changeNameByParameter(String classMethod, Parameter param)
        {
            return order(classMethod, param);
        }

        public String changeNameByReturn(String classMethod, Object rtn)
        {
            // Only a string return replaces the name; any other value or null keeps classMethod.
            if (rtn != null && rtn is String)
            {
                return (String)rtn;
            }
            return classMethod;
        }

        public String appendName(String name, String append)
        {
            return name + "+" + append;
        }

        public String appendNameByParameter(String name, String append, Parameter param)
        {
            return name + "+" + order(append, param);
        }

        public String appendNameByReturn(String name, String append, Object returnValue)
        {
            // A null return value concatenates as empty, giving "name+".
            return name + "+" + ((returnValue != null) ? returnValue.ToString() : null);
        }

        public String catchError(Object rtn, Object stat, Exception thr)
        {
            return null;
        }
        
        public RemoteCallTypeDef getType(String classMethod, Parameter param)
        {
            return RemoteCallTypeDef.NONE;
        }

        /// <summary>
        /// getParamOrder is a comma-separated list of 1-based indexes. Each positive index is
        /// decremented, so "0" and "1" both select the first parameter. The values are joined with
        /// "+": order "2,1" over ("a","b") gives "b+a". Without an order, the first string
        /// parameter is used; without a parameter, classMethod is returned. Any exception while
        /// building is logged, and classMethod is returned.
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
