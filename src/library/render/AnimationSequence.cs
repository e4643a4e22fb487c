/*
 * Plays a frame-by-frame sprite animation described by a CSV TextAsset. Start parses animData into
 * one list of sprite entries per frame, each with a 2D affine transform, depth and alpha, plus a
 * table from frame number to list index. Each Update first rebuilds the child object for the
 * current frame through SpriteCollection.getUnifiedGameObject when that frame changed. It then
 * advances frame by fps times deltaTime according to the play mode and direction, and fires the
 * completion callback once frame reaches maxFrames.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

using library.io;

namespace library.render {
	[System.Serializable]
	public class AnimationSequence : MonoBehaviour {
		[SerializeField]
		public enum PlayMode {
			STOPPED,
			SINGLE_SHOT,
			LOOP,
			PING_PONG
		};

		[SerializeField]
		public enum Direction {
			FORWARDS = +1,
			BACKWARDS = -1
		};
		
		public delegate void AnimationCompleteCallback( string name );

		/// <summary>
		/// Current frame, counted from 1; showFrame clamps it into the parsed range.
		/// </summary>
		[Range(1,200)] public int frame = 1;
		[Range(0.1f,240.0f)] public float fps = 60.0f;
		/// <summary>
		/// -1 repeats forever. Other values count down once per wrap in LOOP, or per bounce at
		/// frame 1 in PING_PONG, and playback stops when the count reaches 0.
		/// </summary>
		[Range(-1,100)] public int repeats = -1;


		[SerializeField] public TextAsset animData;
		[SerializeField] public SpriteCollection sprites;
		[SerializeField] PlayMode mode;
		[SerializeField] Direction direction = Direction.FORWARDS;


		int maxFrames;
		TextAsset oldAnimData;
		private class FrameEntry{
			public string name;
			public int frame;
			public int z;
			public float a;
			public float b;
			public float c;
			public float d;
			public float tx;
			public float ty;
			public float alpha;
		};
		/// <summary>
		/// One list per distinct frame in the data, holding the sprites drawn in that frame.
		/// </summary>
		List<List<FrameEntry>> frameInfo;

		
		float frameAccumulator = 0.0f;

		int lastFrameRef = -1;
		/// <summary>
		/// Maps a frame number minus 1 to an index into frameInfo.
		/// </summary>
		List<int> keyFrames;

		bool animationComplete;
		AnimationCompleteCallback callback;
		void Start() {
			parseAnimData();
		}
		
		public void Update() {
			// Drawing happens before the counter advances, so a newly reached frame shows in the
			// next Update. The callback fires once when frame equals maxFrames, and again only
			// after resetAnimation clears the flag.
			showFrame();
			updateFrameCounter();
			if( (frame == maxFrames) && (animationComplete == false) ) {
				animationComplete = true;
				if( callback != null ) {
					callback( name );
				}
			}
		}

		public void resetAnimation() {
			animationComplete = false;
			// Frame 0 lies below the range; showFrame clamps it to the first frame.
			frame = 0;
		}
		
		public bool isAnimationFinished() {
			return animationComplete;
		}
		
		public void AddCallback( AnimationCompleteCallback callback ) {
			this.callback = callback;
		}
		
		public void play( PlayMode mode ) {
			this.mode = mode;
		}
		
		public PlayMode currentMode() {
			return mode;
		}
		
		void updateFrameCounter() {
			if( mode != PlayMode.STOPPED ) {
				// At 60 fps with deltaTime 0.05, the accumulator gains 3.0 and the loop below
				// steps three frames; any fraction carries to the next Update.
				frameAccumulator += Time.deltaTime * fps;
			} else {
				frameAccumulator = 0.0f;
			}
			
			while( frameAccumulator >= 1.0f ) {
				// Play modes
				switch( mode ) {
				case PlayMode.LOOP:
					// Example with repeats 2, maxFrames 10, playing forwards: leaving frame 10
					// wraps to 1 and sets repeats to 1, and the next wrap sets it to 0 and stops.
					// With -1, the decrement gives -2, which is clamped back to -1, so playback
					// never stops.
					frame += (int)direction;
					if( frame > maxFrames ) {
						frame = 1;
						repeats--;
					} else if( frame < 1 ) {
						frame = maxFrames;
						repeats--;
					}
					
					if( repeats < -1 ) {
						repeats = -1;
					}
					if( repeats != -1 && repeats == 0 ) {
						mode = PlayMode.STOPPED;
					}
					break;
				case PlayMode.SINGLE_SHOT:
					frame += (int)direction;
					if( frame > maxFrames ) {
						frame = maxFrames;
						mode = PlayMode.STOPPED;
					} else if( frame < 1 ) {
						frame = 1;
						mode = PlayMode.STOPPED;
					}
					break;
					
				case PlayMode.PING_PONG:
					frame += (int)direction;
					if( frame > maxFrames ) {
						frame = maxFrames;
						direction = Direction.BACKWARDS;
					} else if( frame < 1 ) {
						frame = 1;
						direction = Direction.FORWARDS;
						
						repeats--;
						if( repeats < -1 ) {
							repeats = -1;
						}
					}
					if( repeats != -1 && repeats == 0 ) {
						mode = PlayMode.STOPPED;
					}
					break;
				// Reached when another case stopped playback earlier in this loop. Zeroing drops
				// the remaining steps; the subtraction below leaves -1, and the next Update resets
				// it to 0.
				case PlayMode.STOPPED:
					frameAccumulator = 0.0f;
					break;
				}
				frameAccumulator -= 1.0f;
			}
		}

		void parseAnimData() {
			// Parse the animData (If it changed then re-generate the framedata)
			if( oldAnimData == animData ) {
				return;
			}

			Dictionary<int,string> instanceId = new Dictionary<int, string> ();
			string txt = animData.text;
			string[] lines = txt.Split( '\n' );
			
			string[] keys = lines[0].TrimEnd( '\r' ).Split( ',' );
			int dataStart = 0;
			// With an "instance,instanceId" header, the following two-column lines map ids to
			// names with quotes stripped. The first line with another column count is the
			// frame-data header, and data rows start after it.
			if( (keys[0] == "instance") && (keys[1] == "instanceId") ) {
				// The first lines should be a header file to map ids to names
				for( int i=1; i<lines.Length; i++ ) {
					string[] data = lines[i].Split( ',' );
					if( data.Length == 2 ) {
						string name = data[0].Trim( '\"' );
						int iId = int.Parse( data[1].TrimEnd( '\r' ) );
						instanceId.Add( iId, name );
					} else {
						dataStart = i;
						break;
					}
				}
			}
			
			keyFrames = new List<int>();
			List<FrameEntry> framedata = new List<FrameEntry>();
			
			for( int i=(dataStart+1); i < lines.Length; i++ ) {
				string[] line = lines[i].Split( ',' );
				// A line with at most one column, such as a trailing blank line, ends parsing.
				if( line.Length <= 1 ) {
					break;
				}
				FrameEntry e = new FrameEntry();
				// Column 0 is the frame, 1 the instance id, 2 to 7 the affine a, b, c, d, tx, ty,
				// 11 the depth and 12 the alpha; columns 8 to 10 aren't read. Invariant culture
				// keeps '.' as the decimal separator on any device locale.
				e.frame = int.Parse( line[0] );
				e.name = instanceId[ int.Parse(line[1]) ];
				e.a = float.Parse( line[2], CultureInfo.InvariantCulture );
				e.b = float.Parse( line[3], CultureInfo.InvariantCulture );
				e.c = float.Parse( line[4], CultureInfo.InvariantCulture );
				e.d = float.Parse( line[5], CultureInfo.InvariantCulture );
				e.tx = float.Parse( line[6], CultureInfo.InvariantCulture );
				e.ty = float.Parse( line[7], CultureInfo.InvariantCulture );
				e.z = int.Parse( line[11] );
				e.alpha = float.Parse( line[12], CultureInfo.InvariantCulture );
				framedata.Add( e );
			}
			
			
			/// Each list is a frame,  each item in the list are the sprites in that frame
			
			int oldFrame = -1;
			maxFrames = 1;
			frameInfo = new List<List<FrameEntry>>();
			List<FrameEntry> frame = new List<FrameEntry>();
			for( int i=0; i<framedata.Count; i++ ) {
				FrameEntry entry = framedata[i];
				// Groups consecutive rows with the same frame number, so rows must be sorted by
				// frame. maxFrames becomes the largest frame number, never less than 1.
				if( entry.frame != oldFrame ) {
					frame = new List<FrameEntry>();
					frameInfo.Add( frame );
					oldFrame = entry.frame;
					if( oldFrame > maxFrames ) {
						maxFrames = oldFrame;
					}
				}
				frame.Add( entry );
			}


			// Key-frame index LUT
			int kFrame = 1;
			// Finds, for each frame number, the group that starts with it; missing numbers reuse
			// the last index found. For example, groups for frames 1, 2 and 5 give keyFrames [0,
			// 1, 1, 1, 2].
			for( int f=0; f<maxFrames; f++ ) {
				for( int i=0; i<frameInfo.Count; i++ ) {
					frame = frameInfo[i];
					FrameEntry e = frame[0];
					if( e.frame == (f+1) ) {
						kFrame = i;
						break;
					}
				}
				keyFrames.Add( kFrame );
			}
			
			
			
			// Save values and done!
			oldAnimData = animData;
		}

		void showFrame() {
			if( frameInfo == null ) {
				return;
			}
			if( sprites == null ) {
				return;
			}
			int frameIndex = this.frame-1;
			if( frameIndex < 0 ) {
				frameIndex = 0;
			} else if( frameIndex > (keyFrames.Count-1) ) {
				frameIndex = keyFrames.Count-1;
			}
			
			frameIndex = keyFrames[frameIndex];
			
			
			// Skips the rebuild while the mapped group is the one already shown.
			if( lastFrameRef == frameIndex ) {
				return;
			}

			List<FrameEntry> frame = frameInfo[ frameIndex ];
			
			// Destroy last-frames gameobjects
			int childrenCount = gameObject.transform.childCount;
			// Removes child 0 each time because DestroyImmediate detaches it at once and the next
			// child moves to index 0; the count is read before the loop.
			for( int i=0; i<childrenCount; i++ ) {
				Transform child = gameObject.transform.GetChild( 0 );
				DestroyImmediate( child.gameObject );
			}
			
			
			string[] sNames = new string[ frame.Count ];
			
			// Update all gameobjects for child frame
			Matrix4x4[] mats = new Matrix4x4[ frame.Count ];
			for( int i=0; i<frame.Count; i++ ) {
				
				FrameEntry e = frame[ i ];
				sNames[i] = e.name + "::1";
				Matrix4x4 m = Matrix4x4.identity;
				// a, b, c and d fill the upper-left 2x2 block, and tx and ty fill the translation
				// column; ty is negated to flip the y axis.
				m.m00 = e.a;
				m.m01 = e.b;
				m.m10 = e.c;
				m.m11 = e.d;
				m.m03 = e.tx;
				m.m13 = -e.ty;
				mats[i] = m;
			}
			
			GameObject subObj = sprites.getUnifiedGameObject( sNames, mats  );
			
			subObj.transform.parent = gameObject.transform;
			subObj.transform.position = this.transform.position;
			subObj.transform.localScale = this.transform.localScale;
			lastFrameRef = frameIndex ;
		}
		
	};
}
