/*
 * Copies every entry of one dictionary into another; Dictionary.Add throws if a key already
 * exists.
 */
using System.Collections.Generic;

namespace aries.@extension {

    public static class Extension {
        public static void AddRange(this Dictionary<string, bool> to, Dictionary<string, bool> from) {
            foreach(var v in from) {
                to.Add(v.Key, v.Value);
            }
        }
    }
}
