/*
 * Writes exception and trace reports as text files in a Logs folder under Documents, through a
 * lazily created singleton. Each report file is named from a version string, a location tag and
 * the current time to the second, so reports with the same tag in the same second append to one
 * file. An exception report lists the message and stack trace of each exception down the inner
 * chain, followed by optional key/value data. Also holds Trace, a message with key/value data, and
 * MathHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using App.Helpers.Entities;
using System.Diagnostics;

namespace App.Helpers.Helper
{
	public class Logger
	{
		public static string BasePath { get; set; }

		protected static Logger _inst;

		/// <summary>
		/// BasePath is static but set only by this constructor or its setter, so it is null until
		/// Instance is first read.
		/// </summary>
		public static Logger Instance => _inst ?? (_inst = new Logger());

		public const string Trace = "::TRACE::";
		public const string Error = "::ERROR::";

		protected Logger()
		{
			BasePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Logs/";
			if (!Directory.Exists(BasePath))
				Directory.CreateDirectory(BasePath);
		}

		public FileInfo[] ReadLogFiles()
		{
			if (Directory.Exists(BasePath))
			{
				return new DirectoryInfo(BasePath).GetFiles();
			}
			return null;
		}

		private string GetFileName(string where, string version)
		{
			string name = string.Empty;
			if (!string.IsNullOrWhiteSpace(version))
			{
				// Example: where "Sync", version "1.2" at 14:05:09 gives "1.2_Sync_14-05-09";
				// without a version it gives "__Sync_14-05-09". No extension is added.
				name = string.Format("{2}_{0}_{1}", where, DateTime.Now.ToString("HH-mm-ss"), version);
			}
			else
			{
				name = string.Format("__{0}_{1}", where, DateTime.Now.ToString("HH-mm-ss"));
			}
			return name;
		}

		public string AddError(string where, Exception ex)
		{
			// The version comes from the exception's Data entry "Dalvetra". Without it the file
			// name starts with "__".
			string ver = ex.Data.Contains("Dalvetra") ? (ex.Data["Dalvetra"]?.ToString() ?? "") : "";
			string file = GetFileName(where, ver);
			StringBuilder sb = new StringBuilder();
			sb.Append(CreateMessage(ex));
			// Reassigns ex to walk down the chain, so each inner exception's message and stack
			// trace follow the one above it.
			while (ex.InnerException != null)
			{
				sb.Append("-------Inner Exception---------"+Environment.NewLine);
				sb.Append(CreateMessage(ex.InnerException));
				ex = ex.InnerException;
			}
			File.AppendAllText(BasePath + file, sb.ToString());
			// Returns the full path so callers can find the report.
			return BasePath + file;
		}

		/// <summary>
		/// Overload resolution picks this only when the argument's static type is
		/// DataMessageException. A DataMessageException passed as Exception goes to the other
		/// overload, and its SignificantData is not written.
		/// </summary>
		public void AddError(string where, DataMessageException ex)
		{
			string ver = ex.SignificantData != null && ex.SignificantData.ContainsKey("Dalvetra") ? ex.SignificantData.Where(kv => kv.Key.Equals("Dalvetra")).FirstOrDefault().Value : "";
			string file = GetFileName(where, ver);
			StringBuilder sb = new StringBuilder();
			sb.Append(CreateMessage(ex));
			Exception inner = ex;
			while (inner.InnerException != null)
			{
				sb.Append("-------Inner Exception---------"+Environment.NewLine);
				sb.Append(CreateMessage(inner.InnerException));
				inner = inner.InnerException;
			}
			File.AppendAllText(BasePath + file, sb.ToString());
			// The data block is appended after the exception chain, in a second write to the same
			// file.
			AppendSignificantData(BasePath + file, ex.SignificantData);
		}

		public void AddTrace(Dictionary<string, string> data, string message)
		{
			// data must not be null here, unlike AppendSignificantData, which skips null.
			string ver = data.ContainsKey("Dalvetra") ? data.Where(kv => kv.Key.Equals("Dalvetra")).FirstOrDefault().Value : "";
			string file = GetFileName("Trace", ver);

			StringBuilder sb = new StringBuilder();
			sb.Append(message + Environment.NewLine);
			File.AppendAllText(BasePath + file, sb.ToString());
			AppendSignificantData(BasePath + file, data);
		}

		public void AddTrace(Trace trace)
		{
			this.AddTrace(trace.Data, trace.Message);
		}

		public void AppendSignificantData(string fileName, Dictionary<string, string> data)
		{
			// With null data or a blank path nothing is written, so callers may pass
			// SignificantData even when it was never created.
			if (data == null || string.IsNullOrWhiteSpace(fileName))
				return;

			StringBuilder sb = new StringBuilder();
			sb.Append("---------Significant Data---------"+Environment.NewLine);
			foreach (var info in data)
			{
				sb.Append(string.Format("Key: {0} - Value: {1} {2}", info.Key, info.Value, Environment.NewLine));
			}
			File.AppendAllText(fileName, sb.ToString());
		}

		protected string CreateMessage(Exception ex)
		{
			return string.Format("{0}{1}{2}{3}", ex.Message, Environment.NewLine, ex.StackTrace, Environment.NewLine);
		}
	}

	public class Trace
	{
		/// <summary>
		/// AddKeyValue uses Dictionary.Add, so a repeated key throws, unlike
		/// DataMessageException.AddData, which replaces the value.
		/// </summary>
		public Dictionary<string, string> Data = new Dictionary<string, string>();
		public string Message { get; set; }

		public Trace(string message)
		{
			this.Message = message;
		}

		public void AddKeyValue(string key, string value)
		{
			this.Data.Add(key, value);
		}
	}

    public class MathHelper
    {
        public MathHelper()
        {

        }

        /// <summary>
        /// For positive input this rounds up to a multiple of ten: 23 gives 23-3+10 = 30, and 30
        /// stays 30.
        /// </summary>
        public static int RoundToNextDec(int toRound)
        {
            if (toRound % 10 == 0)
                return toRound;

            return (toRound - (toRound % 10)) + 10;
        }
    }
}
