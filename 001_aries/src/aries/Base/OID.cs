/*
 * Value type wrapping a 32-bit object id whose equality and hash code are the raw integer, so OIDs
 * with equal values match as dictionary keys.
 */
namespace aries.Base
{
    public struct OID
    {
        private readonly int oid;

        public OID(int oid)
        {
            this.oid = oid;
        }

        public int Oid
        {
            get { return oid; }
        }

        public override bool Equals(object obj)
        {
            if (obj is OID)
            {
                OID o = (OID)obj;
                return oid == o.oid;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return oid;
        }
    }
}
