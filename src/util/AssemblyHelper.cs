/*
 * Finds types in an assembly that implement an interface, or that are a given class or derive from
 * it, and hands each one to a callback. The callback returns false to stop the scan. The
 * loadSomeTypes overloads build on processTypes2 to collect every match into a list, optionally
 * leaving out abstract types.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CommonLib.util
{
    public class AssemblyHelper
    {
        public static void processTypes(Assembly asm, Type interfaceType, Func<Type, bool> act)
        {
            var typesInAsm = asm.GetTypes();
            foreach (var tp in typesInAsm) {
                // GetInterface(string) matches by simple name, so an interface with the same name
                // in another namespace also matches.
                if (tp.GetInterface(interfaceType.Name) == null) continue;
                bool bNext = act.Invoke(tp);
                if (!bNext) return;
            }
        }
        /// <summary>
        /// Используется при нахождении классов-наследников, где в качестве первого параметра задается класс (в т.ч абстрактный)
        /// </summary>
        public static void processTypes2(Assembly asm, Type interfaceType, Func<Type, bool> act)
        {
            var typesInAsm = asm.GetTypes();
            foreach (var tp in typesInAsm) {
                // The search type itself counts as a match. IsSubclassOf does not match interface
                // implementations.
                if (!(tp == interfaceType || tp.IsSubclassOf(interfaceType))) continue;
                bool bNext = act.Invoke(tp);
                if (!bNext) return;
            }
        }

        public static List<Type> loadSomeTypes(Type tpBase, Type tpSearch)
        {
            // Abstract types are included by default.
            return loadSomeTypes(tpBase, tpSearch, true);
        }

        /// <summary>
        /// Ищет типы, которые применяются для всех классов, указанного сборки
        /// </summary>
        public static List<Type> loadSomeTypes(Type tpBase, Type tpSearch, bool andAbstract)
        {
            // The search runs only in the assembly that declares tpBase.
            var asm = tpBase.Assembly;
            return loadSomeTypes(asm, tpSearch, andAbstract);
        }

        public static List<Type> loadSomeTypes(Assembly a, Type tpSearch, bool andAbstract)
        {
            List<Type> res = new List<Type>();
            processTypes2(a, tpSearch, (t) => {
                if (andAbstract || !t.IsAbstract)
                    res.Add(t);
                // Always returns true, so every matching type is collected.
                return true;
            });
            return res;
        }

    }
}
