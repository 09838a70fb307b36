/*
 * Defines an exception that carries a string-keyed dictionary of extra data, plus plain classes
 * holding token values. AddData creates the dictionary lazily, so SignificantData stays null until
 * the first entry; only the constructor taking an inner exception adds a "Time" entry.
 */
using System;
using System.Collections.Generic;

namespace App.Helpers.Entities
{
	public class DataMessageException : Exception
	{
		public DataMessageException() : base()
		{

		}

		public DataMessageException(string message) : base(message)
		{

		}

		public DataMessageException(string message, Exception bEx) : base(message, bEx)
		{
			this.AddData("Time", DateTime.Now.ToString());
		}

		/// <summary>
		/// Removing an existing key first means a repeated key replaces the old value instead of
		/// making Dictionary.Add throw ArgumentException.
		/// </summary>
		public void AddData(string key, string value)
		{
			if (SignificantData == null)
				SignificantData = new Dictionary<string, string>();

			if(SignificantData.ContainsKey(key))
			{
				SignificantData.Remove(key);
			}
            SignificantData.Add(key, value);
		}

		public Dictionary<string, string> SignificantData { get; set; }
	}

	public class JWTToken
	{
		public string contentType { get; set; }
		public string serializerSettings { get; set; }
		public int statusCode { get; set; }
		public Tokens value { get; set; }
	}

	public class Tokens
	{
		public string access_token { get; set; }
		public string id_token { get; set; }
	}
}
