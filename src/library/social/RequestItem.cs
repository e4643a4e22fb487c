/*
 * Holds one app request, either built locally through setters or filled from a received response.
 * The type, object id, quantity, test group and graph key travel in a binary payload that
 * encodeData writes and decodeData reads, exchanged as base64 through getEncodedData and the parse
 * methods. The isRemote flag decides whether getEncodedData re-encodes the current fields or
 * returns the received bytes unchanged. getAction derives the graph action from the type once an
 * openGraphId is set.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using Facebook.Unity;

using library.data;

namespace library.social {
	public class RequestItem 
	{
		public const int TYPE_INVITE 	= 0;
		public const int TYPE_GIFT   	= 1;
		public const int TYPE_REQUEST	= 2;
		public const int TYPE_RESPONSE = 3;
		public const int TYPE_APP = 4; 

		private string id;
		private int type;
		/// <summary>
		/// For a local item these bytes are rewritten on each getEncodedData call; for a remote
		/// item they are the decoded base64 from the response.
		/// </summary>
		private byte[] data;
		private string message; 
		private string senderFbid;
		private string senderId;
		private string senderName;
		private string senderPhotoUrl;
		
		private bool isRemote;
		
		private string windowTitle;
		private string testGroup;
		private string openGraphKey;
		private string openGraphId;
		private int objId;
		private int objQuant;
		
		/// <summary>
		/// These are written into every payload; decodeData reads the two trailing strings only
		/// when the minor byte is above 0.
		/// </summary>
		private int VERSION_MAJOR = 1;
		private int VERSION_MINOR = 1;
		
		// empty request
		public RequestItem() {
			// 0 is TYPE_INVITE, so a new item is an invite until setType is called.
			type = 0;
		}
		
		/// <summary>
		/// Reads the flat key set (request_id, from_fbid and so on). Each key must be present,
		/// since the indexer throws on a missing one and nothing here catches it.
		/// </summary>
		public void parseResponse(Dictionary<string, object> data) {
			isRemote = true;
			
			foreach(KeyValuePair<string, object> entry in data)
			{
				Debug.Log("DATA: " + entry.Key);
			}
			id = Convert.ToString(data["request_id"]);
			senderFbid = Convert.ToString(data["from_fbid"]);
			senderId = Convert.ToString(data["from_uid"]);
			senderName = Convert.ToString(data["from_name"]);
			senderPhotoUrl = Convert.ToString(data["from_photo_url"]);
			type = Int32.Parse(Convert.ToString(data["type"]));
			message = Convert.ToString(data["message"]);
			
			if (data["data"] != null) {
				Debug.Log("raw data: " + data["data"]);
				string str = Convert.ToString(data["data"]);
				// Spaces are turned back into '+', a base64 character that URL form decoding
				// renders as a space; without this the decoded bytes would be wrong or decoding
				// would throw.
				str = str.Replace(' ', '+');
				Debug.Log("Updated String: " + str);
				this.data = Convert.FromBase64String(str);
				decodeData();
			}
			
			print();
		}
		
		/// <summary>
		/// Reads the nested form with "to" and "from" objects. When both exist, "from" is read
		/// second and overwrites the sender id and name. Any exception is logged and swallowed,
		/// leaving the item with whatever fields were set before it.
		/// </summary>
		public void parseRequestResponse(Dictionary<string, object> data)
		{
			try
			{
				isRemote = true;
				
				id = Convert.ToString(data["id"]);

				if (data.ContainsKey("to"))
				{
					Dictionary<string, object> receiver = (Dictionary<string, object>)data["to"];
					senderFbid = Convert.ToString(receiver["id"]);
					senderName = Convert.ToString(receiver["name"]);
				}
				if (data.ContainsKey("from"))
				{
					Dictionary<string, object> sender = (Dictionary<string, object>)data["from"];
					senderFbid = Convert.ToString(sender["id"]);
					senderName = Convert.ToString(sender["name"]);
				}
	
				if (data.ContainsKey("message")) {
					message = Convert.ToString(data["message"]);
				} else {
					message = String.Empty;
				}

				if (data.ContainsKey("data") && data["data"] != null)
				{
					Debug.Log("raw data: " + data["data"]);
					string str = Convert.ToString(data["data"]);
					str = str.Replace(' ', '+');
					Debug.Log("Updated String: " + str);
					this.data = Convert.FromBase64String(str);
					decodeData();
				}

				print();
			} catch (Exception _e)
			{
				Debug.Log("Invaild Response, Error: " + _e);
			}
		}

		private void decodeData() {
			if (data == null) {
				return;
			}
			
			MemoryStream ms = new MemoryStream(data);
			EndianReader er = new EndianReader(ms, BitConverter.IsLittleEndian);
			
			// The first two bytes act as a format marker; only the 0xFF 0xEE pair leads to the
			// versioned layout that encodeData writes.
			int major = er.ReadByte() & 0xFF;
			int minor = er.ReadByte() & 0xFF;
			
			if (major == 0xFF && minor == 0xEE ) {
				
				int majorVersion = er.ReadByte();
				
				Debug.Log("MajorVersion: " + majorVersion);
				
				int minorVersion = er.ReadByte();
				
				type = er.ReadByte();
				objId = er.ReadInt32();
				objQuant = er.ReadInt32();
				
				// Version 0 payloads end after the quantity. Later minor versions add the test
				// group and graph key, and empty strings are turned back into null so a round trip
				// keeps null values.
				if (minorVersion > 0) {
					testGroup = er.ReadString();
					if (testGroup == String.Empty) {
						testGroup = null;
					}
					openGraphKey = er.ReadString();
					if (openGraphKey == String.Empty) {
						openGraphKey = null;
					}
				}
			} else {
				// Without the marker, the bytes are read from the start as type, id and quantity,
				// and a failed read resets all three to 0.
				Debug.LogWarning("unrecognized data format, attempting to decode!");
				try {
					type = er.ReadByte();
					objId = er.ReadInt32();
					objQuant = er.ReadInt32();
					
				} catch (Exception e) {
					Debug.LogWarning("data format not recognised! " + e);
					type = 0;
					objId = 0;
					objQuant = 0;
				}
			}				
		}
		
		/// <summary>
		/// The layout is: marker bytes, major and minor version, type byte, object id and quantity,
		/// then test group and graph key as strings. A null string is written as empty so
		/// decodeData can restore it.
		/// </summary>
		private void encodeData() {
			MemoryStream ms = new MemoryStream();
			EndianWriter ew = new EndianWriter(ms, BitConverter.IsLittleEndian);
			
			ew.Write((byte)0xFF);
			ew.Write((byte)0xEE);
			
			ew.Write((byte)VERSION_MAJOR);
			ew.Write((byte)VERSION_MINOR);
			
			ew.Write((byte)type);
			ew.WriteEndian(objId);
			ew.WriteEndian(objQuant);
			
			if (testGroup != null){
				ew.Write(testGroup);
			} else {
				ew.Write(String.Empty);
			}
			if(openGraphKey != null) {
				ew.Write(openGraphKey);
			} else {
				ew.Write(String.Empty);
			}

			data = ms.ToArray();
		}
		
		public void print() {
			Debug.Log("id: " + id);
			Debug.Log("senderFbid: "+ senderFbid);
			Debug.Log("senderId: "+senderId);
			Debug.Log("senderName: "+senderName);
			Debug.Log("senderPhotoUrl: "+senderPhotoUrl);
			Debug.Log("type: "+type);
			if (data != null) {
			} else {
				Debug.Log("data: null");
			}
			Debug.Log("message: "+message);
			Debug.Log("objId: "+objId);
			Debug.Log("objQuant: "+objQuant);
			Debug.Log("action: "+ getAction());
			Debug.Log("opengraph: " + openGraphId);
		}
		
		// getters and setters
		public string getId() {
			return id;
		}
        
        public void setSenderFbId(string id) {
            senderFbid = id;
        }

		public string getSenderFbId() {
			return senderFbid;
		}
		
		public int getObjectId() {
			return objId;
		}
		
		public int getObjectQuantity() {
			return objQuant;
		}
		
		public string getSenderId() {
			return senderId;
		}
		
		public string getSenderName() {
			return senderName;
		}
		
		public string getSenderPhotoUrl() {
			return senderPhotoUrl;
		}
		
		public int getType() {
			return type;
		}
		
		/// <summary>
		/// Unknown type values, such as a byte read from an unrecognized payload, give "unknown".
		/// </summary>
		public string getTypeName() {
			switch(type) {
			case TYPE_INVITE:
				return "invite";
			case TYPE_GIFT:
				return "gift";
			case TYPE_REQUEST:
				return "request";
			case TYPE_RESPONSE:
				return "response";
			case TYPE_APP:
				return "app";
			}
			
			return "unknown";
		}
		
		public string getWindowTitle() {
			return windowTitle;
		}
		
		public string getMessage() {
			return message;
		}

		// returns null for a remote item without data
		public string getEncodedData() {
			if (isRemote) {
				if (data == null) {
					return null;
				}
			} else {
				// Local items are encoded afresh, so changes made through setters after an earlier
				// call are included.
				encodeData();
			}
			return Convert.ToBase64String(data);
		}
		
		public string getTestGroup() {
			return testGroup;
		}
		
		public string getOpenGraphKey() {
			return openGraphKey;
		}
		
		// action tag
		public OGActionType getAction() {
			// Without an openGraphId every type yields ASKFOR. With one, gifts and responses yield
			// SEND and all other types ASKFOR.
			if (openGraphId == null) {
				return OGActionType.ASKFOR;
			} else {
				if (type == TYPE_GIFT) {
					return OGActionType.SEND;
				}
				
				if (type == TYPE_RESPONSE) {
					return OGActionType.SEND;
				}
				
				if (type == TYPE_REQUEST) {
					return OGActionType.ASKFOR;
				}
			}
			
			return OGActionType.ASKFOR;
		}
		
		public void setOpenGraphId(string id) {
			openGraphId = id;
		}
		
		public string getOpenGrapId() {
			return openGraphId;
		}

		public void setTestGroup(string testGroup) {
			this.testGroup = testGroup;
		}
		
		public void setOpenGraphKey(string openGraphKey) {
			this.openGraphKey = openGraphKey;
		}

		public void setWindowTitle(string windowTitle) {
			this.windowTitle = windowTitle;
		}
		
		public void setMessage(string message) {
			this.message = message;
		}
		
		public void setObjectId(int objId) {
			this.objId = objId;
		}
		
		public void setObjectQuantity(int objQuant) {
			this.objQuant = objQuant;
		}
		
		public void setType(int type) {
			this.type = type;
		}
	}
}
