/*
 * Sends string messages from native code to listeners registered under event names, using one
 * shared instance. callback expects "cmd#data": it splits on '#', turns the literal text "null"
 * into a null data value, and passes cmd and data to each listener registered for cmd, in
 * registration order. A message with no '#' or no registered listeners is logged or dropped, and
 * nothing is delivered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace library.sys
{
	public class EventHandler
	{
		private static EventHandler instance;
		private Dictionary<string, List<IEventListener>> eventHandlers;

		public EventHandler()
		{
			// Only one instance may be constructed; a second call to new throws, so use
			// getInstance.
			if(instance!=null)
			{
				throw new System.InvalidOperationException("Use EventHandler#getInstance");
			}
			instance = this;
		}

		public static EventHandler getInstance()
		{
			if(instance==null)
			{
				instance = new EventHandler();
			}
			return instance;
		}

		public void registerNativeCallback(string eventName, IEventListener listener)
		{
			if(eventHandlers==null)
				eventHandlers = new Dictionary<string, List<IEventListener>> ();

			if(!eventHandlers.ContainsKey(eventName))
				eventHandlers.Add(eventName, new List<IEventListener>());
			List<IEventListener> handlers = eventHandlers[eventName];
			// The same listener is never added twice for one event; a repeat only logs a warning.
			if(handlers.Contains(listener))
			{
				Debug.LogWarning("Handler for "+eventName+" already contains "+listener);
				return;
			}
			handlers.Add(listener);
		}

		public void unregisterNativeCallback(string eventName, IEventListener listener)
		{
			if(eventHandlers==null)
				return;
			if(!eventHandlers.ContainsKey(eventName))
				return;
			List<IEventListener> handlers = eventHandlers[eventName];
			handlers.Remove(listener);
		}

		public void unregisterCallbackObject(IEventListener listener)
		{
			if(eventHandlers==null)
				return;
			// This is safe while iterating, because unregisterNativeCallback changes only the
			// lists and never the dictionary's keys.
			foreach(KeyValuePair<string, List<IEventListener>> pair in eventHandlers)
			{
				unregisterNativeCallback(pair.Key, listener);
			}
		}


		public void callback(string message)
		{
			Debug.Log("Native callback : " + message);
			if (message == null)
			{
				Debug.LogWarning("native callback did not have message contents");
				return;
			}
			int separatorIndex = message.IndexOf ("#");
			if(separatorIndex==-1)
			{
				Debug.LogWarning("Unable to parse message");
				return;
			}
			// Every '#' splits the message, so "score#10#x" gives cmd "score" and data "10", and
			// the rest is dropped.
			string [] cmdSplit = message.Split('#');
			string cmd = cmdSplit[0];
			string data = cmdSplit[1];

			if(data=="null")
				data = null;
			if(eventHandlers!=null && eventHandlers.ContainsKey(cmd))
			{
				List<IEventListener> handlers = eventHandlers[cmd];
				// A listener that registers or unregisters for this same event inside handleEvent
				// changes the list during foreach, which throws.
				foreach(IEventListener listener in handlers)
				{
					listener.handleEvent(cmd, data);
				}
			}
		}
	}
}
