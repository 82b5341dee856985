/*
 * Entry point that passes the raw arguments straight to SaveCmd.Save.
 */
namespace BridarioSaveCmd
{
    class Program
    {
        static void Main(string[] args)
        {
            SaveCmd.Save(args);
        }
    }
}
