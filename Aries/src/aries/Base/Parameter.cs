/*
 * Holds the receiver object and the positional argument array of a call. It also keeps an optional
 * first string argument and a parameter-order string set by callers. A length of zero or less
 * leaves no array, so size reports 0 while get and set throw. ToString renders the arguments as
 * "(a,b,null)".
 */
using System.Text;

namespace aries.Base
{
    public class Parameter
    {
        /// <summary>
        /// The receiver. It is kept even when there are no arguments.
        /// </summary>
        private object _this;

        /// <summary>
        /// array
        /// </summary>
        private readonly object[] param;

        /// <summary>
        /// Set only through setFirstString, which also writes the same string into its slot.
        /// </summary>
        private string firstStrArg;

        private string paramOrder;

        /// <summary>
        /// Empty or null args give an empty parameter that still keeps the receiver.
        /// </summary>
        internal static Parameter FromArgObjectList(object thisObject, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                Parameter empty = new Parameter(0);
                empty._this = thisObject;
                return empty;
            }

            // Copies the element references into a new array, so replacing a slot later does not
            // change the caller's array.
            Parameter param = new Parameter(args.Length);
            for (int i = 0; i < args.Length; i++)
            {
                param.param[i] = args[i];
            }

            param._this = thisObject;
            return param;
        }

        public Parameter(int len)
        {
            // Leaves param null: size returns 0, getValues returns null, and get and set throw
            // NullReferenceException.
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
        /// Returns the internal array itself, so writes to it change this Parameter.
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
        /// idx must lie within size, or the array write throws after firstStrArg has already
        /// changed.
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

        public override string ToString()
        {
            if (param == null)
                return "()";

            StringBuilder b = new StringBuilder("(");

            int idx = 0;

            for (int i = 0; i < param.Length; i++)
            {
                // A comma goes before every argument except the first. Arguments 1, null and "a"
                // give "(1,null,a)".
                if (idx++ > 0)
                {
                    b.Append(",");
                }
                if (param[i] == null)
                {
                    b.Append("null");
                }
                else
                {
                    b.Append(param[i]);
                }
            }

            b.Append(")");

            return b.ToString();
        }
    }
}
