/*
 * Steps through long values with two calls: a has-more test and a fetch of the next value.
 */
namespace aries.util
{
    public interface LongEnumeration
    {
        bool hasMoreLong();

        long nextLong();
    }
}
