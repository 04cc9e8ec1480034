/*
 * Maps an upper-case resource type name to its byte code with an exact, case-sensitive match.
 * "DLL" gives 13, "dll" gives 0, and any unknown name or null also gives 0.
 */
using System;

namespace aries.core
{
    public class DeployResourceTypeDefNames {
    	public static byte getName(String value) {
    	    switch (value) {
                case "CLASS": return 1;
                case "INTERFACE": return 2;
                case "JAR": return 3;
                case "JSP": return 4;
                case "XML": return 5;
                case "DIRECTORY": return 6;
                case "JS": return 7;
                case "WAR": return 8;
                case "JAVA": return 9;
                case "CSS": return 10;
                case "ASPX": return 11;
                case "CSHTML": return 12;
                case "DLL": return 13;
                case "CONFIG": return 14;
                // NOT_COLLECT uses 20, so 15 to 19 have no name.
                case "NOT_COLLECT": return 20;
                default: return 0;
            }
    	}
    }
}
