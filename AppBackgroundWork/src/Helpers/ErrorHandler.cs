/*
 * Sends diagnostics to Firebase Crashlytics: single custom keys, log lines, and extension methods
 * that print an exception to the console, attach key/value pairs as custom keys, then record the
 * exception as a Java throwable. Keys are set before RecordException so they are attached to that
 * report.
 */
using App.Helpers.Entities;
using Firebase.Crashlytics;
using System;
using System.Collections.Generic;

namespace App.Background.Work.Helpers
{
    public static class ErrorHandler
    {
        public static void AddKey(string key, string value) {
            FirebaseCrashlytics.Instance.SetCustomKey( key, value );
        }

        public static void AddLogs(string message)
        {
            FirebaseCrashlytics.Instance.Log(message);
        }

		public static void HandleBaseError(this Exception ex, string message = null)
		{
			System.Console.WriteLine(ex.Message);
			System.Console.WriteLine(ex.StackTrace);
			// Both branches record the exception; only a DataMessageException first adds its
			// SignificantData pairs as custom keys.
			if (ex is DataMessageException)
			{
				foreach (KeyValuePair<string, string> pair in (ex as DataMessageException).SignificantData)
				{
					FirebaseCrashlytics.Instance.SetCustomKey(pair.Key, pair.Value);
				}

				FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
			}
			else
			{
				FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
			}					
		}

		public static void HandleBaseError(this Exception ex, IDictionary<string, string> dict)
		{
			System.Console.WriteLine(ex.Message);
			System.Console.WriteLine(ex.StackTrace);			
			
			foreach (KeyValuePair<string, string> pair in dict)
			{
				FirebaseCrashlytics.Instance.SetCustomKey(pair.Key, pair.Value);
			}

			FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
		}
    }
}
