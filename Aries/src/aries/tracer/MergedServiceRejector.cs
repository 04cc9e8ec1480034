/*
 * Combines service rejectors with a logical OR: the first rejector that returns true ends the loop
 * with true and later ones are not called, while a null or empty list rejects nothing.
 */
using AriesAspNetCoreProxy;

namespace aries.tracer
{
    public class MergedServiceRejector
    {
        private MergedServiceRejector()
        {
        }

        public static bool reject(AspNetCoreServiceHttpContext serviceContext, params IServiceRejector[] rejectors)
        {
            if (rejectors == null)
            {
                return false;
            }

            foreach (IServiceRejector rejector in rejectors)
            {
                if (rejector.reject(serviceContext))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
