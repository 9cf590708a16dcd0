/*
 * Holds one update file path, which is supplied through the constructor.
 */
namespace SolvaVex
{
    public class PcUpdateArguments
    {
        public string UpdateFilePath = "";
        public PcUpdateArguments(string UpdateFilePath)
        {
            this.UpdateFilePath = UpdateFilePath;
        }
    }
}
