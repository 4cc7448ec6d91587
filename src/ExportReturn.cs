/*
 * Fixes three outcome codes, SUCCESS at 0 and the two failures at 2 and 3; no member takes 1.
 */
namespace MakeGensenTyosyuhyoPdf
{
    /// <summary>
    /// PdfCreator.Exportの戻り値(MainでErrorCodeとしてそのまま出力する)
    /// </summary>
    internal enum ExportReturn
    {
        SUCCESS = 0,                //ErrorCode.NONE
        OUTPUTPATH_NOT_FOUND = 2,   //ErrorCode.NOT_EXIST_DIRECTORY
        ERROR = 3,                  //ErrorCode.NOT_EXIST_DATA
    }
}
