/*
 * Compiles user-written Visual Basic code into a DLL beside the application and loads it so its
 * methods can be called by name. CompileAndLoad first runs Compile, which wraps the code as the
 * body of class MyClassLinkReport2 in namespace LinkReport2, deletes the earlier DLL and compiles
 * with VBCodeProvider. LoadAssembly then loads the DLL bytes and creates one instance, and
 * launchMethod invokes public methods on it. All state is static, so only one compiled class is
 * live at a time, and Errors holds the text of the last failure.
 */
using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Reflection;

using Microsoft.VisualBasic;
using System.Linq;
namespace CommonLib.Compiler
{
    public class UniCompiler
    {

        /// <summary>
        /// When null at compile time, this defaults to the product name plus "_UserLib.dll", placed
        /// in the startup folder.
        /// </summary>
        public static string LibName { get; set; }

        static Assembly Assembly;
        private static Object _Activator;

        public static Type Type { get; set; }

        private static string _AssemblyName { get; set; }
		
        private static string _Classname  { get; set; }
        private static string _Source { get; set; }            
        /// <summary>
        /// Null after a successful compile, an empty string when the DLL is missing at load time,
        /// and otherwise the compiler or exception text.
        /// </summary>
        public static string Errors  { get; set; }
        

        public static bool CompileAndLoad(string code)
        {
            bool isCompiled = Compile(code);
            if (!isCompiled)
                return false;
            return LoadAssembly();
        }
		
        private static bool Compile(string code)
        {
			if (LibName == null)
			LibName=Application.ProductName+"_UserLib.dll";
			_Source = code;
            _AssemblyName = Path.Combine( Application.StartupPath,LibName);
            Errors = null;
            try
            {
                // The old DLL is deleted first, so LoadAssembly finds no file if compilation
                // produced none. An exception here goes to Errors, which marks the failure.
                if (File.Exists(_AssemblyName))
                    File.Delete(_AssemblyName);
                GetAssembly();
            } 
            catch (Exception e)
            {
                Errors = e.ToString();
            }

            // GetAssembly also sets Errors on compiler errors, so this one check covers both
            // thrown exceptions and failed compiles.
            return Errors == null;
        }

        private static bool LoadAssembly()
        {
            if (!File.Exists(_AssemblyName))
            {
                Errors = "";
                return false;
            }
            try
            {
                // Loading from a byte array leaves the file unlocked, so the next Compile can
                // delete and rewrite it.
                Assembly = System.Reflection.Assembly.Load(File.ReadAllBytes(_AssemblyName));
                // The type name must match the namespace and class that GetAssembly wraps around
                // the code. If the type is not found, CreateInstance throws and the catch reports
                // failure.
                Type = Assembly.GetType("LinkReport2.MyClassLinkReport2");
                _Activator = Activator.CreateInstance(Type);
                return true;
            }
            catch (Exception e)
            {
				Errors = e.ToString();
                return false;
            }
        }
       
        /// <summary>
        /// Returns a text message instead of throwing when no public method has that name. Any
        /// exception from the invoked method surfaces from Invoke. Type must already be set, which
        /// LoadAssembly does.
        /// </summary>
        public static object launchMethod( string _func, object[] arr )
        {
            MethodInfo method = Type.GetMethod(_func);
            if (method == null)
                return "method not found: " + _func;
            return method.Invoke(_Activator, arr);
        }
		
        private static Assembly GetAssembly()
        {
            var source = new List<string>();
            var sourceBuilder = new StringBuilder();

            source.Add(@"Imports System");
            source.Add(@"Imports Microsoft.VisualBasic");
            source.Add(@"Imports System.Convert");
            source.Add(@"Imports System.Math");
            source.Add(@"Namespace LinkReport2");
            _Classname = "MyClassLinkReport2";
            source.Add("Public Class " + _Classname);
            // The user's lines are copied verbatim between Public Class and End Class, so the code
            // must consist of class members such as Functions and Subs.
            StringReader reader = new StringReader(_Source);
            while (reader.Peek() >= 0)
            {
                string itm = reader.ReadLine();
                source.Add(itm);
            }
            reader.Close();
            source.Add(@"End Class");
            source.Add(@"End Namespace");

            foreach (var line in source)
            {
                sourceBuilder.Append(line);
                sourceBuilder.Append("\r\n");
            }

            var sourceCode = sourceBuilder.ToString();

            var compilerparams = new CompilerParameters();
            compilerparams.OutputAssembly = _AssemblyName;
            compilerparams.CompilerOptions = "/target:library";
            compilerparams.ReferencedAssemblies.Add("System.dll");
            compilerparams.GenerateExecutable = false;
            compilerparams.GenerateInMemory = false;
            compilerparams.IncludeDebugInformation = false;

            // Asks the provider for the v2.0 Visual Basic compiler.
            var providerOptions = new Dictionary<string, string>
            {
                { "CompilerVersion", "v2.0" }
            };
            var provider = new Microsoft.VisualBasic.VBCodeProvider(providerOptions);
            
            var compilerResult =provider.CompileAssemblyFromSource(compilerparams, new[] { sourceCode });
			
            if (compilerResult.Errors.Count > 0)
            {
                var errorString = new StringBuilder(string.Format("Code element has {0} error(s).  Line numbers are relative to Code element.", compilerResult.Errors.Count));
                foreach (CompilerError compilerError in compilerResult.Errors)
                {
                    string line;
                    if (compilerError.Line >= 1 && compilerError.Line <= source.Count)
                        line = source[compilerError.Line - 1];
                    else
                        line = "Unknown";
                    // Six wrapper lines come before the user's code.
                    errorString.AppendFormat("\r\nLine {0} '{1}' : {2} {3}", compilerError.Line - 6, line, compilerError.ErrorNumber, compilerError.ErrorText);
                }
                Errors = errorString.ToString();
                // On failure the full wrapped source is placed on the clipboard, next to the error
                // text in Errors.
                Clipboard.SetText(sourceCode);
                return null;
            }
            return System.Reflection.Assembly.Load(File.ReadAllBytes(compilerResult.PathToAssembly));
        }
    }
}
