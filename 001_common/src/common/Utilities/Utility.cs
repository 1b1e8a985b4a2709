/*
 * General helpers: running an external program and collecting its output, describing an object's
 * public properties through reflection over its class hierarchy, pinging a host, showing a folder
 * picker and stripping characters from file names. ExecuteProgram drives a Process with redirected
 * streams and turns failures into ExecuteProgramException or its timeout subclass, carrying the
 * captured stdout and stderr. Once the process has started, it also tries in a finally block to
 * make sure the process is gone.
 */
using common.ServicePort;
using common.ServicePort.common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Path = System.IO.Path;

namespace common.Utilities
{
    public static class Utility
    {
        private static readonly Logger Log = new Logger("Utility");

        public class ExecuteProgramException : Exception
        {
            /// <summary>
            /// ExitCode is filled in by ExecuteProgram's catch block when the process has exited;
            /// StdOut and StdErr hold the output collected before the failure.
            /// </summary>
            public int? ExitCode { get; set; }
            public string StdOut { get; set; }
            public string StdErr { get; set; }

            public ExecuteProgramException(string message) : base(message)
            {
            }
            public ExecuteProgramException(Exception innerException, string messageFormat, params object[] args) : base(messageFormat.SafeStringFormat(args), innerException)
            {
            }
        }

        /// <summary>
        /// Thrown when the program does not exit within the timeout, or when its stdout
        /// end-of-stream is not seen in time after exit.
        /// </summary>
        public class ExecuteProgramTimeoutException : ExecuteProgramException
        {
            public ExecuteProgramTimeoutException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Runs fileName with arguments, waits up to timeout and returns all non-empty stdout
        /// lines, each ended by a newline. Fails on a timeout, a nonzero exit code, or any stderr
        /// output unless allowWriteToStdErr is set.
        /// </summary>
        public static string ExecuteProgram(string fileName, string arguments, TimeSpan timeout, bool allowWriteToStdErr= false)
        {
            StringBuilder stdOut = new StringBuilder();
            StringBuilder err = new StringBuilder();

            Process process = null;
            bool processStarted = false;

            // Checked before the try block, so a missing file surfaces as FileNotFoundException
            // with the full path instead of being wrapped.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(Path.GetFullPath(fileName));
            }
            string processName = Path.GetFileNameWithoutExtension(fileName);

            try
            {
                AutoResetEvent lastOutputReceived = new AutoResetEvent(false);
                process = new Process
                {
                    StartInfo = new ProcessStartInfo(fileName, arguments)
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardError = true,
                        RedirectStandardOutput = true
                    }
                };
                // Output is logged under the program name without extension, e.g. "tool" for
                // "bin/tool.exe".
                Logger logger = new Logger(processName);
                logger.LogInfo("Executing {0} {1}", fileName, arguments);
                process.OutputDataReceived += (object sender, DataReceivedEventArgs e) =>
                {
                    // Empty lines are neither logged nor kept; a null Data marks the end of
                    // redirected stdout, which the wait after exit depends on.
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        logger.LogDebug(e.Data);
                        stdOut.AppendLine(e.Data);
                    }
                    else if (e.Data == null)
                    {
                        // see https://docs.microsoft.com/en-us/dotnet/api/system.diagnostics.process.begincomponentoutputread?view=netstandard-2.0#System_Diagnostics_Process_BeginOutputReadLine
                        lastOutputReceived.Set();
                    }
                };
                process.ErrorDataReceived += (object sender, DataReceivedEventArgs e) =>
                {
                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        logger.LogWarning(e.Data);
                        err.AppendLine(e.Data);
                    }
                };

                if (!process.Start())
                {
                    throw new Exception("Failed to start {0} {1}".SafeStringFormat(fileName, arguments));
                }
                // Set only after a successful start, so the finally block never touches a process
                // that did not run.
                processStarted = true;
                logger.LogInfo(string.Format("Started process `{0}` with PID={1}", processName, process.Id));
                // Reading both streams asynchronously keeps a program with a lot of output from
                // blocking on a full pipe while WaitForExit runs.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // The timeout is converted to whole milliseconds, e.g. TimeSpan.FromSeconds(30)
                // gives 30000.
                bool processExited = process.WaitForExit((int)timeout.TotalMilliseconds);

