/*
 * Gates actions: nothing runs until SetLoaded is called, and a call made while an action is still
 * running, including one triggered by that action, is dropped.
 */
using System;

namespace WindowTop.Helpers
{
    public class WpfEventExecutor
    {
        private bool isLoaded = false;
        private bool isProcessingEvent = false;

        public void SetLoaded()
        {
            isLoaded = true;
        }

        public void Execute(Action action)
        {
            if (!isLoaded) return;
            if (isProcessingEvent) return;

            isProcessingEvent = true;
            action.Invoke();
            isProcessingEvent = false;
        }
    }
}
