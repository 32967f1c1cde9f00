/*
 * Tests runtime VB compilation through UniCompiler, JScript expressions through JEval and the
 * formula evaluator Eval with caller-supplied IFunc implementations. Sum and Half get their
 * arguments as an object array and parse each one with the invariant culture, and the formulas
 * call them by their class names. UniCompiler keeps its compiled code, LibName and last Errors in
 * static members, so each CompileAndLoad replaces the previous result and tests restore what they
 * change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using CommonLib.Compiler;
using CommonLib.util.eval;
using Xunit;

namespace CommonLib.Tests
{
    public class Sum : IFunc
    {
        public object getVal(object o)
        {
            double s = 0;
            // Each argument is parsed from its text with the invariant culture; Sum(1,2) gives
            // 3.0.
            foreach (object a in (object[])o) s += double.Parse(a.ToString(), CultureInfo.InvariantCulture);
            return s;
        }
    }

    public class Half : IFunc
    {
        public object getVal(object o)
        {
            // Uses only the first argument: Half(5) gives 2.5.
            return double.Parse(((object[])o)[0].ToString(), CultureInfo.InvariantCulture) / 2;
        }
    }

    public class ScriptTests
    {
        static readonly List<IFunc> funcs = new List<IFunc> { new Sum(), new Half() };

        [Fact]
        public void VbCodeIsCompiledAndCalled()
        {
            // Errors is passed as the assertion message so a failure shows the compiler output;
            // the bare function compiles and is found by name.
            Assert.True(UniCompiler.CompileAndLoad("Public Function Add(a As Integer, b As Integer) As Integer\r\nReturn a + b\r\nEnd Function"), UniCompiler.Errors);
            Assert.Equal(5, UniCompiler.launchMethod("Add", new object[] { 2, 3 }));
            // An unknown method name returns a message string rather than throwing.
            Assert.Equal("method not found: Sub", UniCompiler.launchMethod("Sub", new object[0]));
            // Compiling again replaces Add, which now multiplies: 2 * 3 gives 6.
            Assert.True(UniCompiler.CompileAndLoad("Public Function Add(a As Integer, b As Integer) As Integer\r\nReturn a * b\r\nEnd Function"), UniCompiler.Errors);
            Assert.Equal(6, UniCompiler.launchMethod("Add", new object[] { 2, 3 }));
        }

        [Fact]
        public void VbErrorNamesTheUsersLine()
        {
            Assert.False(UniCompiler.CompileAndLoad("Public Function Add(a As Integer) As Integer\r\nReturn a + y\r\nEnd Function"));
            Assert.Contains("Line 2 'Return a + y'", UniCompiler.Errors);
            // compiles, but its constructor throws when loaded
            Assert.False(UniCompiler.CompileAndLoad("Public Sub New()\r\nThrow New System.Exception(\"no load\")\r\nEnd Sub"));
            Assert.Contains("no load", UniCompiler.Errors);
            // an error without a place: the output file cannot be written
            UniCompiler.LibName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "x.dll");
            try
            {
                Assert.False(UniCompiler.CompileAndLoad("Public Function One() As Integer\r\nReturn 1\r\nEnd Function"));
                Assert.Contains("BC2012", UniCompiler.Errors);
            }
            finally { UniCompiler.LibName = null; }
            // a compiler that cannot be started is an error with its text
            string path = Environment.GetEnvironmentVariable("PATH");
            // With PATH set to the temp folder the compiler cannot be started, and Errors still
            // gets text.
            Environment.SetEnvironmentVariable("PATH", Path.GetTempPath());
            try
            {
                Assert.False(UniCompiler.CompileAndLoad("Public Function One() As Integer\r\nReturn 1\r\nEnd Function"));
                Assert.False(string.IsNullOrEmpty(UniCompiler.Errors));
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }

        [Fact]
        public void JScriptExpression()
        {
            // Results come back as objects: 1+2*3 gives the double 7, and bad syntax gives null
            // rather than throwing.
            Assert.Equal(7.0, JEval.Eval("1+2*3"));
            Assert.Equal("ab", JEval.Eval("'a'+'b'"));
            Assert.Null(JEval.Eval("1+*"));
        }

        [Fact]
        public void FormulaWithCallerFunctions()
        {
            Assert.Equal("6", Eval.CalculateExpression("Sum(1,2)+3", funcs));
            Assert.Equal("9", Eval.CalculateExpression("(1+2)*3", funcs));
            // Calls nest: Half(4) is 2, then Sum(2,1) is 3.
            Assert.Equal("3", Eval.CalculateExpression("Sum(Half(4),1)", funcs));
            var e = Assert.Throws<Exception>(() => Eval.CalculateExpression("Nope(1)+1", funcs));
            Assert.Equal("Не найдена функция по имени: Nope", e.Message);
            // A parenthesis inside quotes is text, not grouping.
            Assert.Equal("a(bc", Eval.CalculateExpression("'a(b' + 'c'", funcs));
            // A leading minus and a minus right after an operator are read as the sign of the
            // number.
            Assert.Equal("-2", Eval.CalculateExpression("-5+3", funcs));
            Assert.Equal("-6", Eval.CalculateExpression("3*-2", funcs));
            Assert.Equal("0", Eval.CalculateExpression("(1+2)-3", funcs));
            // an operand that is no number and no quoted text is not run as script
            Assert.StartsWith("Недопустимый операнд", Assert.Throws<Exception>(() => Eval.CalculateExpression("2*Math.PI", funcs)).Message);
        }

        [Fact]
        public void FormulaUnderRussianCulture()
        {
            // Under ru-RU, whose decimal separator is a comma, results still use a point:
            // Half(5)+1 gives "3.5".
            Culture.Run("ru-RU", () =>
            {
                Assert.Equal("3.5", Eval.CalculateExpression("Half(5)+1", funcs));
                Assert.Equal("6", Eval.CalculateExpression("Sum(1,2)+3", funcs));
                Assert.Equal("2.5", Eval.CalculateExpression("Half(5)", funcs));
            });
        }
    }
}
