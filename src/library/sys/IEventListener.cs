namespace library.sys {
	/// <summary>
	/// Receives the native callbacks it is registered for on EventHandler.
	/// </summary>
	public interface IEventListener {
		void handleEvent(string cmd, string data);
	}
}
