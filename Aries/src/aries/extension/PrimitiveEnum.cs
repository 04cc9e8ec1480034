/*
 * Wraps an Enum value so it converts implicitly to and from Enum and to every integer primitive.
 * Each numeric conversion goes through Convert and the enum's IConvertible. An underlying value
 * that does not fit the target throws OverflowException, for example 300 to byte or -1 to uint.
 */
using System;

namespace aries.extension
{
    public class PrimitiveEnum
    {
        private Enum _enum;

        public PrimitiveEnum(Enum _enum)
        {
            this._enum = _enum;
        }

        public Enum Enum
        {
            get
            {
                return this._enum;
            }
        }

        #region implicit operator

        /// <summary>
        /// Any enum value becomes a wrapper implicitly, so methods taking PrimitiveEnum accept enum
        /// arguments directly.
        /// </summary>
        public static implicit operator PrimitiveEnum(Enum _enum)
        {
            return new PrimitiveEnum(_enum);
        }

        public static implicit operator Enum(PrimitiveEnum primitiveEnum)
        {
            return primitiveEnum.Enum;
        }

        /// <summary>
        /// A null wrapper throws NullReferenceException here and in every operator below; a wrapper
        /// holding a null Enum converts to 0.
        /// </summary>
        public static implicit operator byte(PrimitiveEnum primitiveEnum)
        {
            return System.Convert.ToByte(primitiveEnum.Enum);
        }

        public static implicit operator sbyte(PrimitiveEnum primitiveEnum)
        {
            return System.Convert.ToSByte(primitiveEnum.Enum);
        }

        public static implicit operator short(PrimitiveEnum primitiveEnum)
        {
            return System.Convert.ToInt16(primitiveEnum.Enum);
        }

        public static implicit operator ushort(PrimitiveEnum primitiveEnum)
        {
            return System.Convert.ToUInt16(primitiveEnum.Enum);
        }

        public static implicit operator int(PrimitiveEnum primitiveEnum)
        {
            return System.Convert.ToInt32(primitiveEnum.Enum);
        }

        public static implicit operator uint(PrimitiveEnum primitiveEnum)
        {
            return System.Convert.ToUInt32(primitiveEnum.Enum);
        }

        public static implicit operator long(PrimitiveEnum primitiveEnum)
        {
            return System.Convert.ToInt64(primitiveEnum.Enum);
        }

        public static implicit operator ulong(PrimitiveEnum primitiveEnum)
        {
            return System.Convert.ToUInt64(primitiveEnum.Enum);
        }

        #endregion
    }
}
