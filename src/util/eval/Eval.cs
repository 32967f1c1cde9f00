/*
 * Evaluates text formulas that mix numbers, single-quoted strings, arithmetic operators,
 * parenthesised groups, comma-separated lists and named function calls. getFormulaSegments splits
 * a formula into operand segments plus a string of operator signs, and calculateExpression
 * evaluates each segment recursively. A call such as Name(a,b) is resolved by finding the IFunc in
 * the supplied list whose runtime type name equals Name. computeResults joins operands with their
 * signs and hands the expression to the JScript engine after checking that every operand is a
 * number or a quoted literal.
 */
using Microsoft.JScript;
using Microsoft.JScript.Vsa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CommonLib.util.eval
{
    public class Eval
    {
        public static string CalculateExpression(string stringForEval, List<IFunc> listFuncs)
        {
            // "(" inside a quoted literal stays hidden as &rbraket; until the whole result is ready
            return calculateExpression(stringForEval, listFuncs).Replace("&rbraket;", "(");
        }

        /// <summary>
        /// Example: "2*(3+4)" splits into "2" and "(3+4)" with sign "*". "(3+4)" has no name before
        /// its bracket, so its inner "3+4" is evaluated to "7" and returned, and computeResults
        /// then evaluates "2*7" to "14".
        /// </summary>
        private static string calculateExpression(string stringForEval, List<IFunc> listFuncs)
        {
            string sgns = "";
            List<string> list = getFormulaSegments(stringForEval, out sgns);

            string s = "";
            // A single segment is not split further here; it is either a plain operand or one
            // bracketed group handled below.
            if (list.Count > 1)
            {
                List<string> listS = new List<string>();

                for (int i = 0; i < list.Count; i++) listS.Add(calculateExpression(list[i], listFuncs));
                s = computeResults(listS, sgns);
            }
            else
            {
                s = stringForEval;
            }

            // Only the first bracket is examined; text before it, if any, is taken as a function
            // name.
            int ind = s.IndexOf("(");
            if (ind != -1)
            {
                string preFunctionName = s.Substring(0, ind).Trim();
                if (preFunctionName.Length > 0)
                {
                    checkIsFunctionExists(preFunctionName);
                }

                string nested = getInnerParameters(s, ind);
                // The inner text is evaluated again only when it holds operators or brackets, so
                // "1,2" reaches the function unchanged while "1+1,2" becomes "2,2" first.
                if (nested.Contains("(") || nested.Contains("+") || nested.Contains("-") || nested.Contains("/") || nested.Contains("*"))
                {
                    nested = calculateExpression(nested, listFuncs);
                }

                if (preFunctionName.Length > 0)
                {
                    /* Parsing income params */
                    object[] pars = null;
                    // Empty brackets, as in "Now()", call the function with a null parameter
                    // array.
                    if (nested.Length > 0)
                    {
                        pars = getParametersFromComma(nested, preFunctionName);
                    }

                    object finalRet = getFinalValue(listFuncs, preFunctionName, pars);

                    // Numeric results are written with '.' and then passed through computeResults,
                    // so they go through the operand check and the engine once more before being
                    // returned.
                    if (finalRet is double || finalRet is float)
                    {
                        string forRet = finalRet.ToString();
                        forRet = forRet.Replace(",", ".");
                        return computeResults(forRet);
                    }
                    else if (finalRet is string || finalRet is DateTime)
                    {
                        return processResultString(finalRet);
                    }
                    else
                    {
                        return finalRet.ToString();
                    }
                }
                else return nested;
            }
            else
            {
                return s;
            }
        }        

        #region Func

        /// <summary>
        /// Each parameter arrives as the raw text between commas, with spaces kept, e.g. "1, 2"
        /// gives "1" and " 2".
        /// </summary>
        private static object[] getParametersFromComma(string paramChain, string funcName)
        {
            string[] sa = paramChain.Split(',');

            return sa;
        }

        /// <summary>
        /// Takes the first function whose runtime type's simple name matches fname exactly,
        /// including case, and throws when none matches.
        /// </summary>
        private static object getFinalValue(List<IFunc> listFuncs, string fname, object[] pars)
        {
            IFunc funcObj = null;
            foreach (IFunc f in listFuncs)
            {
                if (f.GetType().Name == fname)
                {
                    funcObj = f;
                    break;
                }
            }

            if (funcObj == null) throw new Exception("Не найдена функция по имени: " + fname);

            object finalRet = funcObj.getVal(pars);

            return finalRet;
        }

        #endregion

        #region Private
        private static string processResultString(object result)
        {
            return result.ToString();
        }

        private static void checkIsFunctionExists(string funcName)
        {
        }
        #endregion

        #region Private static
        /// <summary>
        /// Replaces the operator at position i with a space, e.g. "3+4" at i = 1 becomes "3 4", so
        /// the caller can cut the string at i and keep scanning after the sign.
        /// </summary>
        private static string killSign(string stringPrimary, int i)
        {
            string part1 = stringPrimary.Substring(0, i);
            string part2 = stringPrimary.Substring(i + 1);

            return part1 + " " + part2;
        }

        private static string computeResults(string s)
        {
            return computeResults(new List<string>() { s }, "");
        }

        /// <summary>
        /// Needs at least one operand, and needs signs whenever there is more than one operand.
        /// Without a comma the signs are interleaved with the operands, so operand count must be
        /// sign count plus one.
        /// </summary>
        private static string computeResults(List<string> list, string signs)
        {
            if (list.Count == 0) throw new Exception("computeResults: список операндов пуст!");
            if (list.Count > 1 && signs.Trim().Length == 0) throw new Exception("computeResults: не задан набор операций!");

            /* BRANCH **/
            if (signs.Contains(","))
            {
                // Each comma-separated run of signs takes one more operand than it has signs. For
                // example, operands "1","2","3" with signs "+," give groups "1+2" and "3", which
                // evaluate to "3,3".
                string[] sarr = signs.Split(',');
                List<string> listNested;
                string stretch;
                int start = 0;
                string results = "";

                for (int i = 0; i < sarr.Length; i++)
                {
                    listNested = new List<string>();
                    stretch = sarr[i];
                    for (int j = 0; j < stretch.Length + 1; j++)
                    {
                        listNested.Add(list[start]);
                        start++;
                    }

                    results += computeResults(listNested, stretch) + ",";
                }

                return results.TrimEnd(',');
            }
            else
            {
                /* Make exrpress and Eval it */
                string expr = list[0];
                /* Multply signs */
                for (int i = 0; i < signs.Length; i++)
                {
                    // Sign i joins operand i and operand i + 1, e.g. ["1","2","3"] with "+*"
                    // builds "1+2*3", and the engine applies its usual precedence.
                    expr += signs[i] + list[i + 1];
                }
                /* Only number and string literals go to the engine, never script text */
                foreach (string operand in list)
                    if (!Regex.IsMatch(operand.Trim(), @"^(-?(\d+\.?\d*|\.\d+)(e[+-]?\d+)?|'[^'\\]*')$", RegexOptions.IgnoreCase))
                        throw new Exception("Недопустимый операнд: " + operand);
                /* Eval */
                object o = Microsoft.JScript.Eval.JScriptEvaluate(expr, VsaEngine.CreateEngine());

                /* Get result */
                if (o is double || o is float)
                {
                    // A culture that writes decimals with a comma would give "2,5"; it is turned
                    // into "2.5" so the result can be parsed again as an operand.
                    string c = o.ToString();
                    c = c.Replace(",", ".");
                    return c;
                }
                else return o.ToString();
            }
        }

        /// <summary>
        /// Scans left to right and, at each operator, quote or bracket, moves the text before it
        /// into the list, removes the consumed part and restarts from position 0. Operators go into
        /// sgns in order, one character each, with ',' counted among them. The result lists
        /// operands in formula order, so "a+b*c" gives three operands and "+*".
        /// </summary>
        public static List<string> getFormulaSegments(string stringPrimary, out string sgns)
        {
            sgns = "";
            stringPrimary = stringPrimary.Trim();

            List<string> list = new List<string>();

            int i = 0;

            while (true)
            {
                // The end of the string flushes whatever text is left as the last operand, and
                // blank remainders are dropped.
                if (i == stringPrimary.Length)
                {
                    if (stringPrimary.Trim().Length > 0) list.Add(stringPrimary.Trim());
                    break;
                }

                // A quoted literal becomes one operand with its quotes kept and any "(" inside
                // masked, so bracket handling ignores it. An unclosed quote makes IndexOf return
                // -1 and the Substring call throw.
                if (stringPrimary[i] == '\'')
                {
                    string stemp = stringPrimary.Substring(i + 1);
                    int ind = stemp.IndexOf('\'');
                    string str = stemp.Substring(0, ind);
                    str = str.Replace("(", "&rbraket;");

                    list.Add("'" + str + "'");
                    stringPrimary = stringPrimary.Substring(ind + i + 2);
                    i = 0;
                }
                else if (stringPrimary[i] == '(')
                {

                    // The text before the bracket is kept as a function name. The depth count
                    // skips nested pairs, so "f(a(b),c)" yields the single operand "f(a(b),c)".
                    string startString = stringPrimary.Substring(0, i).Trim();
                    int ind = i;

                    int brCnt = 0;
                    int end = ind;
                    for (int j = ind + 1; j < stringPrimary.Length; j++)
                    {
                        if (brCnt <= 0 && stringPrimary[j].Equals(')'))
                        {
                            end = j - ind - 1;
                            break;
                        }

                        if (stringPrimary[j].Equals('(')) brCnt++;
                        if (stringPrimary[j].Equals(')')) brCnt--;
                    }

                    string nesteds = stringPrimary.Substring(ind + 1, end).Trim();

                    list.Add(startString + "(" + nesteds + ")");

                    // Cuts the string just past the matching ")" so scanning resumes after the
                    // whole group.
                    stringPrimary = stringPrimary.Substring(end + i + 2);
                    i = 0;
                }
                else if (stringPrimary[i] == '+')
                {
                    string part = stringPrimary.Substring(0, i).Trim();
                    if (part.Length > 0) list.Add(part);
                    sgns += "+";

                    // After killSign the remainder starts at the blanked sign, whose space is
                    // trimmed later.
                    stringPrimary = killSign(stringPrimary, i);
                    stringPrimary = stringPrimary.Substring(i);
                    i = 0;
                }
                else if (stringPrimary[i] == '*')
                {
                    string part = stringPrimary.Substring(0, i).Trim();
                    if (part.Length > 0) list.Add(part.Trim());
                    sgns += "*";

                    stringPrimary = killSign(stringPrimary, i);
                    stringPrimary = stringPrimary.Substring(i);
                    i = 0;
                }
                else if (stringPrimary[i] == '-' && (list.Count > sgns.Length || stringPrimary.Substring(0, i).Trim().Length > 0))
                {
                    // A minus counts as an operator only when an operand is pending or text
                    // precedes it. A leading minus, or one right after another operator, stays in
                    // the operand, so "3*-2" gives "3" and "-2" with sign "*".
                    string part = stringPrimary.Substring(0, i).Trim();
                    if (part.Length > 0) list.Add(part.Trim());
                    sgns += "-";

                    stringPrimary = killSign(stringPrimary, i);
                    stringPrimary = stringPrimary.Substring(i);
                    i = 0;
                }
                else if (stringPrimary[i] == ',')
                {
                    // Commas are recorded as signs so that computeResults can cut the operand list
                    // into groups.
                    string part = stringPrimary.Substring(0, i).Trim();
                    if (part.Length > 0) list.Add(part.Trim());
                    sgns += ",";

                    stringPrimary = killSign(stringPrimary, i);
                    stringPrimary = stringPrimary.Substring(i);
                    i = 0;
                }
                else if (stringPrimary[i] == '/')
                {
                    string part = stringPrimary.Substring(0, i).Trim();
                    if (part.Length > 0) list.Add(part.Trim());
                    sgns += "/";

                    stringPrimary = killSign(stringPrimary, i);
                    stringPrimary = stringPrimary.Substring(i);
                    i = 0;
                }
                else i++;
            }

            return list;

        }

        /// <summary>
        /// Returns the trimmed text between the bracket at bracketStart and its matching ")", e.g.
        /// "f(a(b), c)" with bracketStart 1 gives "a(b), c".
        /// </summary>
        private static string getInnerParameters(string sum, int bracketStart)
        {
            int brackets = 0;
            int end = bracketStart;
            string c;
            for (int i = bracketStart + 1; i < sum.Length; i++)
            {
                c = sum[i].ToString();
                if (brackets <= 0 && c.Equals(")"))
                {
                    end = i - bracketStart - 1;
                    break;
                }

                if (c.Equals("(")) brackets++;
                if (c.Equals(")")) brackets--;
            }

            string nestedString = sum.Substring(bracketStart + 1, end).Trim();
            return nestedString;
        }
        #endregion
    }
}
