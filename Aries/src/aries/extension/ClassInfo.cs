/*
 * Holds a node type code, a name, a superclass name and a list of interface names, and prints as
 * "NodeType: Name".
 */
using System.Collections.Generic;

namespace aries.@extension {
    /// <summary>
    /// Token Infomation
    /// </summary>
    public class ClassInfo {
        public byte NodeType;
        public string Name;

        private List<string> _interfaces;
        public string SuperClassName;
        /// <summary>
        /// The list is created on first read, so callers can add interface names without a null
        /// check.
        /// </summary>
        public List<string> Interfaces {
            get {
                if (_interfaces == null) {
                    _interfaces = new List<string>();
                }
                return _interfaces;
            }
        }

        public override string ToString() {
            return $"{NodeType}: {Name}";
        }
    }
}
