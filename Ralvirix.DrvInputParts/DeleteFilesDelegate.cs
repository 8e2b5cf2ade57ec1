/*
 * Delegate type for callbacks that receive one input file path.
 */
namespace Ralvirix.ClientPortal.DrvInputParts
{
    public delegate void DeleteFilesDelegate(string inputFile);
}
