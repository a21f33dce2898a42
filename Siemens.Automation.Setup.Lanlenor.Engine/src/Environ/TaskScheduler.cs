using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security;


namespace Siemens.Automation.Setup.Lanlenor.Engine.Environ
{
    /// <summary>
    /// Manages Windows scheduled tasks by running schtasks.exe with command-line arguments, one
    /// process per call.
    /// </summary>
    public class TaskScheduler
    {
        /// <summary>
        /// create a schedulet task, while this task will run with Administrator privileges
        /// (just with NO prompt for Windows VISTA)
        /// be careful, if this task with the same name already exists, it will be overwrited.
        /// </summary>
        /// <param name="name">Task name</param>
        /// <param name="exePath">path to executable to be start while this task is run</param>
        /// <param name="arguments">arguments transfer to executable</param>
        /// <returns>whether the task has been created</returns>
        public static bool CreateTask(string name, string exePath, string arguments)
        {
            MessageSender Trace = new MessageSender("TaskScheduler");
            Trace.SetContext("CreateTask()");

            // The placeholders are {0} task name, {1} program, {2} arguments and {3} the optional
            // /RU argument. /f replaces an existing task, and the program path is wrapped in
            // escaped quotes inside /tr. For example, C:\a.exe with -r gives /tr "\"C:\a.exe\"
            // -r".
            string parameters = "/create {3} /sc onlogon /tn \"{0}\" /f /rl highest /tr \"\\\"{1}\\\" {2}\"";

            string exeToStartup = exePath;
            string argsToStartUp = arguments;

            string runAsUserArg = "";
            string userNameLoggedIn = "";
            string mypropertyname = "USERNAME";
            string userTokenImp = "";

            // Both user names stay empty when their properties are absent.
            if (Installer.GlobalProperties.Contains(WellKnownProperty.UserNameLoggedIn.FriendlyName))
            {
                userNameLoggedIn = Installer.GlobalProperties[WellKnownProperty.UserNameLoggedIn.FriendlyName].Value;
            }

            if (Installer.GlobalProperties.Contains(mypropertyname))
            {
                userTokenImp = Installer.GlobalProperties[mypropertyname].Value;
            }

            /*
             * Problem:
             * Script helpers were checking the current user privileges and set 
             * the UserNameLoggedIn to the user that contain full privileges. Anyway, current user could be different from the logged one.
             * (We can impersonalize the user if we use shell to start the installer with additional user privileges.)
             * But The shortcut is started from the installer "unprivileged user" so if we create the task to the unprivileged user, then the task will fail 
             * due to CLR is InvalidOperation cause for the task.
             * 
             * Solution: Only create task or restart batch file in such case; LanleNor started by impersonalized user.
             */
            if (!string.IsNullOrEmpty(userNameLoggedIn) && (string.Compare(userNameLoggedIn, userTokenImp, StringComparison.OrdinalIgnoreCase) != 0))
            {
                // The task is bound to the logged-on user only when that name is set and differs,
                // ignoring case, from USERNAME.
                runAsUserArg = "/RU \"" + userNameLoggedIn + "\"";
                Trace.RaiseLogMessage(LogMessageSeverity.Info, "Logged user name mistatches impersonalized user name: "+userNameLoggedIn+" and "+userTokenImp);

                //We also need to start a restart batchfile and start this file after reboot
                try
                {
                    Trace.RaiseLogMessage(LogMessageSeverity.Info, "Impersonalized process detected - create batch file for restart");
                    // The batch file sits next to the executable under the same name; any earlier
                    // one is replaced.
                    string bfilepath = Path.ChangeExtension(exePath, ".bat");

                    if (File.Exists(bfilepath))
                    {
                        File.Delete(bfilepath);
                    }

                    using (StreamWriter outputFile = File.CreateText(bfilepath))
                    {
                        // The empty title after start keeps the quoted path from being taken as a
                        // window title. Escaped quotes are turned back into plain ones because the
                        // batch line is not nested inside /tr. A null arguments value throws here
                        // and is caught below.
                        string command = string.Format("start \"\" \"{0}\" {1}", exePath, arguments.Replace("\\\"", "\""));
                        outputFile.WriteLine("@echo off");
                        outputFile.WriteLine(command);
                    }
                    if (File.Exists(bfilepath))
                    {
                        // The batch file already carries the arguments, so the task gets none.
                        exeToStartup = bfilepath;
                        argsToStartUp = "";
                    }


                }
                catch (Exception e)
                {
                    // On failure the task still runs the executable directly with the original
                    // arguments.
                    Trace.RaiseLogMessage(LogMessageSeverity.Info, "Error occured while creating restart batch file. Auto restart after reboot may fail. Please start installation manually: " + e.ToString());
                }

            }

            // Formatting happens only now, so that a batch file chosen above replaces the
            // executable.
            parameters = string.Format(parameters, name, exeToStartup, argsToStartUp,runAsUserArg);

            OperationResult<string> result = RunSchtasksSilent(parameters);
            
            if (result.Failed)
            {
                Trace.RaiseLogMessage(LogMessageSeverity.Info, "Task creation failed. Details: " + result.ErrorMessage); 
            }

            return !result.Failed;
        }

