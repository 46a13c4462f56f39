/// <summary>
/// Three log levels with explicit values: Info 0, Warning 1, Error 2.
/// </summary>
public enum LogLevel
{
	Info = 0,
	Warning = 1,
	Error = 2
}
