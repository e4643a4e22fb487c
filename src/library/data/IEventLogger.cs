/*
 * Reports an event by category and action; label defaults null, value zero.
 */
namespace library.data {
	public interface IEventLogger {
		void logEvent(string category, string action, string label = null, double value = 0);
	}
}
