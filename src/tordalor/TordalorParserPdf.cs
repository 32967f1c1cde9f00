/*
 * Declares an empty class that has only a default constructor.
 */
namespace CommonLib.tordalor
{
    public class TordalorParserPdf
    {
        public TordalorParserPdf()
        {

        }
    }
}
