/*
 * Implements IEventLogger by passing each event to a private forwarding method, but only while
 * SystemParameters reports the device online; offline events are dropped rather than queued.
 */
using library.data;
using UnityEngine;


public class LogActionsGoogleAnalytics: IEventLogger
{
	public LogActionsGoogleAnalytics() {
		
	}

	public void logEvent(string category, string action, string label = null, double value = 0) {
        // Check if we're online
        if (!SystemParameters.isOnline())
        {
            return;
        }

        logGoogleAnalytics(category, action, label, value);
    }

	private void logGoogleAnalytics(string category, string action, string label, double value) {
        
	}
}
