/*
 * Marker strings that end one message (EOM) or a whole session (EOS).
 */
namespace CommonLib.network
{
    public class SocketEngine
    {
        public SocketEngine()
        {
        }

        public static string EOM = "END_OF_MESSAGE";
        public static string EOS = "END_OF_SESSION";
    }
}
