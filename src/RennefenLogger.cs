/*
 * Static logger that appends time-stamped, level-tagged lines to a file in the application's logs
 * folder, encoded in code page 1251. Each level method drops the message when AlertLevel is above
 * its threshold, and otherwise calls writeLine. writeLine opens the file on demand, writes and
 * flushes, and keeps a rolling copy of recent text in logBuilder. It closes the writer once the
 * file reaches MAX_LOG_LEN, and the next write reopens it through createNewLogFile, which first
 * moves an oversized file to a dated backup name. Warnings can also be gathered and drained with
 * getUnseenWarnings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace CommonLib
{
	public class RennefenLogger
	{
		public const int TRACE = 1 ;
		public const int DEBUG = 2 ;
		public const int INFO = 3 ;
		public const int WARN = 4 ;
		/// <summary>
		/// WARN and ERROR share the value 4, so one AlertLevel setting shows or hides both
		/// together.
		/// </summary>
		public const int ERROR =4 ;
		public const int FATAL = 5 ;
		
		public static int MAX_LOG_LEN = 10485760; //10 Mb = 1024  * 1024 * 10
		/// <summary>
		/// At the default INFO level, trace and debug messages are dropped.
		/// </summary>
		public static int AlertLevel = INFO;
		public static Encoding encoding = Encoding.GetEncoding(1251);
		public static string logFileName = "courier.log";
		public static StreamWriter logfile = null;
		public static StringBuilder logBuilder = new StringBuilder();
		public static bool unseenWarningsFlag = false;
		/// <summary>
		/// warn gathers messages into unseenWarningsBuilder only while this is true and the caller
		/// also asks for it.
		/// </summary>
		public static bool collectUnseenWarnings = false;
		public static StringBuilder unseenWarningsBuilder = new StringBuilder();
		/// <summary>
		/// Extra folder placed between the startup path and "logs"; empty means none.
		/// </summary>
		public static string dirExtra = "";
		public static string full_fn;
		public static string getDateTime()
		{
			return "["+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff")+"]";
		}
		

		/// <summary>
		/// If the log file cannot be opened, the message is dropped silently. Writes, rotation and
		/// ReCreate are serialized: they hold one lock on the class.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected static void writeLine(string alertLevel, string msg)
		{

		    try
		    {

		        if (logfile == null) logfile = createNewLogFile();

		    }
		    catch (Exception)
		    {

		        //ничего не делаем
		    }

		    if (logfile == null)
                //Если не прошла создание писателя (logfile), то выходим
		        return;
			string str = getDateTime() + "[" + alertLevel + "]" + msg;
			lock (logfile )
			{
				logfile.WriteLine(str);
				logBuilder.AppendLine(str);
			    // Once the buffer passes 102400 characters, its oldest 51200 are removed, so it
			    // keeps roughly the last 50 to 100 KB of text.
			    if (logBuilder.Length > 102400) 
                    logBuilder.Remove(0,51200);

				logfile.Flush();
			}

		    // Checked after every write: when the file has reached MAX_LOG_LEN or no longer
		    // exists, ReCreate closes the writer, and the next writeLine opens the file afresh.
		    string fn = getFullFileName();
			if(File.Exists(fn))
			{
				FileInfo fi = new FileInfo(getFullFileName());
				if(fi.Length>=MAX_LOG_LEN)
					ReCreate();
			}
			else ReCreate();
		}

		public static string getUnseenWarnings()
		{
			unseenWarningsFlag = false;
			string res = unseenWarningsBuilder.ToString();
			unseenWarningsBuilder.Length=0;
			return res;
		}

		public static string getFullFileName()
		{
			string extrapath="";
			// For example, dirExtra "x" gives StartupPath\x\logs\courier.log on Windows.
			if (dirExtra != "") extrapath=dirExtra+Path.DirectorySeparatorChar;

			string path2 = Application.StartupPath+Path.DirectorySeparatorChar+extrapath+"logs"+Path.DirectorySeparatorChar;
			
			string fn = Path.Combine(path2, logFileName);

			return fn;
		}
        
        private static StreamWriter createNewLogFile()
		{
		
			full_fn = getFullFileName();
			string dir = Path.GetDirectoryName(full_fn);
			if(!Directory.Exists(dir))
				Directory.CreateDirectory(dir);

			string fn = full_fn;

			if (File.Exists(fn))
			{
				FileInfo fi = new FileInfo(fn);
				// Only a file larger than MAX_LOG_LEN is moved aside, under "log-backup-" plus the
				// current date, as made free by FileUtils.findFreeName. When the move fails,
				// writing continues in the same file.
				if(fi.Length >MAX_LOG_LEN )
				{
                    char separator = Path.DirectorySeparatorChar;

				string fn2 =
                    // 1. Имя каталога:
                    dir + 
                    // 2. Слеш
                    separator  +
                    // 3. Слово log-backup
                    "log-backup-" +
                    // 3. Дата
                    DateTime.Now.ToString("yyyy-MM-dd")
                    // 2. Расширение .log
                    + ".log" ;

				    fn2 = FileUtils.findFreeName(fn2);
				    try
				    {
				        File.Move(fn, fn2);
				    }
				    catch { }
				}
			}
			// The file is opened in append mode, so existing lines are kept.
			logfile=new StreamWriter(fn,true,encoding);
			return logfile;
			
		}
		
		public static void trace( string msg)
		{
			if(AlertLevel>TRACE)
				return;
			writeLine( "TRACE", msg );
		}

		public static void debug( string msg)
		{
			if(AlertLevel>DEBUG)
				return;
			writeLine( "DEBUG", msg );
		}
		
		public static void info( string msg)
		{
			if(AlertLevel>INFO)
				return;
			writeLine( "INFO", msg );
		}
		
		public static void clientinfo( string msg)
		{
			if(AlertLevel>INFO)
				return;
			writeLine( "CLIENT", msg );
		}

		public static void serverinfo( string msg)
		{
			if(AlertLevel>INFO)
				return;
			writeLine( "SERVER", msg );
		}

		/// <summary>
		/// The message is written to the file when the level allows it, and gathered for the UI
		/// only when both addToUnseenWarnings and collectUnseenWarnings are true.
		/// </summary>
		public static void warn( string msg,  bool addToUnseenWarnings )
		{
			if(AlertLevel>WARN)
				return;
			writeLine( "WARN", msg ) ;
			if (addToUnseenWarnings&&collectUnseenWarnings)
			{
				unseenWarningsBuilder.AppendLine(msg);
				unseenWarningsFlag = true;
			}
		}
		
		public static void warn( string msg )
		{
			warn(msg,true);
		}
		
		public static void error( string msg )
		{
			if(AlertLevel>ERROR)
				return;
			writeLine( "ERROR", msg );
		}
		
		/// <summary>
		/// Lists at most 10 frames, then a line giving the total frame count. Line and column
		/// appear only when they are greater than 0. If anything throws, it falls back to the
		/// exception's own StackTrace.
		/// </summary>
		public static string getStackTrace(Exception ex)
		{
			StringBuilder str = new StringBuilder();
			try
			{
			StackTrace st = new StackTrace(ex,true);
			StackFrame[] stackFrames = st.GetFrames();   // get method calls (frames)
			int limit = 0; 
			foreach (StackFrame stackFrame in stackFrames)
			{
			    limit++;
			    if (limit > 10)
			    {
			        str.AppendLine("...и так далее (всего " + stackFrames.Length + ")");
			        break;
			    }
			    MethodBase methodBase = stackFrame.GetMethod();  // get method info
				str.Append("в "+methodBase.DeclaringType.ToString()+"."+methodBase.Name);
				try
				{
					if(stackFrame.GetFileLineNumber()>0)
						str.Append(" стр."+stackFrame.GetFileLineNumber());
					if(stackFrame.GetFileColumnNumber()>0)
						str.Append(":"+stackFrame.GetFileColumnNumber());
				}
				catch
				{}

			
				str.AppendLine();
			}
			}
			catch
			{
				return ex.StackTrace;
			}
			return str.ToString();
		}
		
		public static void error( string msg , Exception ex)
		{
			if(AlertLevel>ERROR)
				return;
			// The outer exception uses the shortened trace, and each inner exception is logged as
			// its own ERROR entry.
			writeLine( "ERROR", msg+"\r\n"+ex.Message+"\r\n"+getStackTrace(ex) );
			Exception e = ex.InnerException;
			while(e!=null)
			{
				writeLine( "ERROR", "Внутренняя ошибка: "+e.Message+"\r\nв "+e.Source+"\r\n"+getStackTrace(e) );
				e = e.InnerException;
			}
		}
		
		public static void fatal( string msg )
		{
			if(AlertLevel>FATAL)
				return;
			writeLine( "FATAL", msg );
		}
		
		public static void fatal( string msg , Exception ex)
		{
			if(AlertLevel>FATAL)
				return;
			// Unlike error, fatal logs the raw StackTrace of each exception.
			writeLine( "FATAL", msg+"\r\n"+ex.Message+"\r\n"+ex.StackTrace );
			Exception e = ex.InnerException;
			while(e!=null)
			{
				writeLine( "FATAL", "Внутренняя ошибка: "+e.Message+"\r\nв "+e.Source+"\r\n"+e.StackTrace );
				e = e.InnerException;
			}
		}
		
		/// <summary>
		/// Synchronized on the type, like writeLine, so closing never interleaves with a write. It
		/// only closes and clears the writer; the file itself stays in place.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void ReCreate()
		{
			{
				if(logfile != null)
				{
					logfile.Flush();
					logfile.Close();
					logfile = null;
				}
			}
		}
		
		static private string getNewName()
		{
			return "log_" + Guid.NewGuid().ToString().Replace("-","") + ".log";
		}
	}
}