                // Exit alone does not mean all output has been delivered, so up to 4 more seconds
                // are allowed for the stdout end-of-stream signal.
                if (processExited 
                    && !lastOutputReceived.WaitOne(TimeSpan.FromSeconds(4)))
                {
                    throw new ExecuteProgramTimeoutException("stdout lastOutputReceived event never received!")
                    {
                        StdOut = stdOut.ToString(),
                        StdErr = err.ToString(),
                    };
                }

                // A still-running process yields ExecuteProgramTimeoutException even when stderr
                // was also written.
                if ((err.Length > 0 && !allowWriteToStdErr) 
                    || !processExited)
                {
                    string message = $"{fileName} failure:";
                    if (!processExited)
                    {
                        message +=$"Timed out waiting {timeout} ";
                    }
                    if (err.Length > 0)
                    {
                        message +=$"Program wrote to stderr:\n{err}";
                    }
                    Log.Log(eLogLevel.Error, message);
                    if (processExited)
                    {
                        throw new ExecuteProgramException(message)
                        {
                            StdOut = stdOut.ToString(),
                            StdErr = err.ToString(),
                        };
                    }
                    else
                    {
                        throw new ExecuteProgramTimeoutException(message)
                        {
                            StdOut = stdOut.ToString(),
                            StdErr = err.ToString(),
                        };
                    }
                }

