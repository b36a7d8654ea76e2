/*
 * Member counts and member names of an enum, for sizing tables and filling pickers.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
    public static class Enumeration
    {
        public static int Length<T>() where T : Enum
        {
            return Enum.GetNames(typeof(T)).Length;
        }

        public static List<string> GetEnumList<T>() where T : Enum
        {
            return new List<string>(Enum.GetNames(typeof(T)));
        }
    }
}
