/*
 * Captures Unity log messages and optional pose samples into memory and appends them as JSON files
 * in a log directory. The Logger is a scene-persistent singleton. It keeps one buffer per log
 * level, indexed by the enum's integer value, and flushes every level's buffer together. Files are
 * named from the session start time, and files older than 14 days are deleted when the component
 * is enabled.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Members are used as buffer indices in declaration order, Critical at 0 through Info at 3, so the
/// order must stay stable.
/// </summary>
public enum LogLevel {
	Critical,
	Error,
	Warning,
	Info
}

[System.Serializable]
public class Log {
	public List<LogEntry> entries;

	public Log() {
		entries = new List<LogEntry>();
	}
}

[System.Serializable]
public class LogEntry {
	/// <summary>
	/// The level is left out of the JSON because each level's entries go to a file named after that
	/// level.
	/// </summary>
	[System.NonSerialized]
	public LogLevel level;
	public string time;
	public string message;
	public string stackTrace;

	public LogEntry(LogLevel level, string message, string stackTrace) {
		this.time = System.DateTime.Now.ToString();
		this.level = level;
		this.message = message;
		this.stackTrace = stackTrace;
	}
}

[System.Serializable]
public class PoseLog {
	public List<GenericPoseData> poses;

	public PoseLog() {
		poses = new List<GenericPoseData>();
	}
}

/// <summary>
/// A second instance destroys only its own component and skips initialisation. Only the surviving
/// instance writes files on destruction.
/// </summary>
public class Logger : MonoBehaviour {
	public static Logger instance;

	public string directory = "Logs";

	/// <summary>
	/// The session stamp is year, two-digit month, day, then an underscore and two-digit hour,
	/// minute and second. It is shared by all files of one run.
	/// </summary>
	private string date;

	public int bufferSize = 100;

	private List<Log> buffers;

	private PoseLog poseBuffer;

	void Awake() {
		if(instance == null) {
			instance = this;
			DontDestroyOnLoad(this);
		} else {
			if(instance != this) {
				Destroy(this);
				return;
			}
		}
		// Buffers are created here in Awake, before OnEnable can route any message into Log.
		System.DateTime now = System.DateTime.Now;
		date = string.Format("{0}{1:00}{2:00}_{3:00}{4:00}{5:00}", now.Year, now.Month, now.Day, now.Hour, now.Minute,
			now.Second);
		buffers = new List<Log>();
		poseBuffer = new PoseLog();
		foreach(LogLevel level in System.Enum.GetValues(typeof(LogLevel))) {
			buffers.Add(new Log());
		}
	}

	// Start is called before the first frame update
	void Start() {

	}

	// Update is called once per frame
	void Update() {

	}

	/// <summary>
	/// The handler is attached before the file count is logged, so that count message itself lands
	/// in the Info buffer.
	/// </summary>
	void OnEnable() {
		Application.logMessageReceived += HandleUnityLog;

		Directory.CreateDirectory(directory);
		string[] files = Directory.GetFiles(directory);
		Debug.Log("Log file amount: " + files.Length);
		foreach(string file in files) {
			try {
				FileInfo fi = new FileInfo(file);
				// Age is judged by file creation time. A file that fails to delete is reported but
				// does not stop the loop.
				if(fi.CreationTime < System.DateTime.Now.AddDays(-14)) {
					fi.Delete();
				}
			} catch(System.Exception e) {
				Debug.LogError("Failed to delete log file " + file + ". " + e.Message);
			}
		}
	}

	void OnDisable() {
		Application.logMessageReceived -= HandleUnityLog;
	}

	void OnDestroy() {
		if(instance == this) {
			WriteFiles();
			WritePoseFile();
		}
	}

	/// <summary>
	/// Asserts, errors and exceptions all map to Error. Unity messages never produce Critical, so
	/// only direct Log calls reach that level.
	/// </summary>
	public void HandleUnityLog(string logString, string stackTrace, LogType type) {
		switch(type) {
			case LogType.Assert:
				Log(LogLevel.Error, logString, stackTrace);
				break;
			case LogType.Error:
				Log(LogLevel.Error, logString, stackTrace);
				break;
			case LogType.Warning:
				Log(LogLevel.Warning, logString, stackTrace);
				break;
			case LogType.Log:
				Log(LogLevel.Info, logString, stackTrace);
				break;
			case LogType.Exception:
				Log(LogLevel.Error, logString, stackTrace);
				break;
		}
	}

	/// <summary>
	/// Once any one level reaches bufferSize entries, the buffers of all levels are written and
	/// cleared together.
	/// </summary>
	public void Log(LogLevel level, string message, string stackTrace = "") {
		var entry = new LogEntry(level, message, stackTrace);
		buffers[(int)level].entries.Add(entry);

		if(buffers[(int)level].entries.Count >= bufferSize) {
			WriteFiles();
		}
	}

	public void LogPose(GenericPoseData pose) {
		if(!Mibelia.MibevikData.Instance.logPoses) {
			return;
		}
		poseBuffer.poses.Add(pose);
		// The pose buffer flushes only past bufferSize, so with the default of 100 it holds 101
		// poses before writing.
		if(poseBuffer.poses.Count > bufferSize) {
			WritePoseFile();
		}
	}

	/// <summary>
	/// Each level is appended as its own pretty-printed JSON object followed by a newline. The file
	/// gains one object per flush, even when that level's buffer is empty.
	/// </summary>
	private void WriteFiles() {
		System.IO.Directory.CreateDirectory(directory);

		foreach(LogLevel level in System.Enum.GetValues(typeof(LogLevel))) {
			System.IO.File.AppendAllText(string.Format("{0}/{1}_{2}.json", directory, date, level),
				JsonUtility.ToJson(buffers[(int)level], true) + System.Environment.NewLine);
			buffers[(int)level].entries.Clear();
		}
	}

	private void WritePoseFile() {
		System.IO.Directory.CreateDirectory(directory);

		System.IO.File.AppendAllText(string.Format("{0}/{1}_Pose.json", directory, date),
			JsonUtility.ToJson(poseBuffer, true) + System.Environment.NewLine);
		poseBuffer.poses.Clear();
	}
}
