/*
 * Lists two operation modes with explicit values 1 and 2, leaving 0 unnamed.
 */
namespace CYBERO.ComCloud;

public enum OperationMode
{
    CloudNode = 1,
    Hub = 2,
}
