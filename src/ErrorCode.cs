/*
 * Numeric codes that Program prints and returns as the exit code.
 */
namespace MakeGensenTyosyuhyoPdf
{
    internal enum ErrorCode
    {
        NONE = 0,
        INVALID_ARGUMENTS = 1,
        NOT_EXIST_DIRECTORY = 2,
        NOT_EXIST_DATA = 3,
        EXCEPTION = 4,
    }
}
