/*
 * Evaluates a JScript code string with a new engine on each call and returns its value, or null
 * when evaluation throws.
 */
using System;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;


namespace CommonLib.Compiler
{
    public class JEval
    {
        public static object Eval(string code)
        {
            try
            {
                return Microsoft.JScript.Eval.JScriptEvaluate(code, VsaEngine.CreateEngine());
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
