/*
 * Static frame-label helpers for an animation timeline. The label table from frameLabels is empty,
 * every label starts and ends at frame 1, and hasLabel reports no label as present. So the derived
 * results are fixed: buildTable returns an empty map, getLabelLength gives 0 and getTimelineFrame
 * gives -1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using library;
using library.io;
using library.util;
using library.sys;

namespace library.render {
	public class AnimUtils
	{				
		private static bool initalised = false;

		public AnimUtils ()
		{

		}

		static void init()
		{
			if(!initalised)
			{
				initalised = true;
			}
		}
		static void tick()
		{
		}

		public static void playLabelToEnd(string label)
		{
			buildTable ();
		}

		public static Dictionary<string, int> frameLabels()
		{
			Dictionary<string, int> lbl = new Dictionary<string, int>();
			
			return lbl;
		}

		/// <summary>
		/// Would add a "label_start" and a "label_end" entry for each label; since frameLabels is
		/// empty, it returns an empty dictionary.
		/// </summary>
		public static Dictionary<string, int> buildTable()
		{
			Dictionary<string, int> lbl = frameLabels ();
			Dictionary<string, int> frames = new Dictionary<string, int >();
			
			foreach(KeyValuePair<string, int> item in lbl)
			{
				int start = getLabelStart(item.Key);
				int end = getLabelEnd(item.Key);
				frames[item.Key+"_start"] = start;
				frames[item.Key+"_end"] = end;
			}
			return frames;
		}

		public static int getLabelStart(string label)
		{
			return 1;
		}
		
		public static int getLabelEnd(string label)
		{ 
			return 1;
		}
		
		public static int getLabelLength(string label)
		{	
			return getLabelEnd(label) - getLabelStart(label);
		}
		
		public static bool hasLabel(string label)
		{
			return false;
		}
		
		public static string getLabel(int frame)
		{
			string lbl=string.Empty;
			return lbl;
		}
		
		public static bool frameInLable(string label, int frame)
		{
			return (getLabel(frame) == label);
		}
		
		public static int getTimelineFrame(string label, int frameOffset)
		{
			if(!hasLabel(label)) return -1;
			int start = getLabelStart(label);
			if(!frameInLable(label, start+frameOffset)) return -1;
			return start+frameOffset;
		}

		/**
		 * @param label The label to playback, if null (null object - not string) we play the whole animation
		 * @return time The time taken to completely playback this animation from the given label
		 */
		public static int playAtFixedRate(string label=null, int fps=60, string onCompleteFctn=null, System.Array onCompleteFctnParams=null)
		{
			// Defaults start 1 and end 0 cover a null label; an unknown label that parses as an
			// integer sets only the start. Integer division truncates toward zero, so label "90"
			// at 60 fps gives (0-90)/60 = -1 and "30" gives 0. A span of exactly 0 returns before
			// init runs.
			int start = 1;
			int end = 0;
			if(label != null)
			{
				if(hasLabel(label))
				{
					start = getLabelStart(label);
					end = getLabelEnd(label);
				}
				else
				{
					int parsedStart;
					if(int.TryParse(label, out parsedStart))
					{
						start = parsedStart;
					}
				}
			}

			int timeTaken = end - start;
			if(timeTaken == 0)
			{
				return 0;
			}
			int time = (timeTaken/fps);
			init ();
			return time;
		}

		public int getLabelTime(string label, int fps=60)
		{
			// A non-null label gives (1-1)/60 = 0, and null gives (0-1)/60, which truncates to 0.
			int start = 1;
			int end = 0;
			if(label != null)
			{
				start = getLabelStart(label);
				end = getLabelEnd(label);
			}
			int timeTaken = end - start;
			int time = (timeTaken/fps);
			return time;
		}
	}

}
