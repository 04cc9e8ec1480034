namespace aries.Base
{
    /// <summary>
    /// Immutable value type wrapping an int id. Equality compares the int, and the hash code is the
    /// int itself, so OID works as a dictionary key.
    /// </summary>
    public struct OID
    {
        private readonly int oid;

        public OID(int oid)
        {
            this.oid = oid;
        }

        public int Oid
        {
            get
            {
                return this.oid;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is OID)
            {
                OID rhs = (OID)obj;
                return this.oid == rhs.oid;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return this.oid;
        }
    }
}
