// Stand-in for the HockeyApp Unity SDK (HockeyAppAndroid component): it keeps its settings and catches the
// unhandled exceptions it would report, but the crash reports go nowhere (no upload, no files).
using System;
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
	public string appID;
	public bool exceptionLogging;

	void Start()
	{
		if (exceptionLogging)
		{
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
		}
	}

	void OnDestroy()
	{
		AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
	}

	void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
	{
		// 보고서는 보내지 않는다.
	}
}
