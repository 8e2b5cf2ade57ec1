/*
 * Declares an empty class that holds no state and defines no behavior.
 */
namespace Ralvirix.ClientPortal.PrintParts
{
    class OutputLog
    {
    }
}
