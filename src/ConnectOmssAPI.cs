/*
 * Declares an internal class with no members, so it holds no state and does nothing.
 */
namespace MakeGensenTyosyuhyoPdf
{
    class ConnectOmssAPI
    {

        
    }
}
