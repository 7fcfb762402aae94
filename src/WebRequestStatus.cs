/// <summary>
/// Three outcomes of a web request, with Success as the zero default.
/// </summary>
public enum WebRequestStatus {
  Success,
  Failed,
  TimeOut
}