                logger.LogDebug("Exited with {0}", process.ExitCode); // see discussion  in https://docs.microsoft.com/en-us/dotnet/api/system.diagnostics.process.waitforexit?view=netcore-2.1#System_Diagnostics_Process_WaitForExit_System_Int32_
                // Exit codes are checked only after the stderr and timeout checks pass, so a
                // program that wrote to stderr and returned 1 is reported for its stderr output.
                if (process.ExitCode != 0)
                {
                    throw new ExecuteProgramException("Exitcode {0} from '{1} {2}'".SafeStringFormat(process.ExitCode, fileName, arguments))
                    {
                        StdOut = stdOut.ToString(),
                        StdErr = err.ToString(),
                    };
                }
            }
            catch (ExecuteProgramException current)
            {
                // Rethrows the same exception after attaching the exit code, when the process has
                // finished and none was set yet.
                if (process != null && process.HasExited)
                {
                    // Make sure it has the exit code
                    if (!current.ExitCode.HasValue)
                    {
                        current.ExitCode = process.ExitCode;
                    }
                }
                throw;
            }
            catch (Exception e)
            {
                // Any other failure, such as Start returning false, is wrapped so that callers
                // only need to catch ExecuteProgramException.
                throw new ExecuteProgramException(e, "Error '{0}' executing  {1} {2}", e.Message, fileName, arguments)
                {
                    StdOut = stdOut.ToString(),
                    StdErr = err.ToString(),
                };
            }

            finally
            {
                // Make sure nothing is running
                if (processStarted)
                {
                    Log.LogDebug($"Ensuring process with PID={process.Id} and ProcessName={processName} is stopped");
                    // Refresh discards cached process information, so HasExited reflects the
                    // current state.
                    process.Refresh();
                    if (!process.HasExited)
                    {
                        Log.LogWarning("Process {0} still execution - attempting Kill", fileName);
                    }
                    try
                    {
                        // Logs every process sharing the program name, which can include other
                        // instances not started here.
                        Process.GetProcessesByName(processName).LogProcessInformation(Log);
                        // GetProcessById throws ArgumentException when no process with that id is
                        // running, which is the expected path; a process that is found is killed.
                        Process stillRunning = Process.GetProcessById(process.Id);
                        Log.LogWarning($"Process still present {stillRunning} - even though HasExited={process.HasExited}");
                        stillRunning.Kill();
                    }
                    catch (ArgumentException)
                    {
                        Log.LogDebug($"Process {process.Id} is no longer running... :-)");
                    }
                }
            }

            return stdOut.ToString();
        }

        /// <summary>
        /// Prints properties of the given instance as a pretty string
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetStringFromProperties(this object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            var properties = GetProperties(obj);

            if (properties == null)
            {
                return obj.ToString();
            }

            // Properties whose value is null are skipped; the rest are joined as "Name: value",
            // e.g. "Id: 3, Name: foo".
            return string.Join(", ", properties
                .Where(prop => prop?.GetValue(obj) != null)
                .Select(prop =>
                {
                    // Collections chosen by ShouldPrintAsList print one element per line between
                    // brackets using each element's ToString; other values go through
                    // GetPropertyAsText.
                    var text = ShouldPrintAsList(prop) ?
                            $"[\n\t{string.Join("\n\t", ((IEnumerable)prop.GetValue(obj)).Cast<object>())}\n]" :
                            GetPropertyAsText(obj, prop);
                    return $"{prop.Name}: {text}";
                })
            );
        }

        /// <summary>
        /// Unsigned 32-, 16- and 8-bit values are wrapped in uint32_t, uint16_t or uint8_t and
        /// formatted by their ToString; every other type uses its own ToString.
        /// </summary>
        private static string GetPropertyAsText(object obj, PropertyInfo prop)
        {
            if (prop.PropertyType.IsUnsignedInteger())
            {
                if (prop.PropertyType == typeof(UInt32)
                    || prop.PropertyType == typeof(uint))
                {
                    return new uint32_t((uint)prop.GetValue(obj)).ToString();
                }

                if (prop.PropertyType == typeof(UInt16)
                    || prop.PropertyType == typeof(ushort))
                {
                    return new uint16_t((ushort)prop.GetValue(obj)).ToString();
                }

                if (prop.PropertyType == typeof(Byte)
                    || prop.PropertyType == typeof(byte))
                {
                    return new uint8_t((byte)prop.GetValue(obj)).ToString();
                }
            }

            return prop.GetValue(obj).ToString();
        }

        /// <summary>
        /// Only generic enumerables whose first type argument is not primitive are listed:
        /// List&lt;Point&gt; is listed, but List&lt;int&gt; is not, and neither is string because
        /// it is not generic.
        /// </summary>
        private static bool ShouldPrintAsList(PropertyInfo prop)
        {
            if (!prop.IsAssignableFrom<IEnumerable>())
            {
                return false;
            }

            if (prop.PropertyType.IsGenericType
                && !prop.PropertyType.GetGenericArguments().First().IsPrimitive)
            {
                return true;
            }

            return false;
        }



        public static string GetCurrentDirectory()
        {
            return IoC.Get<IDirectoryService>().CurrentDirectory;
        }

        /// <summary>
        /// Returns the compile-time element type, so a List&lt;string&gt; held in an
        /// IEnumerable&lt;object&gt; variable gives object.
        /// </summary>
        public static Type GetEnumeratedType<T>(this IEnumerable<T> a)
        {
            return typeof(T);
        }

        private static bool IsAssignableFrom<T>(this PropertyInfo prop)
        {
            return typeof(T).IsAssignableFrom(prop.PropertyType);
        }

        /// <summary>
        /// Traverses the inheritance tree and returns all properties
        /// </summary>
        /// <param name="graph"></param>
        /// <returns></returns>
        public static IEnumerable<PropertyInfo> GetProperties(object graph)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }
            var inheritsFrom = new List<Type>();

            {
                // Walks up to the class just below object and collects the classes passed on the
                // way: for C : B : A, inheritsFrom becomes [B] and baseType ends at A. For a class
                // deriving directly from object, baseType ends at object itself.
                var baseType = graph.GetType().BaseType;
                while (baseType != null
                       && baseType != typeof(object)
                       && baseType.BaseType != typeof(object))
                {
                    inheritsFrom.Add(baseType);
                    baseType = baseType.BaseType;
                }

                // Reached only for a type with no base type, such as a plain object instance.
                if (baseType == null)
                {
                    throw new NullReferenceException("parent");
                }

                // The order is root class first, then intermediate classes from nearest to
                // farthest, then the object's own type. Type.GetProperties already includes
                // inherited public properties, so the name seen first wins and a redeclared
                // property keeps the root-most PropertyInfo.
                var properties  =new List<PropertyInfo>(baseType.GetProperties());

                inheritsFrom.Remove(baseType);

                foreach (var type in inheritsFrom)
                {
                    properties.AddRange(
                        type.GetProperties()
                        //do not add duplicate
                        .Where(pi => properties.All(pi2 => pi2.Name != pi.Name))
                    );
                }

                foreach (var pi in graph.GetType().GetProperties())
                {
                    // Avoid duplicates. Can happen if extra fields have been defined
                    if( properties.Any( baseProp => baseProp.Name == pi.Name ) )
                    {
                        continue;
                    }

                    properties.Add(pi);
                }

                return properties;
            }
        }

        /// <summary>
        /// Returns the public properties of the object's type whose names are not on the root class
        /// found by the same walk; for C : B : A it yields B's and C's own properties.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetChildrenProperties(object graph)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }

            {
                var baseType = graph.GetType().BaseType;
                while (baseType != null
                       && baseType != typeof(object)
                       && baseType.BaseType != typeof(object))
                {
                    baseType = baseType.BaseType;
                }

                if (baseType == null)
                {
                    throw new NullReferenceException("parent");
                }

                var properties = new List<PropertyInfo>(baseType.GetProperties());

                return
                    graph.GetType().GetProperties()
                    //do not add duplicate
                    .Where(pi => properties.All(baseProp => baseProp.Name != pi.Name))
                    .ToList();
            }
        }

        /// <summary>
        /// Returns the public properties of the class just below object in the hierarchy, or those
        /// of object itself when the type derives directly from it; throws for a plain object.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetParentProperties(object graph)
        {
            if (graph == null)
            {
                throw new ArgumentNullException(nameof(graph));
            }
            var baseType = graph.GetType().BaseType;
            while (baseType != null
                   && baseType != typeof(object)
                   && baseType.BaseType != typeof(object))
            {
                baseType = baseType.BaseType;
            }

            if (baseType == null)
            {
                throw new NullReferenceException("parent");
            }
            return new List<PropertyInfo>(baseType.GetProperties());
        }

        /// <summary>
        /// Sends one ICMP echo with a 2000 ms timeout and returns true only for a Success status;
        /// ip may be an address or a host name.
        /// </summary>
        public static bool Ping(string ip)
        {
            Ping pinger = new Ping();
            PingReply reply = pinger.Send(ip,2000);
            return (reply != null && reply.Status == IPStatus.Success);
        }

        public static bool Ping(IPAddress ip)
        {
            return Ping(ip.ToString());
        }

        /// <summary>
        /// Shows a modal folder picker starting at selectedPath and returns the chosen path, or
        /// null unless the dialog ends with OK. The calling thread must be STA for the dialog to
        /// open.
        /// </summary>
        public static string FolderSelect(string description= "Select folder", string selectedPath="")
        {
            // Show the FolderBrowserDialog.
            FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog()
            {
                Description = description,
                ShowNewFolderButton = true,
                SelectedPath = selectedPath,
            };

            DialogResult result = folderBrowserDialog1.ShowDialog();

            if (result != DialogResult.OK)
            {
                return null;
            }
            return folderBrowserDialog1.SelectedPath;
        }

        /// <summary>
        /// Each listed character becomes a space and then every space is removed, so spaces already
        /// in the input disappear too; e.g. "C:/my file?" becomes "Cmyfile".
        /// </summary>
        public static string MakeSafeFileString(string unsafeStr)
        {
            return unsafeStr
                .Replace('"', ' ')
                .Replace('*', ' ')
                .Replace(':', ' ')
                .Replace('?', ' ')
                .Replace('\\', ' ')
                .Replace('/', ' ')
                .Replace('|', ' ')
                .Replace(" ", "");
        }
    }
}