        /// <summary>
        /// delete specified task
        /// </summary>
        /// <param name="name">task name</param>
        /// <returns></returns>
        public static bool DeleteTask(string name)
        {
            MessageSender Trace = new MessageSender("TaskScheduler");
            Trace.SetContext("DeleteTask()");
            
            // /f deletes without a confirmation prompt, which would otherwise wait on the hidden
            // console.
            string parameters = "/delete /f /tn \"" + name + "\"";

            OperationResult<string> result = RunSchtasksSilent(parameters);

            if (result.Failed)
            {
                Trace.RaiseLogMessage(LogMessageSeverity.Info, "Deleting Task failed. Details: " + result.ErrorMessage);
            }

            return !result.Failed;
        }

        public static bool TaskExists(string name)
        {
            MessageSender Trace = new MessageSender("TaskScheduler");
            Trace.SetContext("TaskExists()");

            bool taskExists = false;

            // CSV output puts the quoted task path in the first column, such as "\Name". Only
            // tasks in the root folder match "\" + name.
            string parameters = "/query /FO CSV";

            OperationResult<string> result = RunSchtasksSilent(parameters);

            if (!result.Failed)
            {
                //Analyze output: Just check if the task name does exist in all tasks
                string output = result.Result;
                if(!string.IsNullOrEmpty(output))
                {

                    string[] tasks = output.Split(new string[] { Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string taskrow in tasks)
                    {
                        string[] taskfacts = taskrow.Split(',');
                        string taskname = taskfacts[0];

                        if (!string.IsNullOrEmpty(taskname))
                        {
                            taskname = taskname.Trim('"');

                            if (string.Compare(taskname, @"\" + name, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                taskExists = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                Trace.RaiseLogMessage(LogMessageSeverity.Info, "Querying Task List failed. LanleNor will try to delete the task anyway Details: " + result.ErrorMessage);
                // An unreadable task list is treated as "exists" so that callers still attempt the
                // delete.
                taskExists = true;
            }

            return taskExists;

        }



        /// <summary>
        /// Run schtasks silently and fetch the results
        /// </summary>
        /// <param name="parameters">Parameters which schtasks will run with</param>
        /// <returns></returns>
        private static OperationResult<string> RunSchtasksSilent(string parameters)
        {
            MessageSender Trace = new MessageSender("TaskScheduler");
            Trace.SetContext("RunSchtasksSilent()");

            // This stays a failed result only if neither branch below replaces it.
            OperationResult<string> result = new OperationResult<string>(null, "Unknown error");

            ProcessStartInfo startInfo = new ProcessStartInfo("schtasks.exe", parameters);
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.ErrorDialog = false;
            // Redirecting the output streams requires UseShellExecute to be false.
            startInfo.UseShellExecute = false;

            Trace.RaiseLogMessage("Starting... schtasks.exe " + parameters);
            try
            {
                Process process = System.Diagnostics.Process.Start(startInfo);

                string error = null;
                // Standard output is drained before waiting for exit, and standard error is read
                // only when standard output is empty.
                string taskSchedulerOutput = process.StandardOutput.ReadToEnd();
                if (string.IsNullOrEmpty(taskSchedulerOutput))
                {
                    error = process.StandardError.ReadToEnd();
                }

                process.WaitForExit();

                Trace.RaiseLogMessage("Finished schtasks.exe. Return code: " + process.ExitCode);

                if (process.ExitCode != 0)
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        // Without any error-stream text, the standard output is reported as the
                        // error details.
                        error = taskSchedulerOutput;
                    }

                    result = new OperationResult<string>(taskSchedulerOutput, string.Format("Error: {0}; Details: {1}", process.ExitCode, error));
                }
                else
                {
                    result = new OperationResult<String>(taskSchedulerOutput);
                }
            }
            catch (Exception ex)
            {
                // Start failures are returned as a failed result, so this method never throws.
                result = new OperationResult<string>(null, string.Format("Details: {0}", ex.ToString()));
            }
            return result;
        }
    }
}
