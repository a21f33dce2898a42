using System.Data;
using System;
using System.Collections.Generic;

using System.Diagnostics;
using System.ComponentModel;
using Siemens.Automation.Setup.Core;
using Siemens.Automation.Setup.Core.Param;
using Siemens.Automation.Setup.Core.Msi;
using Siemens.Automation.Setup.Core.Msi.Schema;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.CustomWorker;
using Siemens.Automation.Setup.Lanlenor.Engine.Param;
using Siemens.Automation.Setup.Lanlenor.Engine.Prod;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
   /// <summary>
   /// Estimates progress and remaining time of an execution script. Each step has a weight, and a
   /// scale factor in ms per weight unit turns weights into time; the factor is recalculated from
   /// finished long steps.
   /// </summary>
   public class ExecutionTime : MessageSender
   {
      #region Constants

      const float s_DefaultStepWeight = 20;
      /// <summary>
      /// 250 ms per weight unit when no max install time is configured; a step of default weight 20
      /// thus forecasts 5000 ms.
      /// </summary>
      const float s_DefaultScaleFactor = 250;

      #endregion

      #region Fields

      Stopwatch m_Watch;
      BackgroundWorker m_TimerWorker;
      Dictionary<ExecutionStep, float> m_StepWeights;
      Dictionary<ExecutionStep, float> m_StepWeightsOrig;
      Dictionary<ExecutionStep, long> m_StepTimes;
      Dictionary<ExecutionStep, long> m_ForecastTimes;
      float m_TotalWeight;
      float m_CurrentWeight;
      float m_ScaleFactor;
      float m_MinutesRemaining;
      float m_TotalScaleInitValue;
      int m_Progress;
      long m_LastStepAtMsek;
      ExecutionStep m_LastStep;
      ExecutionStep m_CurrentStep;
      bool m_Paused = false;

      #endregion

      #region Events

      public event EventHandler<OperationProgressEventArgs> ExecutionProgress;

      #endregion

      #region Properties

      public int Progress { get { return m_Progress; } }

      public float MinutesRemaining { get { return m_MinutesRemaining; } }

      #endregion

      /// <summary>
      /// Returns the weight that, added to both the done weight and the total, makes their ratio
      /// match percentage. Example: denominator 100 and percentage 50 give 50 × 100 / 50 + 1 = 101,
      /// and 101 / 201 is about 50%. At 0% the result is 1.
      /// </summary>
      public static float CalculateProgressPercentage(float denominator, float percentage)
      {
         // if the user requests that 100% will be the progress shown
         // denominator must be 0 because there is no other way of calculating this correctly
         if (percentage >= 100)
         {
            return 0;
         }

         // Reached only below 100, so 100 - percentage is always positive.
         float numerator = percentage * denominator;
         float result = numerator / (100 - percentage);
         return result + 1;
      }

      public void Initialize(ExecutionEngine engine)
      {
         // Creates a fresh stopwatch, so elapsed time and m_LastStepAtMsek both start from zero
         // for this run.
         ResetVariables();

         m_TotalWeight = 0;
         m_StepWeights = new Dictionary<ExecutionStep, float>();
         m_StepWeightsOrig = new Dictionary<ExecutionStep, float>();
         m_StepTimes = new Dictionary<ExecutionStep, long>();
         m_ForecastTimes = new Dictionary<ExecutionStep, long>();

         MediaContentDs mediaContent = null;
         if (Installer.Parameterization != null)
         {
            mediaContent = Installer.Parameterization.MediaContent;
         }

         // Dictionary.Add throws if the script holds the same step twice. Only steps listed here
         // get a slot in m_StepTimes, so OnStepCompleted records durations for script steps only.
         foreach (ExecutionStep step in engine.ExecutionScript)
         {
            m_StepTimes.Add(step, 0);

            float weight = GetStepWeight(step, mediaContent);
            m_TotalWeight += weight;

            m_StepWeights.Add(step, weight);
            m_StepWeightsOrig.Add(step, weight);

         }

         // Must follow the loop, since GetInitScaleFactor reads m_TotalWeight. It must also come
         // before the progress weight is added, so the already-done share does not enter the
         // intermediate factor.
         m_TotalScaleInitValue = GetInitScaleFactor();
         m_ScaleFactor = m_TotalScaleInitValue;

         // calculate the faked weights for the weight, already executed and include that weight in 
         // TotalWeight and Running Weight, so that the calculate remaining time can be 100% correct.
         float currentProgressWeight = CalculateProgressPercentage(m_TotalWeight, engine.ProgressPercentage);

         // Running weight is set on every object, so that we'll result in the right time remaining!
         m_CurrentWeight = currentProgressWeight;

         // Same thing true for the TotalWeight!
         m_TotalWeight += currentProgressWeight;
      }

     

      public static string GetMediaContentFeatureName(ExecutionStep step)
      {
         // Stays null for a SecurityControl or SetupUnit step of another concrete type, and the
         // caller then finds no ETA weight.
         string mediaContentMapName = null;
         switch (step.Step)
         {
            case StepArt.SecurityControl:
               // the key in MediaContents.Feature.Weight is:
               // SeCon_[Before|After]_NameOfSetupUnit
               // example: SeCon_After_Sie_Block_Ro
               ExecutionStepSecon seconStep = step as ExecutionStepSecon;
               if (seconStep != null)
               {
                  // Only the value 1 maps to "After"; every other moment is looked up as "Before".
                  string mediaContentKey = seconStep.InstallationMoment == 1
                     ? "SeCon_After_"
                     : "SeCon_Before_";
                  mediaContentMapName = mediaContentKey + seconStep.RelatedExecutionStep.SetupUnit.Name;
               }
               break;

            case StepArt.StartApplAfter:
            case StepArt.StartApplBefore:
               // the key in MediaContent.Feature.<key> is <StepArt>_<Stepinfo>
               // example:
               // StartApplBefore_Switch_Off_Stop_Tia_Session
               mediaContentMapName = step.Step + "_" + step.StepInfo;
               break;

            case StepArt.SetupUnit:
               // the key in MediaContents.Feature.<key> is the name of the setup unit
               ExecutionStepSetupUnit stepSetupUnitRef = step as ExecutionStepSetupUnit;
               if (stepSetupUnitRef != null)
               {
                  mediaContentMapName = stepSetupUnitRef.SetupUnit.Name;
               }
               break;

            default:
               // the key in MediaContent.Feature.<key> is ExecutionStep_<StepArt>
               // example:
               // ExecutionStep_ProductRegistration
               mediaContentMapName = "ExecutionStep_" + step.Step;
               break;
         }

         return mediaContentMapName;
      }

      private int GetETAWeightFromMediaContent(ExecutionStep step, MediaContentDs mediaDs)
      {
         SetContext("GetETAWeight()");

         // -1 means no ETA weight was found. 0 is a real weight and is returned as such, so
         // GetStepWeight uses it instead of the fallback.
         int wght = -1;
         if (step == null || mediaDs == null || mediaDs.Feature.Count == 0)
         {
            RestoreContext();
            return wght;
         }
         string mediaContentMapName = GetMediaContentFeatureName(step);

         if (!string.IsNullOrEmpty(mediaContentMapName))
         {
            // Single quotes are doubled because the name sits inside a DataTable filter literal.
            DataRow[] stepWeights = mediaDs.Feature.Select("SetupUnit_='" + mediaContentMapName.Replace("'", "''") + "'");
            // in the case of the native installer the step name has something like this: HKCU_Software_Classes2__55b9ac3cPfad
            // so we must check if we find the ending ::..
            if (stepWeights.Length == 0)
            {
               if (mediaContentMapName.IndexOf("::") >= 0)
               {
                  // Drops everything from after the first underscore through the "::". Example:
                  // "A_b_c::d" gives lengthStart 2 and lengthTotal 5, leaving "A_d". With no
                  // underscore lengthStart is 0 and the whole prefix through "::" goes, so "x::y"
                  // becomes "y".
                  int lengthStart = mediaContentMapName.IndexOf("_") + 1; // do not remove the first underscore
                  int lengthTotal = mediaContentMapName.IndexOf("::") - lengthStart + 2;

                  mediaContentMapName = mediaContentMapName.Remove(lengthStart, lengthTotal);
                  stepWeights = mediaDs.Feature.Select("SetupUnit_='" + mediaContentMapName.Replace("'", "''") + "'");
               }
            }
            // Several rows may match one name; their ETA weights are summed and rows without
            // ETAWeight are skipped.
            foreach (MediaContentDs.FeatureRow weight in stepWeights)
            {
               if (!weight.IsETAWeightNull())
               {
                  if (wght == -1)
                  {
                     wght = 0;
                  }

                  wght += weight.ETAWeight;
               }
            }

         }

         RestoreContext();

         return wght;
      }

      private float GetStepWeight(ExecutionStep step, MediaContentDs mediaDs)
      {
         float weight = s_DefaultStepWeight;

         // get the ETA weight information from the new MediaContent.xml
         // here ETAValues are EXCLUSIVELY retained
         int etaWeight = GetETAWeightFromMediaContent(step, mediaDs);
         // An ETA weight of 0 still wins here; the size-based estimates below are used only when
         // no ETA row was found.
         if (etaWeight >= 0)
         {
            weight = etaWeight;
         }
         else
         {
            // calculate an estimated step weight from MSI size
            // else we will estimate that a step takes at least 20MB = 20 Sec to execute (50 * 20MB = 1000 sec = 16,7 min)
            switch (step.Step)
            {
               case StepArt.NotSpecified:
               case StepArt.SecurityControl:
               case StepArt.ClassicCompPrepare:
               default:
                  weight = s_DefaultStepWeight;
                  break;

               case StepArt.StartApplBefore:
                  weight = 10; // 10MB
                  break;

               case StepArt.SetupUnit:
                  // determine former weight (aggregating ISD database information)
                  // for a particular SU assign it a weight crediting for all image size values that we retain
                  // for this step name
                  // note that we may retain more than a single record per step name
                  // this may happen e.g. if an SU offers different actions (Install/Update/Downgrade/Uninstall)
                  if ((mediaDs != null) && mediaDs.Feature.Rows.Count > 0)
                  {
                     // Rows are matched here by StepInfo, not by the setup unit name used in the
                     // ETA lookup.
                     string name = step.StepInfo;
                     weight = 0;
                     DataRow[] stepWeights = mediaDs.Feature.Select ("SetupUnit_='" + (name ?? string.Empty).Replace("'", "''") + "'");

                     foreach (MediaContentDs.FeatureRow weightUnit in stepWeights)
                     {
                        weight += weightUnit.CostInstallDir;
                        weight += weightUnit.CostSystem;
                        weight += weightUnit.CostTemp;
                     }
                  }
                  else
                  {
                     ExecutionStepSetupUnit stepSu = step as ExecutionStepSetupUnit;
                     if (stepSu != null
                        && stepSu.SetupUnit != null
                        && stepSu.SetupUnit.MsiSetup != null)
                     {
                        try
                        {
                           using (Database msiDatabase = new Database (stepSu.SetupUnit.MsiSetup.LocalPackage, OpenDatabase.ReadOnly))
                           {
                              List<string> tables = new List<string>(new string[] { "File" });
                              MsiDS msiDataSet = new MsiDS();
                              msiDataSet.ReadFromDatabase(msiDatabase, false, this, tables);

                              long msiSize = 0;
                              foreach (MsiDS.FileRow msiFile in msiDataSet.File)
                              {
                                 msiSize += msiFile.FileSize;
                              }

                              // Integer division on bytes happens before the float conversion, so
                              // sizes are whole MB rounded down; 157286400 bytes give 150.
                              weight = msiSize / 1024 / 1024;
                           }
                        }
                        catch (Exception)
                        {
                           // Any failure to open or read the package yields 0, which the floor
                           // below raises to 20.
                           weight = 0;
                        }
                     }
                  }
                  // Every setup unit step weighs at least s_DefaultStepWeight, including one with
                  // no matching rows.
                  if (weight < s_DefaultStepWeight)
                  {
                     weight = s_DefaultStepWeight;
                  }
                  break;

               case StepArt.ClassicCompAfterUninstall:
               case StepArt.ClassicCompAfterInstall:
               case StepArt.ProductRegistration:
               case StepArt.ClassicCompRollback:
               case StepArt.WUS:
               case StepArt.RunningProcesses:
               case StepArt.HspInstall:
               case StepArt.MspInstall:
               case StepArt.SystemConfiguration:
               case StepArt.ImmediateReboot:
                  weight = s_DefaultStepWeight; // 20MB
                  break;

               case StepArt.StartApplAfter:
                  weight = 50; // 50MB
                  break;

               case StepArt.SetupReport:
                  weight = 500; // 500MB
                  break;
               case StepArt.InventoryBefore:
               case StepArt.InventoryAfter:
                  weight = 100; // 100MB
                  break;
            }
         }

         return weight;
      }

      /// <summary>
      /// reset some variables to default values
      /// </summary>
      void ResetVariables()
      {
         m_Watch = new Stopwatch();
         m_LastStepAtMsek = 0;
         m_LastStep = null;
         m_ScaleFactor = s_DefaultScaleFactor;
         m_CurrentWeight = 0;
      }

      public void StartExecution()
      {
         SetContext("StartExecution()");

         m_Paused = false;

         // Paused and stopped time is not counted, since the watch only runs between Start or
         // Resume and Pause or Stop.
         m_Watch.Start();

         this.RaiseLogMessage(LogMessageSeverity.Debug, "Start Execution");

         RestoreContext();
      }

      public void ResumeExecution()
      {
         SetContext("ResumeExecution()");
         m_Paused = false;
         m_Watch.Start();

         this.RaiseLogMessage(LogMessageSeverity.Debug, "Resume Execution");

         RestoreContext();
      }

      public void PauseExecution()
      {
         SetContext("PauseExecution()");
         m_Paused = true;
         m_Watch.Stop();

         this.RaiseLogMessage(LogMessageSeverity.Debug, "Pause Execution");

         RestoreContext();
      }

      public void StopExecution()
      {
         SetContext("StopExecution()");
         m_Paused = true;
         m_Watch.Stop();

         RaiseLogMessage(LogMessageSeverity.Fine, "PRINT OUT EXECUTION TIMES");

         long realTime = m_Watch.ElapsedMilliseconds;
         long lastTime = 0;

         RaiseLogMessage("Real time: " + realTime);
         // Milliseconds per weight unit over the whole run. m_TotalWeight here includes overrun
         // growth and the weight added for earlier progress.
         RaiseLogMessage("Real factor: " + realTime / m_TotalWeight);

         string rowFormat = "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}";
         string row = string.Format(
            rowFormat,
            "Execution Time(ms)",
            "Weight",
            "Weight, %, calc",
            "Weight, %, real",
            "Remaining forecast(ms)",
            "Remaining real (ms)",
            "Step info");
         RaiseLogMessage(LogMessageSeverity.Info, row);

         // Iterates m_StepWeights but prints only script steps, using their original weights; the
         // last two columns are printed in minutes.
         foreach (ExecutionStep step in m_StepWeights.Keys)
         {
            if (m_StepWeightsOrig.ContainsKey(step))
            {
               float weight = m_StepWeightsOrig[step];
               long execTime = 0;
               if (m_StepTimes.ContainsKey(step))
               {
                  execTime = m_StepTimes[step];
               }

               long remainingsForecast = 0;
               if (m_ForecastTimes.ContainsKey(step))
               {
                  remainingsForecast = m_ForecastTimes[step];
               }

               // Running sum of recorded step times, so the last column is the real time still
               // ahead after this step.
               lastTime += execTime;

               row = string.Format(
                  rowFormat,
                  execTime,
                  weight,
                  weight * 100f / m_TotalWeight,
                  execTime * 100f / realTime,
                  remainingsForecast / 60000f, // from msek to min
                  (realTime - lastTime) / 60000f, // from msek to min
                  String.Format("{0} ({1})", step.Step, step.StepInfo));
               RaiseLogMessage(LogMessageSeverity.Info, row);
            }
         }

         RaiseLogMessage(LogMessageSeverity.Fine, "END EXECUTION TIMES");

         FireProgressEvent(0, 100);
         RaiseLogMessage(LogMessageSeverity.Debug, "Stop Execution");

         RestoreContext();
      }

      public void OnStepStart(ExecutionStep step)
      {
         SetContext("OnStepStart()");
         m_CurrentStep = step;
         // Each start arms a new 5 s worker; workers left from earlier steps still finish but are
         // ignored on completion.
         StartTimer(step);

         string info;
         if (m_StepWeights.ContainsKey(step))
         {
            info = "OnStepStart: " + step.ToString() + " (" + m_StepWeights[step].ToString() + ")";
         }
         else
         {
            info = "OnStepStart: non existing step" + step.ToString();
         }

         RaiseLogMessage(LogMessageSeverity.Debug, info);

         RestoreContext();
      }

      void m_TimerWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
         // Every worker finishes 5 s after it starts and returns the step it was armed for. The
         // reference comparison drops results from workers armed for an earlier step, so only the
         // chain for the running step keeps re-arming itself.
         if (m_CurrentStep == e.Result)  // if the previous step m_CurrentStep had no real change to finish, then force a dynamic set of the percentage
         {
            // While paused the watch is stopped and no interim estimate is made. The timer below
            // is still re-armed, so polling resumes by itself after ResumeExecution.
            if (m_Watch.IsRunning)
            {
               m_Watch.Stop();
               // how long did the current step take?
               long stepProcessingTime = m_Watch.ElapsedMilliseconds - m_LastStepAtMsek;

               float stepWeight = s_DefaultStepWeight;
               if (m_StepWeights.ContainsKey(m_CurrentStep))
               {
                  stepWeight = m_StepWeights[m_CurrentStep];
               }
               else
               {
                  // A step missing from the script gets the default weight, kept in m_StepWeights
                  // and m_TotalWeight for the rest of the run. StopExecution leaves it out of its
                  // table because it has no entry in m_StepWeightsOrig.
                  m_StepWeights.Add(m_CurrentStep, stepWeight);
                  m_TotalWeight += stepWeight;
               }

               // calculate the estimated overall processing time for the current step
               // (assuming that the current step is not complete)
               float estimatedProcessingTime = stepWeight * m_ScaleFactor;

               // how long did the current step (=stepProcessingTime) take relative to our assumption
               // (=estimatedProcessingTime), this value is needed to estimate the overall progress
               float processingTime = stepProcessingTime / estimatedProcessingTime;

               // Once elapsed time passes the estimate, the step weight grows by 30% and
               // m_TotalWeight grows by the same amount. Both values are stored, so each 5 s tick
               // that still overruns grows them again. Example: weight 20 at scale 250 gives 5000
               // ms; at 6000 ms the weight becomes 26, the estimate 6500 ms and processingTime
               // about 0.92.
               if (stepProcessingTime > estimatedProcessingTime)
               {
                  // add 30% more to the m_TotalWeight, will not be used permanently, but needed for the progress calculation!

                  m_TotalWeight += stepWeight * 0.3F;

                  stepWeight *= 1.3F;

                  m_StepWeights[m_CurrentStep] = stepWeight;

                  // since we updated stepWeight, we have to calculate the estimated overall processing time
                  // for the current step (assuming that the current step is not complete) again
                  estimatedProcessingTime = stepWeight * m_ScaleFactor;

                  // how long did the current step (=stepProcessingTime) take relative to our assumption
                  // (=estimatedProcessingTime), this value is needed to estimate the overall progress
                  processingTime = stepProcessingTime / estimatedProcessingTime;
               }

               // calculate the overall progress percentage,
               // considering all already processed steps (=m_Progress)
               // and the progress in the current step
               int estimatedProgress = m_Progress + (int)(stepWeight / m_TotalWeight * processingTime * 100);

               // the estimated overall time depends on the size of the current m_TotalWeight, which
               // will change over the overall processing time, so we can't use stopWatch.remainingTime
               // to calculate the remaining minutes directly

               // we also cannot use progress and stopWatch.elapsedTime
               // because then the remaining minutes will go down rapidly during calculation of a heavy part

               // so we have to estimate it on our own
               // hence, remaining time may not be monotonously going down
               float estimatedTotalMinutes = (m_TotalWeight * m_ScaleFactor) / 1000 / 60;
               // Example: m_Progress 40, stepWeight 26, m_TotalWeight 260 and processingTime 0.92
               // give estimatedProgress 49. 260 × 250 ms is 65000 ms, about 1.08 minutes in total,
               // so about 0.55 minutes remain.
               float estimatedMinutesRemaining = estimatedTotalMinutes * (1 - estimatedProgress / 100f);
               // An exception from a progress subscriber is logged and swallowed, so the watch is
               // still restarted and the timer re-armed.
               try
               {
                  FireProgressEvent(estimatedMinutesRemaining, estimatedProgress);
               }
               catch (Exception e2)
               {
                  RaiseLogMessage(LogMessageSeverity.Off, " ");
                  RaiseLogMessage(LogMessageSeverity.Off, "Exception occured while setting ProgressEvent: " + e2.Message, "Exception in LANLENOR GUI");

                  string info = "Calculated timer values (Step not complete yet): {0}; Mseks: {1}; estimatedProgress: {2} ({3}); Remaining (min): {4} ({5}); Progress: {6}%; Scale factor: {7}; estimatedTotalMinutes: {8}, estimatedRemaining: {9}";
                  info = string.Format(info, m_CurrentStep, stepProcessingTime, estimatedProgress, m_CurrentWeight, m_MinutesRemaining, (int)(m_TotalWeight - m_CurrentWeight), m_Progress, m_ScaleFactor, estimatedTotalMinutes, estimatedMinutesRemaining);

                  RaiseLogMessage(LogMessageSeverity.Off, info, "Exception in LANLENOR GUI");
                  RaiseLogMessage(LogMessageSeverity.Off, " ");
               }
               m_Watch.Start();
            }

            // Re-arming here, outside the watch check, keeps a 5 s poll alive for as long as the
            // same step stays current.
            StartTimer(m_CurrentStep);
         }
      }

      void StartTimer(object step)
      {
         // Only the newest worker is kept in the field; older ones keep running until their sleep
         // ends.
         m_TimerWorker = new BackgroundWorker();
         m_TimerWorker.DoWork += new DoWorkEventHandler(m_TimerWorker_DoWork);
         m_TimerWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_TimerWorker_RunWorkerCompleted);
         m_TimerWorker.RunWorkerAsync(step);

      }

      void m_TimerWorker_DoWork(object sender, DoWorkEventArgs e)
      {
         int waitTime = 5000;

         System.Threading.Thread.Sleep(waitTime);

         // Returns the step so the completion handler can tell which step armed this worker.
         e.Result = e.Argument;
      }

      void RecalculateScaleFactor()
      {
         float totalWeight = 0;
         float totalTimeLong = 0;

         foreach (ExecutionStep step in m_StepTimes.Keys)
         {
            // Weights here may already include the overrun growth from the timer handler.
            float weight = m_StepWeights[step];
            float execTime = m_StepTimes[step];

            // steps lasting less than 20 seconds or with a weight of at most 50 will not
            // be counted to justify a modified scale factor
            if ((execTime > 20000) && (weight > 50))
            {
               totalWeight += weight;
               totalTimeLong += execTime;
            }
         }

         if ((totalWeight > 0) && (totalTimeLong > 0))
         {
            // Example: steps of 60000 ms at weight 200 and 30000 ms at weight 100 give 90000 / 300
            // = 300 ms per weight unit.
            m_ScaleFactor = totalTimeLong / totalWeight;
         }
         else
         {
            // Falls back to the value from GetInitScaleFactor, not to the 250 ms default.
            m_ScaleFactor = m_TotalScaleInitValue;
         }
      }

      public void OnStepCompleted(ExecutionStep step)
      {
         // The watch is held during the bookkeeping and restarted at the end only if it was
         // running, so a step completed while paused leaves it stopped.
         bool wasStopped = !m_Watch.IsRunning;
         if (!wasStopped)
         {
            m_Watch.Stop();
         }

         SetContext("OnStepCompleted()");

         this.RaiseLogMessage(LogMessageSeverity.Debug, "OnStepCompleted: " + step.ToString());
         long stepProcessingTime = m_Watch.ElapsedMilliseconds - m_LastStepAtMsek;

         float stepWeight = s_DefaultStepWeight;
         // The weight is taken for m_CurrentStep, the step last passed to OnStepStart, not for the
         // step argument; a step without a weight counts as 20.
         if (m_StepWeights.ContainsKey(m_CurrentStep))
         {
            stepWeight = m_StepWeights[m_CurrentStep];
         }

         float currentTime = m_Watch.ElapsedMilliseconds;
         // store for next step and calculate remaining minutes
         m_LastStepAtMsek = m_Watch.ElapsedMilliseconds;

         m_LastStep = step;
         m_CurrentWeight += stepWeight;

         // Only script steps have a slot, so other steps feed neither the scale factor nor the log
         // table.
         if (m_StepTimes.ContainsKey(step))
         {
            m_StepTimes[step] = stepProcessingTime;
         }
         RecalculateScaleFactor();

         float estimatedTotalTime = m_TotalWeight * m_ScaleFactor;

         if (m_ForecastTimes.ContainsKey(step))
         {
            m_ForecastTimes[step] = (long)(estimatedTotalTime - currentTime);
         }
         else
         {
            m_ForecastTimes.Add(step, (long)(estimatedTotalTime - currentTime));
         }

         // Turns negative once elapsed time exceeds the estimate; FireProgressEvent then reports 1
         // minute.
         m_MinutesRemaining = ((estimatedTotalTime - currentTime) / 1000) / 60;
         // Truncated to a whole percent. The done share includes the weight added in Initialize
         // for progress made before it.
         m_Progress = (int)((m_CurrentWeight / m_TotalWeight) * 100);
         string info = "Step completed: {0}; Mseks: {1}; Elapsed: {2} ({3}); Remaining (min): {4} ({5}); Progress: {6}%; Scale factor: {7};";
         info = string.Format(info, step, stepProcessingTime, currentTime, m_CurrentWeight, m_MinutesRemaining, (int)(m_TotalWeight - m_CurrentWeight), m_Progress, m_ScaleFactor);
         this.RaiseLogMessage(LogMessageSeverity.Debug, info);

         FireProgressEvent(m_MinutesRemaining, m_Progress);
         RestoreContext();

         if (!wasStopped)
         {
            m_Watch.Start();
         }
      }

      /// <summary>
      /// (1) get "max install time" from lanlenor2.ini; if not existing, it is 0 and the default scale factor (250 ms) is used
      /// (2) if max install time > 0: calculate TotalWeightBundle using MediaContent.xml, or from all setup units if there is none
      /// (3) if max install time > 0: Intermediate factor = TotalWeight / TotalWeightBundle
      /// (4) if max install time > 0: Initial scale factor = max install time * Intermediate factor * 60.000 ms / TotalWeightBundle
      /// </summary>
      /// <returns>Scale factor</returns>
      public float GetInitScaleFactor()
      {
         SetContext("GetInitScaleFactor()");

         float initScale = s_DefaultScaleFactor;

         float storedMaxInstallTime = 0;
         if (Installer.Parameterization != null &&
             Installer.Parameterization.LanlenorIniInstance != null)
         {
            // Read as whole minutes; a missing entry or 0 keeps the default factor.
            storedMaxInstallTime = Installer.Parameterization.LanlenorIniInstance.ReadSectionValue<int>(LanlenorIni.Definition.Eta.MaxInstallTime, 0);
            this.RaiseLogMessage(LogMessageSeverity.Debug, "MaxInstallTime read from LANLENOR2.ini: " + storedMaxInstallTime);
         }

         if (storedMaxInstallTime > 0)
         {
            // figure out bundle weights
            float totalWeightBundle = 0;
            if (Installer.Parameterization != null && Installer.Parameterization.MediaContent != null)
            {
               foreach (DataRow weightUnit in Installer.Parameterization.MediaContent.Feature.Rows)
               {
                  // A DBNull value formats as an empty string and is skipped. Text that does not
                  // parse leaves weight at 0 and is skipped too.
                  string weightString = string.Format("{0}", weightUnit["ETAWeight"]);
                  if (!string.IsNullOrEmpty(weightString))
                  {
                     float weight;
                     float.TryParse(weightString, out weight);
                     if (weight > 0)
                     {
                        totalWeightBundle += weight;
                     }
                  }
               }

               this.RaiseLogMessage(LogMessageSeverity.Debug, "TotalWeightBundle accumulated from MediaContex.xml: " + totalWeightBundle);
            }
            else
            {
               foreach (SetupUnit unit in Installer.ProductEnvironment.SetupUnits)
               {
                  // Temporary steps used only for sizing: with no media content each weight comes
                  // from the MSI file sizes, at least 20.
                  ExecutionStepSetupUnit currentStep = new ExecutionStepSetupUnit(unit);

                  // get ETA weight from MSI files
                  float weight = GetStepWeight(currentStep, null);

                  totalWeightBundle += weight;
               }

               this.RaiseLogMessage(LogMessageSeverity.Debug, "TotalWeightBundle accumulated from all setup units: " + totalWeightBundle);
            }

            if (m_TotalWeight > 0 && totalWeightBundle > 0)
            {
               float intermediateFactor = m_TotalWeight / totalWeightBundle;

               // Example: 30 minutes, m_TotalWeight 600 and bundle weight 1200 give factor 0.5 and
               // 30 × 0.5 × 60000 / 1200 = 750 ms per unit. The 600 scheduled units then forecast
               // 450000 ms, 7.5 minutes, which is their share of the 30.
               initScale = storedMaxInstallTime * intermediateFactor * 60f * 1000f / totalWeightBundle;

               this.RaiseLogMessage(LogMessageSeverity.Debug, "Intermediate factor for MaxInstallTime: " + intermediateFactor);
               this.RaiseLogMessage(LogMessageSeverity.Debug, "InitialScaleFactor determined: " + initScale);
            }
         }

         return initScale;
      }

      void FireProgressEvent(float minutesRemaining, int progress)
      {
         // A forecast that is already overrun is shown as 1 minute rather than as a negative
         // value.
         if (minutesRemaining < 0)
         {
            minutesRemaining = 1;
         }

         // Nothing is raised while paused or stopped, or with no subscriber. Remaining minutes are
         // passed as text from float.ToString.
         if ((ExecutionProgress != null) && (!m_Paused))
         {
            ExecutionProgress(this, new OperationProgressEventArgs(minutesRemaining.ToString(), progress));
         }
      }
   }
}
