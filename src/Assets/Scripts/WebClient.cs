using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// HTTP client of the game: one request through WWW, with its error state.
/// </summary>
public class WebClient : IDisposable {
	public enum Error {
		NO_ERROR,
		NOT_STARTED,
		NETWORK_ERROR,
		HTTP_ERROR,
	}

	// Older name of the success value
	public static class ERROR {
		public const Error SUCCESS = Error.NO_ERROR;
	}

	private string _url;
	private WWWForm _form;
	private WWW _www = null;
	private Error _lastError = Error.NOT_STARTED;
	private string _errorText = string.Empty;

	public WebClient(string url) : this(url, null) {
	}

	public WebClient(string url, WWWForm form) {
		_url = url;
		_form = form;
	}

	public string url {
		get { return _url; }
	}

	// Sends the request and waits for the answer
	public IEnumerator Request() {
		// Reset first so a reused client does not report the previous outcome while waiting.
		_lastError = Error.NOT_STARTED;
		// WWW sends a GET without a form and a POST with one.
		_www = (_form == null) ? new WWW(_url) : new WWW(_url, _form);
		yield return _www;

		if (string.IsNullOrEmpty(_www.error)) {
			_lastError = Error.NO_ERROR;
			_errorText = string.Empty;
		} else {
			_errorText = _www.error;
			// A numeric status at the start of the error text means the server answered; otherwise
			// the connection itself failed.
			_lastError = (getStatusCode() > 0) ? Error.HTTP_ERROR : Error.NETWORK_ERROR;
		}
	}

	public bool isDone {
		get { return _www != null && _www.isDone; }
	}

	public float progress {
		get { return (_www == null) ? 0.0f : _www.progress; }
	}

	public byte[] bytes {
		// Null on any failure, so an error page is never handed out as data.
		get { return (_www == null || _lastError != Error.NO_ERROR) ? null : _www.bytes; }
	}

	public string text {
		get { return (_www == null || _lastError != Error.NO_ERROR) ? null : _www.text; }
	}

	public string errorText {
		get { return _errorText; }
	}

	public Error getLastError() {
		return _lastError;
	}

	// HTTP status of a failed request ("404 Not Found" -> 404), 0 when the server was not reached
	public int getStatusCode() {
		// Example: "503 Service Unavailable" gives 503; "Cannot resolve host" gives 0 because
		// "Can" is not a number.
		if (string.IsNullOrEmpty(_errorText) || _errorText.Length < 3) {
			return 0;
		}
		int code;
		if (int.TryParse(_errorText.Substring(0, 3), out code)) {
			return code;
		}
		return 0;
	}

	public void Dispose() {
		if (_www != null) {
			// After disposing, isDone, progress, bytes and text act as before any request.
			_www.Dispose();
			_www = null;
		}
	}

	// Errors of the API layer (session, maintenance, version...), whose text the server sends
	public static bool isServerError(DP_RESULT result) {
		int code = (int)result;
		// Example: codes 1 to 99 count as server errors; 0 and 100 or more do not.
		return code > 0 && code < 100;
	}
}
