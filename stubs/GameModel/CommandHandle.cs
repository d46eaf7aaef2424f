// The stand-in hot-fix module's commands: the opcodes, their handlers and the parameter type that reads itself.
using System.Text;

namespace Proto.GameModel
{
    public static class ClientMethod
    {
        public const short ShowText = 1001;
    }
}

namespace GameModel
{
    /// <summary>
    /// Each handler is named after a ClientMethod constant.
    /// </summary>
    public static class CommandHandle
    {
        public static void ShowText(TextMessage message)
        {
            if (GameApplication.Instance.OnReceiveMessage != null)
            {
                GameApplication.Instance.OnReceiveMessage("ShowText", new object[] { message });
            }
        }
    }

    public class TextMessage
    {
        public string Text;
        public float Size;

        /// <summary>
        /// The payload is the text (a JSON object) in UTF-8.
        /// </summary>
        public void ReadFrom(byte[] data, int startIndex, int length)
        {
            Text = Encoding.UTF8.GetString(data, startIndex, length);
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
