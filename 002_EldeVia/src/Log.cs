using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void logObserver(LogMessage message);

/**
 * Enumerated class for use when logging messages.
 **/
public enum LogSeverity
{
	debug = 0,
	info = 10,
	warning = 20,
	error = 30,
	critical = 40,
	fatal = 50
};

public class LogMessage
{
	public string message;
	public long timestamp;

	public LogSeverity severity;
	public string component;

	public LogMessage()
	{
	}
}

/**
\brief Logger class
**/
public class Log
{
	private List<logObserver> logObservers;

	// Singleton Implementation
	private static Log theLogger = null;
	private Log()
	{
		logObservers = new List<logObserver>();
	}

	/// <summary>
	/// A lazy singleton with no locking, so it is meant for use from one thread.
	/// </summary>
	public static Log getInstance()
	{
		if (theLogger == null)
		{
			theLogger = new Log();
		}

		return theLogger;
	}

	/**
	 * Associates a new object with the Logger, so that it will receive messages to store.
	 **/
	public void addLogObserver(logObserver observer)
	{
		logObservers.Add(observer);
	}

	/**
	 * Removes an object from the set of objects that are collecting messages.
	 **/
	public void removeLogObserver(logObserver observer)
	{
		logObservers.Remove(observer);
	}

	/**
	 * Sends a LogMessage to the Logger to be saved.
	 **/
	public void log(LogMessage logMessage)
	{
		// Observers are called before the console print; one that throws stops the rest and the
		// print.
		foreach (logObserver observer in logObservers)
		{
			// Notify the log observer
			observer(logMessage);
		}

		// Log out to the console
		Debug.Log(logMessage.message);
	}

	/**
	 * Call this method to turn a string into a LogMessage and send it to the log
	 */
	public void log(string logMessage)
	{
		LogMessage message = new LogMessage();
		message.message = logMessage;
		message.severity = LogSeverity.info;
		log(message);
	}

	public void log(string logMessage, LogSeverity severity)
	{
		LogMessage message = new LogMessage();
		message.message = logMessage;
		message.severity = severity;
		log(message);
	}

	public void err(Exception error)
	{
		LogMessage message = new LogMessage();
		message.message = error.ToString();
		message.severity = LogSeverity.error;
		log(message);
	}

	/// <summary>
	/// Has the CallbackFunction shape for use as an errback; it returns the error, so the chain
	/// stays failed.
	/// </summary>
	public object deferr(object error, object[] args)
	{
		err(error as Exception);
		return error;
	}
}
