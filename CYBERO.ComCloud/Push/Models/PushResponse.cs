/*
 * Reports whether a push succeeded, with a status or exception message.
 */
namespace CYBERO.ComCloud.Push.Models;

public class PushResponse
{
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
}
