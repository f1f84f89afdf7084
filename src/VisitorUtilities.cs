using System;
using System.Threading;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.Shell
{
   /// <summary>
   /// Class to support standard visitor utilities.
   /// </summary>
   public class VisitorUtilities
   {
      /// <summary>
      /// Constructs the menu handler to be used.
      /// </summary>
      /// <param name="handler">The handler to be used.</param>
      /// <param name="context">The synchronization context to use.</param>
      /// <returns></returns>
      public static EventHandler ConstructHandler(Action handler, SynchronizationContext context)
      {
         // Each raised event posts the handler rather than running it inline, so it runs later on
         // the context's thread.
         return ((sender, e) => InvokeHandler(handler, context));
      }

      /// <summary>
      /// Invoke the menu handler, ensuring that the UI thread is used.
      /// </summary>
      /// <param name="handler">The handler to be used.</param>
      /// <param name="context">The synchronization context to use.</param>
      public static void InvokeHandler(Action handler, SynchronizationContext context)
      {
         // Post is asynchronous: the caller returns before the handler runs, and exceptions never
         // reach the raiser.
         context.Post(delegate(object action) { InvokeAndLogError((Action) action); }, handler);
      }

      static void InvokeAndLogError(Action action)
      {
         try
         {
            action.Invoke();
         }
         catch (Exception ex)
         {
            // Exceptions are logged here because a posted delegate has no caller left to catch
            // them.
            LogHelper.LogError(ex);
         }
      }
   }
}
