/*
 * Holds a call's target object and argument array, plus an optional remembered first string
 * argument and parameter-order text. FromArgObjectList copies the arguments into a new array; for
 * null or empty input the array stays null and size reports 0.
 */
using System.Text;
using conf = aries.control.AppConfig;

namespace aries.Base
{
    public class Parameter
    {
        private object _this;
        private readonly object[] param;
        private string firstStrArg;
        private string paramOrder;

        internal static Parameter FromArgObjectList(object thisObject, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                Parameter empty = new Parameter(0);
                empty._this = thisObject;
                return empty;
            }
            Parameter p = new Parameter(args.Length);
            for (int i = 0; i < args.Length; i++)
            {
                p.param[i] = args[i];
            }
            p._this = thisObject;
            return p;
        }

        /// <summary>
        /// A length of zero or less leaves param null, so get, set and setFirstString then throw
        /// NullReferenceException.
        /// </summary>
        public Parameter(int len)
        {
            if (len <= 0)
            {
                return;
            }
            param = new object[len];
        }

        public int size()
        {
            if (param != null)
            {
                return param.Length;
            }
            return 0;
        }

        public object getThis()
        {
            return _this;
        }

        public void setThis(object _this)
        {
            this._this = _this;
        }

        /// <summary>
        /// Returns the internal array itself, or null, so changes made through it show up in this
        /// Parameter.
        /// </summary>
        public object[] getValues()
        {
            return param;
        }

        public object get(int idx)
        {
            return param[idx];
        }

        public string getFirstString()
        {
            return firstStrArg;
        }

        /// <summary>
        /// Puts s into slot idx and also keeps it separately so getFirstString can return it.
        /// </summary>
        public void setFirstString(int idx, string s)
        {
            firstStrArg = s;
            param[idx] = s;
        }

        public string getParamOrder()
        {
            return paramOrder;
        }

        public void setParamOrder(string paramOrder)
        {
            this.paramOrder = paramOrder;
        }

        public void set(int idx, object v)
        {
            param[idx] = v;
        }

        /// <summary>
        /// Example: arguments 1, null and "a" render as (1,null,a), and a null array renders ().
        /// </summary>
        public override string ToString()
        {
            if (param == null)
            {
                return "()";
            }
            StringBuilder strb = new StringBuilder("(");
            for (int i = 0; i < param.Length; i++)
            {
                if (i > 0)
                {
                    strb.Append(",");
                }
                if (param[i] == null)
                {
                    strb.Append("null");
                }
                else
                {
                    strb.Append(param[i]);
                }
            }
            strb.Append(")");
            return strb.ToString();
        }
    }
}
