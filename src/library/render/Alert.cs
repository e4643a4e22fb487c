using System;
using UnityEngine;
using library.sys;
using library.util;

/**
 * Simple alert dialog box for Android.
 **/

namespace library.render
{
	public class Alert
	{

	protected string title;
		protected string description;
		protected string positive;
		protected string negative;

		public Alert(string title, string description, string positive, string negative)
		{
			this.title = title;
			this.description = description;
			this.positive = positive;
			this.negative = negative;
		}

		public void addShowListener(IEventListener listener){
			
			library.sys.EventHandler.getInstance().registerNativeCallback("alert_show", listener);
		}
		
		public void addHideListener(IEventListener listener){
			
			library.sys.EventHandler.getInstance().registerNativeCallback("alert_hide", listener);
		}
		
		public void show(){
			//use native Android alert
			#if UNITY_ANDROID
				try{
					AndroidJavaObject jo = NativeInterfaceHandler.getAndroidActivity();
					AndroidJavaObject alert = new AndroidJavaObject("com.zenrilio.android.ui.SimpleAlert", new object[] { jo, title, description, positive, negative });          
					alert.Call("show");
				}catch(Exception e){
					library.util.Logger.debug("Expeption:" + e);
				}
			#endif 
		}
	}

}
