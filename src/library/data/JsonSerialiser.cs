/*
 * Converts between JSON text or UTF-8 bytes and string-keyed dictionaries through the MiniJSON
 * Json class; the byte methods only add UTF-8 encoding around the string methods.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

namespace library.data {
	public class JsonSerialiser {
		public JsonSerialiser() {

		}

		public Dictionary<string, System.Object> deserialiseBytes(byte[] data) {
			string json = System.Text.Encoding.UTF8.GetString(data);

			return this.deserialise(json);
		}

		public Dictionary<string, System.Object> deserialise(string json) {
			// The as cast yields null when the top-level JSON value is not an object, such as an
			// array or a bare number.
			Dictionary<string, System.Object> map = Json.Deserialize(json) as Dictionary<string, System.Object>;
			return map;
		}

		public string serialise(Dictionary<string, System.Object> data) {
			return Json.Serialize(data);
		}

		public byte[] serialiseToBytes(Dictionary<string, System.Object> data) {
			string json = this.serialise(data);
			byte[] message = System.Text.Encoding.UTF8.GetBytes(json);

			return message;
		}
	}
}
