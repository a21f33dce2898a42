/*
 * Carries one execution step, with an optional list of properties, to an event handler; the
 * handler can write back an Answer and an opaque StateObject through the settable properties.
 */
using System.Collections.Generic;
using System;
using Siemens.Automation.Setup.Core.Runtime.Worker;
using Siemens.Automation.Setup.Lanlenor.Engine.Exec.Result;
using Siemens.Automation.Setup.Lanlenor.Engine.Prop;

namespace Siemens.Automation.Setup.Lanlenor.Engine.Exec
{
   public class UserInteractionEventArgs : EventArgs
   {
      ExecutionStep m_Step;
      /// <summary>
      /// Holds the enum's default value until Answer is set.
      /// </summary>
      UserInteractionAnswer m_Answer;
      List<Property> m_AdditionalInformation;

      private object m_StateObject;

      /// <summary>
      /// Passes null, so AdditionalInformation returns null rather than an empty list.
      /// </summary>
      public UserInteractionEventArgs(ExecutionStep step)
         : this(step, null)
      {
      }

      /// <summary>
      /// The list is stored by reference, so later changes to it are visible through
      /// AdditionalInformation.
      /// </summary>
      public UserInteractionEventArgs(ExecutionStep step, List<Property> additionalInformation)
      {
         m_Step = step;
         m_AdditionalInformation = additionalInformation;
      }

      public object StateObject
      {
         get { return m_StateObject; }
         set { m_StateObject = value; }
      }
      public List<Property> AdditionalInformation
      {
         get { return m_AdditionalInformation; }
      }

      public UserInteractionAnswer Answer
      {
         get { return m_Answer; }
         set { m_Answer = value; }
      }
      public ExecutionStep ContextStep
      {
         get { return m_Step; }
      }
   }
}
