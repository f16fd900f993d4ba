/*
 * Keeps two priority-ordered lists, one of warnings and one of tips, and reports through events
 * which single item should be on display. Every public method and each timed removal takes the
 * same lock, changes a list, then calls ShowNextItem. ShowNextItem compares the head of each list
 * with the item last reported and raises a shown or hidden event only when that changes. Any
 * listed warning takes precedence over every tip.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace pelvatra.Core.Services.Notifications
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Returns the created warning so the caller can later pass it to HideWarning. The default
        /// duration of Int32.MaxValue means it stays until it is hidden explicitly.
        /// </summary>
        public Warning ShowWarning(
            string title, string message,
            int displayDurationInMs = Int32.MaxValue,
            int priority = 10)
        {
            lock (mutex)
            {
                var warn = new Warning { Title = title, Message = message, Priority = priority };
                if (displayDurationInMs != Int32.MaxValue)
                {
                    // The timer runs on its own task and outlives this lock. When it fires it
                    // removes the warning only if the warning is still listed, so an earlier
                    // HideWarning or a same-priority replacement makes it do nothing.
                    new Task(() => HideWarningAfterDelay(displayDurationInMs, warn)).Start();
                }

                AddWarningToList(warn);

                // Raises WarningShown only if the new warning became the list head, which happens
                // when its priority is at least that of every listed warning.
                ShowNextItem();

                return warn;
            }
        }

        public void HideWarning(Warning warning)
        {
            lock (mutex)
            {
               
                // Contains matches by reference, because Warning does not override Equals. A
                // warning that was already removed or replaced is ignored and raises no event.
                if (warnings.Contains(warning))
                {
                    warnings.Remove(warning);

                    ShowNextItem();
                }
            }
        }
             
        /// <summary>
        /// After the clear, ShowNextItem raises WarningHidden and then re-announces the head tip,
        /// if there is one.
        /// </summary>
        public void HideAllWarnings() {
            lock (mutex)
            {
                warnings.Clear();

                ShowNextItem();
            }
        }

        public Tip ShowTip(string message,
            int displayDurationInMs = Int32.MaxValue,
            int priority = 10)
        {
            lock (mutex)
            {
                var tip = new Tip { Message = message, Priority = priority };
                if (displayDurationInMs != Int32.MaxValue)
                {
                    new Task(() => HideTipAfterDelay(displayDurationInMs, tip)).Start();
                }

                AddTipToList(tip);

                ShowNextItem();

                return tip;
            }
        }

        public void HideTip(Tip tip)
        {
            lock (mutex)
            {
                if (tips.Contains(tip))
                {
                    tips.Remove(tip);

                    ShowNextItem();
                }

            }
        }

        /// <summary>
        /// If a warning was displayed, WarningHidden is raised; TipHidden is raised for any tip
        /// still recorded as current.
        /// </summary>
        public void HideAll() 
        {
            lock (mutex)
            {
                warnings.Clear();
                tips.Clear();

                ShowNextItem();
            }
        }

        /// <summary>
        /// Handlers run synchronously while the mutex is held, on the caller's thread or on a delay
        /// timer's thread.
        /// </summary>
        public event Action<string, string> WarningShown;
        public event Action WarningHidden;
        public event Action<string> TipShown;
        public event Action TipHidden;

        async private void HideWarningAfterDelay(int delayInMs, Warning warn)
        {
            // The delay is awaited before the lock is taken, so pending timers never hold up other
            // calls.
            await Task.Delay(delayInMs);
            lock (mutex)
            {
                if (warnings.Contains(warn))
                {
                    warnings.Remove(warn);

                    ShowNextItem();
                }

            }
        }

        async private void HideTipAfterDelay(int delayInMs, Tip tip)
        {
            await Task.Delay(delayInMs);
            lock (mutex)
            {
                
                if (tips.Contains(tip))
                {
                    tips.Remove(tip);

                    ShowNextItem();
                }
            }
        }

        /// <summary>
        /// Keeps warnings in descending priority with at most one per priority value. It inserts
        /// before the first entry of lower or equal priority and replaces that entry if the
        /// priorities are equal. For example, from [20, 10, 5], adding 15 gives [20, 15, 10, 5],
        /// adding 10 replaces the old 10, and adding 1 appends.
        /// </summary>
        private void AddWarningToList(Warning warn)
        {
            var done = false;
            for (int i = 0; i < warnings.Count; i++)
            {
                if (warnings[i].Priority <= warn.Priority)
                {
                    if (warnings[i].Priority == warn.Priority)
                        warnings.Remove(warnings[i]);

                    warnings.Insert(i, warn);

                    done = true;
                    break;
                }
            }
            
            if (!done)
                warnings.Add(warn);
        }

        /// <summary>
        /// Uses the same ordering and same-priority replacement as AddWarningToList, applied to
        /// tips.
        /// </summary>
        private void AddTipToList(Tip tip)
        {
            var done = false;
            for (int i = 0; i < tips.Count; i++)
            {
                if (tips[i].Priority <= tip.Priority)
                {
                    if (tips[i].Priority == tip.Priority)
                        tips.Remove(tips[i]);

                    tips.Insert(i, tip);

                    done = true;
                    break;
                }
            }

            if (!done)
                tips.Add(tip);
        }

        private void ShowNextItem()
        {
            if (warnings.Count > 0) 
            {
                // While a warning is listed, currentTip is left unchanged and no tip event fires.
                if (currentWarning != warnings[0])
                {
                    currentWarning = warnings[0];
                    if (WarningShown != null)
                        WarningShown(currentWarning.Title, currentWarning.Message);
                }
            }
            else
            {
                bool hiddenWarning = (currentWarning != null);
                if (hiddenWarning)
                {
                    currentWarning = null;
                    if (WarningHidden != null)
                        WarningHidden();
                }

                if (tips.Count > 0)
                {
                    // hiddenWarning forces TipShown even when the head tip equals currentTip,
                    // because that tip was not announced while the warning was displayed.
                    if (currentTip != tips[0] || hiddenWarning)
                    {
                        currentTip = tips[0];
                        if (TipShown != null)
                            TipShown(currentTip.Message);
                    }

                }
                else
                {   
                    if (currentTip != null)
                    {
                        currentTip = null;
                        if (TipHidden != null)
                            TipHidden();
                    }
                }
            }
        }

        /// <summary>
        /// Both lists are sorted by descending priority, and index 0 is the item to display. They
        /// are touched only under mutex.
        /// </summary>
        private List<Warning> warnings = new List<Warning>();
        private List<Tip> tips = new List<Tip>();

        /// <summary>
        /// Items last reported through the shown events, or null. They are compared by reference
        /// with the list heads to detect changes.
        /// </summary>
        private Warning currentWarning = null;
        private Tip currentTip = null;

        private object mutex = new object();
    }
}
