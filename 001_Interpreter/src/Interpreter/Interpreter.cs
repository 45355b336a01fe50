/*
 * Hosts an IronPython engine inside Revit. The constructor builds one engine and one shared scope,
 * adds the add-in's lib folder to the module path, loads the Revit API assemblies and publishes
 * the Revit application and document objects as builtins. It then runs scripts/init.py and throws
 * if that file is missing or fails. Afterwards ExecuteScript runs whole files and ExecuteStatement
 * runs interactive input against that same scope, so names defined by init.py, earlier runs or
 * SetVariable stay visible. Each run sends stdout and stderr into a fresh buffer and returns its
 * text and status in an ExecutionResult.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Interpreter
{

	public class Interpreter
	{
		private readonly ScriptEngine engine;
		private readonly ScriptScope scope;

		public Interpreter(
			Application application, UIApplication uiApplication,
			Document document, UIDocument uiDocument
			)
		{
			engine = Python.CreateEngine();
			if (engine == null)
			{
				throw new Exception("Failed to initialize script engine");
			}

			scope = engine.CreateScope();
			if (scope == null)
			{
				throw new Exception("Failed to initialize script scope");
			}

			string dll = Assembly.GetExecutingAssembly().Location;
			string dir = Path.GetDirectoryName(dll);

			dynamic sys = Python.GetSysModule(engine);
			string lib = Path.Combine(dir, "lib");
			// Appended, so the lib folder is searched after the engine's existing path entries.
			sys.path.append(lib);

			// Lets scripts import the Autodesk.Revit.DB and Autodesk.Revit.UI namespaces without
			// adding assembly references themselves.
			engine.Runtime.LoadAssembly(typeof(Document).Assembly);
			engine.Runtime.LoadAssembly(typeof(TaskDialog).Assembly);

			ScriptScope builtin = Python.GetBuiltinModule(engine);

			// Set on the builtin module rather than the scope, so these names also resolve inside
			// modules that scripts import, not only at the script's top level.
			builtin.SetVariable("__revit_app__", application);
			builtin.SetVariable("__revit_ui_app__", uiApplication);

			builtin.SetVariable("__revit_doc__", document);
			builtin.SetVariable("__revit_ui_doc__", uiDocument);
			builtin.SetVariable("__revit_addon_dir__", dir);
			builtin.SetVariable("__revit_version__", application.VersionNumber);

			string scripts = Path.Combine(dir, "scripts");
			string initpath = Path.Combine(scripts, "init.py");
			string init = GetInitScript(initpath);
			if (init == null)
			{
				throw new Exception("Missing init script");
			}

			// Runs in the shared scope, so whatever init.py defines is available to every later
			// script and statement.
			ExecutionResult result = ExecuteScript(init);
			if (!result.Ok)
			{
				throw new Exception("Failed to excute init script: " + result.Exception);
			}
		}

		public void SetVariable(string name, object value)
		{
			scope.SetVariable(name, value);
		}

		public object GetVariable(string name)
		{
			return scope.GetVariable(name);
		}

		public ExecutionResult ExecuteScript(string source)
		{
			// File kind compiles the text as a complete module, unlike the interactive kind used
			// by ExecuteStatement.
			ScriptSource script = engine.CreateScriptSourceFromString(source, SourceCodeKind.File);
			ErrorReporter reporter = new ErrorReporter();
			// A null result means the reporter collected syntax errors, and the script is never
			// executed.
			CompiledCode compiled = script.Compile(reporter);
			using (MemoryStream stream = new MemoryStream())
			{
				// Both streams share one buffer, so printed output and error text appear
				// interleaved in the order they were written.
				engine.Runtime.IO.SetOutput(stream, Encoding.UTF8);
				engine.Runtime.IO.SetErrorOutput(stream, Encoding.UTF8);

				if (compiled == null)
				{
					return new ExecutionResult
					{
						Ok = false,
						CompilationErrors = reporter.Errors
					};
				}

				bool ok = true;
				try
				{
					script.Execute(scope);
				}
				catch (IronPython.Runtime.Exceptions.SystemExitException e)
				{
					// sys.exit keeps the output; only exit status 0 is a success
					ok = e.GetExitCode(out _) == 0;
				}
				catch (Exception e)
				{
					// Formats the exception as a Python traceback; ExecuteStatement uses the .NET
					// ToString form instead.
					ExceptionOperations ops = engine.GetService<ExceptionOperations>();
					string error = ops.FormatException(e);

					// Read out the current contents of the stream
					stream.Position = 0;
					using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
					{
						return new ExecutionResult
						{
							Ok = false,
							Exception = error,
							Output = reader.ReadToEnd()
						};
					}
				}

				// Read out the current contents of the stream
				stream.Position = 0;
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
				{
					return new ExecutionResult
					{
						Ok = ok,
						Output = reader.ReadToEnd()
					};
				}
			}
		}


		public ExecutionResult ExecuteStatement(string source)
		{
			// Compiles the text as console-style input rather than as a complete module.
			ScriptSource script = engine.CreateScriptSourceFromString(source, SourceCodeKind.InteractiveCode);
			ErrorReporter reporter = new ErrorReporter();
			CompiledCode compiled = script.Compile(reporter);
			using (MemoryStream stream = new MemoryStream())
			{
				engine.Runtime.IO.SetOutput(stream, Encoding.UTF8);
				engine.Runtime.IO.SetErrorOutput(stream, Encoding.UTF8);

				if (compiled == null)
				{
					return new ExecutionResult
					{
						Ok = false,
						CompilationErrors = reporter.Errors
					};
				}

				bool ok = true;
				try
				{
					script.Execute(scope);
				}
				catch (IronPython.Runtime.Exceptions.SystemExitException e)
				{
					// sys.exit keeps the output; only exit status 0 is a success
					ok = e.GetExitCode(out _) == 0;
				}
				catch (Exception e)
				{
					// Read out the current contents of the stream
					stream.Position = 0;

					using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
					{
						return new ExecutionResult
						{
							Ok = false,
							Exception = e.ToString(),
							Output = reader.ReadToEnd()
						};
					}
				}

				// Read out the current contents of the stream
				stream.Position = 0;
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
				{
					return new ExecutionResult
					{
						Ok = ok,
						Output = reader.ReadToEnd()
					};
				}
			}
		}

		/// <summary>
		/// Returns null instead of throwing when the file is absent; the constructor turns that
		/// into its own exception.
		/// </summary>
		private static string GetInitScript(string path)
		{
			if (File.Exists(path))
			{
				using (StreamReader file = File.OpenText(path))
				{
					return file.ReadToEnd();
				}
			}

			return null;
		}
	}

	/// <summary>
	/// Compile failures set Ok false and fill CompilationErrors with Output left null. Runtime
	/// exceptions fill Exception and Output. Otherwise only Ok and Output are set.
	/// </summary>
	public class ExecutionResult
	{
		public bool Ok;
		public string Output;
		public List<string> CompilationErrors;
		public string Exception;
	}

	internal class ErrorReporter : ErrorListener
	{
		public List<string> Errors = new List<string>();
		public override void ErrorReported(ScriptSource source, string message, SourceSpan span,
			int errorCode, Severity severity)
		{
			Errors.Add($"{message} (line {span.Start.Line})");
		}
	}
}
